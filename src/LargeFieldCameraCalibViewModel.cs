/*
 * Drives a WPF calibration page that collects point data from a large-field camera and a second
 * camera for a calibration task. One LargeFieldData object is shared between the bound UIData and
 * the TaskRunState handed to background tasks. The constructor builds that shared state, picks the
 * small camera's ID and adds one data entry per device. The first entry receives clicked pixel
 * positions, sorted into five image regions; the second receives positions read from the X and Y
 * axes. Commands start the move-by-index, move-to-point and calibration tasks through TaskManager,
 * snap and display a mapped image, and save the data and the resulting relation matrix. The
 * verification path needs CalibVerifyRulerPosTask to fill a target before MoveToVerifyCamTask can
 * move there.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.SystemCalib.CalibData;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Model;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;
using SemiParams = SemiconductorVisionAlgorithm.SemiParams;
using Task = System.Threading.Tasks.Task;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// LargeField Camera Calibration
    /// </summary>
    public class LargeFieldCameraCalibViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// UIData
        /// </summary>
        public bool IsXYNeedConvert { get; set; } = true;
        /// <summary>
        /// Cameras listed here by serial number are skipped by InitData when it builds data
        /// entries.
        /// </summary>
        List<SensorPix> sensors = new List<SensorPix>();
        /// <summary>
        /// State handed to every task started here. After the constructor its Extend.Data is the
        /// same LargeFieldData object as UIData, so edits made in the view are the data the tasks
        /// receive. Extend.SmallCameraId, Extend.PointIndex and PixX/PixY carry the other task
        /// inputs.
        /// </summary>
        private TaskRunState<LargeFieldCameraObj> taskState;
        /// <summary>
        /// These task instances are fetched once from TaskManager in the constructor and reused on
        /// every start. They move to one of the numbered points by index, move to a coordinate, and
        /// run the calibration computation.
        /// </summary>
        private IRunDelegate _LargeMovePositionByIndex;
        private IRunDelegate _movePosition;
        private IRunDelegate _largeFieldVision;
        string smallCameraId;
        /// <summary>
        /// Copy of the full device list, taken before the calibrated device is removed from
        /// HardwareDevices; ReadDataCmd rebuilds default entries from it.
        /// </summary>
        List<HardwareDevice> devices;

        /// <summary>
        /// Order matters here. InitData runs while taskState.Extend.Data is still a fresh
        /// LargeFieldData, so new entries go into that object's list. UIData adopts that list only
        /// if it was loaded with no entries. Afterwards Extend.Data is pointed at UIData, so the
        /// view and the tasks share one object.
        /// </summary>
        public LargeFieldCameraCalibViewModel(bool isFine, List<HardwareDevice> p_devices, int systemCalibIndex, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // Calibration data for this parameter list comes from UIDataManager; entries it
            // already holds are kept by InitData.
            UIData = UIDataManager.Instance.GetUIData<LargeFieldData>(_plist);
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            taskState = new TaskRunState<LargeFieldCameraObj>
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                Extend = new LargeFieldCameraObj() { Data = new LargeFieldData() },
            };
            // In fine mode the small camera is always device 1, so at least two devices are
            // needed; otherwise it is the device at systemCalibIndex.
            if (isFine)
            {
                taskState.Extend.SmallCameraId = p_devices[1].Camera.Id;
            }
            else
            {
                taskState.Extend.SmallCameraId = p_devices[systemCalibIndex].Camera.Id;
            }
            // The header names device 1 and is only set when there is more than one device.
            if (p_devices.Count > 1)
                CameraHeader = LangGet.GetMessage("LargeFieldCameraCalibViewModelStep2") + p_devices[1].Camera.Name + "坐标";
            InitData(UIData, p_devices);
            devices = new List<HardwareDevice>(p_devices);
            HardwareDevices = new List<HardwareDevice>();
            // HardwareDevices ends up as the caller's own list rather than a copy, so the RemoveAt
            // below also shortens p_devices; devices, copied above, keeps every entry.
            HardwareDevices = p_devices;
            taskState.Extend.Data = UIData;
            // With three or more devices the calibrated one is dropped from the selectable list;
            // with exactly two, both stay selectable.
            if (HardwareDevices.Count > 2)
            {
                HardwareDevices.RemoveAt(systemCalibIndex);
            }
            _largeFieldVision = TaskManager.Instance.GetIntance(typeof(LargeFieldCameraCalibTask));
            _LargeMovePositionByIndex = TaskManager.Instance.GetIntance(typeof(LargeMoveToPointByIndex));
            _movePosition = TaskManager.Instance.GetIntance(typeof(MoveToPoint));
        }
        /// <summary>
        /// Number of calibration points shown. Only the second constructor sets it, so the first
        /// constructor leaves it 0 and all five rows visible.
        /// </summary>
        int _pcnt;
        public LargeFieldCameraCalibViewModel(bool isFine, List<HardwareDevice> p_devices, int systemCalibIndex, int pcnt, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : this(isFine, p_devices, systemCalibIndex, p_axisX, p_axisY, p_axisZ, p_axisRotate, plist)
        {
            // ChangeGridLen runs after the delegated constructor has finished, so row visibility
            // follows pcnt.
            _pcnt = pcnt;
            ChangeGridLen();
        }
        /// <summary>
        /// A value of 3 hides rows four and five, and 4 hides row five. Any other value leaves both
        /// visible, because their fields default to true.
        /// </summary>
        private void ChangeGridLen()
        {
            if (_pcnt == 3)
            {
                FourHeight = false;
                FiveHeight = false;
            }
            else if (_pcnt == 4)
            {
                FiveHeight = false;
            }
        }

        /// <summary>
        /// Flags the selection as the large-field camera when its connection ID matches the first
        /// entry's Id. RecordCameraMousePos only records pixels while this flag is set. With no
        /// entries the flag keeps its previous value.
        /// </summary>
        protected override void SelectedHardwareChange()
        {
            // The ID comes from the connection object's CameraPO, the same source InitData uses
            // for entry Ids, so the two are comparable.
            var cameraId = (selectedHardwareDevice.Camera.Camera.ConnectId as CameraPO).ID;
            if (taskState.Extend.Data.Datas.Count > 0)
                IsSelectLargeWideCamera = taskState.Extend.Data.Datas[0].Id == cameraId;
        }

        /// <summary>
        /// Bound visibility of the fourth point row; ChangeGridLen clears it for three-point
        /// setups.
        /// </summary>
        private bool _fourHeight = true;
        public bool FourHeight
        {
            get { return _fourHeight; }
            set
            {
                _fourHeight = value;
                RaisePropertyChanged("FourHeight");
            }
        }
        /// <summary>
        /// Bound visibility of the fifth point row; ChangeGridLen clears it for three- and
        /// four-point setups.
        /// </summary>
        private bool _fiveHeight = true;
        public bool FiveHeight
        {
            get { return _fiveHeight; }
            set
            {
                _fiveHeight = value;
                RaisePropertyChanged("FiveHeight");
            }
        }

        /// <summary>
        /// Stage X target for MoveToPhotoPoint, edited in the view; PhotoPointY below is its Y
        /// counterpart.
        /// </summary>
        private double photoPointX = 0.0;
        public double PhotoPointX
        {
            get { return photoPointX; }
            set
            {
                photoPointX = value;
                RaisePropertyChanged("PhotoPointX");
            }
        }

        private double photoPointY = 0.0;
        public double PhotoPointY
        {
            get { return photoPointY; }
            set
            {
                photoPointY = value;
                RaisePropertyChanged("PhotoPointY");
            }
        }

        #region command
        /// <summary>
        /// 开始校正
        /// </summary>
        public ICommand StartCorrectionCmd
        {
            // Each command getter returns a new DelegateCommand. This one passes no IsEnabled
            // condition, unlike the move and calibration commands.
            get { return new DelegateCommand(() => { StartCorrection(); }); }
        }

        /// <summary>
        /// 移动到拍照位置
        /// </summary>
        public ICommand MoveToPhotoPointCmd
        {
            // Enabled through the base class's IsEnabled condition, as are the other move,
            // verification and calibration commands.
            get { return new DelegateCommand(() => { MoveToPhotoPoint(); }, IsEnabled); }
        }

        /// <summary>
        /// 进行标定运算
        /// </summary>
        public ICommand CalibLargeFieldCmd
        {
            get { return new DelegateCommand(() => { StartCalculateCalib(); }, IsEnabled); }
        }

        /// <summary>
        /// 记录当前X,Y坐标为 点1
        /// </summary>
        /// <returns></returns>
        public ICommand RecordPiont1PosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        // Needs a second data entry and both axes. Any exception, including a
                        // failed parse, is swallowed, so the point just stays unchanged.
                        if (UIData.Datas.Count > 1 && AxisX != null && AxisY != null)
                        {
                            // Formatting to six decimals and parsing back rounds the position,
                            // e.g. 12.3456789 becomes 12.345679. Both steps use the current
                            // culture, so they agree on the decimal separator. Points 2 to 5 below
                            // are recorded the same way.
                            UIData.Datas[1].Point1X = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                            UIData.Datas[1].Point1Y = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// 记录当前X,Y坐标为 点2
        /// </summary>
        /// <returns></returns>
        public ICommand RecordPiont2PosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        if (UIData.Datas.Count > 1 && AxisX != null && AxisY != null)
                        {
                            UIData.Datas[1].Point2X = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                            UIData.Datas[1].Point2Y = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// 记录当前X,Y坐标为 点3
        /// </summary>
        /// <returns></returns>
        public ICommand RecordPiont3PosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        if (UIData.Datas.Count > 1 && AxisX != null && AxisY != null)
                        {
                            UIData.Datas[1].Point3X = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                            UIData.Datas[1].Point3Y = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// 记录当前X,Y坐标为 点4
        /// </summary>
        /// <returns></returns>
        public ICommand RecordPiont4PosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        if (UIData.Datas.Count > 1 && AxisX != null && AxisY != null)
                        {
                            UIData.Datas[1].Point4X = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                            UIData.Datas[1].Point4Y = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// 记录当前X,Y坐标为 点5
        /// </summary>
        /// <returns></returns>
        public ICommand RecordPiont5PosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    try
                    {
                        if (UIData.Datas.Count > 1 && AxisX != null && AxisY != null)
                        {
                            UIData.Datas[1].Point5X = double.Parse(AxisX.State.ActualPos.ToString("F6"));
                            UIData.Datas[1].Point5Y = double.Parse(AxisY.State.ActualPos.ToString("F6"));
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// 移动到点1位置
        /// </summary>
        public ICommand MoveToPoint1Cmd
        {
            // Puts 1 into the shared state as the point index before starting the move task; the
            // other move commands differ only in the index.
            get { return new DelegateCommand(() => { startMoveToPointTask(1); }, IsEnabled); }
        }

        /// <summary>
        /// 移动到点2位置
        /// </summary>
        public ICommand MoveToPoint2Cmd
        {
            get { return new DelegateCommand(() => { startMoveToPointTask(2); }, IsEnabled); }
        }

        /// <summary>
        /// 移动到点3位置
        /// </summary>
        public ICommand MoveToPoint3Cmd
        {
            get { return new DelegateCommand(() => { startMoveToPointTask(3); }, IsEnabled); }
        }

        /// <summary>
        /// 移动到点4位置
        /// </summary>
        public ICommand MoveToPoint4Cmd
        {
            get { return new DelegateCommand(() => { startMoveToPointTask(4); }, IsEnabled); }
        }

        /// <summary>
        /// 移动到点5位置
        /// </summary>
        public ICommand MoveToPoint5Cmd
        {
            get { return new DelegateCommand(() => { startMoveToPointTask(5); }, IsEnabled); }
        }

        /// <summary>
        /// 移动到点验证位置
        /// </summary>
        public ICommand MoveToVerifyCamCmd
        {
            // Moves to the target filled by CalibVerifyRulerPosCmd and refuses to start while that
            // target is empty.
            get { return new DelegateCommand(() => { MoveToVerifyCamTask(); }, IsEnabled); }
        }

        /// <summary>
        /// 标定验证尺位置
        /// </summary>
        public ICommand CalibVerifyRulerPosCmd
        {
            get { return new DelegateCommand(() => { CalibVerifyRulerPosTask(); }, IsEnabled); }
        }

        /// <summary>
        /// 计算像素位置并赋值到最大视野位置上
        /// </summary>
        public ICommand ReturnPixCmd
        {
            // The first entry's camera size decides which of the five point slots the current
            // pixel fills; with no entries, indexing Datas[0] throws.
            get { return new DelegateCommand(() => { RecordCameraMousePos(CurrentPixX, CurrentPixY, taskState.Extend.Data.Datas[0].CameraHeight, taskState.Extend.Data.Datas[0].CameraWidth); }); }
        }

        /// <summary>
        /// Does the same recording as ReturnPixCmd but can be called directly, without a command.
        /// </summary>
        public void RecordPixAction()
        {
            RecordCameraMousePos(CurrentPixX, CurrentPixY, taskState.Extend.Data.Datas[0].CameraHeight, taskState.Extend.Data.Datas[0].CameraWidth);
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        /// <returns></returns>
        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Clears all ten point coordinates in every entry, pixel and axis entries
                    // alike. Verification values and the relation matrix are kept.
                    foreach (var item in uiData.Datas)
                    {
                        item.Point1X = null;
                        item.Point1Y = null;
                        item.Point2X = null;
                        item.Point2Y = null;
                        item.Point3X = null;
                        item.Point3Y = null;
                        item.Point4X = null;
                        item.Point4Y = null;
                        item.Point5X = null;
                        item.Point5Y = null;
                    }
                });
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Read fills the current object. If nothing is loaded, the default entries are
                    // rebuilt from all the devices passed in, the calibrated one included.
                    // Otherwise the property is reassigned so the view gets a change notice.
                    uiData.Read();
                    if (uiData.Datas == null || uiData.Datas.Count == 0)
                    {
                        MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        InitData(UIData, devices);
                    }
                    else
                    {
                        UIData = uiData;
                    }
                });
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns></returns>
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The data is marked as manually created and written before the matrix check.
                    // It is therefore saved even when the warning below appears.
                    UIData.IsManualCreated = true;
                    uiData.Write();
                    if (uiData.RelationMatrix == null)
                    {
                        MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // The matrix is stored under the first entry's camera Id in the
                        // calibration data directory.
                        ZalsaLiaHelper.Instance.saveCameraRelationMatrix(uiData.Datas[0].Id, uiData.RelationMatrix, UIDataManager.CalibDataDir); //保存 Camera 1 -> Camera 2 矩阵
                    }
                });
            }
        }

        #endregion command

        /// <summary>
        /// Backing field, replaced in the constructor by the object from UIDataManager.
        /// ClearDataCmd, ReadDataCmd and SaveDataCmd use it directly; it is the same object that
        /// UIData returns.
        /// </summary>
        private LargeFieldData uiData = new LargeFieldData();
        /// <summary>
        /// UI绑定数据
        /// </summary>
        public LargeFieldData UIData
        {
            get
            {
                return uiData;
            }
            set
            {
                uiData = value;
                RaisePropertyChanged("UIData");
            }
        }

        /// <summary>
        /// 初始化数据，用于第一次加载。
        /// </summary>
        /// <param name="p_uiData"></param>
        /// <param name="p_devices"></param>
        public void InitData(LargeFieldData p_uiData, List<HardwareDevice> p_devices)
        {
            // Appends one entry per device whose camera ID is not in sensors, taking Id, name and
            // pixel size from the CameraPO connection object. Entries go into
            // taskState.Extend.Data.Datas, not into p_uiData, and in device order. Nothing is
            // cleared first, so every call adds entries again.
            foreach (HardwareDevice item in p_devices)
            {
                MwCameraExtend cameraDevice = item.Camera;
                CameraPO camPO = cameraDevice.Camera.ConnectId as CameraPO;
                string cameraId = camPO.ID;
                if (!sensors.Exists(w => w.Serial_number == cameraId))
                {
                    if (cameraDevice.Camera != null)
                        taskState.Extend.Data.Datas.Add(
                            new LargeFieldDataItem()
                            {
                                Id = cameraId,
                                Name = cameraDevice.Name,
                                CameraWidth = camPO.PixWidth,
                                CameraHeight = camPO.PixHeight
                            }
                       );
                }
                // When UIData has no entries it takes the very same list object, so later appends
                // in this loop show up in UIData too. Once it holds entries it is left alone.
                if (UIData.Datas.Count == 0)
                {
                    UIData.Datas = taskState.Extend.Data.Datas;
                }
            }
        }

        #region 测试功能变量以及测试Command方法
        private string _cameraHeader;
        /// <summary>
        /// 视野坐标Header
        /// </summary>
        public string CameraHeader
        {
            get { return _cameraHeader; }
            set
            {
                _cameraHeader = value;
                RaisePropertyChanged("CameraHeader");
            }
        }

        /// <summary>
        /// While true, picked pixels are sorted into the five point slots of the first entry; the
        /// default is true.
        /// </summary>
        private bool isRecordCameraPix = true;
        /// <summary>
        /// 是否更新视野坐标
        /// </summary>
        public bool IsUseCameraPix
        {
            get
            {
                return isRecordCameraPix;
            }
            set
            {
                isRecordCameraPix = value;
                RaisePropertyChanged("IsUseCameraPix");
            }
        }

        /// <summary>
        /// One-shot flag: RecordCameraMousePos stores the next picked pixel as the verification
        /// pixel and then clears this flag.
        /// </summary>
        private bool isUseVerifyPix = false;
        /// <summary>
        /// 是否更新视野坐标
        /// </summary>
        public bool IsUseVerifyPix
        {
            get
            {
                return isUseVerifyPix;
            }
            set
            {
                isUseVerifyPix = value;
                RaisePropertyChanged("IsUseVerifyPix");
            }
        }

        /// <summary>
        /// Pixel X read by ReturnPixCmd and RecordPixAction; CurrentPixY below is its Y
        /// counterpart.
        /// </summary>
        private double currentPixX = 0.0;
        /// <summary>
        /// 当前像素位置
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

        /// <summary>
        /// Set by SelectedHardwareChange; pixel recording does nothing while it is false.
        /// </summary>
        private bool isSelectLargeWideCamera = false;
        /// <summary>
        /// 当前相机为大视野相机
        /// </summary>
        public bool IsSelectLargeWideCamera
        {
            get { return isSelectLargeWideCamera; }
            set
            {
                isSelectLargeWideCamera = value;
                RaisePropertyChanged("IsSelectLargeWideCamera");
            }
        }


        private double currentPixY = 0.0;
        /// <summary>
        /// 当前像素位置
        /// </summary>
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
        /// Bound image, set by StartCorrection from the mapped snapshot.
        /// </summary>
        private ImageSource _imageSource = null;
        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                RaisePropertyChanged("ImageSource");
            }
        }
        /// <summary>
        /// 开始获取图片
        /// </summary>
        public void StartCorrection()
        {
            // SnapImage runs outside the try, so its failures are not shown by the message box
            // below.
            CameraData cameraData = SelectedHardwareDevice.Camera.SnapImage();
            SemiParams.Camera cvImage = new SemiParams.Camera();
            try
            {
                // The raw frame is copied into unmanaged memory because map_image takes a pointer.
                // The finally block releases this input buffer whether mapping succeeds or not.
                int size = cameraData.BufferData.Length;
                var imagePtr = Marshal.AllocHGlobal(size);
                Marshal.Copy(cameraData.BufferData, 0, imagePtr, size);
                cvImage.Ptr = imagePtr;
                cvImage.Height = (int)cameraData.Height;
                cvImage.Width = (int)cameraData.Width;
                cvImage.Type = "byte";
                // Maps the snapped frame for the selected camera. The managed copy below is sized
                // from outimage's width and height, not from the input frame.
                CalibManager.Instance.map_image(cvImage, SelectedHardwareDevice.Camera.Id, 4, out SemiParams.Camera outimage); //窗口化
                // Bit is used as bytes per pixel, matching UpdateBitmap: a 2448 × 2048 output with
                // Bit 1 gives 5,013,504 bytes.
                byte[] managedArray = new byte[outimage.Width * outimage.Height * cameraData.Bit];
                Marshal.Copy(outimage.Ptr, managedArray, 0, managedArray.Length);
                ImageSource = UpdateBitmap(managedArray, outimage.Width, outimage.Height, cameraData.Bit);
                MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibViewModelCollectionSuccessfully"), "", "", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            finally
            {
                if (cvImage.Ptr!=null) Marshal.FreeHGlobal(cvImage.Ptr);
            }
        }

        /// <summary>
        /// 移动到拍照位置
        /// </summary>
        public void MoveToPhotoPoint()
        {
            try
            {
                // Each axis target is written into that axis's parameters before its move call,
                // and X is commanded before Y.
                taskState.AxisX.Param.AbsPos = PhotoPointX;
                taskState.AxisX.AbsoluteMove();
                taskState.AxisY.Param.AbsPos = PhotoPointY;
                taskState.AxisY.AbsoluteMove();
            }
            catch (OperationCanceledException)
            {
                // A cancelled move shows the exit message; any other error shows its own text.
                MessageBox.Show(LangGet.GetMessage("DelegateBaseExitProcess"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// 更新图像
        /// </summary>
        /// <param name="byt"></param>
        /// <returns></returns>
        private WriteableBitmap UpdateBitmap(byte[] byt, int width, int height, int bitCnt)
        {
            // Default DPI values   
            double dpiX = 96;
            double dpiY = 96;
            // Pixel format and pixels setting  
            PixelFormat pixelFormat;
            // bitCnt is bytes per pixel: 1 gives Gray8, 3 gives Bgr24, and any other value, 4
            // included, gives Bgra32.
            switch (bitCnt)
            {
                case 1:
                    pixelFormat = PixelFormats.Gray8;
                    break;
                case 3:
                    pixelFormat = PixelFormats.Bgr24;
                    break;
                default:
                    pixelFormat = PixelFormats.Bgra32;
                    break;
            }
            // Create WriteableBitmap  
            WriteableBitmap bitMap = new WriteableBitmap(width, height, dpiX, dpiY, pixelFormat, null);
            /// Use this code to Lock and Unlock the bitmap and update it   
            bitMap.Lock();
            // The back buffer is only written between Lock and Unlock. Marking the whole image as
            // dirty makes WPF redraw all of it after Unlock.
            Marshal.Copy(byt, 0, bitMap.BackBuffer, byt.Length);
            bitMap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            bitMap.Unlock();

            return bitMap;
        }
        public void startMoveToPointTask(int PointIndex)
        {
            // PointIndex reaches the task inside the shared state. The returned task is not
            // awaited, so this method returns at once.
            taskState.Extend.PointIndex = PointIndex;
            Task task = BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_LargeMovePositionByIndex, taskState); });
        }

        /// <summary>
        /// Parameters are x, y, then height and width. The verification pick and the region pick
        /// are separate checks, so with both flags on a single pick fills both.
        /// </summary>
        private void RecordCameraMousePos(double x, double y, double height, double width)
        {
            //Patten采集后，设置远心坐标系下坐标
            if (IsSelectLargeWideCamera && IsUseVerifyPix)
            {
                UIData.VerifyPixX = x;
                UIData.VerifyPixY = y;
                IsUseVerifyPix = false;
            }
            if (IsSelectLargeWideCamera && IsUseCameraPix)
            {
                //判断中心点
                if (Math.Abs((width / 2) - x) < (width / 6) && Math.Abs((height / 2) - y) < (height / 6))
                {
                    UIData.Datas[0].Point5X = x;
                    UIData.Datas[0].Point5Y = y;

                }
                // The image diagonals split the rest: x is scaled by the width and y by the height.
                else if (y * width > x * height)
                {
                    // Here y/height exceeds x/width. If y/height also exceeds 1 − x/width, the
                    // pick lies in the triangle on the y = height edge and fills point 3;
                    // otherwise it is on the x = 0 edge and fills point 4. Example for 1200 × 900:
                    // (100, 450) fails the centre test, 450·1200 = 540000 > 100·900 = 90000, and
                    // 1100·900 = 990000 is not below 540000, so it fills point 4.
                    if ((width - x) * height < y * width)
                    {
                        UIData.Datas[0].Point3X = x;
                        UIData.Datas[0].Point3Y = y;
                    }
                    else
                    {
                        UIData.Datas[0].Point4X = x;
                        UIData.Datas[0].Point4Y = y;
                    }
                }
                else
                {
                    // Here y/height is at most x/width, ties included. If x/width exceeds 1 −
                    // y/height, the pick is on the x = width edge and fills point 2; otherwise it
                    // is on the y = 0 edge and fills point 1. Example for 1200 × 900: (1100, 450)
                    // gives 540000, which is not above 990000, then 450·1200 = 540000 < 990000, so
                    // it fills point 2.
                    if ((height - y) * width < x * height)
                    {
                        UIData.Datas[0].Point2X = x;
                        UIData.Datas[0].Point2Y = y;

                    }
                    else
                    {
                        UIData.Datas[0].Point1X = x;
                        UIData.Datas[0].Point1Y = y;
                    }
                }
            }
        }

        public void MoveToVerifyCamTask()
        {
            // The verify target must already hold values from CalibVerifyRulerPosTask.
            if (!UIData.VerifyCamX.HasValue || !UIData.VerifyCamY.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("MoveToPointThePointPositionMustBeDetermined"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The verification target goes into PixX and PixY of the shared state, which the
            // MoveToPoint task receives; the start does not wait for the move.
            taskState.PixX = (double)UIData.VerifyCamX;
            taskState.PixY = (double)UIData.VerifyCamY;
            Task task = BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_movePosition, taskState); });
        }

        public void StartCalculateCalib()
        {
            // Copies the view's conversion flag into the data and points the task data at the
            // current UIData before the calibration task starts.
            UIData.IsXYNeedConvert = IsXYNeedConvert;//保存数据到UIData
            taskState.Extend.Data = UIData;
            Task task = BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_largeFieldVision, taskState); });
        }

        public void CalibVerifyRulerPosTask()
        {
            // Needs a verification pixel picked while IsUseVerifyPix was on.
            if (!UIData.VerifyPixX.HasValue || !UIData.VerifyPixY.HasValue)
            {
                MessageBox.Show("未获取验证的像素坐标");
                return;
            }
            Point _point = new Point((double)UIData.VerifyPixY, (double)UIData.VerifyPixX);
            Point resultPoint = new Point();
            // Conversion takes two steps. The first entry's pixel becomes a real position through
            // that camera's ruler data. That position then becomes ruler coordinates for the
            // second entry relative to the small camera. The result is the target
            // MoveToVerifyCamTask moves to.
            CalibManager.Instance.get_real_by_ruler(UIData.Datas[0].Id, _point, ref resultPoint);
            CalibManager.Instance.get_ruler_by_real(UIData.Datas[1].Id, taskState.Extend.SmallCameraId, resultPoint, out Point rulerPoint);
            UIData.VerifyCamX = rulerPoint.X;
            UIData.VerifyCamY = rulerPoint.Y;
        }
        #endregion 测试功能变量以及测试Command方法

        /// <summary>
        /// LargeFieldCameraCalib Task Need Param
        /// </summary>
        public class LargeFieldCameraObj
        {
            /// <summary>
            /// LargeFieldCameraCalibTask Data
            /// </summary>
            public LargeFieldData Data { get; set; }

            /// <summary>
            /// MoveToPointByIndex Task Need Param
            /// </summary>
            public string SmallCameraId { get; set; }

            /// <summary>
            /// MoveToPointByIndex Task Need Param
            /// </summary>
            public int PointIndex { get; set; }
        }
    }
}
