/*
 * View model for the camera distortion-correction calibration screen. Construction loads the saved
 * DistortionCorrectionData for the parameter list and makes sure each device's camera has a data
 * item and a SensorPix entry. It then fetches one runnable task per calibration step from
 * TaskManager. When a hardware device is selected, SelectedHardwareChange builds a shared
 * TaskRunState from the axes, the camera and that camera's data item. Each command starts its step
 * asynchronously through BtnEnabled, passing that shared state, so a device must be selected
 * before most commands can run. The X and Y pixel-size steps are the exception: they use a
 * separate state built from the selected sensor.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalmeFen.ManagerService;
using ZalmeFen.Device;
using SemiconductorVisionAlgorithm.SemiCalib;
using ZalmeFen.Controls.SystemCalib.Tasks;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Controls.ControlCanvas;
using ZallavoControl.Controls;
using ZallavoControl.Language;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// Keeps one DistortionCorrectionDataItem per camera in uiData and one SensorPix per camera in
    /// sensors, both keyed by the camera wrapper Id.
    /// </summary>
    public class DistortionCorrectionCalibViewModel : SystemBaseViewModel
    {
        private IRunDelegate _motionPlat; //自动适配X方向水平
        private IRunDelegate _motionStartPosition; //设置起始点位置
        private IRunDelegate _motionMoveSp; //移动到起始点
        private IRunDelegate _autoGetRowCol; //自动获取行列值
        private IRunDelegate _distortionCorrectionCalib;
        private IRunDelegate _caculateXDet;
        private IRunDelegate _caculateYDet;
        private IRunDelegate _identifyCenter;//识别对中点
        /// <summary>
        /// Chooses which Id InitData stores as an item's CameraId, and whether a camera without a
        /// connected device is tolerated, in which case its pixel size stays 0.
        /// </summary>
        private bool _useCameraExtendId = false;
        /// <summary>
        /// Filled once per distinct camera wrapper Id by InitData and searched by Id in
        /// SelectedHardwareChange.
        /// </summary>
        private List<SensorPix> sensors = new List<SensorPix>();
        private SensorPix selectedSensor;
        private DistortionCorrectionData uiData;
        /// <summary>
        /// Null until SelectedHardwareChange first runs; the start methods write Regions into it,
        /// so they need a selected device first.
        /// </summary>
        private TaskRunState<DistortionCorrectionDataItem> taskState;
        private DistortionCorrectionDataItem selectedSingleUIData = null;

        public DistortionCorrectionCalibViewModel(List<HardwareDevice> p_devices, IParamList plist, bool useCameraExtendId)
            : base(plist)
        {
            _useCameraExtendId = useCameraExtendId;
            InitConstruct(p_devices, plist);
        }

        public DistortionCorrectionCalibViewModel(List<HardwareDevice> p_devices, IParamList plist) :
            base(plist)
        {
            InitConstruct(p_devices, plist);
        }

        /// <summary>
        /// Axes given here are defaults; SelectedHardwareChange replaces X, Y and Z with any
        /// non-null axes of the selected device. AxisRotate is assigned only here in this class and
        /// is passed into every task state.
        /// </summary>
        public DistortionCorrectionCalibViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist)
            : base(plist)
        {
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            InitConstruct(p_devices, plist);
        }

        private void InitConstruct(List<HardwareDevice> p_devices, IParamList plist)
        {
            // uiData has to be assigned before InitData runs, because InitData reads and fills the
            // uiData field rather than its p_uiData parameter.
            uiData = UIDataManager.Instance.GetUIData<DistortionCorrectionData>(plist);
            InitData(uiData, p_devices);
            // Each step's task is looked up by its type. The start methods below pair each field
            // with the command that runs it.
            _motionPlat = TaskManager.Instance.GetIntance(typeof(MotionAxisXFlatTask));
            _motionStartPosition = TaskManager.Instance.GetIntance(typeof(MotionSetStartPointTask));
            _motionMoveSp = TaskManager.Instance.GetIntance(typeof(MotionMoveStartPointTask));
            _distortionCorrectionCalib = TaskManager.Instance.GetIntance(typeof(DistortionCorrectionCalibTask));
            _autoGetRowCol = TaskManager.Instance.GetIntance(typeof(DistoritionAutoGetRowColTask));
            _caculateXDet = TaskManager.Instance.GetIntance(typeof(CameraXDetTask));
            _caculateYDet = TaskManager.Instance.GetIntance(typeof(CameraYDetTask));
            _identifyCenter = TaskManager.Instance.GetIntance(typeof(DistoritionCameraIdentifyAlignCenterTask));

            // The start methods hand this same collection to the task state, so the shapes it
            // holds at start time are what a task sees.
            Regions = new ObservableCollection<PrimShape>();
            HardwareDevices = p_devices;

        }

        private double currentPixX = 0;
        public double CurrentPixX
        {
            get { return currentPixX; }
            set
            {
                currentPixX = value;
                RaisePropertyChanged("CurrentPixX");
            }
        }

        private double currentPixY = 0;
        public double CurrentPixY
        {
            get { return currentPixY; }
            set
            {
                currentPixY = value;
                RaisePropertyChanged("CurrentPixY");
            }
        }

        /// <summary>
        /// Resolves everything keyed by the selected camera's Id: its data item, its SensorPix and
        /// a fresh task state that carries the current axes.
        /// </summary>
        protected override void SelectedHardwareChange()
        {
            string id = selectedHardwareDevice.Camera.Id;
            SelectedSingleUIData = uiData.GetDistortionCorrectionUISingleData(selectedHardwareDevice.Camera.Id);
            // SingleOrDefault throws if two sensors share a serial number. InitData only adds a
            // serial that is not already present, which keeps this lookup valid.
            selectedSensor = sensors.SingleOrDefault(p => p.Serial_number == id);

            // A device's axes override the current ones only when set. A device without an axis
            // keeps whatever axis was used before.
            if (selectedHardwareDevice.AxisX != null) { AxisX = selectedHardwareDevice.AxisX; }
            if (selectedHardwareDevice.AxisY != null) { AxisY = selectedHardwareDevice.AxisY; }
            if (selectedHardwareDevice.AxisZ != null) { AxisZ = selectedHardwareDevice.AxisZ; }
            // A new state is built on every selection, so later Start calls carry the newly
            // selected camera and its data item.
            taskState = new TaskRunState<DistortionCorrectionDataItem>()
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate=AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = selectedSingleUIData,
            };
        }

        public DistortionCorrectionDataItem SelectedSingleUIData
        {
            get { return selectedSingleUIData; }
            set
            {
                selectedSingleUIData = value;
                RaisePropertyChanged("SelectedSingleUIData");
            }
        }

        ObservableCollection<PrimShape> regions = null;
        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set
            {
                regions = value;
                RaisePropertyChanged("Regions");
            }
        }

        /// <summary>
        /// Runs at construction and again after ReadDataCmd. It only adds missing entries, so a
        /// second run keeps existing items and sensors and only refreshes CameraId. Example: two
        /// devices sharing wrapper Id "A" give one data item and one SensorPix.
        /// </summary>
        private void InitData(DistortionCorrectionData p_uiData, List<HardwareDevice> p_devices)
        {
            // In extend mode CameraId is the wrapper Id itself, and the other mode uses the
            // CameraPO ID. Both register a SensorPix with the camera's pixel size.
            if (_useCameraExtendId)
            {
                foreach (var d in p_devices)
                {
                    MwCameraExtend camExt = d.Camera;
                    CameraPO p = camExt.Camera?.ConnectId as CameraPO;
                    // An item already loaded from storage is reused and only its CameraId is
                    // rewritten. Its calibration values are left as they are.
                    DistortionCorrectionDataItem uidata = uiData.Datas.Find(w => w.Id == camExt.Id);
                    if (uidata != null)
                    {
                        uidata.CameraId = camExt.Id;
                    }
                    else
                    {
                        uidata = new DistortionCorrectionDataItem();
                        uidata.Id = camExt.Id;
                        uidata.Name = camExt.Name;
                        uidata.CameraId = camExt.Id;
                        uiData.Datas.Add(uidata);
                    }

                    // Pixel size stays 0 by 0 when the wrapper has no camera attached, so the
                    // sensor is still registered.
                    int pix_x = 0;
                    int pix_y = 0;
                    if (camExt.Camera != null)
                    {
                        CameraPO camera = camExt.Camera.ConnectId as CameraPO;
                        pix_x = camera.PixWidth;
                        pix_y = camera.PixHeight;
                    }
                    // This check is what keeps the SingleOrDefault lookup in
                    // SelectedHardwareChange from finding two sensors with the same Id.
                    if (!sensors.Exists(w => w.Serial_number == camExt.Id))
                    {

                        SensorPix sp = new SensorPix()
                        {
                            Serial_number = camExt.Id,
                            Moudel_id = 0,
                            Width = pix_x,
                            Height = pix_y,
                            Xdir = -1,
                            Ydir = -1,
                        };
                        sensors.Add(sp);
                    }
                }
            }
            else
            {
                // This branch reads ConnectId from camExt.Camera without a null check, so each
                // device is expected to have a connected camera.
                foreach (var d in p_devices)
                {
                    MwCameraExtend camExt = d.Camera;
                    CameraPO p = camExt.Camera.ConnectId as CameraPO;
                    DistortionCorrectionDataItem uidata = uiData.Datas.Find(w => w.Id == camExt.Id);
                    if (uidata != null)
                    {
                        uidata.CameraId = p.ID;
                    }
                    else
                    {
                        uidata = new DistortionCorrectionDataItem();
                        uidata.Id = camExt.Id;
                        uidata.Name = camExt.Name;
                        uidata.CameraId = p.ID;
                        uiData.Datas.Add(uidata);
                    }
                    if (!sensors.Exists(w => w.Serial_number == camExt.Id))
                    {
                        sensors.Add(new SensorPix() { Serial_number = camExt.Id, Moudel_id = 0, Width = p.PixWidth, Height = p.PixHeight, Xdir = -1, Ydir = -1 });
                    }
                }
            }

        }

        /// <summary>
        /// Each start method follows the same pattern: refresh Regions on the shared state, then
        /// start the task asynchronously inside BtnEnabled.
        /// </summary>
        public void startAdjustXDirFlatTask()
        {
            this.taskState.Regions = regions;
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_motionPlat, taskState);
                     });
        }

        public void startSetStartPointTask()
        {
            this.taskState.Regions = regions;
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_motionStartPosition, taskState);
                     }, "BtnEnable");
        }

        public void startMoveToStartPointTask()
        {
            this.taskState.Regions = regions;
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_motionMoveSp, taskState);
                     }, "BtnEnable");
        }

        public void autoGetRowColTask()
        {
            this.taskState.Regions = regions;
            base.BtnEnabled(
                    () =>
                    {
                        return TaskManager.Instance.AsyncStart(_autoGetRowCol, taskState);
                    }, "BtnEnable");
        }

        /// <summary>
        /// CurrentPixX and CurrentPixY are copied into the state only here. Changing them after the
        /// calibration has started does not reach the task already given this state.
        /// </summary>
        public void startCalibTask()
        {
            this.taskState.PixX = CurrentPixX;
            this.taskState.PixY = CurrentPixY;
            this.taskState.Regions = regions;        
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_distortionCorrectionCalib, taskState);
                     }, "BtnEnable");
        }

        /// <summary>
        /// Only the main calibration task is cancelled. The motion, row/column, pixel-size and
        /// center tasks have no cancel path here.
        /// </summary>
        public void CancelCurrentTask()
        {
            _distortionCorrectionCalib.Cancel();
        }

        /// <summary>
        /// 启动测X方向1mm和过中心点角度
        /// </summary>
        public void StartCameraXCaliTask()
        {
            // Uses its own state built from the item's CameraId, the selected sensor and the
            // regions, not the shared taskState. Both the data item and the sensor therefore
            // depend on a device having been selected.
            var cameraParaState = GetCameraParaTaskState(SelectedSingleUIData.CameraId, selectedSensor, regions);
            // The angle is reset to 0 before each X or Y pixel measurement so the new run does not
            // start from an earlier angle.
            selectedSensor.Deg = 0;
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_caculateXDet, cameraParaState);
                     });
        }
        /// <summary>
        /// Mirrors StartCameraXCaliTask for the Y direction, including the reset of the sensor
        /// angle to 0.
        /// </summary>
        public void StartCameraYCaliTask()
        {
            var cameraParaState = GetCameraParaTaskState(SelectedSingleUIData.CameraId, selectedSensor, regions);
            selectedSensor.Deg = 0;
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_caculateYDet, cameraParaState);
                     });
        }
        /// <summary>
        /// 启动识别对中点
        /// </summary>
        public void StartIdentifyAlignCenterTask()
        {
            this.taskState.Regions = regions;
            
            base.BtnEnabled(
                     () =>
                     {
                         return TaskManager.Instance.AsyncStart(_identifyCenter, taskState);
                     });
        }

        #region CMD命令

        /// <summary>
        /// Each getter returns a new DelegateCommand wrapping the start method, gated by IsEnabled.
        /// </summary>
        public ICommand CalibPixelXCmd
        {
            get { return new DelegateCommand(() => { this.StartCameraXCaliTask(); }, IsEnabled); }
        }
        public ICommand CalibPixelYCmd
        {
            get { return new DelegateCommand(() => { this.StartCameraYCaliTask(); }, IsEnabled); }
        }
        public ICommand IdentifyAlignCenterCmd
        {
            get { return new DelegateCommand(() => { this.StartIdentifyAlignCenterTask(); }, IsEnabled); }
        }



        public ICommand AdjustXDirFlatCmd
        {
            get { return new DelegateCommand(() => { this.startAdjustXDirFlatTask(); }, IsEnabled); }
        }

        public ICommand SetStartPointCmd
        {
            get { return new DelegateCommand(() => { this.startSetStartPointTask(); }, IsEnabled); }
        }

        public ICommand MoveToStartPointCmd
        {
            get { return new DelegateCommand(() => { this.startMoveToStartPointTask(); }, IsEnabled); }
        }

        public ICommand AutoGetRowColCmd
        {
            get { return new DelegateCommand(() => { this.autoGetRowColTask(); }, IsEnabled); }
        }

        public ICommand StartCalibCmd
        {
            get { return new DelegateCommand(() => { this.startCalibTask(); }, IsEnabled); }
        }

        /// <summary>
        /// Built without the IsEnabled predicate that the other commands pass, so it is not gated
        /// by it.
        /// </summary>
        public ICommand StopCalibCmd
        {
            get { return new DelegateCommand(() => { this.CancelCurrentTask(); }); }
        }

        /// <summary>
        /// Clears the selected camera's result in memory only. Nothing is written until SaveDataCmd
        /// runs. IsCalib is set to true and IsVerify to false, the nullable values go back to null
        /// and the start coordinates go back to 0.
        /// </summary>
        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    SelectedSingleUIData.XDirSpace = null;
                    SelectedSingleUIData.XDeg = null;
                    SelectedSingleUIData.RotateDeg = null;
                    SelectedSingleUIData.StartAxisX = null;
                    SelectedSingleUIData.StartAxisY = null;
                    SelectedSingleUIData.StartRealX = 0;
                    SelectedSingleUIData.StartRealY = 0;
                    SelectedSingleUIData.Rows = null;
                    SelectedSingleUIData.Columns = null;
                    SelectedSingleUIData.IsCalib = true;
                    SelectedSingleUIData.IsVerify = false;
                    SelectedSingleUIData.XPositiveDir = false;
                    SelectedSingleUIData.YPositiveDir = false;
                    SelectedSingleUIData.XYChange = false;
                    SelectedSingleUIData.Rms = null;
                });
            }
        }

        /// <summary>
        /// Reloads from storage and then re-runs InitData against the current devices, so each
        /// device has an item again and CameraId is refreshed.
        /// </summary>
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    uiData.Read();
                    // An empty or missing list is reported, and the current selection and task
                    // state stay unchanged.
                    if (uiData.Datas == null || uiData.Datas.Count == 0)
                    {
                        ZallavoControl.Controls.MessageBox.Show("没有数据", "", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                    }
                    else
                    {
                        // InitData adds back a blank item for a camera that the file does not
                        // hold, so the lookup always finds one.
                        InitData(uiData, HardwareDevices);
                        SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == selectedHardwareDevice.Camera.Id);
                        // After a read the selected item can be a different object, so the shared
                        // state is pointed at it. Otherwise tasks would keep writing into the item
                        // from before the read.
                        taskState.Extend = SelectedSingleUIData;
                        if (SelectedSingleUIData.isDataNull()) { ZallavoControl.Controls.MessageBox.Show("没有数据", "", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None); }
                    }
                });
            }
        }

        /// <summary>
        /// Writes only after the user confirms with OK. Cancel leaves storage untouched.
        /// </summary>
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (ZallavoControl.Controls.MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.None) == MessageBoxResult.OK)
                    {
                        // Set before Write so that the stored data is marked as manually created.
                        uiData.IsManualCreated = true;
                        uiData.Write();
                    }
                });
            }
        }

        #endregion

    }





}
