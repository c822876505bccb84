/*
 * Backs a repeatability-validation screen for one device. The constructor fetches the
 * RepetitivenessData from UIDataManager, stamps it with the camera's Id and Name, binds the given
 * axes and builds a single TaskRunState whose Extend is that data object. startCollectTask
 * launches the repetitive-validation task with this state, and the commands clear, read and save
 * the same object in place. Because Read and the clear command mutate that object rather than
 * replace it, the task keeps seeing the current values.
 */
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ZalmeFen.Controls.SystemCalib
{
  public class RepetitivenessValidateViewModel : SystemBaseViewModel
  {
    private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;
    /// <summary>
    /// This initial instance is replaced in the constructor by the one UIDataManager returns.
    /// </summary>
    private RepetitivenessData uiData = new RepetitivenessData();
    /// <summary>
    /// Built once in the constructor and never rebuilt.
    /// </summary>
    private TaskRunState<RepetitivenessData> taskState;
    private IRunDelegate _repetiveTask;
    private MotionMoveParameter axisParameter;

    public RepetitivenessValidateViewModel(HardwareDevice device, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist)
        : base(plist)
    {
      // Assigned before taskState is built, so that Extend refers to the UIDataManager instance.
      UIData = UIDataManager.Instance.GetUIData<RepetitivenessData>(_plist);

      SelectedHardwareDevice = device;
      AxisX = p_axisX;
      AxisY = p_axisY;
      AxisZ = p_axisZ;
      AxisRotate = p_axisRotate;
      HardwareDevices = new List<HardwareDevice>() { device };

      // Id and Name are overwritten with the device camera's values on each construction.
      UIData.Id = device.Camera.Id;
      UIData.Name = device.Camera.Name;

      axisParameter = plist.GetParameter<MotionMoveParameter>();
      taskState = new TaskRunState<RepetitivenessData>()
      {
        AxisX = AxisX,
        AxisY = AxisY,
        AxisZ = AxisZ,
        AxisRotate = AxisRotate,
        CameraWrapper = selectedHardwareDevice.Camera,
        Extend = UIData,
      };

      // The first entry whose AxisNum equals AxisZ.AxisIndex wins; with no match, PItem is left as
      // it is.
      if (AxisZ != null)
      {
        var temp = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == AxisZ.AxisIndex);
        if (temp != null)
        { UIData.PItem = temp; }
      }

      _repetiveTask = TaskManager.Instance.GetIntance(typeof(RepetitiveValidateTask));
    }

    public RepetitivenessData UIData
    {
      get { return uiData; }
      set { uiData = value; RaisePropertyChanged("UIData"); }
    }

    public void startCollectTask()
    {
      BtnEnabled(() => TaskManager.Instance.AsyncStart(_repetiveTask, taskState));
    }

    public void CancelCurrentTask()
    {
      _repetiveTask.Cancel();
    }

    public ICommand StartCollectCmd
    {
      get
      {
        return new Components.DelegateCommand(() => { startCollectTask(); }, IsEnabled);
      }
    }

    public ICommand StopCollectCmd
    {
      get
      {
        return new Components.DelegateCommand(() => { CancelCurrentTask(); });
      }
    }
    /// <summary>
    /// Nulls the collection inputs, the speed, Max_dis and the Z position; PItem and
    /// IsManualCreated are kept.
    /// </summary>
    public ICommand ClearDataCmd
    {

      get
      {
        return new Components.DelegateCommand(() =>
        {
          uiData.Rows = null;
          uiData.RowStep = null;
          uiData.Columns = null;
          uiData.ColumnStep = null;
          uiData.Times = null;
          uiData.Speed = null;
          uiData.Max_dis = null;
          uiData.CameraZPos = null;
        });
      }
    }
    /// <summary>
    /// Reads from the default location only, ignoring any save path, and reapplies the Z move
    /// parameter after the read. IsManualCreated false counts as no saved data.
    /// </summary>
    public ICommand ReadDataCmd
    {
      get
      {
        return new Components.DelegateCommand(() =>
        {
          uiData.Read();
          if (AxisZ != null)
          {
            var temp = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == AxisZ.AxisIndex);
            if (temp != null)
            { UIData.PItem = temp; }
          }
          if (uiData.IsManualCreated == false)
          {

            ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("RepetitivenessValidateViewModelNoData"), "", " ",
              System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
          }
          else
          {
            // Reassigning the same object changes nothing but raises UIData change notification,
            // so bindings refresh.
            UIData = uiData;
            if (uiData.isDataNull())
            {
              ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("RepetitivenessValidateViewModelNoData"), "", " ",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
            }
          }
        });
      }
    }
    /// <summary>
    /// Saves without asking for confirmation and always to the default location, but only when
    /// isDataNull reports data.
    /// </summary>
    public ICommand SaveDataCmd
    {
      get
      {
        return new Components.DelegateCommand(() =>
        {
          if (UIData.isDataNull())
          {
            ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("RepetitivenessValidateViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ",
              System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
          }
          else
          {
            // The flag is set before Write, so it is in place when the data is written, and
            // ReadDataCmd checks it after a later read.
            UIData.IsManualCreated = true;
            UIData.Write();
          }
        });
      }
    }
  }
}
