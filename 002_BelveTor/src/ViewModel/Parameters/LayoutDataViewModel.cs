/*
 * Turns a tool's layout tree into view models. DataValueFactory chooses a node view model by
 * layout kind and a parameter editor by value type, and LayoutDataGroupViewModel builds its
 * children recursively. LayoutDataViewModel is the shared base: it holds expansion, check,
 * input-inactive, test-failed and visibility state plus a summary editor. State flows up from
 * model PropertyChanged events: each checkable group or aggregate mirrors its own model, and a
 * group recomputes its failure flag from its children. Disposal walks down the tree, disposing
 * child view models and editors and detaching the handlers a group put on its child models.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Collections.Generic;
using BelveTor.Common;
using BelveTor.Model.Layouts;
using System.Collections.ObjectModel;

namespace BelveTor.ViewModel.Parameters
{
	/// <summary>
	/// Summary description for DataValueFactory.
	/// </summary>
	/// 
	internal static class DataValueFactory
	{	
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    // Get the logger object

        /// <summary>
        /// Dispatches on the node's runtime kind. Singles and groups get their view models
        /// directly. An aggregate's view model comes from GetViewModel; only when that is non-null
        /// are its expansion and check-enabled flags copied from the model, otherwise null is
        /// returned. Any other kind, including null, throws ArgumentException.
        /// </summary>
        internal static BelveTor.ViewModel.Parameters.LayoutDataViewModel CreateLayoutDataViewModel(BelveTor.ViewModel.ToolViewModel toolVm, BelveTor.Model.Layouts.LayoutData dataValueItem)
        {
            if (dataValueItem is LayoutDataSingle) {
                return new LayoutDataSingleViewModel(toolVm, dataValueItem as BelveTor.Model.Layouts.LayoutDataSingle);
            }
            else if (dataValueItem is LayoutDataGroup) {
                return new LayoutDataGroupViewModel(toolVm, dataValueItem as LayoutDataGroup);
            }
            else if (dataValueItem is LayoutDataAggregate) {

                var dataAggregateVm = LayoutDataAggregateViewModel.GetViewModel(toolVm, dataValueItem  as BelveTor.Model.Layouts.LayoutDataAggregate);

                if (dataAggregateVm != null)
                {
                    dataAggregateVm.IsItemExpanded = dataValueItem.IsExpanded;
                    dataAggregateVm.IsCheckEnabled = (dataValueItem as BelveTor.Model.Layouts.LayoutDataAggregate).IsCheckEnabled;
                }

                return dataAggregateVm;
            }
            else {
                throw new ArgumentException("DataValueItemFactory.CreateDataValueItemViewModel expects valid dataValueItem");
            }
        }


        /// <summary>
        /// Maps the value's ObjectType to an editor. A null value and XMLFILE are logged and yield
        /// null, so callers must null-check the result. Unlisted types fall to the plain
        /// ToolParameterViewModel, as do Unknown values unless their TextID contains
        /// "Tools.Measure".
        /// </summary>
        internal static ToolParameterViewModel CreateToolParameter(BelveTor.ViewModel.ToolViewModel toolVm, Model.Values.DataValue dataValue)
        {
            if (dataValue == null) {

                Log.Error("CreateToolParameter: null dataValue");
                return null;
            }

            switch (dataValue.ObjectType)
            {
                case Model.Dictionary.ObjectType.Enumeration:
                // Built without delimiter choices, so the value must itself be an EnumerationValue
                // or the constructor throws.
                return new EnumerationValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Double:
                return new DoubleValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Float:
                return new FloatValueViewModel(dataValue);
            
                case Model.Dictionary.ObjectType.Uint32:
                return new Uint32ValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Integer16:
                return new Integer16ValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Integer32:
                return new Integer32ValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Uint16:
                return new Uint16ValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Boolean:
                return new BooleanValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.BYTE_ARRAY:
                return new ByteArrayValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.String:
                return new StringValueViewModel(dataValue);
                        
                case Model.Dictionary.ObjectType.ENUM_LIST:
                // Throws unless the value is an EnumListValue.
                return new EnumerationListValueViewModel(dataValue);
                                
                case Model.Dictionary.ObjectType.DOUBLE_RANGE:
                return new DoubleRangeValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.FLOAT_RANGE:
                return new FloatRangeValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.NodeReference:
                return new NodeReferenceValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Histogram:
                return new HistogramValueViewModel(dataValue);
                
                case Model.Dictionary.ObjectType.XMLFILE:
                Log.Error("XMLFileValueViewModel not defined yet");
                return null;
                
                case Model.Dictionary.ObjectType.INTEGER32_RANGE:
                return new Integer32RangeValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.ROI2D:
                // ROI editors get the value cast to its concrete class; the three ROI2D kinds also
                // receive the tool view model.
                return new ROIViewModel(dataValue as BelveTor.Model.Values.ROI2DValue, toolVm);

                case Model.Dictionary.ObjectType.ROI2D_OVAL:
                return new BelveTor.UserControls.ViewModel.Banner2DRoiViewModel(dataValue as BelveTor.Model.Values.ROI2DValue, toolVm);

                case Model.Dictionary.ObjectType.ROI2D_LIST:
                return new BelveTor.UserControls.ViewModel.BannerMasksControlViewModel(dataValue as BelveTor.Model.Values.ROI2DListValue, toolVm);

                case Model.Dictionary.ObjectType.BeadROI:
                return new BeadRoiViewModel(dataValue as BelveTor.Model.Values.BeadROIValue);
                    

                case Model.Dictionary.ObjectType.PathROI:
                // Path ROIs split by shape: LSROIPATHLINE gets the line editor, any other
                // ActualROIType the arc editor.
                if ((dataValue as Model.Values.PathROIValue).ActualROIType == Model.Dictionary.ROIShapeType.LSROIPATHLINE)
                    return new BelveTor.UserControls.ViewModel.BannerPathLineRoiViewModel(dataValue as BelveTor.Model.Values.PathROIValue);
                else
                    return new BelveTor.UserControls.ViewModel.BannerPathArcRoiViewModel(dataValue as BelveTor.Model.Values.PathROIValue);

                case Model.Dictionary.ObjectType.FLOATPOINT_LIST:
                return new FloatPointListValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.MeasureOperand:
                return new MeasureOperandValueViewModel(dataValue);

                case Model.Dictionary.ObjectType.Unknown:

                if (dataValue.TextID.Contains("Tools.Measure"))
                    return new MeasureOperandValueViewModel_2(dataValue);
                else
                    return new ToolParameterViewModel(dataValue);

                default:
                    return new ToolParameterViewModel(dataValue);
            }
        }
	}

    public class LayoutDataGroupViewModel : LayoutDataViewModel
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    // Get the logger object

        private ToolParameterViewModel _dataValue = null;
        private ObservableCollection<LayoutDataViewModel> _items;
        private LayoutDataGroup _layoutDataGroup;

        /// <summary>
        /// The base constructor runs first, so expansion and SummaryVm are already set before the
        /// checks below.
        /// </summary>
        public LayoutDataGroupViewModel(BelveTor.ViewModel.ToolViewModel toolVM, LayoutDataGroup layoutDataGroup)
            : base(toolVM, layoutDataGroup)
        {
            if (layoutDataGroup == null) {
                throw new System.ArgumentNullException("LayoutDataGroupViewModel expects a valid DataValueItem");
            }

            // IsChecked goes through the base setter, which compares against the model's own value
            // read by the getter, so this copy never writes or notifies.
            IsCheckEnabled = layoutDataGroup.IsCheckEnabled;
            IsChecked = layoutDataGroup.IsChecked;
            IsGroup = true;

            // A second editor built from the same SummaryValue, separate from the base class's
            // SummaryVm, exposed here as ChildVM and disposed by this class.
            _dataValue = BelveTor.ViewModel.Parameters.DataValueFactory.CreateToolParameter(toolVM, layoutDataGroup.SummaryValue);

            if (_dataValue != null)
                _dataValue.LanguageOverride = layoutDataGroup.LayoutItem;


            // caching the layoutDataGroup for later use in Dispose
            _layoutDataGroup = layoutDataGroup;

            // One view model per model child, in order: singles are wrapped, nested groups
            // recurse, and aggregates come from GetViewModel and are skipped when it returns null.
            // Nested groups and aggregates also get this group's handler on their model, so a
            // change of their IsTestFailed re-aggregates this group.
            try {
                _items = new ObservableCollection<LayoutDataViewModel>();
                foreach (var dataValueItem in _layoutDataGroup.DataValues) {
                    if (dataValueItem is LayoutDataSingle) {
                        _items.Add(new LayoutDataSingleViewModel(ToolVM, dataValueItem as LayoutDataSingle));
                    }
                    else if (dataValueItem is LayoutDataGroup) {
                        var layoutDataGroupVM = new LayoutDataGroupViewModel(ToolVM, dataValueItem as LayoutDataGroup);

                        layoutDataGroupVM.IsItemExpanded = dataValueItem.IsExpanded;
                        layoutDataGroupVM.IsCheckEnabled = (dataValueItem as LayoutDataGroup).IsCheckEnabled;
                        layoutDataGroupVM.IsChecked = (dataValueItem as LayoutDataGroup).IsChecked;
                        // The base constructor copies IsTestFailed only for checkable aggregates,
                        // so a nested group's initial failure flag is copied here.
                        layoutDataGroupVM.IsTestFailed =(dataValueItem as LayoutDataGroup).IsTestFailed;                      
                        (dataValueItem as LayoutDataGroup).PropertyChanged += LayoutDataGroupViewModel_PropertyChanged;      
                   
                        _items.Add(layoutDataGroupVM);
                    }
                    else if (dataValueItem is LayoutDataAggregate) {
                        var dataAggregateVm = LayoutDataAggregateViewModel.GetViewModel(ToolVM, dataValueItem as BelveTor.Model.Layouts.LayoutDataAggregate);
                        if (dataAggregateVm != null)
                        {
                            dataAggregateVm.IsItemExpanded = dataValueItem.IsExpanded;
                            dataAggregateVm.IsCheckEnabled = (dataValueItem as BelveTor.Model.Layouts.LayoutDataAggregate).IsCheckEnabled;
                            dataAggregateVm.IsChecked = (dataValueItem as BelveTor.Model.Layouts.LayoutDataAggregate).IsChecked;
                            (dataValueItem as BelveTor.Model.Layouts.LayoutDataAggregate).PropertyChanged += LayoutDataGroupViewModel_PropertyChanged;
                            _items.Add(dataAggregateVm);
                        }
                    }
                }
            }
            catch (Exception e) {

                // If building any child throws, the list is rebuilt from the single-value children
                // only, so nested groups and aggregates vanish from Items. Handlers attached
                // before the failure remain, and Dispose(bool) still detaches them because it
                // walks the model.
                Log.ErrorFormat("An exception occurred in:{0}: {1}", toolVM.Tool.ToolTypeString, e.Message);
                _items = new ObservableCollection<LayoutDataViewModel>( _layoutDataGroup.DataValues.OfType<LayoutDataSingle>().Select(d => new LayoutDataSingleViewModel(ToolVM, d)).ToList());
            }
        }

        /// <summary>
        /// Recomputes over all Items, so this group is failed while any child is; e.g. children
        /// false, true, false give true. A checkable nested group attached its own model listener
        /// in its constructor before this handler was added, so its flag is already refreshed when
        /// read here.
        /// </summary>
        private void LayoutDataGroupViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTestFailed")
            {
                IsTestFailed = Items.Any(f => f.IsTestFailed);
            }
        }

        public ObservableCollection<LayoutDataViewModel> Items
        {
            get { return _items; }
            private set
            {
                if (value == _items)
                {
                    return;
                }
                _items = value;
                NotifyPropertyChanged("Items");
            }
        }


        /// <summary>
        /// Replacing the editor does not dispose the old one; Dispose only disposes the current
        /// one.
        /// </summary>
        public ToolParameterViewModel ChildVM
        {
            get { return _dataValue; }
            set
            {
                if (value == _dataValue)
                {
                    return;
                }
                _dataValue = value;
                NotifyPropertyChanged("ChildVM");
            }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Handlers come off first, then each child is disposed, then the ChildVM editor, then the
        /// base, which disposes SummaryVm.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);

            foreach (var item in _items)
            {
                item.Dispose();
            }
            _items.Clear();
            // Items reads null from here on.
            _items = null;

            if (_dataValue != null)
                _dataValue.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Walks the cached model rather than Items, so handlers are detached even for children
        /// dropped by the fallback or skipped for a null aggregate view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribe from the event to avoid a memory leak.
            if (disposing && _layoutDataGroup != null) {
                foreach (var dataValueItem in _layoutDataGroup.DataValues) {
                    if (dataValueItem is LayoutDataGroup) {
                        (dataValueItem as LayoutDataGroup).PropertyChanged -= LayoutDataGroupViewModel_PropertyChanged;
                    }
                    else if (dataValueItem is LayoutDataAggregate) {
                        (dataValueItem as LayoutDataAggregate).PropertyChanged -= LayoutDataGroupViewModel_PropertyChanged;
                    }
                }
            }
        }

        #endregion
    }

	/// <summary>
    /// Summary description for LayoutDataViewModel.
	/// </summary>
    public class LayoutDataViewModel : ViewModelBase
	{	
        private bool _isItemExpanded;
        private bool _isCheckEnabled;
        private bool _isTestFailed;

        private ToolParameterViewModel _SummaryVm;

        /// <summary>
        /// SummaryVm may be null, since the factory returns null for a null or XMLFILE summary
        /// value.
        /// </summary>
        public LayoutDataViewModel(BelveTor.ViewModel.ToolViewModel toolVM, LayoutData layoutData)
        {
            ToolVM = toolVM;
            LayoutData = layoutData;
            IsItemExpanded = layoutData.IsExpanded;

            _SummaryVm = BelveTor.ViewModel.Parameters.DataValueFactory.CreateToolParameter(toolVM, layoutData.SummaryValue);

            // Only checkable groups and aggregates track their model; otherwise IsInputInactive
            // stays false and IsTestFailed changes only through its setter. Unlike an aggregate, a
            // group's initial IsTestFailed is not copied here.
            if (LayoutData is LayoutDataGroup)
            {
                var group = LayoutData as LayoutDataGroup;
                if (group.IsCheckEnabled)
                {
                    IsInputInactive = group.IsInputInactive;
                    // IsChecked is only re-raised because its getter reads the model directly;
                    // IsInputInactive and IsTestFailed are copied into local state before raising,
                    // and other property names are ignored.
                    LayoutData.PropertyChanged += (s, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            case "IsChecked":
                                NotifyPropertyChanged("IsChecked");
                                break;
                            case "IsInputInactive":
                                IsInputInactive = group.IsInputInactive;
                                NotifyPropertyChanged("IsInputInactive");
                                break;
                            case "IsTestFailed": 
                                IsTestFailed = group.IsTestFailed;
                                NotifyPropertyChanged("IsTestFailed");
                                break;                                                  
                            default:
                                return;

                        }
                    };
                }
            }

            if (LayoutData is LayoutDataAggregate)
            {
                var aggregate = LayoutData as LayoutDataAggregate;
                if (aggregate.IsCheckEnabled)
                {
                    IsInputInactive = aggregate.IsInputInactive;
                    IsTestFailed = aggregate.IsTestFailed;
                    LayoutData.PropertyChanged += (s, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            case "IsChecked":
                                NotifyPropertyChanged("IsChecked");
                                break;
                            case "IsInputInactive":
                                IsInputInactive = aggregate.IsInputInactive;
                                NotifyPropertyChanged("IsInputInactive");
                                break;
                            case "IsTestFailed":
                                IsTestFailed = aggregate.IsTestFailed;
                                NotifyPropertyChanged("IsTestFailed");
                                break;
                            default:
                                return;

                        }
                    };
                }
            }
        }

        #region Properties

		public bool IsItemExpanded
		{
			get
			{
                return _isItemExpanded;
			}
			set
			{
                if (value == _isItemExpanded) return;
                _isItemExpanded = value;
                NotifyPropertyChanged("IsItemExpanded");
			}
		}

        public virtual bool IsCheckEnabled
        {
            get
            {
                return _isCheckEnabled;
            }
            set
            {
                if (value == _isCheckEnabled)
                    return;

                _isCheckEnabled = value;
                NotifyPropertyChanged("IsCheckEnabled");
            }
        }

        /// <summary>
        /// No backing field: the value lives on the group or aggregate model. For other layout
        /// kinds the getter always returns false, and setting true writes nothing but still raises
        /// IsChecked.
        /// </summary>
        public virtual bool IsChecked
        {
            get
            {
                if (LayoutData is LayoutDataGroup)
                    return (LayoutData as LayoutDataGroup).IsChecked;
                else if (LayoutData is LayoutDataAggregate)
                    return (LayoutData as LayoutDataAggregate).IsChecked;
                else return false;
            }
            set
            {
                if (value == IsChecked)
                    return;

                if (LayoutData is LayoutDataGroup)
                    (LayoutData as LayoutDataGroup).IsChecked = value;
                else if (LayoutData is LayoutDataAggregate)
                    (LayoutData as LayoutDataAggregate).IsChecked = value;

                NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Written only by the constructor and its model listener.
        /// </summary>
        public bool IsInputInactive { get; private set; }

        /// <summary>
        /// Used by the ItemTemplate in FilmtemplateEditor to Embolden the Group Headers
        /// </summary>
        public bool IsGroup { get; set; }

        public bool IsTestFailed 
        {
            get
            {
                return _isTestFailed;
            }
            set
            {
                if (_isTestFailed == value) return;
                _isTestFailed = value;
                NotifyPropertyChanged("IsTestFailed");   
            }  
        }                

        /// <summary>
        /// Set once in the constructor; the check, input and failure logic all switch on its
        /// runtime kind.
        /// </summary>
        public BelveTor.Model.Layouts.LayoutData LayoutData { get; private set; }

		/// <summary>
		/// Replacing the editor does not dispose the old one; only the current SummaryVm is
		/// disposed in Dispose. The setter also raises ChildVM and DataValue, so bindings under
		/// those names re-read after a swap.
		/// </summary>
		public ToolParameterViewModel SummaryVm
        {
            get { return _SummaryVm; }
            set
            {
                if (_SummaryVm == value)
                    return;

                _SummaryVm = value;
                NotifyPropertyChanged("SummaryVm");
                NotifyPropertyChanged("ChildVM");
                NotifyPropertyChanged("DataValue");
            }
        }

        /// <summary>
        /// The parent tool's viewModel.  Needed by subclasses when creating child items
        /// </summary>
        public ToolViewModel ToolVM { get; private set; }

        #region IsVisible

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                this.Set(() => IsVisible, ref _isVisible, value);
            }
        }
        #endregion

        #endregion Properties

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the summary editor and drops the tool reference before the base disposes.
        /// </summary>
        public override void Dispose()
        {
            if (_SummaryVm != null)
                _SummaryVm.Dispose();

            ToolVM = null;
            base.Dispose();
        }

        #endregion
    }
}
