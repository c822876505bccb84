/*
 * Runs a rotation-centre calibration screen. Commands move the X/Y axes and the rotate axis to
 * numbered points, align the camera at each point, then calculate, verify, clear, read or save the
 * result. Both constructors build one TaskRunState holding the axes, the camera and a
 * RotateCenterObj wrapping UIData. Every task starts with that same object, so the point-based
 * methods set PointIndex on it just before starting. After calculation, the centre is converted
 * into axis coordinates for RulerPoint. Saving writes UIData to file and then passes the centre to
 * ZalsaLiaHelper as a sensor calibration.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.Components;
using ZalmeFen.Device;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using ZalmeFen.ManagerService;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ZalmeFen.Controls.SystemCalib.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using ZallavoMessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;
namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// Commands are rebuilt on every getter call. Each point command passes a fixed index:
    /// alignment uses 0 to 5, while moves and rotations use 1 to 5. Point commands use IsEnabled()
    /// as their can-execute check; calculate, verify, read, save and clear have none.
    /// </summary>
    public class RotateCenterCalibViewModel : SystemBaseViewModel
    {

        /// <summary>
        /// Shared by all tasks started from this view model. Only PointIndex and Regions change
        /// after construction, so a task sees whatever index the last start method wrote.
        /// </summary>
        private TaskRunState<RotateCenterObj> taskState;

        /// <summary>
        /// Uses the passed axes directly. The device becomes both the selected device and the only
        /// entry in HardwareDevices.
        /// </summary>
        public RotateCenterCalibViewModel(HardwareDevice p_device,
            IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // UIData is fetched from UIDataManager by the parameter list, so view models built
            // with the same list get whatever instance the manager returns for it.
            UIData = UIDataManager.Instance.GetUIData<RotateCenterData>(_plist);
            this.SelectedHardwareDevice = p_device;
            this.AxisX = p_axisX;
            this.AxisY = p_axisY;
            this.AxisZ = p_axisZ;
            this.AxisRotate = p_axisRotate;
            this.Regions = new ObservableCollection<PrimShape>();
            this.HardwareDevices = new List<HardwareDevice> { p_device };
            UIData.Id = p_device.Camera.Id;
            UIData.Name = p_device.Camera.Name;
            // The task state reads the camera from the selectedHardwareDevice field, which must
            // already be set when this initializer runs.
            taskState = new TaskRunState<RotateCenterObj>
            {
                AxisX = this.AxisX,
                AxisY = this.AxisY,
                AxisZ = this.AxisZ,
                AxisRotate = this.AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new RotateCenterObj
                {
                    Data = this.UIData
                },
            };
            // Task handles are resolved once here by type. The start methods only pass them to
            // TaskManager.AsyncStart along with taskState.
            _rotateByIndex = TaskManager.Instance.GetIntance(typeof(RotateAlignCenterByIndexTask));
            _rotateMovePositionByIndex = TaskManager.Instance.GetIntance(typeof(RotateCenterMoveToPointByIndex));
            _rotateToAngle = TaskManager.Instance.GetIntance(typeof(RotateToAngleTask));
            _rotateCaculate = TaskManager.Instance.GetIntance(typeof(RotateCenterCaculateTask));
            _verifyCaculate = TaskManager.Instance.GetIntance(typeof(RotateVerifyTask));
        }

        /// <summary>
        /// X, Y and Z axes, plus the camera Id and Name, come from the first device in the list.
        /// Only the rotate axis is passed in separately.
        /// </summary>
        public RotateCenterCalibViewModel(List<HardwareDevice> p_devices,
            IAxis p_axisRotate,
            IParamList plist) : base(plist)
        {
            UIData = UIDataManager.Instance.GetUIData<RotateCenterData>(_plist);
            // FirstOrDefault returns null on an empty list, and the next line then throws, so
            // p_devices must hold at least one device.
            var d = p_devices.FirstOrDefault();
            this.AxisX = d.AxisX;
            this.AxisY = d.AxisY;
            this.AxisZ = d.AxisZ;
            this.AxisRotate = p_axisRotate;
            this.Regions = new ObservableCollection<PrimShape>();
            this.HardwareDevices = p_devices;
            UIData.Id = d.Camera.Id;
            UIData.Name = d.Camera.Name;
            // This constructor does not assign SelectedHardwareDevice, so the camera comes from
            // whatever selectedHardwareDevice holds when this runs.
            taskState = new TaskRunState<RotateCenterObj>
            {
                AxisX = this.AxisX,
                AxisY = this.AxisY,
                AxisZ = this.AxisZ,
                AxisRotate = this.AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new RotateCenterObj
                {
                    Data = this.UIData
                },
            };
            _rotateByIndex = TaskManager.Instance.GetIntance(typeof(RotateAlignCenterByIndexTask));
            _rotateMovePositionByIndex = TaskManager.Instance.GetIntance(typeof(RotateCenterMoveToPointByIndex));
            _rotateToAngle = TaskManager.Instance.GetIntance(typeof(RotateToAngleTask));
            _rotateCaculate = TaskManager.Instance.GetIntance(typeof(RotateCenterCaculateTask));
            _verifyCaculate = TaskManager.Instance.GetIntance(typeof(RotateVerifyTask));
        }

        /// <summary>
        /// Axis-frame coordinates of the rotation centre, filled after calculation. CaculateRealCmd
        /// also overwrites it with the current X/Y axis positions.
        /// </summary>
        Point _rulerPoint = new Point();
        public Point RulerPoint
        {
            get => _rulerPoint;
            set
            {
                _rulerPoint = value;
                this.RaisePropertyChanged("RulerPoint");
            }
        }

        RotateCenterData uiData;
        public RotateCenterData UIData
        {
            get { return uiData; }
            set
            {
                uiData = value;
                this.RaisePropertyChanged("UIData");
            }
        }

        /// <summary>
        /// Regions reach taskState only when an align task starts. Move and rotate tasks see the
        /// collection as it was at the last alignment.
        /// </summary>
        ObservableCollection<PrimShape> regions = null;
        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set
            {
                regions = value;
                this.RaisePropertyChanged("Regions");
            }
        }

        ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;
        IRunDelegate _rotateByIndex;

        /// <summary>
        /// Stores the current Regions and the point index in the shared task state, then hands a
        /// lambda that starts the align task to BtnEnabled.
        /// </summary>
        public void startCameraAlignCenterTask(int PointIndex)
        {
            taskState.Regions = regions;
            taskState.Extend.PointIndex = PointIndex;
            Func<Task> func = () =>
            {
                return TaskManager.Instance.AsyncStart(_rotateByIndex, taskState);
            };
            BtnEnabled(func);
        }

        IRunDelegate _rotateMovePositionByIndex;
        /// <summary>
        /// Only the point index changes here, and the move task reads everything else from
        /// taskState as set at construction.
        /// </summary>
        public void startMoveToPointTask(int PointIndex)
        {
            taskState.Extend.PointIndex = PointIndex;

            Func<Task> func = () =>
            {
                return TaskManager.Instance.AsyncStart(_rotateMovePositionByIndex, taskState);
            };
            BtnEnabled(func);
        }

        IRunDelegate _rotateToAngle;
        /// <summary>
        /// Same pattern as the move task: PointIndex selects which point's angle the rotate task
        /// uses.
        /// </summary>
        public void startRotateToDegTask(int PointIndex)
        {
            taskState.Extend.PointIndex = PointIndex;
            Func<Task> func = () =>
            {
                return TaskManager.Instance.AsyncStart(_rotateToAngle, taskState);
            };
            BtnEnabled(func);

        }

        /// <summary>
        /// Captures the rotate axis's actual position as the start angle. This runs immediately,
        /// not as a task.
        /// </summary>
        public ICommand SetStartDegCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    UIData.StartDeg = AxisRotate.State.ActualPos;
                });
            }
        }
        public ICommand AlignPointCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(0);
                }, () => IsEnabled());
            }
        }

        public ICommand AlignPoint1Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(1);
                }, () => IsEnabled());
            }
        }

        public ICommand MoveToPoint1Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(1);
                }, () => IsEnabled());
            }

        }

        public ICommand RotateToDeg1Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(1);
                }, () => IsEnabled());
            }
        }

        public ICommand AlignPoint2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(2);
                }, () => IsEnabled());
            }
        }

        public ICommand MoveToPoint2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(2);
                }, () => IsEnabled());
            }

        }

        public ICommand RotateToDeg2Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(2);
                }, () => IsEnabled());
            }
        }

        public ICommand AlignPoint3Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(3);
                }, () => IsEnabled());
            }
        }

        public ICommand MoveToPoint3Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(3);
                }, () => IsEnabled());
            }

        }

        public ICommand RotateToDeg3Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(3);
                }, () => IsEnabled());
            }
        }

        public ICommand AlignPoint4Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(4);
                }, () => IsEnabled());
            }
        }

        public ICommand MoveToPoint4Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(4);
                }, () => IsEnabled());
            }

        }

        public ICommand RotateToDeg4Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(4);
                }, () => IsEnabled());
            }
        }

        public ICommand AlignPoint5Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startCameraAlignCenterTask(5);
                }, () => IsEnabled());
            }
        }

        public ICommand MoveToPoint5Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startMoveToPointTask(5);
                }, () => IsEnabled());
            }

        }

        public ICommand RotateToDeg5Cmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    startRotateToDegTask(5);
                }, () => IsEnabled());
            }
        }

        IRunDelegate _rotateCaculate;
        /// <summary>
        /// The conversion waits for the calculation task to finish, so it reads the RotateCenterX/Y
        /// that task left in UIData.
        /// </summary>
        private void Caculate()
        {
            Func<Task> func = async () =>
             {
                 await TaskManager.Instance.AsyncStart(_rotateCaculate, taskState);
                 // Converts the computed real-world centre into axis (ruler) coordinates for the
                 // RulerPoint display; RotateCenterX/Y stay in the real frame. The cast to
                 // double throws if either value is null, for example just after ClearDataCmd. A
                 // failed conversion keeps the last ruler point and says so.
                 if (!ZalsaLiaHelper.Instance.GetRulerByReal(SelectedHardwareDevice.Camera.Id, HardwareDevices[0].Camera.Id, new Point((double)UIData.RotateCenterX, (double)UIData.RotateCenterY), out var ruler))
                 {
                     ZallavoMessageBox.Show(LangGet.GetMessage("RotateCenterCalibViewModelFailedToObtainTruthValueConfirmTheCalibrationDataIsCorrect"), null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                     return;
                 }
                 // The backing field is assigned and the change raised by hand, which notifies the
                 // view the same way the RulerPoint setter does.
                 _rulerPoint = ruler;
                 this.RaisePropertyChanged("RulerPoint");
             };
            BtnEnabled(func);
        }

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

        /// <summary>
        /// Converts the live X/Y axis position into real coordinates and shows it as
        /// CurrentRealX/Y. On failure the current values stay and a message is shown.
        /// </summary>
        public ICommand CaculateRealCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The X/Y axis positions are written into the existing _rulerPoint without
                    // raising a change event for RulerPoint.
                    _rulerPoint.X = AxisX.State.ActualPos;
                    _rulerPoint.Y = AxisY.State.ActualPos;
                    // Both camera ids passed are UIData.Id, so the conversion is made within this
                    // camera's own calibration.
                    var converted = ZalsaLiaHelper.Instance.Get_real_by_ruler(UIData.Id, UIData.Id, _rulerPoint, out var point);
                    if (converted)
                    {
                        UIData.CurrentRealX = point.X;
                        UIData.CurrentRealY = point.Y;
                    }
                    else
                    {
                        string message = LangGet.GetMessage("RotateCenterCalibViewModelFailedToObtainTruthValueConfirmTheCalibrationDataIsCorrect");
                        ZallavoMessageBox.Show(message, null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                    }
                });
            }
        }

        IRunDelegate _verifyCaculate;

        /// <summary>
        /// Starts the verify task with the shared state, including whatever PointIndex the last
        /// point command set.
        /// </summary>
        private void Verify()
        {
            Func<Task> func = () =>
             {
                 return TaskManager.Instance.AsyncStart(_verifyCaculate, taskState);
             };
            BtnEnabled(func);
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

        /// <summary>
        /// Compares the expected real rotation point with the real position of the axes now. For
        /// example, RotateRealX 10.5 and a converted X of 10.2 give DeviationX 0.3.
        /// </summary>
        public ICommand AlignVerifyCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    var ruler = new Point(AxisX.State.ActualPos, AxisY.State.ActualPos);

                    var converted = ZalsaLiaHelper.Instance.Get_real_by_ruler(UIData.Id, UIData.Id, ruler, out var real);
                    if (converted)
                    {
                        // The casts throw if RotateRealX or RotateRealY is null, for example after
                        // ClearDataCmd.
                        UIData.DeviationX = (double)UIData.RotateRealX - real.X;
                        UIData.DeviationY = (double)UIData.RotateRealY - real.Y;
                    }
                    else
                    {
                        string message = LangGet.GetMessage("RotateCenterCalibViewModelFailedToObtainTruthValueConfirmTheCalibrationDataIsCorrect");
                        ZallavoMessageBox.Show(message, null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                    }
                });
            }
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public ICommand ClearDataCmd
        {
            get
            {
                // Resets every point, angle, centre and real value to null. DeviationX/Y and
                // IsManualCreated are left as they are.
                return new DelegateCommand(() =>
                {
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


        /// <summary>
        ///  读取数据
        /// </summary>
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Read loads into the same instance. IsManualCreated then tells whether the
                    // stored data came from a save, since SaveDataCmd sets it before writing.
                    uiData.Read();
                    if (!uiData.IsManualCreated)
                    {
                        string message = LangGet.GetMessage("RotateCenterCalibViewModelNoData");
                        ZallavoMessageBox.Show(message, "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                        return;
                    }
                    // Reassigns the same object to raise the UIData change, so bindings refresh
                    // after Read.
                    UIData = uiData;
                    // Data that has the created flag but empty values is still shown. The message
                    // only warns about it.
                    if (uiData.isDataNull())
                    {
                        string message = LangGet.GetMessage("RotateCenterCalibViewModelNoData");
                        ZallavoMessageBox.Show(message, "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                    }
                });
            }
        }

        /// <summary>
        /// 存储数据
        /// </summary>
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (ZallavoMessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.None) != MessageBoxResult.OK)
                    {
                        return;
                    }
                    // The flag is set and the file written before the centre check, so a save with
                    // no calculated centre still writes the file but skips the sensor update.
                    uiData.IsManualCreated = true;
                    uiData.Write();//存文件
                    if (UIData.RotateCenterX == null ||
                                UIData.RotateCenterY == null)
                    {
                        string message = LangGet.GetMessage("RotateCenterCalibViewModelNotCalculatedOrCalculatedIncorrectly");
                        ZallavoMessageBox.Show(message, null, " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                        return;
                    }
                    // The calibration is built from the camera Id, the centre in real coordinates
                    // and the fixed arguments shown, then saved through ZalsaLiaHelper.
                    SemiconductorVisionAlgorithm.SemiCalib.CalibXYT calibXYT = new SemiconductorVisionAlgorithm.SemiCalib.CalibXYT(UIData.Id,
                      2, (double)UIData.RotateCenterX, (double)UIData.RotateCenterY, 0);
                    ZalsaLiaHelper.Instance.SaveSensor(calibXYT);
                });
            }
        }

    }

    /// <summary>
    /// Payload carried in taskState.Extend. Both constructors set Data to the view model's UIData,
    /// and the start methods set PointIndex before each task starts.
    /// </summary>
    public class RotateCenterObj
    {
        public RotateCenterData Data { get; set; }
        public int PointIndex { get; set; }
    }
}
