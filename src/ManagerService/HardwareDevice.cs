/*
 * Pairs a camera wrapper with the X, Y, Z and rotation axes it moves on; MwCameraExtend adds an id
 * and a name to an MwCamera and snaps one frame by passing 2000 to its SnapImage.
 */
using ZalmeFen.Device;
using ZalmeFen.Device.Model;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// 相机及其所在的运动轴
    /// </summary>
    public class HardwareDevice
    {
        public MwCameraExtend Camera { get; set; }
        public IAxis AxisX { get; set; }
        public IAxis AxisY { get; set; }
        public IAxis AxisZ { get; set; }
        public IAxis AxisTh { get; set; }
    }

    public class MwCameraExtend
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public MwCamera Camera { get; set; }

        /// <summary>
        /// Null when the camera gives no frame.
        /// </summary>
        public CameraData SnapImage()
        {
            // The null-conditional call also yields null when no MwCamera is assigned.
            return Camera?.SnapImage(2000);
        }
    }
}
