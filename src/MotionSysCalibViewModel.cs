/*
 * Runs a motion-system calibration screen. It binds the selected device's axes and camera, keeps
 * one MotionSysDataItem per camera inside a shared MotionSysData, and starts four calibration
 * tasks through TaskManager. Construction fetches the data object from UIDataManager, makes sure
 * each device's camera has an item, and gets the task delegates. SelectedHardwareChange then picks
 * that camera's item and builds the TaskRunState that every start method reuses. It must run
 * before any start method or command that touches taskState or SelectedSingleUIData, since both
 * are first assigned there. Each start method copies the current Regions into that shared state
 * before launching, and the commands clear, read and write the stored data.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace ZalmeFen.Controls.SystemCalib
{
  public class MotionSysCalibViewModel : SystemBaseViewModel
  {
    private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;
    private MotionSysData uiData;
    /// <summary>
    /// Chooses which of the two keying schemes InitData uses when matching and creating camera
    /// items.
    /// </summary>
    private bool _useCameraExtendId = false;
    /// <summary>
    /// Empty means ReadDataCmd and SaveDataCmd call Read and Write with no path; it is set only
    /// through SetParaSavePath.
    /// </summary>
    private string _paraSavePath = "";

    /// <summary>
    /// When true, SelectedHardwareChange stamps _UserDefineCameraId onto every item it selects.
    /// </summary>
    private bool _useUserDefineCameraId = false;
    private string _UserDefineCameraId = "";

    /// <summary>
    /// Shared state handed to every task; it is rebuilt on each hardware selection, and ReadDataCmd
    /// repoints its Extend.
    /// </summary>
    private TaskRunState<MotionSysDataItem> taskState;
    /// <summary>
    /// Task delegates from TaskManager, fetched in InitConstruct; CancelCurrentTask cancels only
    /// _motionCalib.
    /// </summary>
    private IRunDelegate _motionPlat;
    private IRunDelegate _motionStartPosition;
    private IRunDelegate _motionMoveSp;
    private IRunDelegate _motionCalib;
    /// <summary>
    /// Source of the Z axis's move parameters, matched against AxisZ.AxisIndex.
    /// </summary>
    private MotionMoveParameter axisParameter;
    private MotionSysDataItem selectedSingleUIData;
    private double currentPixX = 0;  // 当前x(水平)像素值
    private double currentPixY = 0;  // 当前y(垂直)像素值

    /// <summary>
    /// Takes all four axes from the first device when the list is non-empty; with an empty list
    /// they are not set here.
    /// </summary>
    public MotionSysCalibViewModel(List<HardwareDevice> p_devices, IParamList plist, bool useCameraExtendId)
        : base(plist)
    {
      _useCameraExtendId = useCameraExtendId;
      if (p_devices != null && p_devices.Count > 0)
      {
        AxisX = p_devices[0].AxisX;
        AxisY = p_devices[0].AxisY;
        AxisZ = p_devices[0].AxisZ;
        AxisRotate = p_devices[0].AxisTh;
      }

      InitConstruct(p_devices, plist);
    }

    /// <summary>
    /// Same as the extend-id constructor, and also records the user-defined camera id that
    /// SelectedHardwareChange applies.
    /// </summary>
    public MotionSysCalibViewModel(List<HardwareDevice> p_devices, IParamList plist, bool useCameraExtendId, bool useUserDefineCameraId = false, string userDefineCameraId = "")
        : base(plist)
    {
      _useCameraExtendId = useCameraExtendId;
      if (p_devices != null && p_devices.Count > 0)
      {
        AxisX = p_devices[0].AxisX;
        AxisY = p_devices[0].AxisY;
        AxisZ = p_devices[0].AxisZ;
        AxisRotate = p_devices[0].AxisTh;
      }

      _useUserDefineCameraId = useUserDefineCameraId;
      _UserDefineCameraId = userDefineCameraId;

      InitConstruct(p_devices, plist);
    }

    /// <summary>
    /// Leaves _useCameraExtendId false, so InitData matches items by wrapper Id and stores the
    /// CameraPO ID as CameraId.
    /// </summary>
    public MotionSysCalibViewModel(List<HardwareDevice> p_devices, IParamList plist)
        : base(plist)
    {

      if (p_devices != null && p_devices.Count > 0)
      {
        AxisX = p_devices[0].AxisX;
        AxisY = p_devices[0].AxisY;
        AxisZ = p_devices[0].AxisZ;
        AxisRotate = p_devices[0].AxisTh;
      }

      InitConstruct(p_devices, plist);
    }

    /// <summary>
    /// Axes come from the arguments instead of from the first device.
    /// </summary>
    public MotionSysCalibViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist)
        : base(plist)
    {
      AxisX = p_axisX;
      AxisY = p_axisY;
      AxisZ = p_axisZ;
      AxisRotate = p_axisRotate;

      InitConstruct(p_devices, plist);
    }

    /// <summary>
    /// p_devices must be non-null, because InitData enumerates it. uiData is fetched before
    /// InitData so that new items go into the instance UIDataManager returned.
    /// </summary>
    private void InitConstruct(List<HardwareDevice> p_devices, IParamList plist)
    {
      uiData = UIDataManager.Instance.GetUIData<MotionSysData>(_plist);
      axisParameter = plist.GetParameter<MotionMoveParameter>();

      InitData(uiData, p_devices);

      _motionPlat = TaskManager.Instance.GetIntance(typeof(MotionAxisXFlatTask));
      _motionStartPosition = TaskManager.Instance.GetIntance(typeof(MotionSetStartPointTask));
      _motionMoveSp = TaskManager.Instance.GetIntance(typeof(MotionMoveStartPointTask));
      _motionCalib = TaskManager.Instance.GetIntance(typeof(MotionCalibTask));

      Regions = new ObservableCollection<PrimShape>();
      HardwareDevices = p_devices;
    }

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
    /// False when no item is selected, or when its ResultAxisPoints is null or empty; one result
    /// point is enough for true.
    /// </summary>
    public bool IsCalibTaskCompleted
    {
      get
      {
        if (SelectedSingleUIData?.ResultAxisPoints == null || SelectedSingleUIData.ResultAxisPoints.Count <= 0)
        {
          return false;
        }

        return true;
      }
    }

    string _header = "运动系标定";
    public string Header
    {
      get { return _header; }
      set
      {
        _header = value;
        RaisePropertyChanged("Header");
      }
    }

    /// <summary>
    /// Selects the camera's item and replaces AxisX, AxisY and AxisZ with the device's non-null
    /// axes. Axes the device leaves null, and AxisRotate, keep their previous values. It then
    /// copies the Z move parameter into the item and builds a fresh TaskRunState from all of these.
    /// </summary>
    protected override void SelectedHardwareChange()
    {
      SelectedSingleUIData = uiData.GetMotionSysUISingleData(selectedHardwareDevice.Camera.Id);
      if(_useUserDefineCameraId)
      {
        SelectedSingleUIData.UseUserDefineCameraId = true;
        SelectedSingleUIData.UserDefineCameraId = _UserDefineCameraId;
      }
      if (selectedHardwareDevice.AxisX != null) { AxisX = selectedHardwareDevice.AxisX; }
      if (selectedHardwareDevice.AxisY != null) { AxisY = selectedHardwareDevice.AxisY; }
      if (selectedHardwareDevice.AxisZ != null) { AxisZ = selectedHardwareDevice.AxisZ; }
      if (AxisZ != null)
      {
        // If several entries share the axis number, the first one wins; with no match, PItem keeps
        // its previous value.
        var temp = axisParameter.MoveParameterList.FirstOrDefault(p => p.AxisNum == AxisZ.AxisIndex);
        if (temp != null)
        { SelectedSingleUIData.PItem = temp; }
      }

      taskState = new TaskRunState<MotionSysDataItem>()
      {
        AxisX = AxisX,
        AxisY = AxisY,
        AxisZ = AxisZ,
        AxisRotate = AxisRotate,
        CameraWrapper = selectedHardwareDevice.Camera,
        Extend = selectedSingleUIData,
      };
    }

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
    /// 增加或修改对应的uidata的条目
    /// </summary>
    private void InitData(MotionSysData p_uiData, List<HardwareDevice> p_devices)
    {

      // In extend-id mode an existing item is looked up by the wrapper Id or the connection's
      // CameraPO ID, and its Id and CameraId become the wrapper Id. The other mode looks it up by
      // the wrapper Id and stores the CameraPO ID as CameraId. A new item always takes
      // Id from the wrapper, which is the key SelectedHardwareChange and ReadDataCmd search by.
      if (this._useCameraExtendId)
      {
        foreach (var device in p_devices)
        {
          var ex = device.Camera;
          CameraPO c = ex.Camera.ConnectId as CameraPO;
          // Matching on either key re-keys an item saved under the connection ID: an item whose Id
          // equals c.ID ends with Id and CameraId set to ex.Id.
          var item = uiData.Datas.Find(w => w.Id == ex.Id || w.Id == c.ID);
          if (item != null)
          { item.Id = ex.Id; item.CameraId = ex.Id; }
          else
          {
            MotionSysDataItem newItem = new MotionSysDataItem();
            newItem.Id = ex.Id;
            newItem.Name = ex.Name;
            newItem.CameraId = ex.Id;
            uiData.Datas.Add(newItem);
          }
        }
      }
      else
      {
        foreach (var device in p_devices)
        {
          var ex = device.Camera;
          CameraPO c = ex.Camera.ConnectId as CameraPO;
          var item = uiData.Datas.Find(w => w.Id == ex.Id);
          // An existing item keeps its Id and Name; only CameraId is refreshed from the
          // connection.
          if (item != null)
          { item.CameraId = c.ID; }
          else
          {
            MotionSysDataItem newItem = new MotionSysDataItem();
            newItem.Id = ex.Id;
            newItem.Name = ex.Name;
            newItem.CameraId = c.ID;
            uiData.Datas.Add(newItem);
          }
        }
      }
    }

    /// <summary>
    /// paraSavePath must not be null. A whitespace-only path trims to empty, which sends read and
    /// save back to the parameterless Read and Write.
    /// </summary>
    public void SetParaSavePath(string paraSavePath)
    {
      paraSavePath = paraSavePath.Trim();
      this._paraSavePath = paraSavePath;
    }

    /// <summary>
    /// The X-flat and calibration starts pass "BtnEnable" to BtnEnabled; the other two starts rely
    /// on its default argument.
    /// </summary>
    public void startAdjustXDirFlatTask()
    {
      taskState.Regions = regions;
      BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionPlat, taskState), "BtnEnable");
    }
    public void startSetStartPointTask()
    {
      taskState.Regions = regions;
      BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionStartPosition, taskState));
    }

    public void startMoveToStartPointTask()
    {
      taskState.Regions = regions;
      BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionMoveSp, taskState));
    }

    public void startCalibTask()
    {
      // Copies the pixel position held at this moment into the shared state before the calibration
      // task is launched.
      taskState.PixX = CurrentPixX;
      taskState.PixY = CurrentPixY;
      taskState.Regions = regions;
      BtnEnabled(() => TaskManager.Instance.AsyncStart(_motionCalib, taskState), "BtnEnable");
    }

    public void CancelCurrentTask()
    {
      _motionCalib.Cancel();
    }

    /// <summary>
    /// Returns the selected item's own lists, not copies, and needs an item to be selected.
    /// </summary>
    public (List<Point>, List<Point>) GetCalibResult()
    {
      var t = this.SelectedSingleUIData;
      return (t.ResultAxisPoints, t.ResultRealPoints);
    }

    /// <summary>
    /// Each getter builds a new command. Every task command uses IsEnabled as its can-execute
    /// check, while StopCalibCmd is built without one.
    /// </summary>
    public ICommand AdjustXDirFlatCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => { startAdjustXDirFlatTask(); }, IsEnabled);
      }
    }
    public ICommand SetStartPointCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => { startSetStartPointTask(); }, IsEnabled);
      }
    }
    public ICommand MoveToStartPointCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => { startMoveToStartPointTask(); }, IsEnabled);
      }
    }
    public ICommand StartCalibCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => { startCalibTask(); }, IsEnabled);
      }
    }
    public ICommand StopCalibCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => { CancelCurrentTask(); });
      }
    }
    /// <summary>
    /// Nulls the selected item's inputs and statistics and sets IsCalib true, IsVerify false and
    /// IsClockwise false. The result point lists are left alone, so IsCalibTaskCompleted does not
    /// change.
    /// </summary>
    public ICommand ClearDataCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => {
          SelectedSingleUIData.XDirSpace= null;
          SelectedSingleUIData.XDeg = null;
          SelectedSingleUIData.RotateDeg = null;
          SelectedSingleUIData.StartAxisX = null;
          SelectedSingleUIData.StartAxisY = null;
          SelectedSingleUIData.Rows=null;
          SelectedSingleUIData.RowStep=null;
          SelectedSingleUIData.Columns=null;
          SelectedSingleUIData.ColumnStep=null;
          SelectedSingleUIData.IsCalib = true;
          SelectedSingleUIData.IsVerify = false;
          SelectedSingleUIData.IsClockwise = false;
          SelectedSingleUIData.CameraZPos=null;
          SelectedSingleUIData.Threshold=null;
          SelectedSingleUIData.X_max_offset=null;
          SelectedSingleUIData.X_deviation=null;
          SelectedSingleUIData.X_mean_offset=null;
          SelectedSingleUIData.Y_max_offset=null;
          SelectedSingleUIData.Y_deviation=null;
          SelectedSingleUIData.Y_mean_offset=null;
        });

      }
    }
    /// <summary>
    /// Reloads from _paraSavePath, or with no path, and warns when no items were loaded. Otherwise
    /// it re-syncs the items with the devices and reselects the current camera's item.
    /// </summary>
    public ICommand ReadDataCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => {
          if (_paraSavePath != string.Empty)
          { uiData.Read(_paraSavePath); }
          else
            uiData.Read();
          if (uiData.Datas==null || uiData.Datas.Count==0)
          {

            ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("MotionSysCalibViewModelNoData"), "", " ",
              System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
          }
          else
          {
            // The read data gets an item for each camera again, keyed as at construction, so
            // SingleOrDefault finds one. taskState must be repointed because the read may have
            // replaced the item objects.
            InitData(uiData, HardwareDevices);
            SelectedSingleUIData = uiData.Datas.SingleOrDefault(p => p.Id == selectedHardwareDevice.Camera.Id);
            taskState.Extend = SelectedSingleUIData;
            // Warns a second time when the reselected item has no data by isDataNull's test, even
            // though other cameras may have data.
            if (SelectedSingleUIData.isDataNull())
            {
              ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("MotionSysCalibViewModelNoData"), "", " ",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
            }
          }
        });
      }
    }
    /// <summary>
    /// Asks for confirmation first and refuses when the selected item has no data. Otherwise it
    /// writes the whole MotionSysData, not only the selected item.
    /// </summary>
    public ICommand SaveDataCmd
    {
      get
      {
        return new ControlCanvas.DelegateCommand(() => {
          if (ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("SystemCalibIsSaveData"), "", "",
              System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None) == System.Windows.MessageBoxResult.OK)
          {
            if (SelectedSingleUIData.isDataNull())
            {
              ZallavoControl.Controls.MessageBox.Show(ZallavoControl.Language.LangGet.GetMessage("MotionSysCalibViewModelNotCalculatedOrCalculatedIncorrectly"), "", " ",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
            }
            else
            {
              // The flag is set before Write, so it is already in place when the data is written.
              uiData.IsManualCreated = true;
              if (_paraSavePath != string.Empty)
              { uiData.Write(_paraSavePath); }
              else
                uiData.Write();

            }

          }

        });
      }
    }
  }
  /// <summary>
  /// Event argument type that carries no data.
  /// </summary>
  public class MotionCalibFinishEventArgs : EventArgs
  {
    public MotionCalibFinishEventArgs()
    { }
  }
}
