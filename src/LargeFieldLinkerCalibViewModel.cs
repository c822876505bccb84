/*
 * Calibrates a camera against its stage by pairing five image points with five real positions and
 * saving the relation matrix computed from them. Each image point is the centre of a single circle
 * found in a fresh snapshot. The constructor takes a LargeFieldLinkerData object from
 * UIDataManager and stamps the camera's id and name on it. It also builds one TaskRunState that
 * both vision tasks share, and that state carries the data and any drawn regions to whichever task
 * AlignCenterCmd starts. The remaining commands capture points, compute the matrix, clear the
 * fields, and read or write the stored data.
 */
using ZallavoControl.Language;
using ZalmeFen.Controls.Components;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib
{
    public class LargeFieldLinkerCalibViewModel : SystemBaseViewModel
    {
        /// <summary>
        /// Built once in the constructor and handed to both tasks. Regions set for the big-field
        /// task stay on it after a small-field run.
        /// </summary>
        TaskRunState<LargerFieldLinkerObj> taskState;
        ZalmeFen.ManagerService.IRunDelegate _camerabigVision;
        ZalmeFen.ManagerService.IRunDelegate _camerasmallVision;
        LargeFieldLinkerData uiData;
        ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;
        ObservableCollection<PrimShape> regions = new ObservableCollection<PrimShape>();
        public LargeFieldLinkerCalibViewModel(ZalmeFen.ManagerService.HardwareDevice p_device
            , IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // UIData has to be assigned before taskState is built, because Extend.Data takes this
            // reference and the tasks then see the same object that the view edits.
            UIData = UIDataManager.Instance.GetUIData<LargeFieldLinkerData>(_plist);
            SelectedHardwareDevice = p_device;
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            // This Id is later the key under which CalculateCmd saves the relation matrix.
            UIData.Id = p_device.Camera.Id;
            UIData.Name = p_device.Camera.Name;
            taskState = new TaskRunState<LargerFieldLinkerObj>()
            {
                AxisX = AxisX,
                AxisY = AxisY,
                AxisZ = AxisZ,
                AxisRotate = AxisRotate,
                CameraWrapper = selectedHardwareDevice.Camera,
                Extend = new LargerFieldLinkerObj()
                {
                    Data = UIData
                }
            };

            // Both task instances are resolved by type once and reused for every run.
            this._camerabigVision = TaskManager.Instance.GetIntance(typeof(CameraLargeFieldBigTask));
            this._camerasmallVision = TaskManager.Instance.GetIntance(typeof(CameraLargeFieldSmallTask));
        }
        /// <summary>
        /// Replacing the collection raises a change notice. taskState only takes a new collection
        /// when AlignCenterCmd next runs with regions.
        /// </summary>
        public ObservableCollection<PrimShape> Regions
        {
            get { return regions; }
            set
            {
                regions = value;
                RaisePropertyChanged("Regions");
            }
        }
        public LargeFieldLinkerData UIData
        {
            get { return uiData; }
            set { uiData = value; RaisePropertyChanged("UIData"); }
        }

        /// <summary>
        /// Snaps an image, passes its native handle to the circle finder and returns the circle
        /// centre in pixels. If no image arrives it shows a message and returns -1 for both values.
        /// Callers store those values unchanged.
        /// </summary>
        void getCenterPixelAxis(out double pixX, out double pixY)
        {
            var snapCameraData = selectedHardwareDevice.Camera.SnapImage();
            if (snapCameraData == null)
            {
                SystemCallHelper.MessageBox(LangGet.GetMessage("LargeFieldLinkerCalibViewModelImageAcquisitionFailure"), workerDispatcher);
                pixX = -1;
                pixY = -1;
                return;
            }
            // The handle must stay valid for the detection call, so the image is disposed only
            // after the circle has been read.
            IntPtr ptr = SystemCallHelper.GetImageHandle(snapCameraData);
            Point circle;
            ZalsaLiaHelper.Instance.CaptureSingleCircleCenter(selectedHardwareDevice.Camera.Id, snapCameraData.Width, snapCameraData.Height, ptr, out circle,0);
            pixX = circle.X;
            pixY = circle.Y;
            SystemCallHelper.DisposeImage(snapCameraData, ptr);
        }

        /// <summary>
        /// Every read of this property builds a new command, and its CanExecute is taken from
        /// IsEnabled.
        /// </summary>
        public ICommand AlignCenterCmd
        {
            get
            {
                return new DelegateCommand(() => {
                    // With no drawn regions the small-field task runs on the camera alone; once
                    // any region exists the big-field task runs and receives the regions through
                    // taskState.
                    if (regions.Count == 0)
                    {
                        BtnEnabled(() => {
                            return TaskManager.Instance.AsyncStart(this._camerasmallVision, taskState);

                        }, null);
                    }
                    else
                    {                       
                            // The collection is passed by reference, so edits made to it while the
                            // task runs are visible to the task.
                            taskState.Extend.Regions = regions;
                            BtnEnabled(() => {
                                return TaskManager.Instance.AsyncStart(this._camerabigVision, taskState);

                            }, null);
                        
                    }
                    
                },
                    () => IsEnabled());
            }
            
        }
        /// <summary>
        /// Each GetAxisPosCmd variant runs the same capture and fills its own numbered pair of
        /// pixel fields. A failed snapshot leaves -1 in that pair.
        /// </summary>
        public ICommand GetAxisPosCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The zeros are only initial values, and the out parameters always overwrite
                    // them.
                    double pixX=0, pixY=0;
                    getCenterPixelAxis(out pixX, out pixY);
                    UIData.AxisPosX = pixX;
                    UIData.AxisPosY = pixY;
                });
            }
        }
        /// <summary>
        /// Fills the second pixel pair.
        /// </summary>
        public ICommand GetAxisPosCmd2
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    double pixX=0, pixY=0;
                    getCenterPixelAxis(out pixX, out pixY);
                    UIData.AxisPosX2 = pixX;
                    UIData.AxisPosY2 = pixY;
                });
            }
        }
        /// <summary>
        /// Fills the third pixel pair.
        /// </summary>
        public ICommand GetAxisPosCmd3
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    double pixX = 0, pixY = 0;
                    getCenterPixelAxis(out pixX, out pixY);
                    UIData.AxisPosX3 = pixX;
                    UIData.AxisPosY3 = pixY;
                });
            }
        }
        /// <summary>
        /// Fills the fourth pixel pair.
        /// </summary>
        public ICommand GetAxisPosCmd4
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    double pixX = 0, pixY = 0;
                    getCenterPixelAxis(out pixX, out pixY);
                    UIData.AxisPosX4 = pixX;
                    UIData.AxisPosY4 = pixY;
                });
            }
        }
        /// <summary>
        /// Fills the fifth pixel pair.
        /// </summary>
        public ICommand GetAxisPosCmd5
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    double pixX = 0, pixY = 0;
                    getCenterPixelAxis(out pixX, out pixY);
                    UIData.AxisPosX5 = pixX;
                    UIData.AxisPosY5 = pixY;
                });
            }
        }
        public ICommand CalculateCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The .Value reads below throw on a null field, so this check must pass before
                    // the lists are built.
                    if (UIData.isDataNotComplete())
                    {
                        MessageBox.Show(LangGet.GetMessage("LargeFieldLinkerCalibViewModelTheDataIsIncompleteCollectCompleteDataAndCalculate")," ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // src and rel are paired by index. For example, src[2] holds (AxisPosX3,
                        // AxisPosY3) and must match rel[2] holding (RealPosX3, RealPosY3).
                        // Reordering either list pairs the wrong points.
                        List<Point> src = new List<Point>();
                        src.Add(new Point(UIData.AxisPosX.Value, UIData.AxisPosY.Value));
                        src.Add(new Point(UIData.AxisPosX2.Value, UIData.AxisPosY2.Value));
                        src.Add(new Point(UIData.AxisPosX3.Value, UIData.AxisPosY3.Value));
                        src.Add(new Point(UIData.AxisPosX4.Value, UIData.AxisPosY4.Value));
                        src.Add(new Point(UIData.AxisPosX5.Value, UIData.AxisPosY5.Value));

                        List<Point> rel = new List<Point>();
                        rel.Add(new Point(UIData.RealPosX.Value, UIData.RealPosY.Value));
                        rel.Add(new Point(UIData.RealPosX2.Value, UIData.RealPosY2.Value));
                        rel.Add(new Point(UIData.RealPosX3.Value, UIData.RealPosY3.Value));
                        rel.Add(new Point(UIData.RealPosX4.Value, UIData.RealPosY4.Value));
                        rel.Add(new Point(UIData.RealPosX5.Value, UIData.RealPosY5.Value));

                        double[] relationMatrix;
                        // A failed calibration saves nothing, so the camera's stored matrix stays.
                        bool calibResult =ZalsaLiaHelper.Instance.CalibCameraRelation (src, rel, out relationMatrix);
                        if (!calibResult)
                        {
                            MessageBox.Show(LangGet.GetMessage("LargeFieldLinkerCalibViewModelCalculationFailure"), " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // The matrix is saved under the camera id in the calibration data
                        // directory.
                        ZalsaLiaHelper.Instance.saveCameraRelationMatrix(UIData.Id, relationMatrix,UIDataManager.CalibDataDir);
                    }
                });
            }
        }
        public ICommand ClearDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Nulls all ten pixel fields and all ten real-position fields, so CalculateCmd
                    // reports incomplete data until they are filled again. Id and Name are kept,
                    // and nothing stored is changed.
                    UIData.AxisPosX = null;
                    UIData.AxisPosY = null;
                    UIData.AxisPosX2 = null;
                    UIData.AxisPosY2 = null;
                    UIData.AxisPosX3 = null;
                    UIData.AxisPosY3 = null;
                    UIData.AxisPosX4 = null;
                    UIData.AxisPosY4 = null;
                    UIData.AxisPosX5 = null;
                    UIData.AxisPosY5 = null;
                    UIData.RealPosX = null;
                    UIData.RealPosY = null;
                    UIData.RealPosX2 = null;
                    UIData.RealPosY2 = null;
                    UIData.RealPosX3 = null;
                    UIData.RealPosY3 = null;
                    UIData.RealPosX4 = null;
                    UIData.RealPosY4 = null;
                    UIData.RealPosX5 = null;
                    UIData.RealPosY5 = null;

                });
            }
        }
        public ICommand ReadDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Read loads into the current object, and IsManualCreated tells whether the
                    // loaded data was written by SaveDataCmd.
                    uiData.Read();
                    if (!uiData.IsManualCreated)
                    {
                        MessageBox.Show(LangGet.GetMessage("LargeFieldLinkerCalibViewModelNoData"), " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // The same instance is assigned back only to raise the UIData change notice,
                    // so that bindings refresh with the loaded values.
                    UIData = uiData;
                    // The loaded data is still shown even when the fields come back empty.
                    if (uiData.isDataNull())
                    {
                        MessageBox.Show(LangGet.GetMessage("LargeFieldLinkerCalibViewModelNoData"), " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                });
            }
        }
        public ICommand SaveDataCmd
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // This flag is set before Write so that a later ReadDataCmd accepts the stored
                    // data.
                    uiData.IsManualCreated = true;
                    uiData.Write();
                });
            }
        }
    }
    /// <summary>
    /// The payload carried in taskState.Extend. It gives the vision tasks the shared calibration
    /// data and, for the big-field task, the drawn regions.
    /// </summary>
    public class LargerFieldLinkerObj {
        public LargeFieldLinkerData Data { get; set; }
        public ObservableCollection<PrimShape> Regions { get; set; }
    }
}
