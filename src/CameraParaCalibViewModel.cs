/*
 * View model for the camera parameter calibration page. While it is built, it takes the shared
 * calibration data for its parameter list and one handle for each of four calibration tasks
 * (angle, X pixel size, Y pixel size, align centre), then adds one data record and one
 * sensor-resolution object for every hardware device. When the selected device switches,
 * SelectedHardwareChange finds that camera's record and sensor by its key and builds the shared
 * task state and template folder. A device has to be selected before MakeTemplate or any task
 * command, because taskState and _templatePath are only set there. The commands create a match
 * template, start the tasks with that shared state, and clear, reload or save the results.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.PatternTemplate.ViewModel;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MessageBox = ZallavoControl.Controls.MessageBox;
using SemiconductorVision = SemiconductorVisionAlgorithm;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// 相机参数标定vieModel
    /// </summary>
    public class CameraParaCalibViewModel : SystemBaseViewModel
    {
        #region 数据源

        /// <summary>
        /// 相机参数数据源
        /// </summary>
        private CameraParamData uiData;

        /// <summary>
        /// 图像分辨率
        /// </summary>
        private SemiconductorVision.SemiCalib.SensorPix selectedSensor;

        /// <summary>
        /// 标定辅助算法
        /// </summary>
        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;

        /// <summary>
        /// 求取角度任务
        /// </summary>
        private IRunDelegate _caculateAngle;

        /// <summary>
        /// x像素当量
        /// </summary>
        private IRunDelegate _caculateXDet;

        /// <summary>
        /// y像素当量
        /// </summary>
        private IRunDelegate _caculateYDet;

        /// <summary>
        /// 标定中心任务
        /// </summary>
        private IRunDelegate _identifyCenter;

        /// <summary>
        /// 图像分辨列表
        /// </summary>
        private List<SemiconductorVision.SemiCalib.SensorPix> sensors = new List<SemiconductorVision.SemiCalib.SensorPix>();

        /// <summary>
        /// 任务状态
        /// </summary>
        private TaskRunState<CameraParaObj> taskState;

        /// <summary>
        /// 模板路径
        /// </summary>
        private string _templatePath;

        #endregion

        #region 构造

        /// <summary>
        /// 是否使用相机扩展Id
        /// </summary>
        private bool _useCameraExtendId = false;
        /// <summary>
        ///  使用相机扩展Id模式
        /// </summary>
        /// <param name="p_devices"></param>
        /// <param name="plist"></param>
        /// <param name="useCameraExtendId"></param>
        public CameraParaCalibViewModel(List<HardwareDevice> p_devices, IParamList plist, bool useCameraExtendId) : base(plist)
        {
            // The flag is stored before InitConstruct runs, because InitData reads it to decide
            // whether records and sensors are keyed by the wrapper Id or by the camera connection
            // ID.
            _useCameraExtendId = useCameraExtendId;
            InitConstruct(p_devices, plist);
        }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="p_devices"></param>
        /// <param name="plist"></param>
        public CameraParaCalibViewModel(List<HardwareDevice> p_devices, IParamList plist) : base(plist)
        {
            // Leaves _useCameraExtendId false, so records and sensors are keyed by the CameraPO
            // connection ID.
            InitConstruct(p_devices, plist);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="p_devices"></param>
        /// <param name="p_axisX"></param>
        /// <param name="p_axisY"></param>
        /// <param name="p_axisZ"></param>
        /// <param name="p_axisRotate"></param>
        /// <param name="plist"></param>
        public CameraParaCalibViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // These axes are set before initialisation. SelectedHardwareChange later replaces X, Y
            // and Z only where the selected device has its own axis, and never replaces
            // AxisRotate.
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            InitConstruct(p_devices, plist);
        }
        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="p_devices"></param>
        /// <param name="plist"></param>
        private void InitConstruct(List<HardwareDevice> p_devices, IParamList plist)
        {
            //数据源
            uiData = UIDataManager.Instance.GetUIData<CameraParamData>(_plist);
            //求取角度任务句柄
            _caculateAngle = TaskManager.Instance.GetIntance(typeof(CameraAngleTask));
            //求取X方向像素当量
            _caculateXDet = TaskManager.Instance.GetIntance(typeof(CameraXDetTask));
            //求取Y方向像素当量
            _caculateYDet = TaskManager.Instance.GetIntance(typeof(CameraYDetTask));
            //标定中心任务
            _identifyCenter = TaskManager.Instance.GetIntance(typeof(CameraIdentifyAlignCenterTask));
            //定义ROI
            Regions = new ObservableCollection<PrimShape>();
            //初始化数据
            InitData(uiData, p_devices);
            // InitData already received the list directly. It is stored here so that ReadDataCmd
            // can pass it to InitData again after a reload.
            HardwareDevices = p_devices;
        }

        #endregion

        #region 绑定对象
        /// <summary>
        /// 表头
        /// </summary>
        private string _header = "相机参数标定";
        public string Header
        {
            set
            {
                _header = value;
                this.RaisePropertyChanged("Header");
            }
            get
            {
                return _header;
            }
        }
        /// <summary>
        /// 绑定划定ROI
        /// </summary>
        private ObservableCollection<PrimShape> regions = null;
        /// <summary>
        /// 切换选中的硬件设备，同步更新，数据
        /// </summary>
        protected override void SelectedHardwareChange()
        {
            // The connection ID is read first; a wrapper without a camera gives null there and
            // is keyed by its extended Id only.
            var id = ((selectedHardwareDevice.Camera.Camera?.ConnectId as CameraPO))?.ID;
            // The same key choice as in InitData, so the lookups below find the records and
            // sensors that InitData created.
            if (_useCameraExtendId)
            {
                id = selectedHardwareDevice.Camera.Id;
            }
            // A device without an axis keeps the axis currently held, which comes from the
            // constructor or an earlier selection.
            if (selectedHardwareDevice.AxisX != null) AxisX = selectedHardwareDevice.AxisX;
            if (selectedHardwareDevice.AxisY != null) AxisY = selectedHardwareDevice.AxisY;
            if (selectedHardwareDevice.AxisZ != null) AxisZ = selectedHardwareDevice.AxisZ;
            // SingleOrDefault gives null when no record has this key and throws when two records
            // share it. InitData never adds a second record for a key that is already present.
            SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == id);
            // Sensors are matched by Serial_number, which InitData fills with the same key as the
            // record Id.
            selectedSensor = sensors.SingleOrDefault(p => p.Serial_number == id);
            //task状态
            taskState = new TaskRunState<CameraParaObj>()
            {
                AxisX = this.AxisX,
                AxisY = this.AxisY,
                AxisZ = this.AxisZ,
                AxisRotate = this.AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new CameraParaObj() { Parameter = SelectedSingleUIData, SensorPix = selectedSensor },
            };
            // The folder is always named after the wrapper Id, whichever key mode is used, e.g.
            // <base>\CalibData\Template\<Id>.
            _templatePath = Path.Combine(CalibDataDir, "Template", selectedHardwareDevice.Camera.Id);
        }
        /// <summary>
        /// 绑定选中项
        /// </summary>
        private CameraParamDataItem selectedSingleUIData;
        /// <summary>
        /// taskState.Extend.Parameter holds its own reference to the record. Setting this property
        /// does not update it, which is why ReadDataCmd updates both.
        /// </summary>
        public CameraParamDataItem SelectedSingleUIData
        {
            set
            {
                selectedSingleUIData = value;
                this.RaisePropertyChanged("SelectedSingleUIData");
            }
            get
            {
                return selectedSingleUIData;
            }
        }
        /// <summary>
        /// 绑定ROI
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<PrimShape> Regions
        {
            set
            {
                regions = value;
                this.RaisePropertyChanged("Regions");
            }
            get
            {
                return regions;
            }
        }
        /// <summary>
        /// 模板点击时
        /// </summary>
        public void TempalteModeChecked()
        {
            // Marks the selected record for template-based calibration, and CircleModeChecked
            // clears the flag again. A record must be selected, or this line dereferences null.
            SelectedSingleUIData.IsPruductCalib = true;
        }
        /// <summary>
        /// 原点坐标圆心点击时
        /// </summary>
        public void CircleModeChecked()
        {
            SelectedSingleUIData.IsPruductCalib = false;
        }



        #endregion

        #region 方法

        /// <summary>
        /// 初始化数据，通过硬件设备，来初始化，包括创建分辨率对象
        /// </summary>
        public void InitData(CameraParamData p_uiData, List<HardwareDevice> p_devices)
        {
            // Each device yields one record and at most one sensor, keyed as in
            // SelectedHardwareChange. The method is run again after a reload, so it only fills in
            // what is missing.
            foreach (var hardWare in p_devices)
            {
                var mwCameraExtend = hardWare.Camera;
                var cameraId = (mwCameraExtend.Camera?.ConnectId as CameraPO)?.ID;
                if (_useCameraExtendId)
                {
                    cameraId = mwCameraExtend.Id;
                }
                //硬件产生数据
                CameraParamDataItem data = new CameraParamDataItem();
                data.Id = cameraId;
                data.Name = mwCameraExtend.Name;
                // A wrapper without a camera keeps the image size at 0.
                if (mwCameraExtend.Camera != null)
                {
                    // Image width and height come from the camera's connection object and are
                    // copied to the record. The sensor created below takes them from the record.
                    var po = mwCameraExtend.Camera.ConnectId as CameraPO;
                    data.CameraWidth = po.PixWidth;
                    data.CameraHeight = po.PixHeight;
                }
                //产生分辨率对象
                if (!sensors.Exists(w => w.Serial_number == data.Id))
                {
                    var sensor = new SemiconductorVision.SemiCalib.SensorPix();
                    sensor.Serial_number = data.Id;
                    sensor.Moudel_id = 0;
                    sensor.Width = data.CameraWidth;
                    sensor.Height = data.CameraHeight;
                    //默认方向
                    sensor.Xdir = -1;
                    sensor.Ydir = -1;
                    sensors.Add(sensor);
                }

                // A record already present, for example one loaded by Read, keeps its calibrated
                // values. Only unknown cameras get a new record holding just the Id, the name and
                // the image size.
                if (uiData.Datas.Exists(w => w.Id == cameraId))
                {
                    //已经存在数据
                }
                else
                    uiData.Datas.Add(data);
            }
        }

        /// <summary>
        /// 创建模板
        /// </summary>
        public void MakeTemplate()
        {
            try
            {
                // Uses the per-camera folder set by SelectedHardwareChange and creates it on first
                // use.
                if (!Directory.Exists(_templatePath))
                {
                    Directory.CreateDirectory(_templatePath);
                }
                // The service receives a list of one device, so index 0 below refers to that
                // device.
                var hardDevices = new List<HardwareDevice>() { SelectedHardwareDevice };//只需要给这个设备作模板即可
                var service = new MatchTemplateService(hardDevices, AxisX, AxisY, AxisZ, AxisRotate);

                //检测页面
                service.CameraModel.IsShowFoldDialog = false;
                service.CameraModel.TemplatePath = _templatePath;
                service.SelectCameraIndex = 0;//表明选择当前相机
                service.SelectItem = SelectedHardwareDevice;

                var model = service.CameraModel.CreateTemplateViewModel;
                // A start of -5 with an extent of 10 searches rotations from -5 to +5 in the
                // model's angle units. The other settings are left on automatic.
                model.AngleStart1 = -5;
                model.AngleExtent1 = 10;
                model.IsAngleStep1Auto = true;
                model.Optimization = "auto";
                model.Metric = "ignore_global_polarity";
                model.IsPyramidAuto = true;
                model.Contrast = "auto";
                model.IsMinContrastAuto = true;

                // The page's ROI collection is handed over by reference, so shapes drawn here show
                // in the template view.
                service.CameraModel.CameraShowViewModel.Regions = Regions;
                if (Regions.Count > 0)
                {
                    // A copy of the current ROIs is registered as circle shapes, and only when at
                    // least one ROI exists.
                    service.CameraModel.CameraShowViewModel.TypeShapes.Add(ToolType.Circle, new List<PrimShape>(Regions));
                }
                //执行同步
                var result = service.CameraModel.CreateTemplateSync();
                if (!result) return;
            }
            catch (Exception e)
            {
                // Any exception from the folder creation or the template service is shown in an
                // error box and not rethrown.
                MessageBox.Show(e.Message.ToString(), "", " ", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
        }
        /// <summary>
        /// 启动计算角度任务，异步修改数据
        /// </summary>
        public void StartCalculateDegTask()
        {
            // The latest ROIs and template path are copied into the shared task state just before
            // the run, so a task sees the regions drawn since the device was selected.
            taskState.Regions = regions;
            taskState.Extend.Parameter.TempaltePath = _templatePath;
            // The task is passed to BtnEnabled as a factory, so TaskManager starts it inside that
            // call and not here.
            BtnEnabled(new Func<Task>(() =>
            {
                return TaskManager.Instance.AsyncStart(_caculateAngle, taskState);
            }), null);
        }
        /// <summary>
        /// 启动X相机标定任务,异步修改数据
        /// </summary>
        public void StartCameraXCaliTask()
        {
            // Same preparation as the angle task. All four tasks share one taskState, so they see
            // the same record and sensor.
            taskState.Regions = regions;
            taskState.Extend.Parameter.TempaltePath = _templatePath;
            BtnEnabled(new Func<Task>(() =>
            {
                return TaskManager.Instance.AsyncStart(_caculateXDet, taskState);
            }), null);
        }
        /// <summary>
        /// 启动Y相机标定任务,异步修改数据
        /// </summary>
        public void StartCameraYCaliTask()
        {
            // Same shared-state preparation, followed by the Y pixel-size task.
            taskState.Regions = regions;
            taskState.Extend.Parameter.TempaltePath = _templatePath;
            BtnEnabled(new Func<Task>(() =>
            {
                return TaskManager.Instance.AsyncStart(_caculateYDet, taskState);
            }), null);
        }

        /// <summary>
        /// 启动标定中心任务,异步修改数据
        /// </summary>
        public void StartIdentifyAlignCenterTask()
        {
            // Same shared-state preparation, followed by the align-centre task.
            taskState.Regions = regions;
            taskState.Extend.Parameter.TempaltePath = _templatePath;
            BtnEnabled(new Func<Task>(() =>
            {
                return TaskManager.Instance.AsyncStart(_identifyCenter, taskState);
            }), null);
        }

        #endregion

        #region 命令
        /// <summary>
        /// 创建模板命令
        /// </summary>
        /// <returns></returns>
        public ICommand CreateTempCmd
        {
            get
            {
                // Every read of the property builds a new command, with IsEnabled as its
                // can-execute condition.
                return new DelegateCommand(() =>
                {
                    MakeTemplate();
                }, IsEnabled);
            }
        }

        /// <summary>
        /// UI窗体加载相关命令数据
        /// </summary>
        /// <returns></returns>
        public ICommand WindowLoadCmd
        {
            get
            {
                // The action is empty, so binding window load to it does nothing.
                return new DelegateCommand(() =>
                {

                });
            }
        }

        /// <summary>
        /// 启动计算角度任务,异步修改数据
        /// </summary>
        public ICommand CalibDegCmd
        {
            get
            {
                // Runs the angle task; it is blocked while IsEnabled is false.
                return new DelegateCommand(() =>
                {
                    StartCalculateDegTask();
                }, IsEnabled);
            }
        }

        /// <summary>
        /// 启动X相机标定任务,异步修改数据
        /// </summary>
        public ICommand CalibPixelXCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    StartCameraXCaliTask();
                }, IsEnabled);
            }
        }

        /// <summary>
        /// 启动Y相机标定任务,异步修改数据
        /// </summary>
        public ICommand CalibPixelYCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    StartCameraYCaliTask();
                }, IsEnabled);
            }
        }

        /// <summary>
        /// 标定中心
        /// </summary>
        public ICommand IdentifyAlignCenterCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    StartIdentifyAlignCenterTask();
                }, IsEnabled);
            }
        }

        /// <summary>
        /// 清空数据命令
        /// </summary>
        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Clears six result fields of the selected record in memory only. The file is
                    // changed only when SaveDataCmd writes it.
                    SelectedSingleUIData.XDegSpace = null;
                    SelectedSingleUIData.XDeg = null;
                    SelectedSingleUIData.XDirSpace = null;
                    SelectedSingleUIData.YDirSpace = null;
                    SelectedSingleUIData.PixelX = null;
                    SelectedSingleUIData.PixelY = null;
                });
            }
        }

        /// <summary>
        /// 读取数据命令
        /// </summary>
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Read reloads every record from storage. If nothing comes back, the user is
                    // told and the selection stays as it was.
                    uiData.Read();
                    if (uiData.Datas == null || uiData.Datas.Count() == 0)
                    {
                        MessageBox.Show(LangGet.GetMessage("CameraParaCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                    }
                    else
                    {
                        // The key is the one SelectedHardwareChange uses; InitData adds back a
                        // blank record for a camera that the file does not hold.
                        var id = _useCameraExtendId ? selectedHardwareDevice.Camera.Id : (selectedHardwareDevice.Camera.Camera.ConnectId as CameraPO).ID;
                        InitData(uiData, HardwareDevices);
                        // The selection is looked up again, and taskState is pointed at the same
                        // record so the next task writes into the reloaded data.
                        SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == id);
                        taskState.Extend.Parameter = SelectedSingleUIData;
                        // The record was found, but the check reports that it holds no calibration
                        // values, so the same message is shown.
                        if (SelectedSingleUIData.isDataNull())
                        {
                            MessageBox.Show(LangGet.GetMessage("CameraParaCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Calibration files live under the application's base folder. _templatePath builds its
        /// per-camera template folders from this path.
        /// </summary>
        public static string CalibDataDir { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalibData");

        /// <summary>
        /// 保存数据命令
        /// </summary>
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Nothing is written unless the user confirms with OK.
                    if (MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.None) == MessageBoxResult.OK)
                    {
                        // The flag is set before Write, so the saved data carries it.
                        uiData.IsManualCreated = true;
                        uiData.Write();
                        // The write has already happened at this point, so an empty record is
                        // still saved and the user is only warned.
                        if (SelectedSingleUIData.isDataNull())
                        {
                            MessageBox.Show(LangGet.GetMessage("CameraParaCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                        }
                        else
                        {
                            // Fetches the sensor for this record Id and module 0 from the
                            // calibration manager. It replaces selectedSensor, but
                            // taskState.Extend.SensorPix keeps the sensor set at selection.
                            selectedSensor = SemiconductorVision.SemiCalib.CalibManager.Get_Calib_Object(SelectedSingleUIData.Id, 0) as SemiconductorVision.SemiCalib.SensorPix;
                            ZalsaLiaHelper.Instance.SaveSensor(selectedSensor);
                        }
                    }
                });
            }
        }
        #endregion
    }
}
