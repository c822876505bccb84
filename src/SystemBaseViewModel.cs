/*
 * Base for the system-calibration view models. It raises property-change notifications and holds
 * the parameter list, the dispatcher of the constructing thread, the selected hardware device with
 * its four axes, and drawing options for bound canvases. BtnEnabled wraps an asynchronous
 * operation: a flag read by IsEnabled, plus a GlobalBtnEnable event carrying the caller's key,
 * switch buttons off for the run and back on afterwards. GetCameraZPos reads a camera's stored Z
 * position from the CameraParamData record, and SetAxisZPosition can take that result directly.
 * Setting HardwareDevices selects its first entry, and every selection calls the virtual
 * SelectedHardwareChange hook.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZallavoFramework.Core.Common;
using ZalmeFen.Controls.Components;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalmeFen.Controls.SystemCalib
{
    public class SystemBaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Dispatcher of whichever thread runs the constructor.
        /// </summary>
        protected Dispatcher workerDispatcher;
        protected IParamList _plist;
        #region 系统校准相关属性
        /// <summary>
        /// Backs CameraZPos only. GetCameraZPos neither reads nor sets it.
        /// </summary>
        private double cameraZPos;
        private List<HardwareDevice> hardwareDevices;
        #region 轴
        private IAxis axisX;
        private IAxis axisY;
        private IAxis axisZ;
        private IAxis axisRotate;     
        #endregion

        #region UIControl
        private UIControl.GetConvertValue _convertFunX;
        private UIControl.GetConvertValue _convertFunY;
        #endregion
        #endregion

        #region 事件
        /// <summary>
        /// Applies NonSerialized to the event's backing field, so serializing the view model skips
        /// its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copies the delegate to a local first, so a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region 构造

        public SystemBaseViewModel(IParamList plist)
        {
           // CurrentDispatcher returns the dispatcher of the calling thread, creating one if that
           // thread has none.
           workerDispatcher = Dispatcher.CurrentDispatcher;
            _plist = plist;
        }
        #endregion
        #region 属性
        public double CameraZPos
        {
            get
            {
                return cameraZPos;
            }
            set
            {
                cameraZPos = value;
                RaisePropertyChanged("CameraZPos");
            }
        }

        /// <summary>
        /// 根据相机id取相机自动焦距位置相关参数
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public double? GetCameraZPos(HardwareDevice device)
        {
            // The result is null when the record was never saved (IsManualCreated false) or has no
            // item for this camera id. Otherwise it is that item's CameraZPos.
            CameraParamData cameraParamUIData = UIDataManager.Instance.GetUIData<CameraParamData>(_plist);
           CameraParamDataItem cameraParamData = null;
            if (cameraParamUIData.IsManualCreated)
            {
                cameraParamData = cameraParamUIData.GetCameraParaUISingleData(device.Camera.Id);
            }
            if (cameraParamData == null)
                return null;
            return cameraParamData.CameraZPos;
        }


        /// <summary>
        /// 设置Z轴的绝对位置
        /// </summary>
        /// <param name="cameraZPos"></param>
        /// <param name="axisZ"></param>
        /// <param name="isWaitStop">是否等待Z轴运动停止</param>
        public void SetAxisZPosition(double? cameraZPos, IAxis axisZ, bool isWaitStop = false)
        {
            // A null position, such as GetCameraZPos returns for an unsaved camera, makes this a
            // no-op, so the two calls can be chained without a check.
            if (cameraZPos == null)
                return;
            MortorMotion.SafeAbsoluteMove(axisZ, (double)cameraZPos, false);

            if (isWaitStop)
            {
                SystemCallHelper.WaitStop(axisZ);
            }
        }
        #endregion
        #region 任务
        /// <summary>
        /// A plain bool, not a counter. If two BtnEnabled calls overlap, the first one to finish
        /// sets it back to true.
        /// </summary>
        private bool m_enabled = true;

        /// <summary>
        /// key is passed unchanged to both PublishEvent calls, and null is its default. Exceptions
        /// from task, including one thrown before it returns a Task, are shown in a message box
        /// rather than rethrown. The returned Task therefore completes normally, and the finally
        /// block always re-enables.
        /// </summary>
        public async Task BtnEnabled(Func<Task> task, string key = null)
        {
            try
            {
                m_enabled = false;
                GlobalBtnEnable.Instance.PublishEvent(key, false);
                await task();
            }
            catch (Exception e)
            {
                ZallavoControl.Controls.MessageBox.Show(e.Message, "", null, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
            }
            finally
            {
                m_enabled = true;
                GlobalBtnEnable.Instance.PublishEvent(key, true);
                // Asks WPF's CommandManager to raise RequerySuggested, so command sources check
                // CanExecute again, such as IsEnabled, which is now true.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        protected bool IsEnabled()
        {
            return m_enabled;
        }

        /// <summary>
        /// The state that the pixel-size tasks (CameraXDetTask, CameraYDetTask) read, for a screen
        /// other than the camera-parameter one: its axes, camera and regions, the camera's record
        /// in CameraParamData under cameraId, and the screen's sensor for that camera.
        /// </summary>
        protected TaskRunState<CameraParaObj> GetCameraParaTaskState(string cameraId, SemiconductorVisionAlgorithm.SemiCalib.SensorPix sensor, System.Collections.ObjectModel.ObservableCollection<ControlCanvas.Model.PrimShape> regions)
        {
            // The camera comes from selectedHardwareDevice, not from cameraId. Parameter is looked
            // up by cameraId without the IsManualCreated check that GetCameraZPos makes. PixX and
            // PixY are not set here.
            return new TaskRunState<CameraParaObj>()
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Regions = regions,
                Extend = new CameraParaObj() { Parameter = UIDataManager.Instance.GetUIData<CameraParamData>(_plist).GetCameraParaUISingleData(cameraId), SensorPix = sensor },
            };
        }
        #endregion
        /// <summary>
        /// Default outline thickness for shapes drawn on bound canvases, until a view changes it.
        /// </summary>
        private double shapeThickness = 2;

        public double ShapeThickness
        {
            get { return shapeThickness; }
            set
            {
                shapeThickness = value;
                RaisePropertyChanged("ShapeThickness");
            }
        }

        private bool drawInConcurrency = false;

        public bool DrawInConcurrency
        {
            get { return drawInConcurrency; }
            set
            {
                drawInConcurrency = value;
                RaisePropertyChanged("DrawInConcurrency");
            }
        }

        private bool solideShape = true;

        public bool SolideShape
        {
            get { return solideShape; }
            set
            {
                solideShape = value;
                RaisePropertyChanged("SolideShape");
            }
        }


        private bool isShowSolidLine = false;

        public bool IsShowSolidLine
        {
            get { return isShowSolidLine; }
            set
            {
                isShowSolidLine = value;
                RaisePropertyChanged("IsShowSolidLine");
            }
        }
        private Visibility isAxisControlLDBVisible = Visibility.Collapsed;

        public Visibility IsAxisControlLDBVisible
        {
            get { return isAxisControlLDBVisible; }
            set
            {
                isAxisControlLDBVisible = value;
                RaisePropertyChanged("IsAxisControlLDBVisible");
            }
        }
        /// <summary>
        /// Initialized so the field is non-null before any device is selected;
        /// GetCameraParaTaskState and derived constructors read its Camera.
        /// </summary>
        protected HardwareDevice selectedHardwareDevice = new HardwareDevice();

        public List<HardwareDevice> HardwareDevices
        {
            get { return hardwareDevices; }
            set
            {
                hardwareDevices = value;
                RaisePropertyChanged("HardwareDevices");
                // value must not be null, because Count is read here. An empty list leaves the
                // previous selection in place.
                if (hardwareDevices.Count > 0)
                {
                    // Goes through the property setter so that the notification and
                    // SelectedHardwareChange both run for the new first device.
                    SelectedHardwareDevice = hardwareDevices[0];
                }
            }
        }

        public HardwareDevice SelectedHardwareDevice
        {
            get { return selectedHardwareDevice; }
            set
            {
                selectedHardwareDevice = value;
                RaisePropertyChanged("SelectedHardwareDevice");
                // Runs after the change notification, so the override sees the new device already
                // stored.
                SelectedHardwareChange();
            }
        }

        /// <summary>
        /// Empty in the base class; derived view models override it to react to a device selection.
        /// </summary>
        protected virtual void SelectedHardwareChange()
        {

        }
        public IAxis AxisX
        {
            get { return axisX; }
            set
            {
                axisX = value;
                RaisePropertyChanged("AxisX");
            }
        }

        public IAxis AxisY
        {
            get { return axisY; }
            set
            {
                axisY = value;
                RaisePropertyChanged("AxisY");
            }
        }

        public IAxis AxisZ
        {
            get { return axisZ; }
            set
            {
                axisZ = value;
                RaisePropertyChanged("AxisZ");
            }
        }

        public IAxis AxisRotate
        {
            get { return axisRotate; }
            set
            {
                axisRotate = value;
                RaisePropertyChanged("AxisRotate");
            }
        }
        public UIControl.GetConvertValue ConvertFunX
        {
            get { return _convertFunX; }
            set
            {
                _convertFunX = value;
                RaisePropertyChanged("ConvertFunX");
            }
        }

        public UIControl.GetConvertValue ConvertFunY
        {
            get { return _convertFunY; }
            set
            {
                _convertFunY = value;
                RaisePropertyChanged("ConvertFunY");
            }
        }
       
    }
}
