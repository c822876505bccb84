/*
 * Runs camera calibration for a list of hardware devices. It creates one parameter record and one
 * sensor description per camera, then binds the selected camera's record, sensor and axes into a
 * task state object. Capture commands find a circle centre in the camera image, inside the first
 * drawn rectangle if there is one, and pair it with the current X/Y axis positions. These captures
 * fill start/end rows in the angle or pixel-scale lists. The calculation commands pass those rows
 * to the algorithm helper, store the fitted results in the selected record and save the
 * calibration data. SelectedHardwareChange has to run before any command that reads taskState,
 * because it is what creates it.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.PatternTemplate;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Controls.UIControl;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Input;
using MessageBox = ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.Controls.SystemCalib
{
    public class CameraParaCalibMTViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// Parameter data fetched from UIDataManager for the base parameter list. It holds one
        /// CameraParamDataItem per camera, matched by Id, and ReadDataCmd and SaveDataCmd load it
        /// from and write it to storage.
        /// </summary>
        private CameraParamData uiData;
        /// <summary>
        /// Folder under the application base directory. Template paths are built under its
        /// "Template" subfolder, one per camera Id.
        /// </summary>
        public static string CalibDataDir { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalibData");

        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;

        /// <summary>
        /// 像素精度SensorPix
        /// </summary>
        private SensorPix selectedSensor;

        /// <summary>
        /// Task instances looked up by type from TaskManager when the view model is built.
        /// </summary>
        private IRunDelegate _caculateAngle;
        private IRunDelegate _caculateXDet;
        private IRunDelegate _caculateYDet;
        private IRunDelegate _identifyCenter;

        /// <summary>
        /// Rebuilt on every hardware selection. It holds the axes, the selected camera and a
        /// CameraParaObj whose Parameter and SensorPix refer to the selected record and sensor. The
        /// commands take the camera from here.
        /// </summary>
        private TaskRunState<CameraParaObj> taskState;
        private string _templatePath;

        /// <summary>
        /// When true, cameras are keyed by the extended camera's own Id instead of the connection's
        /// ID. InitData, SelectedHardwareChange and ReadDataCmd all make the same choice, so their
        /// keys match.
        /// </summary>
        private bool _useCameraExtendId = false;

        /// <summary>
        /// One SensorPix per camera key, filled by InitData.
        /// </summary>
        private List<SensorPix> sensors = new List<SensorPix>();
        private CameraParamDataItem selectedSingleUIData;

        /// <summary>
        /// Shapes drawn on the image. Only the first one is read, and only when it is a RectRegion;
        /// it then bounds the circle search.
        /// </summary>
        private ObservableCollection<PrimShape> regions = null;
        /// <summary>
        /// Capture rows for the angle fit. Each row is a start capture plus an end capture.
        /// </summary>
        private ObservableCollection<DisplayPointData> visionCalibAngleItems = new ObservableCollection<DisplayPointData>();
        /// <summary>
        /// Capture rows for the pixel-scale fit, paired in the same way as the angle rows.
        /// </summary>
        private ObservableCollection<DisplayPointData> visionCalibPiexlItems = new ObservableCollection<DisplayPointData>();

        public CameraParaCalibMTViewModel(List<HardwareDevice> p_devices,  IParamList plist,bool useCameraExtendId) : base(plist)
        {
            // Set before InitConstruct, because InitData reads this flag to choose each camera's
            // key.
            _useCameraExtendId = useCameraExtendId;
            InitConstruct(p_devices, plist);
        }

        public CameraParaCalibMTViewModel(List<HardwareDevice> p_devices, IParamList plist) : base(plist)
        {
            InitConstruct(p_devices, plist);
        }

        public CameraParaCalibMTViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // These axes are the defaults. A later hardware selection replaces X, Y and Z only
            // when that device supplies its own, and the rotate axis is never replaced there.
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            InitConstruct(p_devices, plist);
        }

        private void InitConstruct(List<HardwareDevice> p_devices, IParamList plist)
        {
            // Must be loaded before InitData runs, because InitData adds records to this field.
            uiData = UIDataManager.Instance.GetUIData<CameraParamData>(_plist);
            _caculateAngle = TaskManager.Instance.GetIntance(typeof(CameraAngleTask));
            _caculateXDet = TaskManager.Instance.GetIntance(typeof(CameraXDetTask));
            _caculateYDet = TaskManager.Instance.GetIntance(typeof(CameraYDetTask));
            _identifyCenter = TaskManager.Instance.GetIntance(typeof(CameraIdentifyAlignCenterTask));
            Regions = new ObservableCollection<PrimShape>();
            InitData(uiData, p_devices);
            // Stored after InitData. ReadDataCmd calls InitData again with this same list after a
            // reload.
            HardwareDevices = p_devices;
        }

        protected override void SelectedHardwareChange()
        {
            // Builds the key the same way InitData does, so the lookups below find the record and
            // sensor created there. If the device has no camera object, the key is null. If
            // ConnectId is not a CameraPO, the cast throws.
            string id = ((CameraPO)selectedHardwareDevice.Camera.Camera?.ConnectId)?.ID;
            if (_useCameraExtendId)
            {
                id = selectedHardwareDevice.Camera.Id;
            }

            // A device without an axis keeps the previously assigned one.
            if (selectedHardwareDevice.AxisX != null) AxisX = selectedHardwareDevice.AxisX;
            if (selectedHardwareDevice.AxisY != null) AxisY = selectedHardwareDevice.AxisY;
            if (selectedHardwareDevice.AxisZ != null) AxisZ = selectedHardwareDevice.AxisZ;

            // SingleOrDefault gives null when no record has the key and throws when two records
            // share it.
            SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == id);
            selectedSensor = sensors.SingleOrDefault(p => p.Serial_number == id);

            // Extend references the selected record object itself, so values the commands write
            // into SelectedSingleUIData are also visible through the task state.
            taskState = new TaskRunState<CameraParaObj>
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new CameraParaObj
                {
                    Parameter = selectedSingleUIData,
                    SensorPix = selectedSensor
                }
            };
            // For example, camera Id "Cam1" gives <base>\CalibData\Template\Cam1.
            _templatePath = Path.Combine(CalibDataDir, "Template", selectedHardwareDevice.Camera.Id);
        }

        /// <summary>
        /// 单个视觉参数数据
        /// </summary>
        public CameraParamDataItem SelectedSingleUIData
        {
            get { return selectedSingleUIData; }
            set { selectedSingleUIData = value; RaisePropertyChanged("SelectedSingleUIData"); }
        }

        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set { regions = value; RaisePropertyChanged("Regions"); }
        }



        //角度拟合数据
        public ObservableCollection<DisplayPointData> VisionCalibAngleItems
        {
            get { return visionCalibAngleItems; }
            set
            {
                visionCalibAngleItems = value;
                RaisePropertyChanged("VisionCalibAngleItems");
            }
        }

        //像素精度拟合数据
        public ObservableCollection<DisplayPointData> VisionCalibPiexlItems
        {
            get { return visionCalibPiexlItems; }
            set
            {
                visionCalibPiexlItems = value;
                RaisePropertyChanged("VisionCalibPiexlItems");
            }
        }

        public void TempalteModeChecked()
        {
            // Throws if no record is selected. CircleModeChecked below sets the same flag back to
            // false.
            SelectedSingleUIData.IsPruductCalib = true;
        }

        public void CircleModeChecked()
        {
            SelectedSingleUIData.IsPruductCalib = false;
        }
        #region 标定数据初始化
        /// <summary>
        /// 标定数据加载
        /// </summary>
        /// <param name="p_uiData"></param>
        /// <param name="p_devices"></param>
        public void InitData(CameraParamData p_uiData, List<HardwareDevice> p_devices)
        {
            // Several devices that yield the same key end up with a single sensor and a single
            // record, because the first one added wins in both checks below.
            foreach (var item in p_devices)
            {
                MwCameraExtend cameraEx = item.Camera;
                string cameraId = ((CameraPO)cameraEx.Camera?.ConnectId)?.ID;
                if (_useCameraExtendId)
                {
                    cameraId = cameraEx.Id;
                }
                CameraParamDataItem data = new CameraParamDataItem();
                data.Id = cameraId;
                data.Name = cameraEx.Name;
                // Width and height are filled only when a camera object exists. Otherwise they
                // keep their default values, and the new sensor inherits them.
                if (cameraEx.Camera != null)
                {
                    CameraPO cameraPO = cameraEx.Camera.ConnectId as CameraPO;
                    data.CameraWidth = cameraPO.PixWidth;
                    data.CameraHeight = cameraPO.PixHeight;
                }
                //界面数据初始化
                if (!sensors.Exists(w => w.Serial_number == data.Id))
                {
                    var newSensor = new SensorPix();
                    newSensor.Serial_number = data.Id;
                    newSensor.Moudel_id = 0;
                    newSensor.Width = data.CameraWidth;
                    newSensor.Height = data.CameraHeight;
                    // New sensors start with both directions at -1. A sensor that already exists
                    // keeps its own values.
                    newSensor.Xdir = -1;
                    newSensor.Ydir = -1;
                    sensors.Add(newSensor);
                }
                // Checks and adds against the uiData field. Records already loaded from storage
                // are left untouched, and only cameras without a record get a blank one.
                if (!uiData.Datas.Exists(w => w.Id == cameraId))
                {
                    uiData.Datas.Add(data);
                }
            }
        }

        #endregion

        #region 命令

        /// <summary>
        ///  计算角度
        /// </summary>
        public ICommand CalibDegCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        // Builds four parallel arrays in which index i of each comes from row i.
                        // For example, a row with start pixel (10, 20), ruler (0, 0) and end pixel
                        // (110, 22), ruler (5, 0) fills index i of pixelsFrom, rulersFrom,
                        // pixelsTo and rulersTo with those points. A row still missing its
                        // EndPoint throws here, and the catch below shows the exception message.
                        int count = VisionCalibAngleItems.Count;
                        MWCalibDataStruct.MwPoint[] pixelsFrom = new MWCalibDataStruct.MwPoint[count];
                        MWCalibDataStruct.MwPoint[] pixelsTo = new MWCalibDataStruct.MwPoint[count];
                        MWCalibDataStruct.MwPoint[] rulersFrom = new MWCalibDataStruct.MwPoint[count];
                        MWCalibDataStruct.MwPoint[] rulersTo = new MWCalibDataStruct.MwPoint[count];
                        for (int i = 0; i < count; i++)
                        {
                            DisplayPointData data = VisionCalibAngleItems[i];
                            pixelsFrom[i] = new MWCalibDataStruct.MwPoint(data.StartPoint.PixelX, data.StartPoint.PixelY);
                            pixelsTo[i] = new MWCalibDataStruct.MwPoint(data.EndPoint.PixelX, data.EndPoint.PixelY);
                            rulersFrom[i] = new MWCalibDataStruct.MwPoint(data.StartPoint.RulerX, data.StartPoint.RulerY);
                            rulersTo[i] = new MWCalibDataStruct.MwPoint(data.EndPoint.RulerX, data.EndPoint.RulerY);
                        }
                        // The fit is keyed by the selected camera's Id. On success the angle and
                        // its maximum error go into the selected record and the helper's
                        // calibration data is saved. uiData itself is written only by SaveDataCmd.
                        if (algorithmHelper.CamAngle(taskState.CameraWrapper.Id, pixelsFrom, rulersFrom, pixelsTo, rulersTo, out double deg, out double error))
                        {
                            SelectedSingleUIData.XDeg = deg;
                            SelectedSingleUIData.XDegMaxError = error;
                            ZalsaLiaHelper.Instance.SaveCalibData();
                        }
                        else
                        {
                            MessageBox.Show("计算角度失败");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"计算角度失败:{ex.Message}");
                    }
                }, IsEnabled);
            }
        }


        /// <summary>
        /// 移动至角度间距
        /// </summary>
        public ICommand MoveAngleSpaceCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Relative move expressed as an absolute target. At position 12.5 with spacing
                    // 3 the target is 15.5. Value throws when the spacing is null, for example
                    // after ClearDataCmd.
                    MortorMotion.SafeAbsoluteMove(AxisX, SelectedSingleUIData.XDegSpace.Value + AxisX.GetPositionImmediate(), true);
                }, IsEnabled);
            }
        }

        /// <summary>
        /// 移动至像素精度间距
        /// </summary>
        public ICommand MovePiexlSpaceCmd
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        // Both moves are issued with the flag false, and WaitStop is then called
                        // once for both axes together.
                        MortorMotion.SafeAbsoluteMove(AxisX, SelectedSingleUIData.XDirSpace.Value + AxisX.GetPositionImmediate(), false);
                        MortorMotion.SafeAbsoluteMove(AxisY, SelectedSingleUIData.YDirSpace.Value + AxisY.GetPositionImmediate(), false);
                        SystemCallHelper.WaitStop(AxisX, AxisY);
                    }
                , IsEnabled);
            }
        }


        /// <summary>
        /// 计算像素精度
        /// </summary>
        public ICommand CalibPixelCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // As with the angle fit, every row needs both points, so a row still waiting
                    // for its end capture stops the calculation with a message.
                    if (VisionCalibPiexlItems.Any(p => p.EndPoint == null))
                    {
                        MessageBox.Show("计算像素精度失败");
                        return;
                    }
                    // Same parallel-array layout as in the angle fit, taken from the pixel-scale
                    // rows.
                    int count = VisionCalibPiexlItems.Count;
                    MWCalibDataStruct.MwPoint[] pixelsFrom = new MWCalibDataStruct.MwPoint[count];
                    MWCalibDataStruct.MwPoint[] pixelsTo = new MWCalibDataStruct.MwPoint[count];
                    MWCalibDataStruct.MwPoint[] rulersFrom = new MWCalibDataStruct.MwPoint[count];
                    MWCalibDataStruct.MwPoint[] rulersTo = new MWCalibDataStruct.MwPoint[count];

                    for (int i = 0; i < count; i++)
                    {
                        DisplayPointData data = VisionCalibPiexlItems[i];
                        pixelsFrom[i] = new MWCalibDataStruct.MwPoint(data.StartPoint.PixelX, data.StartPoint.PixelY);
                        pixelsTo[i] = new MWCalibDataStruct.MwPoint(data.EndPoint.PixelX, data.EndPoint.PixelY);
                        rulersFrom[i] = new MWCalibDataStruct.MwPoint(data.StartPoint.RulerX, data.StartPoint.RulerY);
                        rulersTo[i] = new MWCalibDataStruct.MwPoint(data.EndPoint.RulerX, data.EndPoint.RulerY);
                    }
                    // Returns a scale and a fit error for each axis. All four values are stored,
                    // and the calibration data is saved only on success.
                    if (algorithmHelper.CamScales(taskState.CameraWrapper.Id, pixelsFrom, rulersFrom, pixelsTo, rulersTo,
                        out double scaleX, out double errX, out double scaleY, out double errY))
                    {
                        SelectedSingleUIData.PixelX = scaleX;
                        SelectedSingleUIData.PixelY = scaleY;
                        SelectedSingleUIData.PixelErrorX = errX;
                        SelectedSingleUIData.PixelErrorY = errY;
                        ZalsaLiaHelper.Instance.SaveCalibData();
                    }
                    else
                    {
                        MessageBox.Show("计算像素精度失败");
                    }

                }, IsEnabled);
            }
        }

        /// <summary>
        /// Any parameter that is not a DisplayPointData is ignored. The remaining rows keep their
        /// Ids: deleting row 2 of rows 1, 2, 3 leaves 1 and 3, and the next new row gets Count + 1
        /// = 3.
        /// </summary>
        public ICommand DeleteAngleItemCommand => new DelegateCommand<object>(DeleteAngleItem);

        private void DeleteAngleItem(object selectedItem)
        {
            if (selectedItem is DisplayPointData data)
            {
                VisionCalibAngleItems.Remove(data);
            }
        }

        /// <summary>
        /// Works like the angle-row delete, but on the pixel-scale list.
        /// </summary>
        public ICommand DeletePiexlItemCommand => new DelegateCommand<object>(DeletePiexlItem);

        private void DeletePiexlItem(object selectedItem)
        {
            if (selectedItem is DisplayPointData data)
            {
                VisionCalibPiexlItems.Remove(data);
            }
        }
        /// <summary>
        /// 图像中心对齐检测
        /// </summary>
        public ICommand IdentifyAlignCenterCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Only the first region is used. Its centre and size are turned into corners.
                    // For example, centre (100, 50) with width 40 and height 20 gives left 80, top
                    // 40, right 120, bottom 60, passed to Rectangle1 as top, left, bottom, right.
                    // With no rectangle region, the rectangle stays null.
                    Rectangle1 rectangle = null;
                    if (Regions != null && Regions.Count > 0 && Regions[0].Region is RectRegion)
                    {
                        var rectReg = Regions[0].Region as RectRegion;
                        double rectLeft = rectReg.CenterPoint.X - rectReg.Width / 2;
                        double rectTop = rectReg.CenterPoint.Y - rectReg.Height / 2;
                        double rectWidth = rectReg.Width;
                        double rectHeight = rectReg.Height;

                        rectangle = new Rectangle1(rectTop, rectLeft, rectTop + rectHeight, rectLeft + rectWidth);
                    }
                    // Passes the camera, both axes and the optional rectangle. Any non-empty
                    // message that comes back is shown, whatever the outcome.
                    SystemCallHelper.VerifyCalibResult(taskState.CameraWrapper, AxisX, AxisY, rectangle,
                       out string msg);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageBox.Show(msg);
                    }
                }, IsEnabled);
            }
        }
        #region 清除数据
        /// <summary>
        /// 清除数据
        /// </summary>
        public ICommand ClearDataCmd
        {
            get
            {
                // Clears the spacings, the angle and the pixel scales of the selected record. The
                // error values are left as they are, and nothing is saved. Unlike the calculation
                // commands, this command is not given IsEnabled.
                return new DelegateCommand(() =>
                {
                    SelectedSingleUIData.XDegSpace = null;
                    SelectedSingleUIData.XDeg = null;
                    SelectedSingleUIData.XDirSpace = null;
                    SelectedSingleUIData.YDirSpace = null;
                    SelectedSingleUIData.PixelX = null;
                    SelectedSingleUIData.PixelY = null;
                });
            }
        }
        #endregion

        #region 读数据

        /// <summary>
        /// 读取数据
        /// </summary>
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Reloads the records from storage. An empty result stops the command with a
                    // message before any rebinding takes place.
                    uiData.Read();
                    if (uiData.Datas == null || uiData.Datas.Count == 0)
                    {
                        MessageBox.Show(LangGet.GetMessage("CameraParaCalibViewModelNoData"), "", " ", MessageBoxButton.OK
                            , MessageBoxImage.Information);
                        return;
                    }
                    // The records are keyed as in SelectedHardwareChange; InitData adds back a blank
                    // record for a camera that the file does not hold.
                    string id = _useCameraExtendId ? selectedHardwareDevice.Camera.Id : ((CameraPO)selectedHardwareDevice.Camera.Camera.ConnectId).ID;
                    // Restores blank records for cameras the stored data lacks, so the lookup
                    // below can succeed.
                    InitData(uiData, HardwareDevices);
                    SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == id);
                    // Read can replace the record objects, so the task state is pointed at the
                    // newly found record.
                    taskState.Extend.Parameter = selectedSingleUIData;
                    if (SelectedSingleUIData.isDataNull())
                    {
                        MessageBox.Show(LangGet.GetMessage("CameraParaCalibViewModelNoData"), "", " ", MessageBoxButton.OK
                            , MessageBoxImage.Information);
                        return;
                    }
                });
            }
        }
        #endregion

        #region 保存数据

        /// <summary>
        /// 保存数据
        /// </summary>
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Runs only when the user confirms.
                    if (MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Information) ==
                       MessageBoxResult.OK)
                    {
                        uiData.IsManualCreated = true;
                        // The records are written before the check below, so they are stored even
                        // when the selected record has no results. The helper's calibration data
                        // is saved only when it does.
                        uiData.Write();
                        if (SelectedSingleUIData.isDataNull())
                        {
                            MessageBox.Show(LangGet.GetMessage("CameraParaCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", MessageBoxButton.OK
                                  , MessageBoxImage.Information);
                            return;
                        }
                        ZalsaLiaHelper.Instance.SaveCalibData();
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// 获取角度点
        /// </summary>
        public ICommand GetAnglePointCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    AddPointToDatas(VisionCalibAngleItems);
                });
            }
        }

        /// <summary>
        /// 获取像素精度点
        /// </summary>
        public ICommand GetPixelPointCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    AddPointToDatas(VisionCalibPiexlItems);
                });
            }
        }

        /// <summary>
        /// Each successful capture either completes the last row or starts a new one. Three
        /// captures in a row give row 1 with start and end, then row 2 with only a start.
        /// </summary>
        private void AddPointToDatas(ObservableCollection<DisplayPointData> calibDataItems)
        {
            // Same corner conversion as in IdentifyAlignCenterCmd. With no rectangle region, null
            // is passed to the circle search.
            Rectangle1 rectangle = null;
            if (Regions != null && Regions.Count > 0 && Regions[0].Region is RectRegion)
            {
                var rectReg = Regions[0].Region as RectRegion;
                double rectLeft = rectReg.CenterPoint.X - rectReg.Width / 2;
                double rectTop = rectReg.CenterPoint.Y - rectReg.Height / 2;
                double rectWidth = rectReg.Width;
                double rectHeight = rectReg.Height;

                rectangle = new Rectangle1(rectTop, rectLeft, rectTop + rectHeight, rectLeft + rectWidth);
            }
            if (SystemCallHelper.GetCircleCenter(taskState.CameraWrapper, rectangle, out var msg, out var point))
            {
                // The centre's coordinates are swapped into the pixel fields and rounded to four
                // decimals. For example, a centre with X 300.123456 and Y 150.5 gives PixelX 150.5
                // and PixelY 300.1235. The ruler values are the axis positions read at capture
                // time.
                VisionCalibDataItem calibDataItem = new VisionCalibDataItem()
                {
                    PixelX = Math.Round(point.Y, 4),
                    PixelY = Math.Round(point.X, 4),
                    RulerX = Math.Round(AxisX.GetPositionImmediate(), 4),
                    RulerY = Math.Round(AxisY.GetPositionImmediate(), 4),
                };
                var lastItem = calibDataItems.LastOrDefault();
                if (lastItem != null)
                {
                    // A row whose end is still missing takes this capture as its end, and no new
                    // row is added.
                    if (lastItem.EndPoint == null)
                    {
                        lastItem.EndPoint = calibDataItem;
                        return;
                    }
                }
                DisplayPointData displayPointData = new DisplayPointData()
                {
                    Id = calibDataItems.Count + 1,
                    StartPoint = calibDataItem
                };
                calibDataItems.Add(displayPointData);

            }
            else
            {
                // When no circle is found, the helper's message is shown and no row changes.
                MessageBox.Show(msg);
            }
        }
        #endregion
    }


    /// <summary>
    /// One capture row: a start capture and an end capture. EndPoint stays null until the following
    /// capture fills it. Each setter raises a change notification, so bound lists show updates to a
    /// row that is already displayed.
    /// </summary>
    public class DisplayPointData : ZallavoFramework.Core.Common.ViewModelBase
    {
        private VisionCalibDataItem _startPoint;
        public VisionCalibDataItem StartPoint
        {
            get
            {
                return _startPoint;
            }
            set
            {
                _startPoint = value;
                RaisePropertyChanged(nameof(StartPoint));
            }
        }
        private VisionCalibDataItem _endPoint;
        public VisionCalibDataItem EndPoint
        {
            get
            {
                return _endPoint;
            }
            set
            {
                _endPoint = value;
                RaisePropertyChanged(nameof(EndPoint));
            }
        }
        /// <summary>
        /// Row number shown to the user. It is set once when the row is created and is not
        /// renumbered after deletions.
        /// </summary>
        private int _id;
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }
    }
}
