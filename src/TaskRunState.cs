using ZalmeFen.ManagerService;
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Collections.ObjectModel;
using ZalmeFen.Device;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// 任务运行状态类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TaskRunState<T>
    {
        /// <summary>
        /// 运动轴
        /// </summary>
        public IAxis AxisX { get; set; }
        /// <summary>
        /// 运动轴
        /// </summary>
        public IAxis AxisY { get; set; }
        /// <summary>
        /// 运动轴
        /// </summary>
        public IAxis AxisZ { get; set; }
        /// <summary>
        /// 运动轴
        /// </summary>
        public IAxis AxisRotate { get; set; }
        /// <summary>
        /// X方向分辨率
        /// </summary>
        public double PixX { get; set; }
        /// <summary>
        /// Y方向分辨率
        /// </summary>
        public double PixY { get; set; }
        /// <summary>
        /// 相机
        /// </summary>
        public MwCameraExtend CameraWrapper { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PrimShape> Regions { get; set; }
        /// <summary>
        /// 扩展
        /// </summary>
        public T Extend { get; set; }
    }
}
