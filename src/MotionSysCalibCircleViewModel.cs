/*
 * Backs a motion-system calibration view for a circular calibration board. It keeps one
 * MotionSysDataItem per camera in a shared MotionSysData, shows the item for the selected device,
 * and starts four tasks taken from TaskManager: X-direction flattening, setting the start point,
 * moving to it, and the circle calibration. Construction loads the data and the tasks.
 * SelectedHardwareChange then picks the item and axes for the chosen device and builds the
 * TaskRunState that every task receives, so it has to run before any start command. Before each
 * start the current Regions go into that state; calibration also copies the pixel offsets and
 * passes the grid points built by GetCalibPoints.
 */
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System;
using ZalmeFen.Device;

namespace ZalmeFen.Controls.SystemCalib
{
    public class MotionSysCalibCircleViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// Holds one item per camera; InitData fills it and Read, Write and the selection all work
        /// on this same instance.
        /// </summary>
        private MotionSysData uiData;
        /// <summary>
        /// Shared state handed to every task; it is only assigned in SelectedHardwareChange, and
        /// each start method writes into it before starting.
        /// </summary>
        private TaskRunState<MotionSysDataItem> taskState;
        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;
        /// <summary>
        /// Chooses how InitData matches stored items to cameras; only the first constructor can set
        /// it to true.
        /// </summary>
        private bool _useCameraExtendId = false;

        //运行调度
        IRunDelegate _motionPlat;
        /// <summary>
        /// Each of these four task instances is run by one start command; StopCalibCmd cancels only
        /// _motionCalib.
        /// </summary>
        IRunDelegate _motionStartPosition;
        IRunDelegate _motionMoveSp;
        IRunDelegate _motionCalib;

        /// <summary>
        /// 参数
        /// </summary>
        private MotionMoveParameter axisParameter;

        /// <summary>
        /// 像素坐标系（XOffset）
        /// </summary>
        private double currentPixX = 0;

        /// <summary>
        /// 像素坐标系（YOffset）
        /// </summary>
        private double currentPixY = 0;
        /// <summary>
        /// Read into taskState.PixX when calibration starts; later edits are not seen by a task
        /// already running.
        /// </summary>
        public double CurrentPixX
        {
            get { return currentPixX; }
            set { currentPixX = value; RaisePropertyChanged("CurrentPixX"); }
        }

        public double CurrentPixY
        {
            get { return currentPixY; }
            set { currentPixY = value; RaisePropertyChanged("CurrentPixY"); }
        }

        private string _header = "运动系标定";
        public string Header
        {
            get { return _header; }
            set { _header = value; RaisePropertyChanged("Header"); }
        }

        /// <summary>
        /// 重写切换硬件设备
        /// </summary>
        protected override void SelectedHardwareChange()
        {

            // The item is fetched by the selected camera's Id, which InitData used as the item Id
            // for each device's camera.
            SelectedSingleUIData = uiData.GetMotionSysUISingleData(selectedHardwareDevice.Camera.Id);

            // An axis is replaced only when the new device has one; otherwise the axis from the
            // previous device or from the constructor stays.
            if (selectedHardwareDevice.AxisX != null)
                this.AxisX = selectedHardwareDevice.AxisX;
            if (selectedHardwareDevice.AxisY != null)
                this.AxisY = selectedHardwareDevice.AxisY;

            //如果存在Z轴
            if (selectedHardwareDevice.AxisZ != null)
                this.AxisZ = selectedHardwareDevice.AxisZ;

            if ((this.AxisZ != null))
            {
                // The move parameter whose AxisNum equals the Z axis index becomes PItem; with no
                // match, PItem keeps its earlier value.
                var param = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == this.AxisZ.AxisIndex);
                if ((param != null))
                    SelectedSingleUIData.PItem = param;
            }

            // A fresh state is built on each hardware change, so Regions and pixel values from
            // earlier runs are not carried over. AxisRotate is whatever the constructor set, since
            // this method never changes it.
            taskState = new TaskRunState<MotionSysDataItem>
                            {
                                AxisX = AxisX,
                                AxisY = AxisY,
                                AxisZ = AxisZ,
                                AxisRotate = AxisRotate,
                                CameraWrapper = selectedHardwareDevice.Camera,
                                Extend = selectedSingleUIData
                            };
        }

        /// <summary>
        /// 选中的单个数据模块
        /// </summary>
        private MotionSysDataItem selectedSingleUIData;
        public MotionSysDataItem SelectedSingleUIData
        {
            get { return selectedSingleUIData; }
            set { selectedSingleUIData = value; RaisePropertyChanged("SelectedSingleUIData"); }
        }

        ObservableCollection<PrimShape> regions = null;
        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set { regions = value; RaisePropertyChanged("Regions"); }
        }

        /// <summary>
        /// 構造函數
        /// </summary>
        public MotionSysCalibCircleViewModel(List<HardwareDevice> p_devices, IParamList plist, bool useCameraExtendId) : base(plist)
        {
            // Set before InitConstruct because InitData reads it to choose the matching mode.
            _useCameraExtendId = useCameraExtendId;
            if (p_devices != null && p_devices.Count > 0)
            {

                // Axes come from the first device only; with a null or empty list they stay unset
                // here.
                this.AxisX = p_devices[0].AxisX;
                this.AxisY = p_devices[0].AxisY;
                this.AxisZ = p_devices[0].AxisZ;
                this.AxisRotate = p_devices[0].AxisTh;
            }
            InitConstruct(p_devices, plist);
        }

        /// <summary>
        /// Same as the previous constructor but leaves _useCameraExtendId false, so InitData uses
        /// the extension-id-only matching.
        /// </summary>
        public MotionSysCalibCircleViewModel(List<HardwareDevice> p_devices, IParamList plist) : base(plist)
        {
            if (p_devices != null && p_devices.Count > 0)
            {

                this.AxisX = p_devices[0].AxisX;
                this.AxisY = p_devices[0].AxisY;
                this.AxisZ = p_devices[0].AxisZ;
                this.AxisRotate = p_devices[0].AxisTh;
            }
            InitConstruct(p_devices, plist);
        }

        /// <summary>
        /// Axes are taken from the arguments instead of the first device, so they can differ from
        /// every device in the list.
        /// </summary>
        public MotionSysCalibCircleViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            this.AxisX = p_axisX;
            this.AxisY = p_axisY;
            this.AxisZ = p_axisZ;
            this.AxisRotate = p_axisRotate;

            InitConstruct(p_devices, plist);
        }

        private void InitConstruct(List<HardwareDevice> p_devices, IParamList plist)
        {
            // uiData is fetched from UIDataManager with the base class's parameter list and must
            // exist before InitData adds or updates items in it.
            this.uiData = UIDataManager.Instance.GetUIData<MotionSysData>(_plist);
            this.axisParameter = plist.GetParameter<MotionMoveParameter>();

            InitData(uiData, p_devices);

            // The task instances are looked up by type once per view model and reused for every
            // run.
            _motionPlat = TaskManager.Instance.GetIntance(typeof(MotionAxisXFlatTask));
            _motionStartPosition = TaskManager.Instance.GetIntance(typeof(MotionSetStartPointTask));
            _motionMoveSp = TaskManager.Instance.GetIntance(typeof(MotionMoveStartPointTask));
            _motionCalib = TaskManager.Instance.GetIntance(typeof(MotionCalibCircleTask));

            this.Regions = new ObservableCollection<PrimShape>();

            // Assigned last, after uiData already holds an item for each device's camera.
            this.HardwareDevices = p_devices;
        }

        private void InitData(MotionSysData p_uiData, List<HardwareDevice> p_devices)
        {
            // In this mode an existing item is matched by the extension id or the driver's CameraPO
            // ID, and its Id and CameraId are set to the extension id. In the other mode, items are
            // matched by extension id and CameraId takes the CameraPO ID. New items always use the
            // extension id as Id. A camera whose ConnectId is not a CameraPO gives null and throws
            // when its ID is read.
            if(_useCameraExtendId)
            {
                foreach (var item in p_devices)
                {
                    var cameraExtend = item.Camera;
                    var cameraPo = cameraExtend.Camera.ConnectId as ZalmeFen.Device.Drivers.CameraPO;
                    var motion = uiData.Datas.Find(w => w.Id == cameraExtend.Id || w.Id == cameraPo.ID);
                    if (motion != null) { motion.Id = cameraExtend.Id; motion.CameraId = cameraExtend.Id; }
                    else
                    {
                        MotionSysDataItem syd = new MotionSysDataItem();
                        syd.Id = cameraExtend.Id;
                        syd.Name = cameraExtend.Name;
                        syd.CameraId = cameraExtend.Id;
                        uiData.Datas.Add(syd);
                    }
                }
            }else
            {
                foreach (var item in p_devices)
                {
                    var cameraExtend = item.Camera;
                    var cameraPo = cameraExtend.Camera.ConnectId as ZalmeFen.Device.Drivers.CameraPO;
                    var motion = uiData.Datas.Find(w => w.Id == cameraExtend.Id);
                    if (motion != null) { motion.CameraId = cameraPo.ID; }
                    else
                    {
                        MotionSysDataItem syd = new MotionSysDataItem();
                        syd.Id = cameraExtend.Id;
                        syd.Name = cameraExtend.Name;
                        syd.CameraId = cameraPo.ID;
                        uiData.Datas.Add(syd);
                    }
                }
            }
        }

        public ICommand AdjustXDirFlatCmd
        {
            get
            {
                // A new command object is made on each get; its CanExecute is the base IsEnabled.
                return new DelegateCommand(() =>
                     {
                         startAdjustXDirFlatTask();
                     }, IsEnabled);
            }
        }

        public void startAdjustXDirFlatTask()
        {
            // The current Regions collection is handed over before each start, so a replaced
            // collection reaches the next task.
            this.taskState.Regions = regions;
            // BtnEnabled receives the start call as a delegate together with the name "BtnEnable";
            // the start-point and move commands pass null instead.
            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_motionPlat, taskState);
            },"BtnEnable");
        }

        public ICommand SetStartPointCmd
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        startSetStartPointTask();
                    }, IsEnabled);
            }
        }

        public async void startSetStartPointTask()
        {
            this.taskState.Regions = regions;
            // The await makes the start-point check below run only after BtnEnabled has finished.
            await BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionStartPosition, taskState), null);
            // The center is copied from the start-axis values once the task has written them; while
            // no start point is set (the task failed or was refused) the center is left as it is.
            if (selectedSingleUIData.StartAxisX.HasValue && selectedSingleUIData.StartAxisY.HasValue)
            {
                selectedSingleUIData.CenterX = (double)selectedSingleUIData.StartAxisX;
                selectedSingleUIData.CenterY = (double)selectedSingleUIData.StartAxisY;
            }
        }

        public ICommand MoveToStartPointCmd
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        startMoveToStartPointTask();
                    }, IsEnabled);
            }
        }

        public void startMoveToStartPointTask()
        {
            this.taskState.Regions = regions;
            BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionMoveSp, taskState), null);
        }

        public ICommand StartCalibCmd
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        startCalibTask();
                    }, IsEnabled);
            }
        }

        /// <summary>
        /// 运动系标定【圆形标定板】
        /// </summary>
        public void startCalibTask()
        {
            try
            {
                List<List<Point>> rulerPoints;
                List<List<Point>> realPoints;
                // Pixel offsets are copied into the shared state at start time, together with the
                // regions.
                this.taskState.PixX = CurrentPixX;
                this.taskState.PixY = CurrentPixY;
                this.taskState.Regions = regions;

                //获取标定点位
                GetCalibPoints(out rulerPoints, out realPoints);
                // The task receives a three-element array in this order: the shared state, the
                // ruler points, then the real points.
                BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionCalib, new object[] { taskState, rulerPoints, realPoints }), "BtnEnable");
            }
            catch (Exception ex)
            {
               // Exceptions thrown while building the points land here, for example a null
               // ColumnStep or RowStep, or no real points for Min. The full exception text is
               // shown and no task is started.
               ZallavoControl.Controls.MessageBox.Show(ex.ToString(), null, null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
            }
        }

        public ICommand StopCalibCmd
        {
            get
            {
                // Unlike the start commands, this command is built without the IsEnabled
                // predicate.
                return new DelegateCommand(() => { CancelCurrentTask(); });
            }
        }

        public void CancelCurrentTask()
        {
            // Only the calibration task is cancelled; the flatness, start-point and move tasks are
            // not affected.
            _motionCalib.Cancel();
        }

        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Resets the selected item in memory only; nothing is written until
                    // SaveDataCmd. CenterX, CenterY, Radius and PItem are left unchanged, IsCalib
                    // becomes true, and IsVerify and IsClockwise become false.
                    SelectedSingleUIData.XDirSpace = null;
                    SelectedSingleUIData.XDeg = null;
                    SelectedSingleUIData.RotateDeg = null;
                    SelectedSingleUIData.StartAxisX = null;
                    SelectedSingleUIData.StartAxisY = null;
                    SelectedSingleUIData.Rows = null;
                    SelectedSingleUIData.RowStep = null;
                    SelectedSingleUIData.Columns = null;
                    SelectedSingleUIData.ColumnStep = null;
                    SelectedSingleUIData.IsCalib = true;
                    SelectedSingleUIData.IsVerify = false;
                    SelectedSingleUIData.IsClockwise = false;
                    SelectedSingleUIData.CameraZPos = null;
                    SelectedSingleUIData.Threshold = null;
                    SelectedSingleUIData.X_max_offset = null;
                    SelectedSingleUIData.X_deviation = null;
                    SelectedSingleUIData.X_mean_offset = null;
                    SelectedSingleUIData.Y_max_offset = null;
                    SelectedSingleUIData.Y_deviation = null;
                    SelectedSingleUIData.Y_mean_offset = null;
                }
                );
            }
        }

        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Read reloads uiData in place, so the stored items replace what was edited
                    // but not saved.
                    uiData.Read();
                    // An empty result shows the no-data message and leaves the selection and
                    // shared state untouched.
                    if (uiData.Datas == null || uiData.Datas.Count == 0)
                    {
                        ZallavoControl.Controls.MessageBox.Show(LangGet.GetMessage("MotionSysCalibViewModelNoData"), "", " ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // The read data gets an item for each camera again, keyed as at construction.
                        InitData(uiData, HardwareDevices);
                        //把data获取出来给单个数据uidata,方便修改
                        SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == selectedHardwareDevice.Camera.Id);
                        //这里直接覆盖掉了原有的uidata数据，并非在原有uiData类下更改数据
                        this.taskState.Extend = SelectedSingleUIData;
                        // The message is repeated when the item for this camera exists but
                        // isDataNull reports it as empty.
                        if (SelectedSingleUIData.isDataNull())
                        {
                            ZallavoControl.Controls.MessageBox.Show(LangGet.GetMessage("MotionSysCalibViewModelNoData"), "", " ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                    }
                }
                );
            }
        }

        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Nothing happens unless the user confirms with OK.
                    if (ZallavoControl.Controls.MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == System.Windows.MessageBoxResult.OK)
                    {
                        // Saving is refused while the selected item reports isDataNull; the "not
                        // calculated" message is shown instead.
                        if (SelectedSingleUIData.isDataNull())
                        {
                            ZallavoControl.Controls.MessageBox.Show(LangGet.GetMessage("MotionSysCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            // Write stores the whole MotionSysData, so the items of every camera
                            // are saved, not only the selected one.
                            uiData.IsManualCreated = true;
                            uiData.Write();
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// 返回标定点位
        /// Ruler像素坐标系原点靠左
        /// </summary>
        /// <returns></returns>
        private void GetCalibPoints(out List<List<Point>> rulerPoints, out List<List<Point>> realPoints)
        {
            //圆形标定板特殊处理
            Circle circle = new Circle(selectedSingleUIData.CenterX, selectedSingleUIData.CenterY, selectedSingleUIData.Radius);
            // ColumnStep and RowStep are nullable and cast directly, so a null step throws here.
            // The circle centre is passed both inside the circle and as the origin argument.
            WaferRecips.Instance.get_cross_points(circle, (double)selectedSingleUIData.ColumnStep, (double)selectedSingleUIData.RowStep, circle.X, circle.Y, out rulerPoints, out realPoints);

            //像素坐标矩正
            var allPoints = realPoints.Where(l => l != null).SelectMany(innerList => innerList);
            // The minimum X and Y are taken over all non-null inner lists of realPoints only;
            // rulerPoints are returned without this shift.
            double min_x = allPoints.Min(p => p.X); double min_y = allPoints.Min(p => p.Y);
            if (min_x != 0 || min_y != 0)
            {
                // Every real point is moved so that the smallest X and Y become 0. For example,
                // with min_x = -12.5 and min_y = -4, a point at (-12.5, 3) ends up at (0, 7). When
                // both minimums are already 0, the loop is skipped.
                for (int i = 0; i < realPoints.Count; i++) { var arow = realPoints[i]; for (int j = 0; j < arow.Count; j++) { var point = arow[j]; { point.X -= min_x; point.Y -= min_y; } } }
            }
        }
    }
}
