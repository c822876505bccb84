using SemiconductorVision = SemiconductorVisionAlgorithm;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// 标定相机参数对象
    /// </summary>
    public class CameraParaObj
    {
        /// <summary>
        /// 相机参数
        /// </summary>
        public CameraParamDataItem Parameter { get; set; }

        /// <summary>
        /// 图像分辨率
        /// </summary>
        public SemiconductorVision.SemiCalib.SensorPix SensorPix { get; set; }
    }
}
