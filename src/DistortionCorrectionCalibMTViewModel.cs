/*
 * Drives a camera distortion-correction calibration screen. It keeps one data item and one
 * SensorPix for each device camera, tracks the pair for the selected device, and starts
 * calibration and motion tasks with them. Construction loads the shared DistortionCorrectionData,
 * adds any missing items and sensors, and fetches the task instances once. Selecting a device
 * rebuilds taskState from its camera, axes and data item; most start methods copy the current
 * Regions into that state and pass it to TaskManager.AsyncStart through BtnEnabled. The pixel X
 * and Y tasks instead get a state built from the item's CameraId, the selected sensor and Regions.
 */
using ZallavoControl.Controls;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib.Tasks;
using SemiconductorVisionAlgorithm.SemiCalib;
using ZalmeFen.Device.Drivers;
using ZallavoControl.Language;
using ZalmeFen.ManagerService;

using ZalmeFen.Device;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// Axis properties, selectedHardwareDevice, HardwareDevices, IsEnabled, BtnEnabled and
    /// GetCameraParaTaskState come from SystemBaseViewModel. taskState stays null until
    /// SelectedHardwareChange has run, so every start method that uses it needs a device selected
    /// first.
    /// </summary>
    public class DistortionCorrectionCalibMTViewModel : SystemBaseViewModel

    {
        /// <summary>
        /// InitData uses this flag to choose whether an item's CameraId is the camera extend Id or
        /// the connected CameraPO's ID.
        /// </summary>
        bool _useCameraExtendId = false;

        public DistortionCorrectionCalibMTViewModel(List<HardwareDevice> p_devices, IParamList plist, bool useCameraExtendId)
           : base(plist)
        {
            // This must be set before InitConstruct, because InitData reads it to choose how
            // CameraId is filled.
            _useCameraExtendId = useCameraExtendId;
           
            InitConstruct(p_devices, plist);
        }
        public DistortionCorrectionCalibMTViewModel(List<HardwareDevice> p_devices, IParamList plist)
            : base(plist)
        {
            // useCameraExtendId keeps its false default here, so each item's CameraId comes from
            // the connected CameraPO.
            InitConstruct(p_devices, plist);
        }
        /// <summary>
        /// Axes given here act as defaults. SelectedHardwareChange replaces X, Y and Z with a
        /// device's own axes where it has them, while in this class AxisRotate is set only here.
        /// </summary>
        public DistortionCorrectionCalibMTViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist)
            : base(plist)
        {
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            InitConstruct(p_devices, plist);
        }


        /// <summary>
        /// 初始化构筑
        /// </summary>
        /// <param name="p_devices"></param>
        /// <param name="plist"></param>
        void InitConstruct(List<HardwareDevice> p_devices, IParamList plist)
        {

            // InitData works on this uiData field, not only on its parameter, so the field must be
            // assigned before that call.
            uiData = UIDataManager.Instance.GetUIData<DistortionCorrectionData>(plist);

            InitData(uiData, p_devices);
            // Each task is fetched once by type, and the same reference is started again on every
            // click.
            _motionPlat = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.MotionAxisXFlatTask));
            _motionStartPosition = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.MotionSetStartPointTask));
            _motionMoveSp = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.MotionMoveStartPointTask));
            _distortionCorrectionCalib = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.DistortionCorrectionCalibMTTask));

            _caculateXDet = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.CameraXDetTask));
            _caculateYDet = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.CameraYDetTask));
            _identifyCenter = TaskManager.Instance.GetIntance(typeof(ZalmeFen.Controls.SystemCalib.Tasks.DistoritionCameraIdentifyAlignCenterTask));
            // Regions starts as an empty collection, so the tasks receive an empty list until
            // shapes are added or the collection is replaced.
            Regions = new ObservableCollection<PrimShape>();
            HardwareDevices = p_devices;
        }


        DistortionCorrectionData uiData;

        /// <summary>
        /// Holds one SensorPix per camera, keyed by a Serial_number equal to the camera extend Id.
        /// Entries are only ever added, never removed, so they survive a data reload.
        /// </summary>
        List<SemiconductorVisionAlgorithm.SemiCalib.SensorPix> sensors = new List<SemiconductorVisionAlgorithm.SemiCalib.SensorPix>();

        /// <summary>
        /// These pixel coordinates are bound from the view. startCalibTask copies them into
        /// taskState at start time, so edits made after the click do not reach a running task.
        /// </summary>
        double currentPixX = 0;
        public double CurrentPixX
        {
            get { return currentPixX; }
            set
            {
                currentPixX = value;
                RaisePropertyChanged("CurrentPixX");
            }
        }
        double currentPixY = 0;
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
        /// Shared state for the motion, calibration and align-center tasks. It is rebuilt on each
        /// device change, so Regions and PixX/PixY set on the earlier state are lost, and each
        /// start method copies them in again.
        /// </summary>
        TaskRunState<DistortionCorrectionDataItem> taskState;  //任务状态

        IRunDelegate _motionPlat;
        IRunDelegate _motionStartPosition;
        IRunDelegate _motionMoveSp;
        IRunDelegate _distortionCorrectionCalib;

        IRunDelegate _caculateXDet;
        IRunDelegate _caculateYDet;
        IRunDelegate _identifyCenter;

        /// <summary>
        /// 设备改变时
        /// </summary>
        protected override void SelectedHardwareChange()
        {
            // The data item and the sensor are both looked up by the camera Id. SingleOrDefault
            // throws if two sensors share that serial number.
            var cid = selectedHardwareDevice.Camera.Id;
            SelectedSingleUIData = uiData.GetDistortionCorrectionUISingleData(selectedHardwareDevice.Camera.Id);
            selectedSensor = sensors.SingleOrDefault(p => p.Serial_number == cid);


            // An axis is replaced only when the device has one; otherwise the axis from the
            // constructor or from the previously selected device stays in place.
            if (selectedHardwareDevice.AxisX != null) AxisX = selectedHardwareDevice.AxisX;
            if (selectedHardwareDevice.AxisY != null) AxisY = selectedHardwareDevice.AxisY;
            if (selectedHardwareDevice.AxisZ != null) AxisZ = selectedHardwareDevice.AxisZ;


            // Extend points at the same item the view edits, so whatever a task writes into it is
            // what ClearDataCmd resets and SaveDataCmd writes.
            taskState = new TaskRunState<DistortionCorrectionDataItem>
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = selectedSingleUIData,
            };
        }


        /// <summary>
        /// This is null when no sensor has the camera Id, and the pixel X and Y start methods need
        /// it to be non-null.
        /// </summary>
        SensorPix selectedSensor;
        DistortionCorrectionDataItem selectedSingleUIData;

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
            get
            {
                return regions;
            }
            set
            {
                // A replaced collection is picked up at the next task start, because each start
                // method copies the current reference into its task state.
                regions = value;
                RaisePropertyChanged("Regions");
            }
        }
        /// <summary>
        /// Makes sure each device camera has a data item, matched by Id, and a sensor. An existing
        /// item keeps its calibration values and only its CameraId is refreshed. Example: two
        /// devices whose cameras have Ids A and B, with the loaded data holding only A. Afterwards
        /// Datas holds A with its old values plus a new item B with Id, Name and CameraId set, and
        /// sensors holds one entry for each.
        /// </summary>
        void InitData(DistortionCorrectionData p_uiData, List<HardwareDevice> p_devices)
        {
            if (this._useCameraExtendId)
            {
                foreach (var d in p_devices)
                {
                    ZalmeFen.ManagerService.MwCameraExtend cameraExtend = d.Camera;
                    var cpo = cameraExtend.Camera?.ConnectId as CameraPO;
                    DistortionCorrectionDataItem newItem = uiData.Datas.Find(w => w.Id == cameraExtend.Id);
                    if (newItem != null)
                    {
                        newItem.CameraId = cameraExtend.Id;
                    }
                    else
                    {
                        newItem = new DistortionCorrectionDataItem();
                        newItem.Id = cameraExtend.Id;
                        newItem.Name = cameraExtend.Name;
                        newItem.CameraId = cameraExtend.Id;
                        uiData.Datas.Add(newItem);
                    }


                    // Width and height stay 0 when the device has no camera, so the sensor is then
                    // created with a zero size.
                    int width = 0;
                    int height = 0;
                    if (cameraExtend.Camera != null)
                    {
                        var cameraPO = cameraExtend.Camera.ConnectId as CameraPO;
                        width = cameraPO.PixWidth;
                        height = cameraPO.PixHeight;
                    }

                    // A sensor that already exists is left unchanged, so its size and Deg are not
                    // refreshed by a later call.
                    if (!sensors.Exists(w => w.Serial_number == cameraExtend.Id))
                    {
                        var newSensor = new SensorPix();
                        newSensor.Serial_number = cameraExtend.Id;
                        newSensor.Moudel_id = 0;
                        newSensor.Width = width;
                        newSensor.Height = height;
                        newSensor.Xdir = -1;
                        newSensor.Ydir = -1;
                        sensors.Add(newSensor);
                    }

                }
            }
            else
            {
                // This branch reads Camera and its ConnectId without a null check, so here each
                // device needs a connected camera whose ConnectId is a CameraPO.
                foreach (var d in p_devices)
                {
                    ZalmeFen.ManagerService.MwCameraExtend cameraExtend = d.Camera;
                    var cpo = cameraExtend.Camera.ConnectId as CameraPO;
                    DistortionCorrectionDataItem newItem = uiData.Datas.Find(w => w.Id == cameraExtend.Id);

                    if (newItem != null)
                    {
                        // CameraId here is the CameraPO's ID, which can differ from the extend Id
                        // used to find the item.
                        newItem.CameraId = cpo.ID;
                    }
                    else
                    {
                        newItem = new DistortionCorrectionDataItem();
                        newItem.Id = cameraExtend.Id;
                        newItem.Name = cameraExtend.Name;
                        newItem.CameraId = cpo.ID;
                        uiData.Datas.Add(newItem);
                    }
                    if (!sensors.Exists(w => w.Serial_number == cameraExtend.Id))
                    {
                        sensors.Add(new SensorPix() { Serial_number = cameraExtend.Id, Moudel_id = 0, Width = cpo.PixWidth, Height = cpo.PixHeight, Xdir = -1, Ydir = -1 });
                    }
                }
            }
        }
        public void startAdjustXDirFlatTask()
        {
            taskState.Regions = regions;

            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_motionPlat, taskState);
            }, null);  //所有按钮可用

        }

        public void startSetStartPointTask()
        {
            taskState.Regions = regions;

            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_motionStartPosition, taskState);
            }, "BtnEnable");  //所有按钮可用
        }

        public void startMoveToStartPointTask()
        {
            taskState.Regions = regions;

            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_motionMoveSp, taskState);
            }, "BtnEnable");  //所有按钮可用

        }

        public void startCalibTask()
        {
            // Pixel coordinates are set only by this start. The other starts leave whatever an
            // earlier calibration start put into the same state.
            taskState.PixX = CurrentPixX;
            taskState.PixY = CurrentPixY;

            taskState.Regions = regions;
            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_distortionCorrectionCalib, taskState);
            }, "BtnEnable");  //所有按钮可用
        }

        public void CancelCurrentTask()
        {
            // Cancels only the distortion calibration task; the motion, pixel and align-center
            // tasks are not stopped by this.
            _distortionCorrectionCalib.Cancel();
        }

        public void StartCameraXCaliTask()
        {
            // Uses its own state, built from the item's CameraId, the selected sensor and Regions,
            // instead of taskState. It therefore needs both SelectedSingleUIData and
            // selectedSensor to be set.
            var cameraParaState = GetCameraParaTaskState(SelectedSingleUIData.CameraId, selectedSensor, regions);
            // Deg is set after the state is built, on the same sensor object that was passed into
            // it.
            selectedSensor.Deg = 0;//传递角度，这里暂定为0
            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_caculateXDet, cameraParaState);
            }, null);  //所有按钮可用
        }

        public void StartCameraYCaliTask()
        {
            var cameraParaState = GetCameraParaTaskState(SelectedSingleUIData.CameraId, selectedSensor, regions);
            selectedSensor.Deg = 0;//传递角度，这里暂定为0
            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_caculateYDet, cameraParaState);
            }, null);  //所有按钮可用
        }

        public void StartIdentifyAlignCenterTask()
        {
            taskState.Regions = regions;

            BtnEnabled(() =>
            {
                return TaskManager.Instance.AsyncStart(_identifyCenter, taskState);
            }, null);  //所有按钮可用

        }
        /// <summary>
        /// Each get returns a new command whose CanExecute is the base IsEnabled. The commands
        /// below follow the same pattern, except StopCalibCmd.
        /// </summary>
        public ICommand CalibPixelXCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        StartCameraXCaliTask();
                    }, IsEnabled);
            }
        }

        public ICommand CalibPixelYCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        StartCameraYCaliTask();
                    }, IsEnabled);
            }
        }
        /// <summary>
        /// 移动到对位中心：根据输入的目标坐标，计算中心点，刷新Sensor值后再移动过去
        /// </summary>
        public ICommand IdentifyAlignCenterCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        StartIdentifyAlignCenterTask();
                    }, IsEnabled);
            }
        }


        public ICommand AdjustXDirFlatCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        startAdjustXDirFlatTask();
                    }, IsEnabled);

            }
        }

        /// <summary>
        /// 打印校准：设置起始点位置
        /// </summary>
        public ICommand SetStartPointCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        startSetStartPointTask();
                    }, IsEnabled);

            }
        }
        /// <summary>
        /// 移动打印校准起始点
        /// </summary>
        public ICommand MoveToStartPointCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        startMoveToStartPointTask();
                    }, IsEnabled);
            }
        }


        public ICommand StartCalibCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        startCalibTask();
                    }, IsEnabled);
            }
        }

        public ICommand StopCalibCmd
        {
            get
            {
                // No CanExecute is given, so stopping is not gated by IsEnabled.
                return new DelegateCommand(
                    () =>
                    {
                        CancelCurrentTask();
                    });
            }
        }

        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Clears the selected item in memory only; the file changes only when
                        // SaveDataCmd writes. Because taskState.Extend is this same item, tasks
                        // started afterwards see the cleared values.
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

        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Read refreshes uiData in place, and the check that follows covers both a
                        // null list and an empty one.
                        uiData.Read();
                        if (uiData.Datas == null || uiData.Datas.Count == 0)
                        {
                            ZallavoControl.Controls.MessageBox.Show("没有数据");
                        }
                        else
                        {
                            // The item is selected again after Read, and the task state is pointed
                            // at it, so later tasks use the reloaded item and not the one held
                            // before. InitData adds back a blank item for a camera that the file
                            // does not hold. This throws if two items share the camera Id.
                            InitData(uiData, HardwareDevices);
                            SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == selectedHardwareDevice.Camera.Id);
                            taskState.Extend = SelectedSingleUIData;
                            // The item counts as empty when no item has the selected camera Id or
                            // when isDataNull reports it as empty.
                            if (SelectedSingleUIData == null || SelectedSingleUIData.isDataNull())
                            {
                                ZallavoControl.Controls.MessageBox.Show("没有数据");
                            }


                        }

                    });
            }
        }
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Nothing is written unless the confirmation returns OK.
                        if (ZallavoControl.Controls.MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                        {
                            // IsManualCreated is set before Write so that it is saved along with
                            // the data.
                            uiData.IsManualCreated = true;
                            uiData.Write();
                        }
                    });
            }
        }


    }

}
