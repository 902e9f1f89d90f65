using log4net;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelveTor.Common.Extensions;
using BelveTor.Converters;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerSliderControlViewModel : LayoutDataViewModel, IDisposable
    {
        #region Private Members

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ObservableCollection<StatisticsEntry> _statistics;

        private ToolParameterViewModel _valueViewModel;

        private float _sliderMinValue;

        private float _sliderMaxValue;

        private float _sliderValue;

        private float _parameterFloatValue;

        private bool _canSetActualValue;

        private int _increment;

        private float _incrementfloat;

        private bool _showLabel;

        private bool _isLog;

        private bool _isOmitted;

        private TextKey _labelText;

        private bool _isCollapsible;

        private bool _isExpanded;

        private float _displayRangeMax;

        private float _displayRangeMin;

        private string _displayRangeMinString;

        private string _displayRangeMaxString;

        private double _tickfrequency = 1.0;

        private  LayoutDataAggregateValue _aggregateValue;

        #endregion Private Members

        #region constructor

        public BannerSliderControlViewModel(ToolViewModel toolVM, LayoutDataAggregateValue aggregateValue) : base(toolVM, aggregateValue)
        {
            _aggregateValue = aggregateValue;
            // Transform settings from the tool take precedence over the data value's calibration
            // settings. If neither is set, the base's value is left as is.
            if (toolVM.transformSettings != null)
            {
                transformSettings = toolVM.transformSettings;
            }
            else if (_aggregateValue.DataValue.CalibrationSettings != null)
            {
                transformSettings = _aggregateValue.DataValue.CalibrationSettings;
            }
            Init();
        }
        private ToolParameterViewModel _statisticsViewModel;
        private List<String> _nodeList;


        public BannerSliderControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate, List<string> nodeList)
            : base(toolVm, layoutDataAggregate)
        {
            // The first data value drives the type checks and Init. With an empty node list,
            // binding falls back to it alone.
            _aggregateValue = layoutDataAggregate.DataValues[0];
            this._nodeList = nodeList;
            Init();
        }


        public BannerSliderControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : this(toolVM, layoutDataAggregate, new List<string>())
        {
        }

        #endregion constructor

        #region IDispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is captured before being cleared, so the data value handler can still
                // be detached below.
                var aggregateValue = _aggregateValue;
                if (_aggregateValue != null)
                {
                    _aggregateValue = null;
                }
                if (ValueViewModel != null)
                {
                    ValueViewModel.Dispose();
                }

                var floatViewModel = ValueViewModel as FloatValueViewModel;
                if (floatViewModel != null)
                {
                    floatViewModel.PropertyChanged -= BannerSliderControlViewModel_PropertyChanged;
                }
                var integerViewModel = ValueViewModel as Integer32ValueViewModel;
                if (integerViewModel != null)
                {
                    integerViewModel.PropertyChanged -= BannerSliderControlViewModel_PropertyChanged;
                }

                // This relies on ValueViewModel being non-null, which Init guarantees by throwing
                // otherwise.
                ValueViewModel.Parameter.PropertyChanged -= Parameter_PropertyChanged;

                if (aggregateValue != null)
                {
                    aggregateValue.DataValue.PropertyChanged -= DataValue_PropertyChanged;
                }
                if (StatisticsViewModel != null)
                {
                    StatisticsViewModel.PropertyChanged -= StatisticsViewModel_PropertyChanged;
                    StatisticsViewModel.Parameter.PropertyChanged -= DataValue_PropertyChanged;
                }

            }
        }
        #endregion

        #region Public Members
        #region Commands

        /// <summary>
        /// A new command object is created on every read.
        /// </summary>
        public DelegateCommand<SpinEventArgs> SpinCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(param => OnSpin(param));
            }
        }

        public DelegateCommand<RoutedPropertyChangedEventArgs<double>> SliderScrubCommand
        {
            get
            {
                return new DelegateCommand<RoutedPropertyChangedEventArgs<double>>(param => OnScrub(param));
            }
        }
        #endregion

        #region Public Methods Used to Update the Value if the Box Underneath is being edited manually
        /// <summary>
        /// This re-reads the value from the wrapped view model and discards any pending typed text,
        /// so the text box shows the stored value again.
        /// </summary>
        public void RevertParameterValue()
        {
            if (IsInteger32ValueViewModel)
            {
                ParameterFloatValue = Convert.ToInt32(((Integer32ValueViewModel)ValueViewModel).ParameterValue);
            }
            else if (IsFloatValueViewModel)
            {
                ParameterFloatValue = Convert.ToSingle(((FloatValueViewModel)ValueViewModel).ParameterValue);
            }
            NotifyPropertyChanged(() => ParameterValue);
        }
        #endregion
        #endregion

        #region Properties

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged(() => IsExpanded);
                }
            }
        }

        public bool IsCollapsible
        {
            get { return _isCollapsible; }
            set
            {
                if (_isCollapsible != value)
                {
                    _isCollapsible = value;
                    NotifyPropertyChanged(() => IsCollapsible);
                }
            }
        }

        public ObservableCollection<StatisticsEntry> Statistics
        {
            get { return _statistics; }
            set
            {
                if (_statistics != value)
                {
                    _statistics = value;
                    NotifyPropertyChanged(() => Statistics);
                }
            }
        }

        public float SliderMinValue
        {
            get { return _sliderMinValue; }
            set
            {
                if (_sliderMinValue != value)
                {
                    _sliderMinValue = value;
                    NotifyPropertyChanged(() => SliderMinValue);
                }
            }
        }

        public float SliderMaxValue
        {
            get { return _sliderMaxValue; }
            set
            {
                if (_sliderMaxValue != value)
                {
                    _sliderMaxValue = value;
                    NotifyPropertyChanged(() => SliderMaxValue);
                }
            }
        }

        private float RangeMin { get; set; }

        private float RangeMax { get; set; }

        /// <summary>
        /// A new LogScale is built on every use, so it always maps with the current limits and
        /// slider bounds.
        /// </summary>
        private LogScale LogScale
        {
            get
            {
                return new LogScale(RangeMin, RangeMax, SliderMinValue, SliderMaxValue);
            }
        }

        public string DisplayRangeMinString
        {
            get { return _displayRangeMinString; }
            set
            {
                if (_displayRangeMinString != value)
                {
                    _displayRangeMinString = value;
                    NotifyPropertyChanged("DisplayRangeMinString");
                }
            }
        }

        public string DisplayRangeMaxString
        {
            get { return _displayRangeMaxString; }
            set
            {
                if (_displayRangeMaxString != value)
                {
                    _displayRangeMaxString = value;
                    NotifyPropertyChanged("DisplayRangeMaxString");
                }
            }
        }

        public float DisplayRangeMin
        {
            get { return _displayRangeMin; }
            set
            {
                if (_displayRangeMin != value)
                {
                    _displayRangeMin = value;
                    NotifyPropertyChanged(() => DisplayRangeMin);
                }
            }
        }

        public float DisplayRangeMax
        {
            get { return _displayRangeMax; }
            set
            {
                if (_displayRangeMax != value)
                {
                    _displayRangeMax = value;
                    NotifyPropertyChanged(() => DisplayRangeMax);
                }
            }
        }

        public float SliderValue
        {
            get { return _sliderValue; }
            private set
            {
                if (_sliderValue != value)
                {
                    _sliderValue = value;
                    NotifyPropertyChanged(() => SliderValue);
                }
            }
        }

        public double TickFrequency
        {
            get
            {
                return _tickfrequency;
            }
        }

        public ToolParameterViewModel ValueViewModel
        {
            get
            {
                return _valueViewModel;
            }
            set
            {
                if (_valueViewModel != value)
                {
                    _valueViewModel = value;
                    NotifyPropertyChanged(() => ValueViewModel);
                }
            }
        }

        private bool IsInteger32ValueViewModel
        {
            get
            {
                // This is an exact type match, so a subclass of Integer32ValueViewModel is not
                // treated as an integer.
                bool val = ValueViewModel.GetType() == typeof(Integer32ValueViewModel);
                return (val);
            }
        }

        private bool IsFloatValueViewModel
        {
            get
            {
                bool val = ValueViewModel.GetType() == typeof(FloatValueViewModel);
                return (val);
            }
        }

        public float ParameterFloatValue
        {
            get
            {
                return _parameterFloatValue;
            }
            set
            {
                // Integer values are rounded with Convert.ToInt32, which rounds halves to even
                // (2.5 becomes 2, 3.5 becomes 4). The wrapped view model is written before the
                // cache. If it is neither integer nor float, only the slider sync and notification
                // run.
                if (IsInteger32ValueViewModel)
                {
                    ((Integer32ValueViewModel)ValueViewModel).ParameterValue = Convert.ToInt32(value);
                    _parameterFloatValue = Convert.ToInt32(value);
                }
                else if (IsFloatValueViewModel)
                {
                    ((FloatValueViewModel)ValueViewModel).ParameterValue = Convert.ToSingle(value);
                    _parameterFloatValue = Convert.ToSingle(value);
                }
                SetSliderValue();
                // Only ParameterValue is announced, because the view binds to the text form and
                // not to this float.
                NotifyPropertyChanged(() => ParameterValue);
            }
        }

        public string ParameterValue
        {
            get
            {
                if (IsInteger32ValueViewModel)
                {
                    return Convert.ToInt32(ParameterFloatValue).ToString();
                }
                // Floats are shown without group separators so that the text can be parsed back by
                // double.TryParse in the setter.
                return ParameterFloatValue.ToStringForDisplay(GroupSeparator.None, Precision);
            }
            set
            {
                double valDouble = 0;
                Single val = 0;
                // Parsing uses the current culture. Unparseable text is ignored and the previous
                // value stays. An unchanged value returns early, so the wrapped view model is not
                // written again.
                bool tryParseResult = double.TryParse(value, out valDouble);
                if (tryParseResult)
                {
                    val = Convert.ToSingle(valDouble);
                    if (val == ParameterFloatValue)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                ParameterFloatValue = val;
            }
        }

        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                if (_showLabel != value)
                {
                    _showLabel = value;
                    NotifyPropertyChanged(() => ShowLabel);
                }
            }
        }

        public TextKey LabelText
        {
            get { return _labelText; }
            set
            {
                if (_labelText != value)
                {
                    _labelText = value;
                    NotifyPropertyChanged(() => LabelText);
                }
            }
        }

        public bool IsLog
        {
            get { return _isLog; }
            set
            {
                if (_isLog != value)
                {
                    _isLog = value;
                    NotifyPropertyChanged(() => IsLog);
                }
            }
        }

        public bool IsOmitted
        {
            get { return _isOmitted; }
            set
            {
                if (_isOmitted != value)
                {
                    _isOmitted = value;
                    NotifyPropertyChanged(() => IsOmitted);
                }
            }
        }

        private bool _IsSlidersVisible = true;

        public bool IsSlidersVisible
        {
            get { return _IsSlidersVisible; }
            set { this.Set(() => IsSlidersVisible, ref _IsSlidersVisible, value); }
        }


        public ToolParameterViewModel StatisticsViewModel
        {
            get
            {
                return _statisticsViewModel;
            }
            set
            {
                if (_statisticsViewModel != value)
                {
                    _statisticsViewModel = value;
                    NotifyPropertyChanged(() => StatisticsViewModel);
                }
            }
        }

        public bool ShowStatistics { get; set; }
        #endregion Properties

        #region Private Methods

        private void Init()
        {
            int increment;
            int.TryParse(_aggregateValue.LayoutItem["Increment"], out increment);
            _increment = increment;
            if ((_aggregateValue.DataValue.DictionaryObject.ObjectType == BelveTor.Model.Dictionary.ObjectType.Integer32Value && _aggregateValue.DataValue.HasLimits) && _increment == 0)
            {
                var val = (Integer32Value)_aggregateValue.DataValue;
                _increment = val.Limits.Step;
                _tickfrequency = _increment;
            }

            if (_aggregateValue.DataValue.DictionaryObject.ObjectType == BelveTor.Model.Dictionary.ObjectType.FloatValue)
            {
                float incrementFloat;
                float.TryParse(_aggregateValue.LayoutItem["Increment"], out incrementFloat);
                // For floats, a missing, unparseable or zero "Increment" becomes 1.
                _incrementfloat = incrementFloat != 0 ? incrementFloat : 1;
                _tickfrequency = _incrementfloat;
            }

            bool val1;
            bool.TryParse(_aggregateValue.LayoutItem["ShowLabel"], out val1);
            ShowLabel = val1;

            bool.TryParse(_aggregateValue.LayoutItem["Log"], out val1);
            IsLog = val1;

            bool.TryParse(_aggregateValue.LayoutItem["Collapsible"], out val1);
            IsCollapsible = val1;

            // IsLog must be read before BindDataValues, because SwitchAndSet calls
            // SetBaseSliderValues, which picks the slider bounds from IsLog.
            bool.TryParse(_aggregateValue.LayoutItem["Expanded"], out val1);
            IsExpanded = val1;
            // This plain property raises no change notification, so the view sees only the value
            // it holds when its binding first reads it.
            ShowStatistics = false;
            LabelText = LanguageConverter.GetTextKey(this.LayoutData.LayoutItem.TextKeyName);

            BindDataValues();

            // Binding leaves ValueViewModel null when no integer or float value is found. The
            // later steps and Dispose all dereference it, so construction stops here.
            if (ValueViewModel == null)
            {
                throw new ArgumentNullException("BannerSliderControlViewModel expects a valid LayoutDataAggregate");
            }

            _canSetActualValue = true;
            SetSliderValue();
            UpDateRules();
        }

        private void BindDataValues()
        {
            if (_nodeList != null && _nodeList.Count > 0)
            {
                for (int i = 0; i < _nodeList.Count; i++)
                {
                    // First throws InvalidOperationException if no data value has the listed
                    // TextID.
                    var item = ((LayoutDataAggregate)LayoutData).DataValues.Where(v => v.DataValue.TextID == _nodeList[i]).First();

                    // Each integer or float node replaces ValueViewModel, so the last such node in
                    // the list is the one the slider edits. Statistics nodes set
                    // StatisticsViewModel instead.
                    SwitchAndSet(item);
                    LabelText = LanguageConverter.GetTextKey(this.LayoutData.LayoutItem.TextKeyName);
                }
            }
            else
            {
                SwitchAndSet(_aggregateValue);
            }

        }

        private void SwitchAndSet(LayoutDataAggregateValue item)
        {
            switch (item.DataValue.ObjectType)
            {
                case BelveTor.Model.Dictionary.ObjectType.Integer32Value:
                    ValueViewModel = new Integer32ValueViewModel(item);
                    RangeMin = ((Integer32Value)ValueViewModel.Parameter).Limits.MinValue;
                    RangeMax = ((Integer32Value)ValueViewModel.Parameter).Limits.MaxValue;
                    // The range must be set before the slider bounds, and the bounds before the
                    // value, because SetSliderValue maps the value through LogScale, which is
                    // built from both.
                    SetBaseSliderValues();
                    ParameterFloatValue = ((Integer32ValueViewModel)ValueViewModel).ParameterValue;
                    // Handlers are attached only after the initial value is assigned.
                    ValueViewModel.Parameter.PropertyChanged += new PropertyChangedEventHandler(Parameter_PropertyChanged);
                    ((Integer32ValueViewModel)ValueViewModel).PropertyChanged += BannerSliderControlViewModel_PropertyChanged;
                    break;
                case BelveTor.Model.Dictionary.ObjectType.FloatValue:
                    ValueViewModel = new FloatValueViewModel(item);
                    RangeMin = ((FloatValue)ValueViewModel.Parameter).Limits.MinValue;
                    RangeMax = ((FloatValue)ValueViewModel.Parameter).Limits.MaxValue;
                    SetBaseSliderValues();
                    ParameterFloatValue = ((FloatValueViewModel)ValueViewModel).ParameterValue;
                    ValueViewModel.Parameter.PropertyChanged += new PropertyChangedEventHandler(Parameter_PropertyChanged);
                    ((FloatValueViewModel)ValueViewModel).PropertyChanged += BannerSliderControlViewModel_PropertyChanged;

                    break;
                case BelveTor.Model.Dictionary.ObjectType.FloatStatisticsValue:
                    StatisticsViewModel = new FloatStatisticsValueViewModel(item.DataValue);
                    StatisticsViewModel.PropertyChanged += StatisticsViewModel_PropertyChanged;
                    item.DataValue.PropertyChanged += DataValue_PropertyChanged;
                    ShowStatistics = true;
                    break;

                case BelveTor.Model.Dictionary.ObjectType.Integer32StatisticsValue:
                    StatisticsViewModel = new Integer32StatisticsValueViewModel(item.DataValue);
                    StatisticsViewModel.PropertyChanged += StatisticsViewModel_PropertyChanged;
                    item.DataValue.PropertyChanged += DataValue_PropertyChanged;
                    ShowStatistics = true;
                    break;
            }
        }

        private void StatisticsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the statistics view model re-reads the disabled state.
            IsOmitted = StatisticsViewModel.Parameter.IsResultDisabled;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a limits change affects the range, so other parameter changes are ignored.
            if (e.PropertyName == "Limits")
            {
                UpDateRules();
            }
        }

        private void UpDateRules()
        {
            // This runs when the limits change. It refreshes the shown range and the slider
            // bounds, then repositions the slider for the new range.
            if (_aggregateValue.DataValue.ObjectType == BelveTor.Model.Dictionary.ObjectType.Integer32Value)
            {
                DisplayRangeMin = ((Integer32Value)ValueViewModel.Parameter).Limits.MinValue;
                DisplayRangeMax = ((Integer32Value)ValueViewModel.Parameter).Limits.MaxValue;
                // "N0" groups digits by culture and drops decimals, e.g. 10000 shows as "10,000"
                // under en-US.
                DisplayRangeMinString = DisplayRangeMin.ToString("N0");
                DisplayRangeMaxString = DisplayRangeMax.ToString("N0");
                RangeMin = DisplayRangeMin;
                RangeMax = DisplayRangeMax;
            }
            else if (_aggregateValue.DataValue.ObjectType == BelveTor.Model.Dictionary.ObjectType.FloatValue)
            {
                DisplayRangeMin = ((FloatValue)ValueViewModel.Parameter).Limits.MinValue;
                DisplayRangeMax = ((FloatValue)ValueViewModel.Parameter).Limits.MaxValue;
                DisplayRangeMinString = CalculatePrecision(DisplayRangeMin);
                DisplayRangeMaxString = CalculatePrecision(DisplayRangeMax);

                RangeMin = DisplayRangeMin;
                RangeMax = DisplayRangeMax;
            }
            SetBaseSliderValues();
            SetSliderValue();
        }

        private string CalculatePrecision(double value)
        {
            // Unlike ParameterValue, the range labels use the view's group separator, since they
            // are only displayed.
            return value.ToStringForDisplay( GroupSeparator.View, Precision);
         }

        private void BannerSliderControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                if (_aggregateValue.DataValue.ObjectType == BelveTor.Model.Dictionary.ObjectType.Integer32Value)
                {
                    ParameterFloatValue = ((Integer32ValueViewModel)ValueViewModel).ParameterValue;
                }
                else if (_aggregateValue.DataValue.ObjectType == BelveTor.Model.Dictionary.ObjectType.FloatValue)
                {
                    ParameterFloatValue = ((FloatValueViewModel)ValueViewModel).ParameterValue;
                }
            }
        }

        private void DataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This branches on the slider's value type, not on the sender. The statistics sender
            // is cast to the matching statistics type (Int32StatisticsValue for an integer slider,
            // FloatStatisticsValue for a float one).
            if (_aggregateValue.DataValue.ObjectType == BelveTor.Model.Dictionary.ObjectType.Integer32Value)
            {
                if (e.PropertyName == "ActualValue")
                {
                    Statistics = ((Int32StatisticsValue)sender).ActualValue;
                }
                if (e.PropertyName == "IsResultOmitted")
                {
                    IsOmitted = ((DataValue)(Int32StatisticsValue)sender).IsResultOmitted;
                }
            }
            else if (_aggregateValue.DataValue.ObjectType == BelveTor.Model.Dictionary.ObjectType.FloatValue)
            {
                if (e.PropertyName == "ActualValue")
                {
                    Statistics = ((FloatStatisticsValue)sender).ActualValue;
                }
                if (e.PropertyName == "IsResultOmitted")
                {
                    IsOmitted = ((DataValue)(FloatStatisticsValue)sender).IsResultOmitted;
                }
            }
        }

        private void SetBaseSliderValues()
        {
            if (IsLog)
            {
                // On a log scale the slider works in fixed visual units from 0 to 1000, and
                // LogScale converts between them and the real range. On a linear scale the slider
                // bounds are the limits themselves.
                SliderMinValue = 0.0F;
                SliderMaxValue = 1000.0F;
            }
            else
            {
                SliderMinValue = RangeMin;
                SliderMaxValue = RangeMax;
            }
        }

        private void SetSliderValue()
        {
            // The flag is cleared while the view model moves the slider itself, so a scrub event
            // raised by that move is ignored by SetActualValue instead of being written back into
            // the parameter. It is always restored to true at the end.
            _canSetActualValue = false;
            if (IsLog)
            {
                SliderValue = (Single)this.LogScale.ActualToVisual(ParameterFloatValue);
            }
            else
            {
                SliderValue = ParameterFloatValue;
            }
            _canSetActualValue = true;
        }

        private void SetActualValue(RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_canSetActualValue) return;

            if (IsLog)
            {
                ParameterFloatValue = (Single)this.LogScale.VisualToActual(e.NewValue);
            }
            else
            {
                ParameterFloatValue = (Single)e.NewValue;
            }
        }

        private void OnSpin(SpinEventArgs e)
        {
            if (IsInteger32ValueViewModel)
            {
                var viewModel = (Integer32ValueViewModel)ValueViewModel;
                SetParameterValues(viewModel, e);
            }
            else if (IsFloatValueViewModel)
            {
                var viewModel = (FloatValueViewModel)ValueViewModel;
                SetParameterValues(viewModel, e);
            }
        }

        private void OnScrub(RoutedPropertyChangedEventArgs<double> e)
        {
            SetActualValue(e);
        }

        private void SetParameterValues(Integer32ValueViewModel viewModel, SpinEventArgs e)
        {
            // The step is never 0 here, because a zero increment falls back to 1.
            var Incrementint = _increment != 0 ? _increment : 1;

            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    // A spin moves by whole steps only while the result stays within the limits.
                    // It does not clamp: at 98 with step 5 and max 100, Increase leaves the value
                    // at 98.
                    if ((ParameterFloatValue + Incrementint) <= ((Integer32Value)ValueViewModel.Parameter).Limits.MaxValue)
                    {
                        ParameterFloatValue = Incrementint != 0 ? ParameterFloatValue + Incrementint : ParameterFloatValue + 1;
                    }
                    break;

                case SpinDirection.Decrease:
                    if ((ParameterFloatValue - Incrementint) >= ((Integer32Value)ValueViewModel.Parameter).Limits.MinValue)
                    {
                        ParameterFloatValue = Incrementint != 0 ? ParameterFloatValue - Incrementint : ParameterFloatValue - 1;
                    }
                    break;
            }
        }

        private void SetParameterValues(FloatValueViewModel viewModel, SpinEventArgs e)
        {
            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    // As with integers, a step that would pass the limit is refused rather than
                    // clamped.
                    if ((ParameterFloatValue + _incrementfloat) <= ((FloatValue)ValueViewModel.Parameter).Limits.MaxValue)
                    {
                        ParameterFloatValue = ParameterFloatValue + _incrementfloat;
                    }
                    break;

                case SpinDirection.Decrease:
                    if ((ParameterFloatValue - _incrementfloat) >= ((FloatValue)ValueViewModel.Parameter).Limits.MinValue)
                    {
                        ParameterFloatValue = ParameterFloatValue - _incrementfloat;
                    }
                    break;
            }
        }

        #endregion Private Methods
    }
}
