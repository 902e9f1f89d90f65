/*
 * Backs the sensor screen's tool list. It wraps the inspection's tools in an observable list and
 * keeps the selected tool in step with SelectedToolChangedEvent on the shared event aggregator, in
 * both directions. It turns the selected tool's index into delete, copy and move requests on the
 * tool view models and the sensor controller. It also owns a results view model whose highlight
 * requests it maps to path coordinates on the matching tool, and it watches each tool's status
 * value to refresh IsUninitialized. Dispose undoes the handlers and the subscription set up by the
 * constructor and AppendTool.
 */
namespace BelveTor.SensorScreen.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using GongSolutions.Wpf.DragDrop;
    using log4net;
    using Microsoft.Practices.Prism.PubSubEvents;
    using BelveTor.Common;
    using BelveTor.Events;
    using BelveTor.Helpers;
    using BelveTor.Model;
    using BelveTor.Model.ErrorHandling;
    using BelveTor.Model.Inspections;
    using BelveTor.Model.Values;
    using BelveTor.Results.ViewModel;
    using BelveTor.SensorScreen.View;
    using BelveTor.Services;
    using BelveTor.ViewModel;

    /// <summary>
    /// Implements IDropTarget so the GongSolutions drag-and-drop behavior calls DragOver while a
    /// tool is dragged over the list and Drop when it is released.
    /// </summary>
    public class ToolAreaViewModel : ViewModelBase, IDropTarget
    {
        /// <summary>
        /// Shared sensor session that supplies writability, lock state, the sensor controller, the
        /// inspection notifier and the event aggregator used for tool selection.
        /// </summary>
        private readonly SensorContext _sensorContext;

        private BelveTor.ViewModel.ViewModelBase _selectedTool;

        private ObservableCollection<BelveTor.ViewModel.ToolViewModel> _tools;

        /// <summary>
        /// Placeholder item appended to ToolsAndAdd after the real tools; selecting it publishes a
        /// null tool.
        /// </summary>
        private readonly AddToolViewModel _addTool = new AddToolViewModel("AddTool");

        /// <summary>
        /// Token from the constructor's subscription; Dispose needs it to unsubscribe.
        /// </summary>
        private SubscriptionToken _TokenSelectedToolChangedEvent;

        private static ILog _log = LogManager.GetLogger(typeof(ToolAreaViewModel));

        /// <summary>
        /// Raised by the copy command with the selected tool's InstanceIndex, before the tool view
        /// model is asked to copy.
        /// </summary>
        public event EventHandler<ToolCopyingEventArgs> ToolCopyingEvent;

        /// <summary>
        /// Tool editing controls are enabled only when the sensor context is writable and the user
        /// profile allows modifying inspections. ToolControls_ShowOnDisabled covers a writable
        /// context whose profile lacks that right, and ToolControls_IsRestricted depends on the
        /// profile alone.
        /// </summary>
        public bool ToolControls_IsEnabled
        {
            get
            {
                return this._sensorContext.IsWritable && UserProfileEnabledOn.ModifyInspections;
            }
        }

        public bool ToolControls_ShowOnDisabled
        {
            get
            {
                return this._sensorContext.IsWritable && !UserProfileEnabledOn.ModifyInspections;
            }
        }

        public bool ToolControls_IsRestricted
        {
            get
            {
                return !UserProfileEnabledOn.ModifyInspections;
            }
        }

        /// <summary>
        /// True as soon as any tool's status text ID is "ToolWaitingForTrigger" or empty; false
        /// when no tool has either, including when the list is empty.
        /// ToolStatusValue_PropertyChanged raises the change notice whenever a status ActualValue
        /// changes.
        /// </summary>
        public bool IsUninitialized
        {
            get
            {
                for (int num = 0; num < this.Tools.Count; num++)
                {
                    if (this.Tools[num].Tool.ToolStatusValue.ActualValue.TextID == "ToolWaitingForTrigger" || this.Tools[num].Tool.ToolStatusValue.ActualValue.TextID == string.Empty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public ObservableCollection<BelveTor.ViewModel.ToolViewModel> Tools
        {
            get
            {
                return this._tools;
            }
            set
            {
                // ToolsAndAdd is computed from Tools, so replacing the collection must also notify
                // it.
                if (base.Set<ObservableCollection<BelveTor.ViewModel.ToolViewModel>>(() => this.Tools, ref this._tools, value))
                {
                    base.NotifyPropertyChanged("ToolsAndAdd");
                }
            }
        }

        /// <summary>
        /// Built lazily on each read: the tool view models in order, then the add placeholder, but
        /// only when the context is writable and the profile allows modifying inspections. Because
        /// each read yields a fresh sequence, changes to Tools reach the view only through an
        /// explicit ToolsAndAdd notification, as in AppendTool.
        /// </summary>
        public IEnumerable<BelveTor.ViewModel.ViewModelBase> ToolsAndAdd
        {
            get
            {
                IEnumerator<BelveTor.ViewModel.ToolViewModel> enumerator = this.Tools.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
                if (this._sensorContext.IsWritable && UserProfileEnabledOn.ModifyInspections)
                {
                    yield return this._addTool;
                }
                yield break;

            }
        }

        public BelveTor.ViewModel.ViewModelBase SelectedTool
        {
            get
            {
                return this._selectedTool;
            }
            set
            {
                // While the inspection is auto-exposing the selection is frozen, and the new value
                // is dropped without notification.
                Sensor sensor = this._sensorContext.InspectionNotifier.Sensor;
                if (sensor != null && sensor.Inspection.IsAutoExposing)
                {
                    return;
                }
                // When the value changes, the selection is published so other listeners follow it.
                // A tool view model publishes its Tool, while the add placeholder or null
                // publishes null. The constructor's subscriber sets SelectedTool again from that
                // event, so the same value comes back through this setter.
                if (base.Set<BelveTor.ViewModel.ViewModelBase>(() => this.SelectedTool, ref this._selectedTool, value))
                {
                    if (value as ToolViewModel != null)
                    {
                        this._sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Publish(((value as ToolViewModel).Tool));
                    }
                    if (value as AddToolViewModel != null || value == null)
                    {
                        this._sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Publish(null);
                    }
                    // BottomButtonsVisibility depends on the selection and has no setter, so it is
                    // notified here.
                    base.NotifyPropertyChanged("BottomButtonsVisibility");
                }
            }
        }

        /// <summary>
        /// Yields values only when debug info is enabled and a sensor exists: first the sensor's
        /// own data values, then, for each inspection tool in order, its inputs followed by its
        /// results. Otherwise the sequence is empty. UpdateDebugValues makes the view read it
        /// again.
        /// </summary>
        public IEnumerable<DataValue> DebugValues
        {
            get
            {
                if (App.IsDebugInfoEnabled)
                {
                    Sensor sensor = this._sensorContext.InspectionNotifier.Sensor;
                    if (sensor != null)
                    {
                        IEnumerator<DataValue> enumerator = sensor.DataValueSet.ValueSet.Items.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            yield return enumerator.Current;
                        }
                        for (int num = 0; num < sensor.Inspection.Tools.Count; num++)
                        {
                            IEnumerator<DataValue> enumerator2 = sensor.Inspection.Tools[num].Inputs.GetEnumerator();
                            while (enumerator2.MoveNext())
                            {
                                yield return enumerator2.Current;
                            }
                            IEnumerator<DataValue> enumerator3 = sensor.Inspection.Tools[num].Results.GetEnumerator();
                            while (enumerator3.MoveNext())
                            {
                                yield return enumerator3.Current;
                            }
                        }
                    }
                }
                yield break;

            }
        }

        /// <summary>
        /// Collapsed when nothing is selected or when the selected tool's ToolTypeInt is 9; visible
        /// otherwise.
        /// </summary>
        public Visibility BottomButtonsVisibility
        {
            get
            {
                if (this.SelectedTool == null)
                {
                    return Visibility.Collapsed;
                }
                if (((ToolViewModel)this.SelectedTool).Tool.ToolTypeInt == 9)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Results panel view model created in the constructor. Its highlight event drives
        /// ToolResultsVM_HighlightAToolResultEvent, AppendTool adds new tools to it, and Dispose
        /// sets it to null.
        /// </summary>
        public BelveTor.Results.ViewModel.ToolResultsViewModel ToolResultsVM
        {
            get;
            set;
        }


        /// <summary>
        /// Each read of a command property builds a new DelegateCommand around the handler.
        /// </summary>
        public DelegateCommand<object> OpenToolSelectorCommand
        {
            get
            {
                return new DelegateCommand<object>(delegate (object p)
                {
                    this.OnOpenToolSelect(p);
                });
            }
        }

        public DelegateCommand<object> DeleteSelectedToolCommand
        {
            get
            {
                return new DelegateCommand<object>(delegate (object p)
                {
                    // The selected tool's InstanceIndex is used as a 1-based position in Tools, so
                    // InstanceIndex 3 calls Tools[2].OnDeleteTool(3). Without a selection the
                    // command does nothing.
                    int index = 0;
                    if (this.SelectedTool != null)
                    {
                        index = (int)((ToolViewModel)this.SelectedTool).Tool.InstanceIndex;
                        this.Tools[index - 1].OnDeleteTool(index);
                    }
                });
            }
        }

        public DelegateCommand<object> CopySelectedToolCommand
        {
            get
            {
                return new DelegateCommand<object>(delegate (object p)
                {
                    int index = 0;
                    if (this.SelectedTool != null)
                    {
                        index = (int)((ToolViewModel)this.SelectedTool).Tool.InstanceIndex;
                        // Listeners to ToolCopyingEvent receive the index before the tool view
                        // model starts the copy.
                        this.NotifyToolCopying(index);
                        this.Tools[index - 1].OnCopyTool(index);
                    }
                });
            }
        }

        public DelegateCommand<object> DeleteSelectedToolAndAfterCommand
        {
            get
            {
                return new DelegateCommand<object>(delegate (object p)
                {
                    int index = 0;
                    if (this.SelectedTool != null)
                    {
                        index = (int)((ToolViewModel)this.SelectedTool).Tool.InstanceIndex;
                        // Uses the same 1-based lookup as the delete command, but asks the tool to
                        // delete itself and every tool after it.
                        this.Tools[index - 1].OnDeleteAllToolsFrom(index);
                    }
                });
            }
        }

        public DelegateCommand<object> ListBoxMouseDownCommand
        {
            get
            {
                return new DelegateCommand<object>(delegate (object p)
                {
                    this.OnListBoxMouseDown();
                });
            }
        }

        /// <summary>
        /// toolVmCollection is copied into a new ObservableCollection, so later changes go through
        /// Tools and AppendTool rather than through the caller's sequence.
        /// </summary>
        public ToolAreaViewModel(SensorContext sensorContext, IEnumerable<ToolViewModel> toolVmCollection)
        {
            if (sensorContext == null)
            {
                throw new ArgumentNullException("sensorContext");
            }
            this._sensorContext = sensorContext;
            ObservableCollection<ToolViewModel> tools = new ObservableCollection<ToolViewModel>();
            foreach (ToolViewModel current in toolVmCollection)
            {
                tools.Add(current);
            }
            this.Tools = tools;
            this.ToolResultsVM = new ToolResultsViewModel(this._sensorContext);
            this.ToolResultsVM.HighlightAToolResultEvent += new EventHandler<HighlightToolEventArgs>(this.ToolResultsVM_HighlightAToolResultEvent);
            // Selection changes published anywhere on the aggregator are mirrored into
            // SelectedTool. A tool that has no view model in Tools gives null, which clears the
            // selection.
            this._TokenSelectedToolChangedEvent = this._sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Subscribe(delegate (Tool tool)
            {
                this.SelectedTool = this.Tools.FirstOrDefault((ToolViewModel t) => t.Tool == tool);
            });
            // Status handlers are attached only to tools whose type text ID is not "UNSPECIFIED"
            // in any letter case.
            for (int num = 0; num < this.Tools.Count; num++)
            {
                if (this.Tools[num].Tool.ToolType.TextID.ToUpperInvariant() != "UNSPECIFIED")
                {
                    this.Tools[num].Tool.ToolStatusValue.PropertyChanged += new PropertyChangedEventHandler(this.ToolStatusValue_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Maps the result chosen in the results panel to a highlight on its tool. First throws
        /// InvalidOperationException when no view model in Tools wraps the result's tool.
        /// </summary>
        private void ToolResultsVM_HighlightAToolResultEvent(object sender, HighlightToolEventArgs e)
        {
            ToolResult selectedToolResult = this.ToolResultsVM.SelectedToolResult;
            Tool selectedTool = selectedToolResult.Tool;
            ToolViewModel toolViewModel = this.Tools.First((ToolViewModel t) => t.Tool == selectedTool);
            string toolTypeString = selectedTool.ToolTypeString;
            // These defaults are passed on when the tool type is neither "Edge" nor "Object", or
            // when the detail getters find nothing selected: zero coordinates, zero polarity and
            // clearGraph true.
            float num = 0f;
            float num2 = 0f;
            uint polarity = 0u;
            bool clearGraph = true;
            if (toolTypeString.Equals("Edge"))
            {
                this.GetEdgeDetails(selectedToolResult, ref num, ref num2, ref polarity, ref clearGraph);
            }
            else if (toolTypeString.Equals("Object"))
            {
                this.GetObjectDetails(selectedToolResult, ref num, ref num2, ref polarity, ref clearGraph);
            }
            toolViewModel.HighlightToolLayoutResult(num, num2, polarity, clearGraph);
        }

        /// <summary>
        /// A SelectedEdge of -1 means no edge is selected, and the caller's defaults are left as
        /// they are. Otherwise the chosen edge's PathX and PathY fill the two path values along
        /// with its polarity, and clearGraph becomes false.
        /// </summary>
        private void GetEdgeDetails(ToolResult selectedToolResult, ref float pathX1, ref float pathX2, ref uint polarity, ref bool clearGraph)
        {
            int selectedEdge = selectedToolResult.EdgeDetails.SelectedEdge;
            if (selectedEdge != -1)
            {
                EdgeResult edgeResult = selectedToolResult.EdgeDetails.TotalEdgeResults[selectedEdge];
                pathX1 = edgeResult.PathX;
                pathX2 = edgeResult.PathY;
                polarity = edgeResult.Polarity;
                clearGraph = false;
            }
        }

        /// <summary>
        /// Converts the selected object's center and width to a span, so PathX 10 with PathWidth 4
        /// gives 8 and 12. Nothing changes when no width is selected (-1) or when the width is not
        /// positive.
        /// </summary>
        private void GetObjectDetails(ToolResult selectedToolResult, ref float pathX1, ref float pathX2, ref uint polarity, ref bool clearGraph)
        {
            int selectedObjectWidth = selectedToolResult.ObjectDetails.SelectedObjectWidth;
            if (selectedObjectWidth != -1)
            {
                ObjectResult objectResult = selectedToolResult.ObjectDetails.TotalWidths[selectedObjectWidth];
                if (objectResult.PathWidth > 0f)
                {
                    pathX1 = objectResult.PathX - objectResult.PathWidth / 2f;
                    pathX2 = pathX1 + objectResult.PathWidth;
                    polarity = objectResult.Polarity;
                    clearGraph = false;
                }
            }
        }

        /// <summary>
        /// Adds a tool created after construction. It hooks the tool's status the way the
        /// constructor does for typed tools, adds it to Tools and to the results view model, and
        /// notifies ToolsAndAdd because that sequence is only rebuilt when read.
        /// </summary>
        public void AppendTool(ToolViewModel toolVM)
        {
            toolVM.Tool.ToolStatusValue.PropertyChanged += new PropertyChangedEventHandler(this.ToolStatusValue_PropertyChanged);
            this.Tools.Add(toolVM);
            this.ToolResultsVM.AppendTool(toolVM.Tool);
            base.NotifyPropertyChanged("ToolsAndAdd");
        }

        public void UpdateDebugValues()
        {
            base.NotifyPropertyChanged<IEnumerable<DataValue>>(() => this.DebugValues);
        }

        /// <summary>
        /// Only changes to ActualValue matter, because IsUninitialized reads the status text IDs.
        /// </summary>
        private void ToolStatusValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                base.NotifyPropertyChanged<bool>(() => this.IsUninitialized);
            }
        }

        private void NotifyToolCopying(int toolIndex)
        {
            if (this.ToolCopyingEvent != null)
            {
                this.ToolCopyingEvent(this, new ToolCopyingEventArgs
                {
                    ToolIndex = toolIndex
                });
            }
        }

        /// <summary>
        /// Shows Tool Selector window.
        /// </summary>
        private void OnOpenToolSelect(object p)
        {
            // Opening the selector stops silently when there is no controller, when there is no
            // sensor, or while auto-exposing. At the tool limit it registers a GUI runtime error
            // instead.
            ISensorController sensorController = this._sensorContext.SensorController;
            if (sensorController == null)
            {
                return;
            }
            Sensor sensor = this._sensorContext.InspectionNotifier.Sensor;
            if (sensor == null)
            {
                return;
            }
            if (sensor.Inspection.IsAutoExposing)
            {
                return;
            }
            if (sensorController.IsMaxToolsReached)
            {
                RuntimeError.Register(ErrorLocationType.GUI, ErrorCodeType.GUI_PopupErrorWhenMaxToolsReached, "Maximum tools reached.");
                return;
            }
            // The main window stays blurred while the modal selector is open and is unblurred
            // after ShowDialog returns.
            BelveTor.Helpers.PopUpHelper.BlurParent();
            ToolSelectorViewModel vm = new ToolSelectorViewModel(this._sensorContext.SensorController);
            ToolSelectorView view = new ToolSelectorView
            {
                Language = Application.Current.MainWindow.Language,
                DataContext = vm,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            view.ShowDialog();
            BelveTor.Helpers.PopUpHelper.UnBlurParent();
            // Publishes the inspection's last tool, or null if there are none, so after the dialog
            // closes the selection moves to the last tool whether or not a tool was added.
            this._sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Publish(sensor.Inspection.Tools.LastOrDefault<BelveTor.Model.Inspections.Tool>());
        }

        private void OnListBoxMouseDown()
        {
            // A mouse down on the list clears the selection, which publishes a null tool.
            this.SelectedTool = null;
        }

        /// <summary>
        /// The default of no drop stands unless the context is unlocked, the profile allows
        /// modifying inspections, the dragged item is a ToolViewModel whose tool can move, and the
        /// drop target item is not a ViewModelBase.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (this._sensorContext.IsLocked || !UserProfileEnabledOn.ModifyInspections)
            {
                return;
            }
            ToolViewModel toolViewModel = dropInfo.Data as ToolViewModel;
            ViewModelBase viewModelBase = dropInfo.TargetItem as ViewModelBase;
            if (toolViewModel != null)
            {
                if (!toolViewModel.Tool.CanMove)
                {
                    return;
                }
                if (viewModelBase != null)
                {
                    return;
                }
                int sourceIndex = dropInfo.DragInfo.SourceIndex;
                // InsertIndex counts positions before the dragged item is removed, so moving down
                // shifts the target by one: source 1 with InsertIndex 4 gives target 3. A target
                // equal to the source, at index 0, or at or past Tools.Count gets no insert marker
                // and no move effect.
                int num = (dropInfo.InsertIndex > dropInfo.DragInfo.SourceIndex) ? (dropInfo.InsertIndex - 1) : dropInfo.InsertIndex;
                if (num == sourceIndex)
                {
                    return;
                }
                if (num == 0)
                {
                    return;
                }
                if (num >= this.Tools.Count)
                {
                    return;
                }
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Checks only that the context is writable, then sends the source index and the target
        /// index, adjusted as in DragOver, to the sensor controller. Tools itself is not reordered
        /// here.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (!this._sensorContext.IsWritable)
            {
                return;
            }
            int sourceIndex = dropInfo.DragInfo.SourceIndex;
            int num = (dropInfo.InsertIndex > dropInfo.DragInfo.SourceIndex) ? (dropInfo.InsertIndex - 1) : dropInfo.InsertIndex;
            this._sensorContext.SensorController.MoveTool(sourceIndex, num);
        }

        /// <summary>
        /// Detaches the highlight handler before disposing the results view model. It then removes
        /// the status handler from every current tool, which has no effect on tools that never got
        /// it, and unsubscribes the selection token before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (this.ToolResultsVM != null)
            {
                this.ToolResultsVM.HighlightAToolResultEvent -= new EventHandler<HighlightToolEventArgs>(this.ToolResultsVM_HighlightAToolResultEvent);
                this.ToolResultsVM.Dispose();
                this.ToolResultsVM = null;
            }
            if (this.Tools != null && this.Tools.Count > 0)
            {
                for (int i = 0; i < this.Tools.Count; i++)
                {
                    this.Tools[i].Tool.ToolStatusValue.PropertyChanged -= new PropertyChangedEventHandler(this.ToolStatusValue_PropertyChanged);
                }
            }
            this._sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Unsubscribe(this._TokenSelectedToolChangedEvent);
            base.Dispose();
        }

        /// <summary>
        /// Records the finalization in DisposedObjectsTest under this class's name.
        /// </summary>
        ~ToolAreaViewModel()
        {
            DisposedObjectsTest.Add("~ToolAreaViewModel");
        }
    }
}
