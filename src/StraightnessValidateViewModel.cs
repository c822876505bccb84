/*
 * Backs a straightness-validation screen for one hardware device. The constructor loads the
 * StraightnessData record for the parameter list from UIDataManager and copies the camera's id and
 * name into it. It then bundles the axes, the camera and that record into a TaskRunState, which
 * the StraightValidateTask instance receives each time collection starts. The commands start or
 * cancel that task, clear the result fields, reload the record, and write it back after the user
 * confirms. The Z axis's move parameters are attached to the record at construction and again
 * after every read.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Input;
using ZallavoFramework.Core.Common;
using ZalmeFen.Device.Motion;
using System.Windows;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.UIControl;
using ZalmeFen.Controls.PatternTemplate;
using ZalmeFen.Controls.ControlCanvas;
using MessageBox = ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.Controls.SystemCalib
{
    public class StraightnessValidateViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// Built once in the constructor, and reused by every start. Its Extend points at the
        /// record held when the constructor ran.
        /// </summary>
        private TaskRunState<StraightnessData> taskState;
        /// <summary>
        /// The single task instance that TaskManager returns for this type; startCollectTask starts
        /// this object and CancelCurrentTask cancels it.
        /// </summary>
        private IRunDelegate _straightCollect;
        private MotionMoveParameter axisParameter;
        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;

        public StraightnessValidateViewModel(HardwareDevice device, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            UIData = UIDataManager.Instance.GetUIData<StraightnessData>(_plist);
            SelectedHardwareDevice = device;
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            HardwareDevices = new List<HardwareDevice>() { device };
            UIData.Id = device.Camera.Id;
            UIData.Name = device.Camera.Name;
            // Read once here, and used both in the constructor and in ReadDataCmd to find the Z
            // axis entry.
            axisParameter = plist.GetParameter<MotionMoveParameter>();
            // selectedHardwareDevice is already this device at this point, because the two setters
            // above both select it.
            taskState = new TaskRunState<StraightnessData>()
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = UIData
            };
            if (AxisZ != null)
            {
                // Picks the entry whose AxisNum equals the Z axis's index. With no match, PItem
                // keeps whatever value it had.
                MotionMoveParameterItem paraItem = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == AxisZ.AxisIndex);
                if (paraItem != null) UIData.PItem = paraItem;
            }
            _straightCollect = TaskManager.Instance.GetIntance(typeof(StraightValidateTask));
           
        }        
        public StraightnessData UIData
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

        public void startCollectTask()
        {
            // BtnEnabled makes IsEnabled false while AsyncStart runs. It shows any exception from
            // the start in a message box instead of throwing it.
            BtnEnabled(() => { return TaskManager.Instance.AsyncStart(_straightCollect, taskState); });
        }

        public void CancelCurrentTask()
        {
            // StopCollectCmd passes no CanExecute, so cancellation can be requested at any time,
            // unlike starting.
            _straightCollect.Cancel();
        }
        public ICommand StartCollectCmd
        {
            get
            {
                // A new command object is created on every read of the property. IsEnabled acts as
                // its CanExecute.
                return new DelegateCommand(
                    () =>
                    {
                        startCollectTask();
                    },
                    IsEnabled
                    );
            }
        }

        public ICommand StopCollectCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        CancelCurrentTask();
                    }
                    );
            }
        }

        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Only the measurement inputs and results are cleared. Id, Name, PItem and
                        // IsManualCreated stay as they were, and nothing is written to storage.
                        UIData.Rows = null;
                        UIData.RowStep = null;
                        UIData.Columns = null;
                        UIData.ColumnStep = null;
                        UIData.Times = null;
                        UIData.Speed = null;
                        UIData.CameraZPos = null;
                        UIData.Max_offset = null;
                        UIData.Mean_offset = null;
                    }
                    );
            }
        }

        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Reloads the record in place. The reference does not change, so
                        // taskState.Extend still sees the loaded values.
                        uiData.Read();
                        if (AxisZ != null)
                        {
                            MotionMoveParameterItem paraItem = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == AxisZ.AxisIndex);
                            if (paraItem != null) UIData.PItem = paraItem;
                        }
                        // SaveDataCmd sets IsManualCreated before writing. A record read back
                        // without this flag gets the no-data message, and UIData change is not
                        // raised.
                        if (!uiData.IsManualCreated)
                        {
                            MessageBox.Show(LangGet.GetMessage("StraightnessValidateViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                            return;
                        }
                        // Self-assignment: it only raises PropertyChanged for UIData so that
                        // bindings refresh.
                        UIData = uiData;
                        // A flagged record whose values are still empty is shown, but it also gets
                        // the no-data message.
                        if (uiData.isDataNull())
                        {
                            MessageBox.Show(LangGet.GetMessage("StraightnessValidateViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                        }
                    }
                    );
            }
        }

        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        if (MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.None) == MessageBoxResult.OK)
                        {
                            // isDataNull stops an uncalculated record from being written, even
                            // after the user confirms.
                            if (UIData.isDataNull())
                            {
                                MessageBox.Show(LangGet.GetMessage("StraightnessValidateViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                                return;
                            }
                            // Set before Write; ReadDataCmd rejects records without this flag.
                            UIData.IsManualCreated = true;
                            UIData.Write();
                        }
                    }
                    );
            }
        }
        /// <summary>
        /// This initializer runs before the constructor, which then replaces the value with the
        /// record from UIDataManager.
        /// </summary>
        private StraightnessData uiData = new StraightnessData();
    }
}
