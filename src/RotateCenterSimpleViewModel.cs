/*
 * Backs a calibration screen that finds the centre of a rotary axis from two stage positions,
 * converts that centre into calibrated coordinates and saves it as a sensor calibration. Both
 * constructors load a RotateCenterData object and tie it to the first device's camera. They also
 * build one TaskRunState that every background task here shares, so each task start first writes
 * its point index into that state. Commands do one of three things: copy live axis positions into
 * UIData, start registered tasks through TaskManager inside BtnEnabled, or compute the centre
 * directly on the UI thread. The centre formula assumes point 2 is point 1 turned by 90°, which is
 * the turn StartRotateCmd makes, so point 1 is captured before that turn and point 2 after it.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.Components;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// 旋转中心
    /// </summary>
    public class RotateCenterSimpleViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// Shared mutable state passed to every task started here. Callers write Extend.PointIndex,
        /// and Regions for alignment, right before each start, and nothing resets them afterwards.
        /// </summary>
        private TaskRunState<RotateCenterObj> taskState;

        /// <summary>
        /// 根据索引居中Task
        /// </summary>
        private IRunDelegate _rotateByIndex;

        /// <summary>
        /// 根据索引移动到点Task
        /// </summary>
        private IRunDelegate _rotateMovePositionByIndex;

        /// <summary>
        /// 旋转到角度Task
        /// </summary>
        private IRunDelegate _rotateToAngle;

        /// <summary>
        /// 刀头示教计算Task
        /// </summary>
        private IRunDelegate _rotateCaculate;

        /// <summary>
        /// 示教验证计算Task
        /// </summary>
        private IRunDelegate _verifyCaculate;

        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RotateCenterSimpleViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // UIData is looked up by the parameter list, then its Id and Name are overwritten from
            // the first device's camera. That camera id becomes the key for every ruler-to-real
            // conversion and for the saved CalibXYT. An empty p_devices makes the indexer below
            // throw ArgumentOutOfRangeException, in both constructors.
            UIData = UIDataManager.Instance.GetUIData<RotateCenterData>(_plist);
            //基础信息
            SelectedHardwareDevice = p_devices[0];

            // This constructor takes X, Y and Z from the caller, while the other reads them from
            // the first device. The rotary axis is supplied explicitly in both.
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            // Regions starts empty and reaches the tasks only when an alignment copies it into
            // taskState.
            Regions = new ObservableCollection<PrimShape>(); 
            // A new list holding the same devices, so later adds or removes on the caller's list
            // do not affect it.
            HardwareDevices = new List<HardwareDevice>();
            HardwareDevices.AddRange(p_devices);

            UIData.Id = SelectedHardwareDevice.Camera.Id;
            UIData.Name = SelectedHardwareDevice.Camera.Name;

            //任务数据
            taskState = new TaskRunState<RotateCenterObj>
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new RotateCenterObj() { Data = UIData }
            };

            //绑定任务
            _rotateByIndex = TaskManager.Instance.GetIntance(typeof(RotateAlignCenterByIndexTask));
            // Each handle is fetched from TaskManager by task type and later passed back to
            // TaskManager.AsyncStart together with taskState.
            _rotateMovePositionByIndex = TaskManager.Instance.GetIntance(typeof(RotateCenterMoveToPointByIndex));
            _rotateToAngle = TaskManager.Instance.GetIntance(typeof(RotateToAngleTask));
            _rotateCaculate = TaskManager.Instance.GetIntance(typeof(RotateCenterCaculateTask));
            _verifyCaculate = TaskManager.Instance.GetIntance(typeof(RotateVerifyTask));
        }

        /// <summary>
        /// Variant for devices that carry their own X, Y and Z axes. Apart from where those come
        /// from, it builds the same UIData, taskState and task handles as the first constructor.
        /// </summary>
        public RotateCenterSimpleViewModel(List<HardwareDevice> p_devices, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            UIData = UIDataManager.Instance.GetUIData<RotateCenterData>(_plist);

            //基础信息
            SelectedHardwareDevice = p_devices[0];
            // The axes must be set before taskState is built below, because the state is
            // initialised from these properties.
            AxisX = SelectedHardwareDevice.AxisX;
            AxisY = SelectedHardwareDevice.AxisY;
            AxisZ = SelectedHardwareDevice.AxisZ;

            AxisRotate = p_axisRotate;
            Regions = new ObservableCollection<PrimShape>();
            HardwareDevices = new List<HardwareDevice>();
            HardwareDevices.AddRange(p_devices);

            UIData.Id = SelectedHardwareDevice.Camera.Id;
            UIData.Name = SelectedHardwareDevice.Camera.Name;

            //任务数据
            taskState = new TaskRunState<RotateCenterObj>
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new RotateCenterObj() { Data = UIData }
            };

            //绑定任务
            _rotateByIndex = TaskManager.Instance.GetIntance(typeof(RotateAlignCenterByIndexTask));
            _rotateMovePositionByIndex = TaskManager.Instance.GetIntance(typeof(RotateCenterMoveToPointByIndex));
            _rotateToAngle = TaskManager.Instance.GetIntance(typeof(RotateToAngleTask));
            _rotateCaculate = TaskManager.Instance.GetIntance(typeof(RotateCenterCaculateTask));
            _verifyCaculate = TaskManager.Instance.GetIntance(typeof(RotateVerifyTask));
        }

        private RotateCenterData uiData;
        /// <summary>
        /// The setter raises PropertyChanged even when the same instance is assigned again.
        /// ReadDataCmd relies on this to refresh bindings after Read changes the object in place.
        /// </summary>
        public RotateCenterData UIData
        {
            get { return uiData; }
            set { uiData = value; RaisePropertyChanged(nameof(UIData)); }
        }

        private ObservableCollection<PrimShape> regions = null;
        /// <summary>
        /// Shapes handed to the alignment task. The current list instance is copied into taskState
        /// at each alignment start, so replacing Regions takes effect on the next alignment.
        /// </summary>
        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set { regions = value; RaisePropertyChanged(nameof(Regions)); }
        }

        #region Task
        /// <summary>
        /// Index 0 is used by AlignPointCmd and 1 to 5 by the numbered commands. The index is only
        /// stored in the shared state for the task to read.
        /// </summary>
        public void startCameraAlignCenterTask(int PointIndex)
        {
            // Only alignment refreshes Regions in the shared state. The move, rotate, calculate
            // and verify tasks see whatever the last alignment copied.
            taskState.Regions = regions;
            taskState.Extend.PointIndex = PointIndex;
            BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_rotateByIndex, taskState); });
        }

        /// <summary>
        /// Same shared state as alignment; only the point index is changed before the move task
        /// starts.
        /// </summary>
        public void startMoveToPointTask(int PointIndex)
        {
            taskState.Extend.PointIndex = PointIndex;
            BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_rotateMovePositionByIndex, taskState); });
        }

        /// <summary>
        /// The rotate task receives the same shared state, with just the point index updated.
        /// </summary>
        public void startRotateToDegTask(int PointIndex)
        {
            taskState.Extend.PointIndex = PointIndex;
            BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_rotateToAngle, taskState); });
        }
        #endregion

        #region Command
        /// <summary>
        /// 设置坐标点1
        /// </summary>
        public ICommand SetPoint1Cmd
        {
            get
            {
                // A new DelegateCommand is built on every read of the property. Unlike the align,
                // move and rotate commands, the capture commands pass no IsEnabled argument.
                return new DelegateCommand(() =>
                {
                    // Copies the axes' current actual positions as point 1.
                    // CalculateRotateCenterCmd refuses to run until both point 1 and point 2 are
                    // non-null.
                    UIData.AxisPoint1X = AxisX.State.ActualPos;
                    UIData.AxisPoint1Y = AxisY.State.ActualPos;
                });
            }
        }

        /// <summary>
        /// 设置坐标点2
        /// </summary>
        public ICommand SetPoint2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Captured after the 90° turn from point 1, which is the relation the centre
                    // formula assumes.
                    UIData.AxisPoint2X = AxisX.State.ActualPos;
                    UIData.AxisPoint2Y = AxisY.State.ActualPos;
                });
            }
        }

        /// <summary>
        /// 设置起始度数
        /// </summary>
        public ICommand SetStartDegCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // StartDeg is set here and cleared by ClearDataCmd. No calculation in this
                    // view model reads it.
                    UIData.StartDeg = AxisRotate.State.ActualPos;
                });
            }
        }

        //对焦
        public ICommand AlignPointCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Index 0 is an alignment slot of its own, separate from points 1 to 5, and
                    // has no move or rotate command.
                    startCameraAlignCenterTask(0);
                }, IsEnabled);
            }
        }

        //对焦点1
        public ICommand AlignPoint1Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(1);
                }, IsEnabled);
            }
        }

        //移动到点1
        public ICommand MoveToPoint1Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(1);
                }, IsEnabled);
            }
        }

        //旋转到角度1
        public ICommand RotateToDeg1Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(1);
                }, IsEnabled);
            }
        }


        //对焦点2
        public ICommand AlignPoint2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(2);
                }, IsEnabled);
            }
        }

        //移动到点2
        public ICommand MoveToPoint2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(2);
                }, IsEnabled);
            }
        }

        //旋转到角度2
        public ICommand RotateToDeg2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(2);
                }, IsEnabled);
            }
        }
        //对焦点3
        public ICommand AlignPoint3Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Points 3 to 5 use the same three task paths. None of them feed
                    // CalculateRotateCenterCmd, which reads only points 1 and 2.
                    startCameraAlignCenterTask(3);
                }, IsEnabled);
            }
        }

        //移动到点3
        public ICommand MoveToPoint3Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(3);
                }, IsEnabled);
            }
        }

        //旋转到角度3
        public ICommand RotateToDeg3Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(3);
                }, IsEnabled);
            }
        }
        //对焦点4
        public ICommand AlignPoint4Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(4);
                }, IsEnabled);
            }
        }

        //移动到点4
        public ICommand MoveToPoint4Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(4);
                }, IsEnabled);
            }
        }

        //旋转到角度4
        public ICommand RotateToDeg4Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(4);
                }, IsEnabled);
            }
        }
        //对焦点5
        public ICommand AlignPoint5Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(5);
                }, IsEnabled);
            }
        }

        //移动到点5
        public ICommand MoveToPoint5Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(5);
                }, IsEnabled);
            }
        }

        //旋转到角度5
        public ICommand RotateToDeg5Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(5);
                }, IsEnabled);
            }
        }

        /// <summary>
        /// 计算转换
        /// </summary>
        private void Caculate()
        {
            // Starts the calculation task on the shared state, so it also sees the last written
            // PointIndex and Regions.
            BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_rotateCaculate, taskState); });
        }

        /// <summary>
        /// Like VerifyCmd, this passes no IsEnabled to the command.
        /// </summary>
        public ICommand CalculateCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    Caculate();
                });
            }
        }

        public ICommand CalculateRotateCenterCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    double centerRulerX = 0;
                    double centerRulerY = 0;
                    // Only points 1 and 2 enter the formula. Any missing coordinate stops the
                    // command before any result field changes.
                    if (UIData.AxisPoint1X == null || UIData.AxisPoint1Y == null || UIData.AxisPoint2X == null || UIData.AxisPoint2Y == null)
                    {
                        MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelUncollectedData"), null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // When exactly one of IsForwardRotate and IsClockwise is true, point 2 is
                    // treated as point 1 turned +90° (x towards y) about the centre. When both or
                    // neither are true, point 1 is treated as point 2 turned that way, which swaps
                    // the two points in the formula.
                    if ((UIData.IsForwardRotate ^ UIData.IsClockwise))
                    {
                        // Solving P2 − C = R(P1 − C) for a +90° turn gives these two lines. For
                        // example, P1 = (10, 0) and P2 = (0, 10) give Cx = (0 − 10 + 10 + 0)/2 = 0
                        // and Cy = (10 + 0 + 0 − 10)/2 = 0.
                        centerRulerX = (double)(UIData.AxisPoint2X - UIData.AxisPoint2Y + UIData.AxisPoint1X + UIData.AxisPoint1Y) / 2;
                        centerRulerY = (double)(UIData.AxisPoint2Y + UIData.AxisPoint2X + UIData.AxisPoint1Y - UIData.AxisPoint1X) / 2;
                    }
                    else
                    {
                        // Same formula with the points swapped. The same P1 = (10, 0) and P2 = (0,
                        // 10) here give C = (10, 10), the centre of the opposite 90° turn.
                        centerRulerX = (double)(UIData.AxisPoint1X - UIData.AxisPoint1Y + UIData.AxisPoint2X + UIData.AxisPoint2Y) / 2;
                        centerRulerY = (double)(UIData.AxisPoint1Y + UIData.AxisPoint1X + UIData.AxisPoint2Y - UIData.AxisPoint2X) / 2;
                    }
                    // The stage-coordinate centre is kept even if the conversions below fail,
                    // whereas the real centre is then cleared.
                    UIData.RotateCenterRulerX = centerRulerX;
                    UIData.RotateCenterRulerY = centerRulerY;
                    Point realPoint1;
                    // Both points are converted with the camera id as both identifiers. Because &=
                    // does not short-circuit, the second conversion still runs after a failed
                    // first one, and the flag stays true only if both succeed.
                    bool converted = ZalsaLiaHelper.Instance.Get_real_by_ruler(UIData.Id, UIData.Id, new Point((double)UIData.AxisPoint1X, (double)UIData.AxisPoint1Y), out realPoint1);
                    Point realPoint2;
                    converted &= ZalsaLiaHelper.Instance.Get_real_by_ruler(UIData.Id, UIData.Id, new Point((double)UIData.AxisPoint2X, (double)UIData.AxisPoint2Y), out realPoint2);
                    // A failed conversion leaves no real centre, so none can be saved to the sensor.
                    if (!converted)
                    {
                        UIData.RotateCenterX = null;
                        UIData.RotateCenterY = null;
                        MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelFailedToObtainTruthValueConfirmTheCalibrationDataIsCorrect"), null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    double centerRealX = 0;
                    double centerRealY = 0;
                    // The centre is solved again from the converted points instead of converting
                    // the stage-coordinate centre. This means the calibrated centre comes from the
                    // same two captures under the same xor rule.
                    if (UIData.IsForwardRotate ^ UIData.IsClockwise)
                    {
                        centerRealX = (realPoint2.X - realPoint2.Y + realPoint1.X + realPoint1.Y) / 2;
                        centerRealY = (realPoint2.Y + realPoint2.X + realPoint1.Y - realPoint1.X) / 2;
                    }
                    else
                    {
                        centerRealX = (realPoint1.X - realPoint1.Y + realPoint2.X + realPoint2.Y) / 2;
                        centerRealY = (realPoint1.Y + realPoint1.X + realPoint2.Y - realPoint2.X) / 2;
                    }
                    // These are the values SaveDataCmd requires before it writes the sensor
                    // calibration.
                    UIData.RotateCenterX = centerRealX;
                    UIData.RotateCenterY = centerRealY;
                });
            }
        }

        public ICommand CaculateRealCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Converts wherever X and Y are right now, independent of the captured points.
                    // On failure the previous CurrentRealX and CurrentRealY are left untouched.
                    double rulerX = AxisX.State.ActualPos;
                    double rulerY = AxisY.State.ActualPos;
                    bool converted = ZalsaLiaHelper.Instance.Get_real_by_ruler(UIData.Id, UIData.Id, new Point(rulerX, rulerY), out var p);
                    if (converted)
                    {
                        UIData.CurrentRealX = p.X;
                        UIData.CurrentRealY = p.Y;
                    }
                    else
                    {
                        MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelFailedToObtainTruthValueConfirmTheCalibrationDataIsCorrect"), null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                });
            }
        }

        //示教
        public ICommand StartRotateCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Taken here, on the UI thread, so the boxes below are shown there.
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    BtnEnabled(() =>
                        Task.Run(() =>
                        {
                            try
                            {
                                // The sign follows IsForwardRotate, the same flag that selects the
                                // branch of the centre formula together with IsClockwise.
                                double distance = UIData.IsForwardRotate ? 90 : -90;
                                // A relative move from the current angle, so running the command
                                // twice turns the axis 180° in total.
                                MortorMotion.SafeRelativeMove(AxisRotate, distance, false);
                                // Blocks this worker thread until the axis stops, so the message
                                // below appears only after the turn has finished.
                                SystemCallHelper.WaitStop(AxisRotate);
                                dispatcher.Invoke(() =>
                                {
                                    MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelRotatedInPlace"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                });
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the move or the wait is shown through the
                                // captured dispatcher instead of escaping the task.
                                dispatcher.Invoke(() => MessageBox.Show(ex.Message.ToString(), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk));
                            }
                        })
                    );
                });
            }
        }

        private void Verify()
        {
            // Starts verification on the shared state with whatever PointIndex and Regions were
            // written last.
            BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_verifyCaculate, taskState); });
        }

        public ICommand VerifyCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    Verify();
                });
            }
        }

        //清空
        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Resets every captured and computed value, including points 3 to 5 and the
                    // verification fields. Id, Name and the IsForwardRotate and IsClockwise flags
                    // are left as they are, and nothing is written to storage until SaveDataCmd
                    // runs.
                    UIData.StartDeg = null;
                    UIData.DegSpace = null;
                    UIData.AxisPoint1X = null;
                    UIData.AxisPoint1Y = null;
                    UIData.AxisPoint2X = null;
                    UIData.AxisPoint2Y = null;
                    UIData.AxisPoint3X = null;
                    UIData.AxisPoint3Y = null;
                    UIData.AxisPoint4X = null;
                    UIData.AxisPoint4Y = null;
                    UIData.AxisPoint5X = null;
                    UIData.AxisPoint5Y = null;
                    UIData.RotateCenterRulerX = null;
                    UIData.RotateCenterRulerY = null;
                    UIData.RotateCenterX = null;
                    UIData.RotateCenterY = null;
                    UIData.CurrentRealX = null;
                    UIData.CurrentRealY = null;
                    UIData.RotateRealX = null;
                    UIData.RotateRealY = null;
                    UIData.VerifyRotateDeg = null;
                });
            }
        }

        //读数据
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Read refreshes the existing object in place. SaveDataCmd sets
                    // IsManualCreated before Write, so this check treats anything not saved
                    // through that command as no data.
                    uiData.Read();
                    if (!uiData.IsManualCreated)
                    {
                        MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // Reassigning the same instance only raises PropertyChanged, so the
                        // bindings pick up the values just read.
                        UIData = uiData;
                        // A second warning covers a record that was saved but that isDataNull
                        // reports as empty.
                        if (uiData.isDataNull())
                        {
                            MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                });
            }
        }

        //保存数据
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        // The screen data is written as soon as the user confirms, even when no
                        // centre has been computed. Only the sensor calibration below depends on
                        // the centre.
                        uiData.IsManualCreated = true;
                        uiData.Write();
                        if (UIData.RotateCenterX == null || UIData.RotateCenterY == null)
                        {
                            MessageBox.Show(LangGet.GetMessage("RotateCenterSimpleViewModelNotCalculatedOrCalculatedIncorrectly"), null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        /// 示教参数
                        CalibXYT calibXYT = new CalibXYT(UIData.Id, 2, (double)UIData.RotateCenterX, (double)UIData.RotateCenterY, 0);
                        // Built from the camera id and the real centre from
                        // CalculateRotateCenterCmd, then handed to SaveSensor.
                        ZalsaLiaHelper.Instance.SaveSensor(calibXYT);
                    }
                });
            }
        }

        #endregion

    }
}
