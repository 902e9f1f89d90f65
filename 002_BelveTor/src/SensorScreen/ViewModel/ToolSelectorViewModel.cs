/*
 * Drives the modal tool picker. It splits the sensor controller's toolbox into vision and analysis
 * entries, asks the controller to add the chosen entry, and then waits for the inspection's Tools
 * collection to report an added tool of the same numeric type. _numericId and IsAdding link
 * OnAddTool to Tools_CollectionChanged, so only one add runs at a time. Toolbox changes rebuild
 * both lists, both collection handlers run on the UI dispatcher, and OnCloseWindow detaches the
 * handlers the constructor attached.
 */
namespace BelveTor.SensorScreen.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    using log4net;

    using BelveTor.Languages;
    using BelveTor.Model.Inspections;
    using BelveTor.Model.Values;
    using BelveTor.Services;
    using BelveTor.ViewModel;

    /// <summary>
    /// Tool selector viewmodel
    /// </summary>
    public class ToolSelectorViewModel : ViewModelBase
    {
        // private members

        private List<ToolBoxEntry> _anaylsisToolList;

        private List<ToolBoxEntry> _visionToolList;

        /// <summary>
        /// When true, a finished add refreshes the available tool list instead of closing the
        /// window.
        /// </summary>
        private bool _keepOpen;

        private bool _allowAdd;

        private ISensorController _sensorController;

        /// <summary>
        /// NumericID of the entry being added; Tools_CollectionChanged compares each added tool's
        /// ToolTypeInt against it. It is 0 until the first add.
        /// </summary>
        private int _numericId = 0;

        /// <summary>
        /// True from the AddTool request until a matching tool appears, and OnAddTool ignores
        /// clicks in that time.
        /// </summary>
        private bool _isAdding;

        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // public properties

        public bool IsAdding
        {
            get
            {
                return _isAdding;
            }
            set
            {
                if (_isAdding != value)
                {
                    _isAdding = value;
                    NotifyPropertyChanged("IsAdding");
                }
            }
        }

        public bool AllowAdd
        {
            get
            {
                return this._allowAdd;
            }
            set
            {
                if (this._allowAdd != value)
                {
                    this._allowAdd = value;
                    this.NotifyPropertyChanged("AllowAdd");
                }
            }
        }

        public bool KeepOpen
        {
            get
            {
                return this._keepOpen;
            }
            set
            {
                if (this._keepOpen != value)
                {
                    this._keepOpen = value;
                    this.NotifyPropertyChanged("KeepOpen");
                }
            }
        }

        public IReadOnlyList<ToolBoxEntry> AnaylsisToolList
        {
            get
            {
                return this._anaylsisToolList;
            }

            // The incoming sequence is copied into a new list, so the stored list is never the
            // caller's instance and every assignment from HydrateToolList raises a notification.
            set
            {
                if (this._anaylsisToolList == value)
                {
                    return;
                }

                this._anaylsisToolList = new List<ToolBoxEntry>(value);
                NotifyPropertyChanged("AnaylsisToolList");
            }
        }

        public IReadOnlyList<ToolBoxEntry> VisionToolList
        {
            get
            {
                return this._visionToolList;
            }

            set
            {
                if (this._visionToolList == value)
                {
                    return;
                }

                this._visionToolList = new List<ToolBoxEntry>(value);
                NotifyPropertyChanged("VisionToolList");
            }
        }

        /// <summary>
        /// The header text depends only on whether the controller's product family TypeID is the
        /// vision type.
        /// </summary>
        public TextKey HeaderTextKey
        {
            get
            {
                if (_sensorController.Family.TypeID == ProductFamily.BANNER_VE_TYPE_VISION)
                {
                    return TextKey.ToolSelector_HeaderVisionEdge;
                }
                else
                {
                    return TextKey.ToolSelector_HeaderVisor;
                }                
            }
        }
      
        #region Commands

        // bind window close command               
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand((param) =>
                {
                    OnCloseWindow();
                });
            }
        }

        // bind button commands to add tool from tool box
        public DelegateCommand<object> AddToolCommand
        {
            get
            {
                return new DelegateCommand<object>((param) =>
                {
                    OnAddTool(param);
                });
            }
        }

        #endregion

        // public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ToolSelectorViewModel(ISensorController sensorController)
        {
            if (sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }

            this._sensorController = sensorController;

            // Both handlers attached here are detached only in OnCloseWindow.
            this._sensorController.ToolBox.CollectionChanged+= ToolBox_CollectionChanged;
            var sensor = this._sensorController.Sensor;
            if (sensor != null)
            {
                sensor.Inspection.Tools.CollectionChanged += Tools_CollectionChanged;
            }

            // The lists are filled before the controller is asked to pull the available tool list
            // from the server.
            HydrateToolList();

            RefreshAvailableToolList();

            // The area opens the selector only below the maximum of tools; its buttons are enabled.
            AllowAdd = !sensorController.IsMaxToolsReached;
        }

        private void Tools_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The session reads its tools again on its own thread; the window is closed on the UI's.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Tools_CollectionChanged(sender, e)));
                return;
            }
            // Only Add actions are examined. The first added tool whose ToolTypeInt equals the
            // requested NumericID ends the add, which either closes the window or, when KeepOpen
            // is set, refreshes the available list. Adds of other types leave IsAdding true.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    if (((Tool)e.NewItems[i]).ToolTypeInt == _numericId)
                    {
                        IsAdding = false;
                        if (!KeepOpen)
                        {
                            OnCloseWindow();
                        }
                        else
                        {
                            RefreshAvailableToolList();
                        }
                        return;
                    }   
                }
            }
        }

        private void ToolBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the lists on the UI thread; when raised on another thread, the call is
            // reposted with the same sender and arguments through BeginInvoke.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                HydrateToolList();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<object,NotifyCollectionChangedEventArgs>(
                    (s, args) => ToolBox_CollectionChanged(s, args)),
                    sender, e);
            }
        }

        /// <summary>
        /// Entries of any other category appear in neither list.
        /// </summary>
        private void HydrateToolList()
        {
            VisionToolList = _sensorController.ToolBox.Where(t => t.ToolCategory == ToolCategoryType.Vision).ToArray();
            AnaylsisToolList = _sensorController.ToolBox.Where(t => t.ToolCategory == ToolCategoryType.Analysis).ToArray();
        }

        /// <summary>
        /// A NullReferenceException from the pull is logged and swallowed, so construction and
        /// refresh go on.
        /// </summary>
        private void RefreshAvailableToolList()
        {
            try
            {
                this._sensorController.AvailableToolListValue.PullValueFromServer();
            }
            catch (NullReferenceException)
            {
                Log.Error("ToolSelectorViewModel.RefreshToolsList, Sensor is null");
            }
        }

        private void OnAddTool(object param)
        {
            if (IsAdding) //will not add if the previous add is not done.
            {
                return;
            }

            // The command parameter must be a ToolBoxEntry, and entries whose AddRule is not
            // Normal are ignored without feedback.
            ToolBoxEntry tool = (ToolBoxEntry)param;

            if (tool.AddRule != AddToolRuleType.Normal)
            {
                return;
            }

            this._numericId = tool.NumericID;
            IsAdding = true;
            this._sensorController.AddTool(tool.TextID);
        }
        
        /// <summary>
        /// Finds each open application window whose DataContext is this view model, detaches both
        /// collection handlers and closes the window. If no window matches, the handlers stay
        /// attached.
        /// </summary>
        private void OnCloseWindow()
        {
            foreach (var window in Application.Current.Windows)
            {
                if (((Window)window).DataContext == this)
                {
                    this._sensorController.ToolBox.CollectionChanged -= this.ToolBox_CollectionChanged;
                    var sensor = this._sensorController.Sensor;
                    if (sensor != null)
                    {
                        sensor.Inspection.Tools.CollectionChanged -= this.Tools_CollectionChanged;
                    }
                    ((Window)window).Close();
                }
            }
        }
    }
}
