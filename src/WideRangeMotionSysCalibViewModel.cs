/*
 * Drives a grid-based XY motion calibration for one selected camera at a time: align a start
 * point, collect pixel-to-axis point pairs through a task, then fit the calibration once that task
 * raises CalibSucessEvent. Selecting a device in SelectedHardwareChange picks that camera's
 * settings item and loads its previously collected points from a per-camera text file. It also
 * builds taskState, which the flat-adjust, start-point and calibration methods read, so a device
 * must be selected before they run. Each point the task reports comes through infoProgress; it is
 * appended to _calibDataList and to the file, and the progress values are updated. RecordHelper
 * holds the line format of those point files.
 */
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZalmeFen.Controls.SystemCalib.Tasks;

namespace ZalmeFen.Controls.SystemCalib
{
    public class WideRangeMotionSysCalibViewModel: SystemBaseViewModel
    {
        /// <summary>
        /// Settings for all cameras, one WideRangeMotionDataItem each in Datas, read and written as
        /// a whole by the Read and Save commands.
        /// </summary>
        private WideRangeMotionSysData uiData;
        /// <summary>
        /// Run state handed to the tasks. It is rebuilt on each device change, and its PixX, PixY
        /// and Regions are filled in just before the calibration task starts.
        /// </summary>
        private TaskRunState<WideRangeMotionDataItem> taskState;
        /// <summary>
        /// Grid size, Columns times Rows, set when calibration starts and used as the denominator
        /// of CalibRate; for example, a 5 by 4 grid gives 20.
        /// </summary>
        private int _calibPointCount = 0;
        /// <summary>
        /// Task instances are taken from TaskManager by type in InitConstruct; _motionCalib is also
        /// the one CancelCurrentTask cancels.
        /// </summary>
        private IRunDelegate _motionPlat;
        private IRunDelegate _motionStartPosition;
        private IRunDelegate _motionMoveSp;
        private IRunDelegate _motionCalib;
        /// <summary>
        /// Points collected so far for the selected camera, mirrored line for line in
        /// CalibData\&lt;camera id&gt;.txt, so collected points outlast the view model and a run
        /// can be resumed.
        /// </summary>
        private List<VisionCalibDataItem> _calibDataList = new List<VisionCalibDataItem>();
        /// <summary>
        /// Created in the constructor, so Progress&lt;T&gt; raises ProgressChanged on the
        /// synchronization context current there, or on the thread pool if there is none.
        /// </summary>
        private Progress<WideRangeCalibInfoProgress> infoProgress;
        /// <summary>
        /// Relative folder for the per-camera point files, resolved against the process working
        /// directory.
        /// </summary>
        private readonly string _calibFilePath;
        /// <summary>
        /// Z-axis move settings; SelectedHardwareChange picks the entry whose AxisNum matches the Z
        /// axis index.
        /// </summary>
        private MotionMoveParameter axisParameter;
        private double _calibRate;
        private double _calibVal;
        private WideRangeMotionDataItem selectedSingleUIData;
        private double currentPixX=0; //当前相机拍图的像素位置
        private double currentPixY=0;
        private ObservableCollection<PrimShape> regions = null;
        /// <summary>
        /// Relays the calibration task's PointMoveEvent (x, y) to subscribers of this view model.
        /// </summary>
        public event Action<double, double> PointMoveStepEvent;
        public WideRangeMotionSysCalibViewModel(List<HardwareDevice> p_devices, Device.IAxis p_axisX, Device.IAxis p_axisY, Device.IAxis p_axisZ, Device.IAxis p_axisRotate, IParamList plist):base(plist)
        {
            this.AxisX = p_axisX;
            this.AxisY = p_axisY;
            this.AxisZ = p_axisZ;
            this.AxisRotate = p_axisRotate;
            this._calibFilePath = "CalibData";
            InitConstruct(p_devices, plist);
        }

        private void InitConstruct(List<HardwareDevice> p_devices,IParamList plist)
        {
            // InitData adds items to this field's Datas, so the field is fetched first.
            uiData = UIDataManager.Instance.GetUIData<WideRangeMotionSysData>(this._plist);
            axisParameter = plist.GetParameter<MotionMoveParameter>();
            InitData(uiData,p_devices);
            _motionPlat = TaskManager.Instance.GetIntance(typeof(MotionAxisXFlatTask));
            _motionStartPosition = TaskManager.Instance.GetIntance(typeof(MotionSetStartPointTask));
            _motionMoveSp = TaskManager.Instance.GetIntance(typeof(MotionMoveStartPointTask));
            _motionCalib = TaskManager.Instance.GetIntance(typeof(WideRangeMotionCalibTask));
            Regions = new ObservableCollection<PrimShape>();
            HardwareDevices = p_devices;
            this.infoProgress = new Progress<WideRangeCalibInfoProgress>();
            this.infoProgress.ProgressChanged += new EventHandler<WideRangeCalibInfoProgress>(InfoProgress_ProgressChanged);
            // The task events are subscribed only when the instance from TaskManager is a
            // WideRangeMotionCalibTask; they and ProgressChanged are attached once, here.
            if (this._motionCalib is WideRangeMotionCalibTask caliTask)
            {
                caliTask.CalibSucessEvent += CalibTask_CalibSucessEvent;
                caliTask.PointMoveEvent += CalibTask_PointMoveEvent;
            }
        }

        private void CalibTask_PointMoveEvent(double x, double y)
        {
            PointMoveStepEvent?.Invoke(x, y);
        }

        private void CalibTask_CalibSucessEvent()
        {
            // The fit uses the corners taught by TeachMinRulerPointCmd and TeachMaxRulerPointCmd,
            // the grid size and steps, and every point in _calibDataList.
            double minX = selectedSingleUIData.MinRulerX;
            double minY = selectedSingleUIData.MinRulerY;
            double maxX = selectedSingleUIData.MaxRulerX;
            double maxY = selectedSingleUIData.MaxRulerY;
            // Rows, Columns and the steps are nullable; .Value throws InvalidOperationException if
            // any has no value.
            var row = selectedSingleUIData.Rows.Value;
            var col = selectedSingleUIData.Columns.Value;
            var rowStep = selectedSingleUIData.RowStep.Value;
            var colStep = selectedSingleUIData.ColumnStep.Value;
            // CurrentCalibPlate 1 gives isAsc false; any other value, such as 0 or 2, gives true.
            bool isAsc = selectedSingleUIData.CurrentCalibPlate != 1;
            ZallavoControl.Controls.MessageBox.Show("Wait", null, null, MessageBoxButton.OK, MessageBoxImage.None);
            // Columns and the column step come before rows here; the two Points are the min and
            // max ruler corners.
            bool res = SystemCallHelper.CalibPlatXY(this.selectedSingleUIData.CameraId, col, row, colStep, rowStep, 
                new SemiconductorVisionAlgorithm.SemiParams.Point(minX, minY), new SemiconductorVisionAlgorithm.SemiParams.Point(maxX, maxY),  this._calibDataList,isAsc);
            if (res)
            {
                // ExCalib runs only when CalibPlatXY returned true. Its result replaces res: the
                // clearing below still runs, and a false result then also shows the failure box.
                res = SystemCallHelper.ExCalib(this.selectedSingleUIData.CameraId, out var error);
                SelectedSingleUIData.CalibError = error;

                ZallavoControl.Controls.MessageBox.Show($"标定误差：{error}", "", null, MessageBoxButton.OK, MessageBoxImage.Information);
                // Points, their file and progress are cleared only after a successful fit, so a
                // failed fit keeps them for another attempt.
                this._calibDataList.Clear();
                RecordHelper.DeleteDile(this._calibFilePath + "\\" + this.selectedHardwareDevice.Camera.Id + ".txt");
                this.SelectedSingleUIData.CurrentCalibPointIndex = 0;
                this.CalibValue = 0;
                // Reached after the points, file and progress are reset, whatever ExCalib
                // returned.
                ZalsaLiaHelper.Instance.SaveCalibData();
            }                
            if (!res)
            {
                ZallavoControl.Controls.MessageBox.Show("标定失败", "", null, MessageBoxButton.OK, MessageBoxImage.Error);                
            }            
        }

        private void InfoProgress_ProgressChanged(object sender, WideRangeCalibInfoProgress e)
        {
            // Items with IsUse false are dropped: they are not stored, not counted, and do not
            // move the index.
            if (e.VisionCalibDataItem.IsUse)
            {
                this._calibDataList.Add(e.VisionCalibDataItem);
                // The point is written to the file as soon as it is accepted, so a cancelled run
                // keeps what it collected.
                RecordHelper.SaveToBinaryFile(this._calibFilePath+"\\"+this.selectedHardwareDevice.Camera.Id+".txt", e.VisionCalibDataItem);
                // CalibRate is the collected fraction rounded to three places and CalibValue the
                // same as a percentage; for example, 7 of 20 points gives 0.35 and 35, and 1 of 3
                // gives 0.333 and 33.3.
                this.CalibRate = Math.Round((double)this._calibDataList.Count / (double)this._calibPointCount, 3);
                // The index comes from the task's e.Index, not from the list count.
                this.SelectedSingleUIData.CurrentCalibPointIndex = e.Index;
                CalibValue = CalibRate * 100;
            }
        }

        #region property      
        /// <summary>
        /// Copied with CurrentPixY into taskState.PixX and PixY when calibration starts.
        /// </summary>
        public double CurrentPixX
        {
            get { return currentPixX; }
            set
            {
                currentPixX = value;
                RaisePropertyChanged("CurrentPixX");
            }
        }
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
        /// Fraction of grid points collected, set on each accepted point.
        /// </summary>
        public double CalibRate
        {
            get
            {
                return _calibRate;
            }
            set
            {
                _calibRate = value;
                RaisePropertyChanged("CalibRate");
            }
        }
        /// <summary>
        /// The same progress in percent, reset to 0 wherever the points are cleared.
        /// </summary>
        public double CalibValue
        {
            get
            {
                return _calibVal;
            }
            set
            {
                _calibVal = value;
                RaisePropertyChanged("CalibValue");
            }
        }
        /// <summary>
        /// Switches every per-camera setting, collected points included, to the new device; axes
        /// the device leaves null keep the previous ones.
        /// </summary>
        protected override void SelectedHardwareChange()
        {
            string currentSelectedCameraId = selectedHardwareDevice.Camera.Id;
            this.SelectedSingleUIData = uiData.GetMotionSysUISingleData(selectedHardwareDevice.Camera.Id);
            // The collected points are per camera: the new camera's come from its own file.
            this._calibDataList = RecordHelper.LoadFromBinaryFile(this._calibFilePath + "\\" + currentSelectedCameraId + ".txt") ?? new List<VisionCalibDataItem>();
            if (selectedHardwareDevice.AxisX != null) this.AxisX = selectedHardwareDevice.AxisX;
            if (selectedHardwareDevice.AxisY != null) this.AxisY = selectedHardwareDevice.AxisY;
            if (selectedHardwareDevice.AxisZ != null) this.AxisZ = selectedHardwareDevice.AxisZ;
             
            // PItem changes only when an entry with AxisNum equal to the Z axis index exists;
            // otherwise the item keeps its own.
            if (this.AxisZ != null)
            {
                var item = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == this.AxisZ.AxisIndex);
                if (item != null) this.SelectedSingleUIData.PItem = item;
            }
            // A fresh state for each device, so PixX, PixY and Regions start unset until
            // startCalibTaskAsync fills them. AxisRotate is always the one given to the
            // constructor. Extend is the same object as SelectedSingleUIData, so changes through
            // either are seen by both.
            this.taskState = new TaskRunState<WideRangeMotionDataItem>
            {
                AxisX = this.AxisX,
                AxisY = this.AxisY,
                AxisZ = this.AxisZ,
                AxisRotate= this.AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = this.selectedSingleUIData
            };
        }

        public WideRangeMotionDataItem SelectedSingleUIData
        {
            get { return selectedSingleUIData; }
            set
            {
                selectedSingleUIData = value;
                RaisePropertyChanged("SelectedSingleUIData");
            }
        }

        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set
            {
                regions = value;
                RaisePropertyChanged("Regions");
            }
        }
        #endregion

        #region tool method

        private void InitData(WideRangeMotionSysData p_uiData, List<HardwareDevice> p_devices)
        {
            // One item per device, keyed by camera Id. An existing item only has CameraId
            // refreshed from the camera's CameraPO; a missing one is created with Id, Name and
            // CameraId.
            foreach (var item in p_devices)
            {
                var camera = item.Camera;
                // ConnectId must be a CameraPO: otherwise the as-cast yields null, and reading ID
                // from it throws NullReferenceException.
                var cameraPo = (camera.Camera.ConnectId as CameraPO);
                var data = uiData.Datas.Find(w => w.Id == camera.Id);
                if (data != null)
                {
                    data.CameraId = cameraPo.ID;
                    continue;
                }                   
                else
                {
                    data = new WideRangeMotionDataItem();
                    data.Id = camera.Id;
                    data.Name = camera.Name;
                    data.CameraId = cameraPo.ID;
                    uiData.Datas.Add(data);
                }                    
            }           
        }

     
        #endregion

        #region module fun
        /// <summary>
        /// 调整X轴方向水平
        /// </summary>
        public void startAdjustXDirFlatTask()
        {
            // The flat task takes a TaskRunState<MotionSysDataItem>, so the members of taskState
            // are copied into a new state of that type, and the current Regions are added.
            TaskRunState<MotionSysDataItem> newTaskState = new TaskRunState<MotionSysDataItem>();
            newTaskState.Regions = this.regions;
            newTaskState.AxisX = this.taskState.AxisX;
            newTaskState.AxisY = this.taskState.AxisY;
            newTaskState.AxisZ = this.taskState.AxisZ;
            newTaskState.AxisRotate = this.taskState.AxisRotate;
            newTaskState.PixX = this.taskState.PixX;
            newTaskState.PixY = this.taskState.PixY;
            newTaskState.CameraWrapper = this.taskState.CameraWrapper;
            newTaskState.Extend = this.taskState.Extend;
            this.BtnEnabled(() => TaskManager.Instance.AsyncStart(this._motionPlat, newTaskState));
        }


        /// <summary>
        /// 设置标定点,将图像搜索的圆心移动到光学中心
        /// </summary>
        public async Task startSetStartPointTask()
        {
            // Taken here, on the UI thread, so the boxes below are shown there.
            var dispatcher = Dispatcher.CurrentDispatcher;
            await this.BtnEnabled(() =>
                Task.Run(() =>              
                {                   
                    // roi stays null when no region is drawn; otherwise only the first region is
                    // used, cast to RectRegion.
                    Rectangle1 roi = null;                
                    if (this.Regions != null && this.Regions.Count > 0)
                    {
                        var r = this.Regions[0].Region as RectRegion;
                        // The corner is the centre minus half the size, passed as y, x, y +
                        // height, x + width; for example, a 40 by 20 region centred at (100, 50)
                        // gives x 80, y 40 and Rectangle1(40, 80, 60, 120).
                        var x = r.CenterPoint.X - r.Width/2;
                        var y = r.CenterPoint.Y - r.Height / 2;
                        var width = r.Width;
                        var height = r.Height;
                        roi = new Rectangle1(y, x, y + height, x + width);
                    }
                    SystemCallHelper.VerifyCalibResult(this.taskState.CameraWrapper, this.AxisX, this.AxisY, roi, out var errorInfo);
                    // The start point is the axis position after VerifyCalibResult, and it is
                    // stored whether or not errorInfo is set.
                    this.selectedSingleUIData.StartAxisX = this.AxisX.GetPositionImmediate();
                    this.selectedSingleUIData.StartAxisY = this.AxisY.GetPositionImmediate();           
                    // A null or empty errorInfo counts as success.
                    if (!string.IsNullOrEmpty(errorInfo))
                    {
                        dispatcher.Invoke(() => ZallavoControl.Controls.MessageBox.Show(errorInfo, null, null, MessageBoxButton.OK, MessageBoxImage.Error));
                        
                    }
                    else dispatcher.Invoke(() => ZallavoControl.Controls.MessageBox.Show("对齐圆心成功", "", "提示", MessageBoxButton.OK, MessageBoxImage.Information));

                })).ConfigureAwait(false);
        }

        /// <summary>
        /// 移动到起始点
        /// </summary>
        /// <returns></returns>
        public async Task startMoveToStartPointTask()
        {
            // Captured before Task.Run, as in startSetStartPointTask, so the box is shown on the
            // calling thread.
            var dispatcher = Dispatcher.CurrentDispatcher;
            await this.BtnEnabled(() =>
                Task.Run(() =>                
                {
                    // StartAxisX and StartAxisY are nullable and filled by startSetStartPointTask;
                    // .Value throws InvalidOperationException if either has no value.
                    MortorMotion.SafeAbsoluteMove(this.AxisX, this.selectedSingleUIData.StartAxisX.Value, false);
                    MortorMotion.SafeAbsoluteMove(this.AxisY, this.selectedSingleUIData.StartAxisY.Value, false);
                    // The box is shown only after both moves and WaitStop have returned.
                    SystemCallHelper.WaitStop(this.AxisX, this.AxisY);
                    dispatcher.Invoke(() => ZallavoControl.Controls.MessageBox.Show("已移动到起点", "", "提示", MessageBoxButton.OK, MessageBoxImage.Information));
                })).ConfigureAwait(false);
        }

        /// <summary>
        /// 运动标定任务
        /// </summary> 
        public async Task startCalibTaskAsync()
        {
            // When points remain from an earlier run, the user chooses: Yes discards them and
            // their file, No resumes from the last collected point.
            if (this._calibDataList.Count > 0)
            {
                MessageBoxResult result = ZallavoControl.Controls.MessageBox.Show("已存在标定点位数据,是否清除缓存?", "", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    this._calibDataList.Clear();
                    this.SelectedSingleUIData.CurrentCalibPointIndex = 0;
                    this.CalibValue = 0;
                    RecordHelper.DeleteDile(this._calibFilePath + "\\" + this.selectedHardwareDevice.Camera.Id + ".txt");
                }
                else
                {
                    // Resuming sets the index to the count; with 6 points kept it becomes 6, and
                    // the axes go to the sixth point's ruler position.
                    this.SelectedSingleUIData.CurrentCalibPointIndex = this._calibDataList.Count;
                    await this.BtnEnabled(() =>
                        Task.Run(() =>                       
                        {
                            MortorMotion.SafeAbsoluteMove(this.AxisX, this._calibDataList.Last().RulerX, false);
                            MortorMotion.SafeAbsoluteMove(this.AxisY, this._calibDataList.Last().RulerY, false);
                            SystemCallHelper.WaitStop(this.AxisX, this.AxisY);
                        })).ConfigureAwait(false);
                }
            }
            // The product of the two nullable values has no value when either is null, and .Value
            // then throws.
            this._calibPointCount = (SelectedSingleUIData.Columns * SelectedSingleUIData.Rows).Value;
            taskState.PixX = CurrentPixX;
            taskState.PixY = CurrentPixY;
            taskState.Regions = this.regions;
            // The task receives a two-item list: taskState first, then infoProgress.
            ArrayList objPar = new ArrayList();
            objPar.Add(this.taskState);
            objPar.Add(this.infoProgress);
            // The result of BtnEnabled is not awaited here, unlike the resume move above.
            this.BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionCalib, objPar));
        }

        public void CancelCurrentTask()
        {
            // Only the calibration task is cancelled, not the flat-adjust or start-point work.
            this._motionCalib.Cancel();
        }
        #endregion

        #region command

        /// <summary>
        /// 调整水平方向
        /// </summary>
        public ICommand AdjustXDirFlatCmd
        {
            // Each read of the property builds a new DelegateCommand, gated by the base IsEnabled.
            get => new DelegateCommand(() =>
            {
                startAdjustXDirFlatTask();
            }, IsEnabled);
        }

        /// <summary>
        /// 设置起始点
        /// </summary>
        public ICommand SetStartPointCmd
        {
            get => new DelegateCommand(() =>
            {
                startSetStartPointTask();
            }, IsEnabled);
        }

        /// <summary>
        /// 移动到起始点
        /// </summary>
        public ICommand MoveToStartPointCmd
        {
            get => new DelegateCommand(() =>
            {
                startMoveToStartPointTask();
            }, IsEnabled);
        }

        /// <summary>
        /// 执行标定任务
        /// </summary>
        public ICommand StartCalibCmd
        {
            get => new DelegateCommand(() =>
            {
                startCalibTaskAsync();
            }, IsEnabled);
        }

        /// <summary>
        /// 取消标定任务
        /// </summary>
        public ICommand StopCalibCmd
        {
            // No IsEnabled predicate is passed, unlike the start commands.
            get => new DelegateCommand(() =>
            {
                CancelCurrentTask();
            });
        }

        /// <summary>
        /// 清除当前数据集
        /// </summary>
        public ICommand ClearDataCmd
        {
            get => new DelegateCommand(() =>
            {
                // Clears the item's own data as well as the collected points and their file;
                // ClearCalibDataCmd clears only the latter two.
                this.SelectedSingleUIData.ClearData();
                this._calibDataList.Clear();
                RecordHelper.DeleteDile(this._calibFilePath + "\\" + this.selectedHardwareDevice.Camera.Id + ".txt");
                ZallavoControl.Controls.MessageBox.Show("清除数据完成", "", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        public ICommand ReadDataCmd
        {
            get => new DelegateCommand(() =>
            {
                uiData.Read();
                if (uiData.Datas == null || uiData.Datas.Count == 0)
                {
                    ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("MotionSysCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // The read data gets an item for each camera again, keyed as at construction.
                    InitData(uiData, HardwareDevices);
                    // SingleOrDefault throws if two items share the camera Id, and gives null if
                    // none does.
                    this.SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == this.selectedHardwareDevice.Camera.Id);
                    // Repointing Extend makes the tasks use the freshly read item instead of the
                    // one set at device selection.
                    taskState.Extend = this.SelectedSingleUIData;
                    if (this.SelectedSingleUIData.isDataNull())
                    {
                        ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("MotionSysCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    this._calibDataList.Clear();
                    // The point list is reloaded from the camera's file and replaces the cleared
                    // one.
                    this._calibDataList = RecordHelper.LoadFromBinaryFile(this._calibFilePath + "\\" + this.selectedHardwareDevice.Camera.Id + ".txt")
                        ?? new List<VisionCalibDataItem>();
                }
                   
            });
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public ICommand SaveDataCmd
        {
            get => new DelegateCommand(() =>
            {
                if (ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    // Saving is refused while isDataNull reports the item empty; IsManualCreated
                    // is set to true before every write.
                    if (this.SelectedSingleUIData.isDataNull())
                    {
                        ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("MotionSysCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        this.uiData.IsManualCreated = true;
                        uiData.Write();
                    }
                }
            });
        }


        public ICommand TeachMinRulerPointCmd
        {
            get => new DelegateCommand(() =>
            {
                // The current X and Y positions become the min ruler corner handed to CalibPlatXY
                // on success.
                this.SelectedSingleUIData.MinRulerX = this.AxisX.GetPositionImmediate();
                this.SelectedSingleUIData.MinRulerY = this.AxisY.GetPositionImmediate();
            });
        }

        public ICommand TeachMaxRulerPointCmd
        {
            get => new DelegateCommand(() =>
            {
                // The current X and Y positions become the max ruler corner handed to CalibPlatXY
                // on success.
                this.SelectedSingleUIData.MaxRulerX = this.AxisX.GetPositionImmediate();
                this.SelectedSingleUIData.MaxRulerY = this.AxisY.GetPositionImmediate();
            });
        }

        public ICommand ClearCalibDataCmd
        {
            get => new DelegateCommand(() =>
            {
                // Leaves the item's settings, index and progress values as they are.
                this._calibDataList.Clear();
                RecordHelper.DeleteDile(this._calibFilePath + "\\" + this.selectedHardwareDevice.Camera.Id + ".txt");
            });
        }
        #endregion


        public static class RecordHelper
        {
            /// <summary>
            /// Default path used only when a caller passes none; every call in this view model
            /// passes a per-camera path.
            /// </summary>
            private const string _recordPath = "record.txt";
            /// <summary>
            /// Appends one line per item as PixelX,PixelY,RulerX,RulerY. FileMode.Append creates
            /// the file when it is absent, so each accepted point adds one line.
            /// </summary>
            public static void SaveToBinaryFile(string filePath = _recordPath, params VisionCalibDataItem[] calibDatas)
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        for (int i = 0; i < calibDatas.Length; i++)
                        {
                            sw.WriteLine($"{calibDatas[i].PixelX},{calibDatas[i].PixelY}," +
                                $"{calibDatas[i].RulerX},{calibDatas[i].RulerY}");
                        }
                    }
                }
            }

            public static List<VisionCalibDataItem> LoadFromBinaryFile(string filePath = _recordPath)
            {
                // A missing file gives null rather than an empty list; callers replace null with a
                // new list.
                if (!File.Exists(filePath))
                    return null;
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        List<VisionCalibDataItem> items = new List<VisionCalibDataItem>();
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                string[] strs = line.Split(',');
                                VisionCalibDataItem item = new VisionCalibDataItem()
                                {
                                    PixelX = Convert.ToDouble(strs[0]),
                                    PixelY = Convert.ToDouble(strs[1]),
                                    RulerX = Convert.ToDouble(strs[2]),
                                    RulerY = Convert.ToDouble(strs[3]),
                                };
                                items.Add(item);
                            }

                        }
                        // Only the four numbers are restored; other members of each item keep what
                        // its constructor gives them.
                        return items;
                    }
                }
            }

            public static void DeleteDile(string filePath = _recordPath)
            {
                // A missing file is not an error.
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }
    }
}
