/*
 * Backs a calibration screen that relates several cameras working over one XY stage. Each camera
 * has an item in a shared CameraRelationData that holds up to five recorded stage positions, a
 * ruler position and its converted value. Selecting a device picks that camera's item and rebuilds
 * the TaskRunState that every started task receives. Align commands run a vision task chosen by
 * whether regions were drawn; Calculate runs the difference task from the first device; the verify
 * commands convert a stage position into another camera's frame and drive the stage there. Read,
 * save and clear commands move the data and relation matrix between memory and the calibration
 * directory.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen;
using ZalmeFen.Controls;
using ZalmeFen.Controls.Components;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Controls.UIControl;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib
{
    public class CameraRelationCalibViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// Replaced in both constructors by the instance UIDataManager keeps for this parameter
        /// list, so edits here are edits to that shared object.
        /// </summary>
        private CameraRelationData uiData = new CameraRelationData();
        /// <summary>
        /// Device whose selection turns calculation off; the second constructor leaves it null, so
        /// calculation stays enabled for every selection.
        /// </summary>
        private HardwareDevice calibDevice;
        private bool _enableCalculate = true;
        /// <summary>
        /// Assigned only in SelectedHardwareChange, so the align, calculate, clear and verify paths
        /// that read it need a hardware selection to have been applied first.
        /// </summary>
        private TaskRunState<CameraRelationObj> taskState;

        private IRunDelegate _camerabigVision;
        private IRunDelegate _camerasmallVision;
        private IRunDelegate _cameraDiff;
        private IRunDelegate _movePosition;

        private bool isValidationEnabled;
        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;
        private CameraRelationDataItem selectedSingleUIData;

        /// <summary>
        /// Null until a constructor assigns an empty collection; its count decides whether the AOI
        /// (big) or precise (small) vision task runs.
        /// </summary>
        private ObservableCollection<PrimShape> regions = null;


        public CameraRelationCalibViewModel(List<HardwareDevice> devices,
                            HardwareDevice calibDevice,
                            IAxis p_axisX,
                            IAxis p_axisY,
                            IAxis p_axisZ,
                            IAxis p_axisRotate,
                            IParamList plist)
            : base(plist)
        {

            // Fetched before InitData so that the entries for the connected cameras are merged
            // into the stored data rather than into a fresh object.
            uiData = UIDataManager.Instance.GetUIData<CameraRelationData>(this._plist);
            this.calibDevice = calibDevice;
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            InitData(uiData, devices);
            HardwareDevices = devices;
            // Calculation is disabled while the calibration device itself is the selection.
            EnableCalculate = this.calibDevice != SelectedHardwareDevice;
            Regions = new ObservableCollection<PrimShape>();
            _camerabigVision = TaskManager.Instance.GetIntance(typeof(CameraRelationVisionBigTask));
            _camerasmallVision = TaskManager.Instance.GetIntance(typeof(CameraRelationVisionSmallTask));
            _cameraDiff = TaskManager.Instance.GetIntance(typeof(CameraRelationCaculateDiffTask));
            // Both constructors resolve the move-to-point task used by AxisPosVerify.
            _movePosition = TaskManager.Instance.GetIntance(typeof(MoveToPoint));   
            // Validation is offered only while the first device in the list is selected and the
            // base IsEnabled check passes; SelectedHardwareChange recomputes this on every
            // selection.
            IsValidationEnabled = this.HardwareDevices[0] == this.SelectedHardwareDevice && IsEnabled();
        }


        public CameraRelationCalibViewModel(List<HardwareDevice> devices,
                    IAxis p_axisX,
                    IAxis p_axisY,
                    IAxis p_axisZ,
                    IAxis p_axisRotate,
                    IParamList plist)
    : base(plist)
        {

            uiData = UIDataManager.Instance.GetUIData<CameraRelationData>(this._plist);

            this.calibDevice = null;
            this.AxisX = p_axisX;
            this.AxisY = p_axisY;
            this.AxisZ = p_axisZ;
            this.AxisRotate = p_axisRotate;
            InitData(uiData, devices);
            HardwareDevices = devices;
            EnableCalculate = true;
            Regions = new ObservableCollection<PrimShape>();
            _camerabigVision = TaskManager.Instance.GetIntance(typeof(CameraRelationVisionBigTask));
            _camerasmallVision = TaskManager.Instance.GetIntance(typeof(CameraRelationVisionSmallTask));
            _cameraDiff = TaskManager.Instance.GetIntance(typeof(CameraRelationCaculateDiffTask));
            _movePosition = TaskManager.Instance.GetIntance(typeof(MoveToPoint));
            IsValidationEnabled = this.HardwareDevices[0] == this.SelectedHardwareDevice && IsEnabled();
        }

        public bool IsValidationEnabled
        {
            get { return isValidationEnabled; }
            set
            {
                isValidationEnabled = value;
                RaisePropertyChanged("IsValidationEnabled");
            }
        }

        protected override void SelectedHardwareChange()
        {
            // Looks up the selected camera's item by camera Id; that item is what the UI fields
            // bind to and what the tasks receive as Parameter.
            SelectedSingleUIData = uiData.GetCameraRelationUISingleData(selectedHardwareDevice.Camera.Id);
            if (calibDevice != null)
                //标片相机的时候
                EnableCalculate = !(calibDevice == SelectedHardwareDevice);

            // Builds an Id-only copy of every item, so vision tasks collect points into a separate
            // set instead of writing into uiData; Caculate later replaces this with uiData itself.
            List<CameraRelationDataItem> list = new List<CameraRelationDataItem>();
            foreach (var item in uiData.Datas)
            {
                list.Add(new CameraRelationDataItem() { Id = item.Id });
            }
            // A new state object per selection means points gathered for one camera do not carry
            // over into the task state of another.
            taskState = new TaskRunState<CameraRelationObj>()
            {
                AxisX = this.AxisX,
                AxisY = this.AxisY,
                AxisZ = this.AxisZ,
                AxisRotate = this.AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new CameraRelationObj() { Parameter = selectedSingleUIData, Parameters = new CameraRelationData() { Datas = list } },
            };
            IsValidationEnabled = this.HardwareDevices[0] == this.SelectedHardwareDevice && IsEnabled();
        }

        public CameraRelationData UIData
        {
            get { return uiData; }
            set
            {
                uiData = value;
                RaisePropertyChanged("UIData");
            }
        }
        public bool EnableCalculate
        {
            get { return _enableCalculate; }
            set
            {
                _enableCalculate = value;
                RaisePropertyChanged("EnableCalculate");
            }
        }
        public CameraRelationDataItem SelectedSingleUIData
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

        /// <summary>
        /// Merges the connected devices into the stored data, keyed by the device camera's Id.
        /// Devices whose wrapper holds no camera are skipped, and each ConnectId is read as a
        /// CameraPO. Example: stored items for Ids A and B, devices with A and C, gives A's
        /// CameraId refreshed, B left untouched and a new item for C with its Id, CameraId and
        /// Name.
        /// </summary>
        private void InitData(CameraRelationData p_uiData, List<HardwareDevice> p_devices)
        {
            foreach (var item in p_devices)
            {
                var ce = item.Camera;
                if (ce.Camera == null) continue;
                var co = ce.Camera.ConnectId as CameraPO;
                var existing = p_uiData.Datas.Find(w => w.Id == ce.Id);
                if (existing != null)
                    existing.CameraId = co.ID;
                else
                    p_uiData.Datas.Add(new CameraRelationDataItem() { Id = ce.Id, CameraId = co.ID, Name = ce.Name });
            }
        }

        /// <summary>
        /// Runs the small-vision task with the current state; BtnEnabled from the base class wraps
        /// the asynchronous start.
        /// </summary>
        public void StartPreciseCameraAlignCenterTask()
        {
            BtnEnabled(() => TaskManager.Instance.AsyncStart(_camerasmallVision, taskState));
        }

        public void StartAOICameraAlignCenterTask()
        {
            // Only the AOI path hands the drawn regions to the task; the precise path leaves
            // Extend.Regions as it was.
            taskState.Extend.Regions = Regions;
            BtnEnabled(() => TaskManager.Instance.AsyncStart(_camerabigVision, taskState));
        }

        /// <summary>
        /// 清除已获取的数据
        /// </summary>
        private void ClearData()
        {
            SelectedSingleUIData.AxisPosX = null;
            SelectedSingleUIData.AxisPosY = null;
            SelectedSingleUIData.AxisPosX2 = null;
            SelectedSingleUIData.AxisPosY2 = null;
            SelectedSingleUIData.AxisPosX3 = null;
            SelectedSingleUIData.AxisPosY3 = null;
            SelectedSingleUIData.AxisPosX4 = null;
            SelectedSingleUIData.AxisPosY4 = null;
            SelectedSingleUIData.AxisPosX5 = null;
            SelectedSingleUIData.AxisPosY5 = null;
            SelectedSingleUIData.AxisPosXRuler = null;
            SelectedSingleUIData.AxisPosXReal = null;
            SelectedSingleUIData.AxisPosYRuler = null;
            SelectedSingleUIData.AxisPosYReal = null;
            SelectedSingleUIData.PixPoint = null;
            // The X/Y position pairs of the task's own item copies are cleared as well, so a later
            // task run does not reuse old points. After Caculate, Parameters is uiData itself,
            // whose other cameras' points are kept.
            if (taskState.Extend.Parameters != uiData)
            for (int i = 0; i < taskState.Extend.Parameters.Datas.Count; i++)
            {
                taskState.Extend.Parameters.Datas[i].AxisPosX = null;
                taskState.Extend.Parameters.Datas[i].AxisPosX2 = null;
                taskState.Extend.Parameters.Datas[i].AxisPosX3 = null;
                taskState.Extend.Parameters.Datas[i].AxisPosX4 = null;
                taskState.Extend.Parameters.Datas[i].AxisPosX5 = null;

                taskState.Extend.Parameters.Datas[i].AxisPosY = null;
                taskState.Extend.Parameters.Datas[i].AxisPosY2 = null;
                taskState.Extend.Parameters.Datas[i].AxisPosY3 = null;
                taskState.Extend.Parameters.Datas[i].AxisPosY4 = null;
                taskState.Extend.Parameters.Datas[i].AxisPosY5 = null;

            }
            // The relation matrix file is cleared only when the selected device has a real camera
            // behind it, keyed by that camera's CameraPO ID.
            if (selectedHardwareDevice!=null&&selectedHardwareDevice.Camera!=null&&selectedHardwareDevice.Camera.Camera!=null)
            ZalsaLiaHelper.Instance.clearCameraRelationMatrix((selectedHardwareDevice.Camera.Camera.ConnectId as CameraPO).ID, UIDataManager.CalibDataDir);
        }

        public ICommand TestCalculate
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // With no drawn regions the precise task runs, otherwise the AOI task; this
                    // command and AlignCenterCmd differ only in the TestCalculate flag they set.
                    if (regions.Count == 0)
                    {
                        taskState.Extend.TestCalculate = true;
                        StartPreciseCameraAlignCenterTask();
                    }
                    else
                    {
                        taskState.Extend.TestCalculate = true;
                        StartAOICameraAlignCenterTask();
                    }

                },
                    IsEnabled);
            }
        }


        /// <summary>
        /// 对准命令
        /// </summary>
        public ICommand AlignCenterCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Same task choice as TestCalculate, with the flag false so the task treats
                    // the run as a real alignment.
                    if (regions.Count == 0)
                    {
                        taskState.Extend.TestCalculate = false;
                        StartPreciseCameraAlignCenterTask();
                    }
                    else
                    {
                        taskState.Extend.TestCalculate = false;
                        StartAOICameraAlignCenterTask();
                    }
                },
                    IsEnabled);
            }
        }

        /// <summary>
        /// 获取轴位置命令
        /// </summary>
        public ICommand GetAxisPosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Formatting with six decimals and parsing back rounds the position, e.g.
                    // 12.3456789 becomes 12.345679; both calls use the current culture, so the
                    // round trip holds.
                    SelectedSingleUIData.AxisPosX = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                    SelectedSingleUIData.AxisPosY = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                });
            }
        }
        /// <summary>
        /// 获取轴2位置命令
        /// </summary>
        public ICommand GetAxisPosCmd2
        {
            get
            {
                return new DelegateCommand(() =>
                {

                    // Second of five point slots; the five commands differ only in which X/Y pair
                    // of the selected item they fill.
                    SelectedSingleUIData.AxisPosX2 = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                    SelectedSingleUIData.AxisPosY2 = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                });
            }
        }
        /// <summary>
        /// 获取轴3位置命令
        /// </summary>
        public ICommand GetAxisPosCmd3
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    SelectedSingleUIData.AxisPosX3 = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                    SelectedSingleUIData.AxisPosY3 = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                });
            }
        }
        /// <summary>
        /// 获取轴4位置命令
        /// </summary>
        public ICommand GetAxisPosCmd4
        {
            get
            {
                return new DelegateCommand(() =>
                {

                    SelectedSingleUIData.AxisPosX4 = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                    SelectedSingleUIData.AxisPosY4 = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                });
            }
        }
        /// <summary>
        /// 获取轴5位置命令
        /// </summary>
        public ICommand GetAxisPosCmd5
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    SelectedSingleUIData.AxisPosX5 = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                    SelectedSingleUIData.AxisPosY5 = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                });
            }
        }

        /// <summary>
        /// 读取标片坐标命令
        /// </summary>
        public ICommand GetAxisPosCmdVerify
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        // The stage position is stored as the ruler point of the selected camera
                        // before conversion, so it remains visible even when the conversion fails.
                        double x = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                        double y = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                        SelectedSingleUIData.AxisPosXRuler = x;
                        SelectedSingleUIData.AxisPosYRuler = y;
                        // The second stored item is taken as the target camera, which the failure
                        // message treats as the fine camera; with fewer than two items the list
                        // indexer throws and the catch below shows it.
                        var fineCameraData = uiData.Datas[1];
                        Point po = new Point((double)SelectedSingleUIData.AxisPosXRuler, (double)SelectedSingleUIData.AxisPosYRuler);
                        // Sensor2Sensor maps the point from the selected camera's frame to the
                        // target camera's frame, keyed by CameraPO IDs; false means no calibration
                        // result links the two.
                        bool result = algorithmHelper.Sensor2Sensor(SelectedSingleUIData.CameraId, fineCameraData.CameraId, true, po, out Point output);
                        if (result == false)
                        {
                            //"Failed to obtain the ruler value of fine camera. Please confirm whether the calibration data is complete"
                            MessageBox.Show(LangGet.GetMessage("CameraRelationCalibViewModelFailedToObtainTheRulerValueOfFineCameraPleaseConfirmWhetherTheCalibrationDataIsComplete"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            SelectedSingleUIData.AxisPosXReal = output.X;
                            SelectedSingleUIData.AxisPosYReal = output.Y;
                            // The converted point is also copied into the Axis2 ruler fields,
                            // which startMoveToPointTask reads as the move target.
                            SelectedSingleUIData.Axis2PosXRuler = output.X;
                            SelectedSingleUIData.Axis2PosYRuler = output.Y;
                        }
                    }
                    catch (Exception ex)
                    {

                        MessageBox.Show(ex.ToString());

                    }
       
                });
            }
        }

        /// <summary>
        /// 运动到目标命令
        /// </summary>
        public ICommand AxisPosVerify
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        // The move must start before the selection changes, because
                        // startMoveToPointTask reads the Axis2 fields of the item selected now.
                        // BtnEnabled's result is not awaited, so the switch happens while the move
                        // may still be running.
                        startMoveToPointTask();
                        // Moves the selection to the second device; an index error or a null
                        // target field ends up in the catch below.
                        SelectedHardwareDevice = HardwareDevices[1];
                        //默认进入精视野
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                });
            }
        }


        /// <summary>
        /// 验证命令触发
        /// </summary>
        public void startMoveToPointTask()
        {
            // Casting the nullable fields throws when GetAxisPosCmdVerify has not stored a
            // converted point; AxisPosVerify catches that and shows it.
            taskState.PixX = (double)SelectedSingleUIData.Axis2PosXRuler;
            taskState.PixY = (double)SelectedSingleUIData.Axis2PosYRuler;
            BtnEnabled(() => TaskManager.Instance.AsyncStart(_movePosition, taskState));


        }


        /// <summary>
        /// Declared async void, so the awaited task is not observable by CalculateCmd and any
        /// exception rethrown here escapes to the dispatcher rather than to the caller.
        /// </summary>
        private async void Caculate()
        {

            try
            {
                taskState.Extend.Parameter = SelectedSingleUIData;

                // From here on, the task works on uiData directly, so its results land in the
                // stored items; this happens even when the check below rejects the selection.
                taskState.Extend.Parameters = uiData;
                if (HardwareDevices[0] == SelectedHardwareDevice)
                {

                    // Index0 is the position of the selected camera's item in uiData.Datas;
                    // FindIndex gives -1 when no item carries that Id.
                    taskState.Extend.Index0 = UIData.Datas.FindIndex((CameraRelationDataItem w) => w.Id == SelectedHardwareDevice.Camera.Id);
                }

                else
                {//必须先切换到粗视野相机
                    MessageBox.Show(LangGet.GetMessage("CameraRelationCalibViewModelPleaseGoToCoarseCameraCalculation"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Index1 is the position of the last device's camera. Example: items with Ids C0
                // and C1, devices whose cameras are C0 then C1, gives Index0 = 0 and Index1 = 1.
                taskState.Extend.Index1 = UIData.Datas.FindIndex((CameraRelationDataItem w) => w.Id == HardwareDevices.Last().Camera.Id);
                // Awaited so that an exception thrown while starting the task reaches the catch
                // below.
                await BtnEnabled(() => TaskManager.Instance.AsyncStart(_cameraDiff, taskState));
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// 计算命令
        /// </summary>
        public ICommand CalculateCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    Caculate();

                },
                    IsEnabled);
            }
        }

        /// <summary>
        /// 清除数据命令
        /// </summary>
        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ClearData();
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

                    // Read replaces the data in place; the selected item must then be looked up
                    // again, because the previous reference no longer belongs to the list.
                    UIData.Read();
                    if (UIData.Datas == null || UIData.Datas.Count == 0)
                    {
                        //"No data!"
                        MessageBox.Show(LangGet.GetMessage("CameraRelationCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // Entries for devices the file lacks are added again, as in the constructor,
                        // so the selected camera always has one. SingleOrDefault throws on
                        // duplicate Ids.
                        InitData(UIData, HardwareDevices);
                        SelectedSingleUIData = UIData.Datas.SingleOrDefault(p => p.Id == selectedHardwareDevice.Camera.Id);
                        // Only Parameter is repointed to the newly read item; Extend.Parameters
                        // keeps whatever the last selection or Caculate assigned.
                        taskState.Extend.Parameter = SelectedSingleUIData;
                        // The read can succeed and still leave this camera's item empty, for
                        // example when the file came from a setup with other cameras.
                        if (SelectedSingleUIData.isDataNull())
                        {
                            //"No data!"
                            MessageBox.Show(LangGet.GetMessage("CameraRelationCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }

                });
            }
        }

        /// <summary>
        /// 保存数据命令
        /// </summary>
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        // Marked as manually created before Write, so the flag is part of what
                        // gets stored.
                        UIData.IsManualCreated = true;

                        // The data is written even when the check below finds no matrix; only the
                        // separate matrix file depends on a successful calculation.
                        UIData.Write();
                        if (UIData.RelationMatrix == null)
                        {
                            MessageBox.Show(LangGet.GetMessage("CameraRelationCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            // The matrix file is keyed by the selected camera's CameraId and
                            // written into the same calibration directory that ClearData clears.
                            algorithmHelper.saveCameraRelationMatrix(SelectedSingleUIData.CameraId, UIData.RelationMatrix, UIDataManager.CalibDataDir);
                        }
                    }

                });
            }
        }
    }

    /// <summary>
    /// Carries the extra state that this view model and the calibration tasks exchange through
    /// TaskRunState.Extend. Parameter is the selected camera's item; Parameters is either the
    /// Id-only copy set from SelectedHardwareChange or uiData after Caculate. Regions is set only
    /// when the AOI task starts. Index0 and Index1 are the positions in Parameters.Datas of the two
    /// cameras being related, set by Caculate. TestCalculate is set by the align and test commands.
    /// </summary>
    public class CameraRelationObj
    {
        public CameraRelationDataItem Parameter { get; set; }

        public CameraRelationData Parameters { get; set; }
        public ObservableCollection<PrimShape> Regions { get; set; }

        /// <summary>
        /// 相机0
        /// </summary>
        public int Index0 { set; get; }
        /// <summary>
        /// 相机1
        /// </summary>
        public int Index1 { set; get; }
        /// <summary>
        /// 位置点索引
        /// </summary>
        public int PointIndex { get; set; }
        /// <summary>
        /// 是否计算成功
        /// </summary>
        public bool IsSuccessCalculate { get; set; }

        /// <summary>
        /// 是否测试计算
        /// </summary>
        public bool TestCalculate { get; set; }

    }
}
