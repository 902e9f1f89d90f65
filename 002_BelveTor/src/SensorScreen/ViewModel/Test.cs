/*
 * Presents one inspection test as bindable display strings: the configured limits (Min, Max), the
 * latest measurement (Result, or MinCurrentValue and MaxCurrentValue when several measurements
 * apply) and out-of-bounds flags. The constructor takes the tool's data values and subscribes to
 * their change notifications. Each notification reformats the affected strings through
 * UpdateMinMaxRange, UpdateMinMaxOutOfBounds, UpdateBlobAdvanced or UpdateScanGrade. Related
 * settings, such as filter type and index, are looked up from the tool by path when needed. The
 * barcode quiet-zone test takes its own route through UpdateScanGrade and skips the generic
 * subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using BelveTor.Common.Extensions;
using BelveTor.Common.WeakEvents;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.Results.ViewModel;
using BelveTor.ViewModel;

namespace BelveTor.SensorScreen.ViewModel
{
    /// <summary>
    /// The display path depends on two things: the runtime type of the current value, and
    /// substrings of the enable value's TextID such as ".Advanced.", "Bright", "LocationX" or "Dx".
    /// Renaming those identifiers changes which field is shown.
    /// </summary>
    public class Test : ViewModelBase
    {
        private Languages.TextKey _testName;
        /// <summary>
        /// Returns the measured value passed to the constructor; no shown code reassigns it
        /// afterwards.
        /// </summary>
        public DataValue CurrentValue { get { return _currentValue; } }

        //By default the current value and result should show 0.00 
        //to support the single value.
        private string _min;
        private string _max;
        private string _result = "0.00";
        private string _minCurrentValue;
        private string _maxCurrentValue;
        /// <summary>
        /// Starts true so the single Result layout shows until a multi-value case turns it off.
        /// </summary>
        private bool _isResultSingleValue = true;
        private bool _IsResultOutOfBounds;
        private bool _isMinCurrentValueOutOfBounds;
        private bool _isMaxCurrentValueOutOfBounds;
        /// <summary>
        /// Enable flag of the test; its TextID also selects which sub-field of a result is
        /// displayed. The constructor casts with as, so the argument must be a BooleanValue for the
        /// later TextID reads to work.
        /// </summary>
        private BooleanValue _isEnabledValue;
        /// <summary>
        /// Limit values; their runtime type picks the formatting branch in UpdateMinMaxRange.
        /// </summary>
        private DataValue _rangeValue;
        private DataValue _currentValue;
        /// <summary>
        /// Must be an EnumerationValue, since the outcome handler reads ActualValue.TextID from it.
        /// </summary>
        private EnumerationValue _outcomeValue;
        /// <summary>
        /// Blob filter mode, and below it the 1-based blob index. Both are fetched from the tool
        /// only for Advanced blob tests and stay null otherwise, which Cleanup checks for.
        /// </summary>
        private EnumerationValue _blobType;
        private Integer32Value _blobIndex;
        /// <summary>
        /// Source of related values, which the methods look up by path string.
        /// </summary>
        private readonly Model.Inspections.Tool _Tool;

        #region Constructor and helper methods

        public Test(Languages.TextKey name, DataValue isEnabled, 
            DataValue minMaxRange, DataValue outcome, DataValue currentValue,
            Model.Inspections.Tool tool)
        {
            _Tool = tool;
            _testName = name;
            _isEnabledValue = isEnabled as BooleanValue;
            _outcomeValue = outcome as EnumerationValue;
            _currentValue = currentValue;
            _rangeValue = minMaxRange;
            IsEnabledValue = _isEnabledValue;

            // Subscribed before the quiet-zone early return, so every test tracks its outcome.
            // Example: an outcome TextID of "TestPassed" or "testdisabled" upper-cases to a match
            // and clears the flag; any other TextID sets it.
            _outcomeValue.PropertyChangedWeakSubscribe(this, 
                (t, s, e) =>
            {
                if (e.PropertyName == nameof(_outcomeValue.ActualValue))
                {
                    IsResultOutOfBounds = _outcomeValue.ActualValue.TextID.ToUpperInvariant() == "TESTPASSED"
                        ||_outcomeValue.ActualValue.TextID.ToUpperInvariant() == "TESTDISABLED"
                        ? false : true;
                }
            });

            //special case for Barcode QuietZones
            if (name == Languages.TextKey.SensorResults_BarcodeReader_QuietZones)
            {
                // Quiet-zone limits show one decimal place. Precision is set before
                // UpdateMinMaxRange so the first Min and Max already use it.
                Precision = 1;
                UpdateMinMaxRange(_rangeValue);
                //update Min/Max according to grade or number
                var format = _Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.ScanGradeFormat") as EnumerationValue;
                // When the format value is missing or is not an enumeration, only the range
                // strings are set and nothing further is subscribed.
                if (format != null)
                {
                    UpdateScanGrade(format.ActualValue.NumericID);
                    // Any change of the format, range or enable value reruns UpdateScanGrade with
                    // the format's current NumericID. The current-value handler reacts only to
                    // ActualValue changes.
                    format.PropertyChanged += (s, e) =>
                    {
                        UpdateScanGrade(format.ActualValue.NumericID);
                    };
                    _currentValue.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(_currentValue.ActualValue))
                            UpdateScanGrade(format.ActualValue.NumericID);
                    };
                    _rangeValue.PropertyChanged += (s, e) =>
                    {
                        UpdateScanGrade(format.ActualValue.NumericID);
                    };
                    _isEnabledValue.PropertyChanged += (s, e) =>
                    {
                        // The enable object itself is unchanged, so IsEnabledValue is raised by
                        // hand to refresh bindings on its inner properties.
                        NotifyPropertyChanged(() => IsEnabledValue);
                        UpdateScanGrade(format.ActualValue.NumericID);
                    };
                }
                // Returning here skips the generic enable, range and current-value subscriptions,
                // so quiet-zone strings come only from UpdateScanGrade.
                return;
            }

            // Sets Min and Max, and for float-range or object-list results also the min/max flags,
            // before any notification arrives.
            UpdateMinMaxRange(_rangeValue);

            // Advanced blob tests that are already enabled attach the filter handlers now. They
            // then run one refresh by calling the handler with a null event, which
            // Type_PropertyChanged treats as a forced update.
            if (_isEnabledValue.TextID.Contains(".Advanced.") && _isEnabledValue.PendingValue)
            {
                _blobType = (EnumerationValue)_Tool.GetDataValue("Sensor.Inspection.Tools.Blob.Tests.Advanced.FilterType");
                _blobIndex = (Integer32Value)_Tool.GetDataValue("Sensor.Inspection.Tools.Blob.Tests.Advanced.BlobIndex");
                if (_isEnabledValue.PendingValue)
                {
                    _blobType.PropertyChanged += Type_PropertyChanged;
                    _blobIndex.PropertyChanged += Type_PropertyChanged;
                    Type_PropertyChanged(null, null);
                }
            }

            // Reacts to enabling or inactivity changes. For Advanced tests the blob values are
            // fetched on first need. Handlers are attached when the test is enabled and detached
            // when it is disabled, so the result follows filter changes only while the test is on.
            _isEnabledValue.PropertyChangedWeakSubscribe(this, 
                (t, s, e) =>
            {
                if (e.PropertyName == nameof(_isEnabledValue.PendingValue) 
                || e.PropertyName == nameof(_isEnabledValue.IsInputInactive))
                {
                    NotifyPropertyChanged(() => IsEnabledValue);

                    if (_isEnabledValue.TextID.Contains(".Advanced."))
                    {
                        if(_blobType == null)
                            _blobType = (EnumerationValue)_Tool.GetDataValue("Sensor.Inspection.Tools.Blob.Tests.Advanced.FilterType");
                        if(_blobIndex == null)
                            _blobIndex = (Integer32Value)_Tool.GetDataValue("Sensor.Inspection.Tools.Blob.Tests.Advanced.BlobIndex");
                        if (_isEnabledValue.PendingValue)
                        {
                            _blobType.PropertyChanged += Type_PropertyChanged;
                            _blobIndex.PropertyChanged += Type_PropertyChanged;
                            Type_PropertyChanged(null, null);
                        }
                        else
                        {                            
                            _blobType.PropertyChanged -= Type_PropertyChanged;
                            _blobIndex.PropertyChanged -= Type_PropertyChanged;
                        }
                    }
                }
            });

            // Only PendingValue changes of the range recompute Min and Max, so limit edits appear
            // before they are applied.
            _rangeValue.PropertyChangedWeakSubscribe(this, (t, s, e) =>
            {
                if (e.PropertyName == nameof(_rangeValue.PendingValue))
                {
                    UpdateMinMaxRange(_rangeValue);
                }
            });

            // There is no PropertyName filter, so any change on the current value reformats the
            // display. The type checks run in order and most branches return on their first match.
            // An omitted result short-circuits all of them.
            _currentValue.PropertyChangedWeakSubscribe(this, (t, s, e) =>
            {
                if (_currentValue.IsResultOmitted)
                {
                    Result = _OmittedString;
                    return;
                }
                // Resets to single-value display; the All-filter branches below switch it off
                // again.
                IsResultSingleValue = true;

                var floatValue = _currentValue as FloatValue;
                if(floatValue != null) {
                    // Floats use the value's own calibration digit count, unlike the limit
                    // strings, which use Precision.
                    Result = floatValue.ActualValue.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                    return;
                }

                var intResultValue = _currentValue as Integer32Value;
                if (intResultValue != null) {
                    Result = intResultValue.ActualValue.ToString();
                    return;
                }

                var boolResultValue = _currentValue as BooleanValue;
                if (boolResultValue != null) {
                    // Booleans show as the localized High or Low text.
                    Result = LanguageConverter.ConvertTextKey(boolResultValue.ActualValue 
                        ? Languages.TextKey.PortsDisplay_High : Languages.TextKey.PortsDisplay_Low);
                    return;
                }

                var bytesResultValue = _currentValue as ByteArrayValue;
                if (bytesResultValue != null) {
                    Result = ByteArrayValue.ToText(bytesResultValue.ActualValue.ToArray());
                    return;
                }

                if (_currentValue is FloatRangeValue)
                {
                    // Enabled blob range results follow the blob filter mode and require
                    // _blobType, which only the Advanced fetch paths set. All shows the min/max
                    // pair against the limits, First shows blob 1, and anything else shows the
                    // blob at _blobIndex.
                    if (_currentValue.TextID.Contains("Blob.Results.Range") && _isEnabledValue.PendingValue)
                    {
                        if (_blobType.PendingValue.TextID.Contains("All"))
                        {
                            IsResultSingleValue = false;
                            UpdateMinMaxOutOfBounds(_rangeValue);
                        }
                        else if (_blobType.PendingValue.TextID.Contains("First"))
                        {
                            UpdateBlobAdvanced(1);
                        }
                        else //Specific
                        {
                            UpdateBlobAdvanced(_blobIndex.PendingValue);
                        }
                        return;
                    }

                    // Other float ranges print as "(lower  ,  upper)", each bound formatted with
                    // the calibration digit count.
                    var w = (FloatRangeValue)_currentValue;
                    Result = $"({w.ActualValue.Lower.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits)}  ,  {w.ActualValue.Upper.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits)})";
                    return;
                }
                if (_currentValue is EdgeListValue)
                {
                    // Only the first edge is shown; the enable TextID picks X, Y or, otherwise,
                    // the angle. An empty list leaves Result unchanged, because no later branch of
                    // this chain runs.
                    var r = (EdgeListValue)_currentValue;
                    if (r.ActualValue.Count > 0)
                    {
                        if (t.IsEnabledValue.TextID.Contains("LocationX"))
                        {
                            Result = r.ActualValue[0].locationInImageCoordsX.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                        }
                        else if (t.IsEnabledValue.TextID.Contains("LocationY"))
                        {
                            Result = r.ActualValue[0].locationInImageCoordsY.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                        }
                        else
                        {
                            Result = r.ActualValue[0].angleInImageCoordsInDegree.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                        }
                        return;
                    }
                }
                else if (_currentValue is TransrotValue)
                {
                    // Shows dx, dy or, for any other TextID, dtheta.
                    if (t.IsEnabledValue.TextID.Contains("Dx"))
                    {
                        Result = ((TransrotValue)_currentValue).ActualValue.dx.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                    }
                    else if (t.IsEnabledValue.TextID.Contains("Dy"))
                    {
                        Result = ((TransrotValue)_currentValue).ActualValue.dy.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                    }
                    else
                    {
                        Result = ((TransrotValue)_currentValue).ActualValue.dtheta.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                    }
                    return;
                }
                else if (_currentValue is ObjectListValue)
                {
                    // Object results depend on the tool's object filter type, which is read by
                    // path on each change.
                    var r = (ObjectListValue)_currentValue;
                    if (r.ActualValue.Count > 0)
                    {

                        var type = (EnumerationValue)_Tool.GetDataValue("Sensor.Inspection.Tools.Object.Tests.Filter.Type");
                        // All replaces the single Result with the min/max pair. Both strings start
                        // as omitted and are overwritten only when at least one object of the
                        // test's polarity exists; polarity 1 counts as bright, any other value as
                        // dark.
                        if (type.PendingValue.TextID.Contains("All"))
                        {
                            MinCurrentValue = _OmittedString;
                            MaxCurrentValue = _OmittedString;
                            if (_isEnabledValue.TextID.Contains("Bright"))
                            {
                                if (r.ActualValue.Where(ob => ob.polarity == 1).Count() > 0) //Bright
                                    UpdateMinMaxOutOfBounds(_rangeValue);
                            }
                            else
                            {
                                if (r.ActualValue.Where(ob => ob.polarity != 1).Count() > 0) //Dark
                                    UpdateMinMaxOutOfBounds(_rangeValue);
                            }
                            // Set after the min/max strings are filled, so the two-value layout
                            // appears with its values already in place.
                            IsResultSingleValue = false;
                        }
                        else if (type.PendingValue.TextID.Contains("First"))
                        {
                            // First shows the width of object 0.
                            Result = ((ObjectListValue)_currentValue).ActualValue[0].widthInImageCoordinate.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                        }
                        else //Specific
                        {
                            // The Specific index is 1-based. For example, index 3 with five
                            // objects shows ActualValue[2], while 0 or 6 shows the omitted string.
                            int objectIndex = ((Integer32Value)_Tool.GetDataValue("Sensor.Inspection.Tools.Object.Tests.Filter.ObjectIndex")).PendingValue;
                            if (objectIndex > 0 && objectIndex <= r.ActualValue.Count)
                            {
                                Result = ((ObjectListValue)_currentValue).ActualValue[objectIndex - 1].widthInImageCoordinate.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                            }
                            else
                            {
                                Result = _OmittedString;
                            }
                        }
                    }
                    else
                    {
                        // An empty object list shows the omitted string.
                        Result = _OmittedString;
                    }
                    return;
                }
                else if(_currentValue is MatchPointListValue)
                {
                    var r = (MatchPointListValue)_currentValue;
                    if (r.ActualValue.Count > 0)
                    {
                        // The Specific filter uses the 1-based MatchIndex; any other filter uses
                        // the first point. Unlike the object path, this reads the ActualValue of
                        // both filter and index. An empty list leaves Result unchanged.
                        var filterType = (EnumerationValue)_Tool.GetDataValue("Sensor.Inspection.Tools.Match.Tests.FilterType");
                        MatchPoint checkedObject = null;
                        if (filterType.ActualValue.TextID.Contains("Specific"))
                        {
                            int objectIndex = ((Integer32Value)_Tool.GetDataValue("Sensor.Inspection.Tools.Match.Tests.MatchIndex")).ActualValue;
                            if (objectIndex > 0 && objectIndex <= r.ActualValue.Count)
                            {
                                checkedObject = r.ActualValue[objectIndex - 1];
                            }
                        }
                        else
                        {
                            checkedObject = r.ActualValue[0];

                        }
                        if (checkedObject != null)
                        {
                            // The TextID picks center X, center Y or, otherwise, rotation.
                            if (_isEnabledValue.TextID.Contains("LocationX"))
                            {
                                Result = checkedObject.Center.X.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                            }
                            else if (_isEnabledValue.TextID.Contains("LocationY"))
                            {
                                Result = checkedObject.Center.Y.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                            }
                            else
                            {
                                Result = checkedObject.RotationDegrees.ToStringForDisplay(GroupSeparator.Thousands, _currentValue.CalibrationSettings.PrecisionDecimalDigits);
                            }
                        }
                        else
                        {
                            Result = _OmittedString;
                        }
                    }
                }
                else
                {
                    // Any other current-value type is unsupported and throws on its first change
                    // notification.
                    throw new Exception("TestResultsSummary.");
                }
            });
        }

        /// <summary>
        /// Formats the measured min and max and flags each against the pending limits. Only a
        /// FloatRangeValue range is handled; other range types leave all four properties as they
        /// were. Example: limits 10..20 and measured 8..15 flag the min only. Measured values stay
        /// 0 when the current value is neither a float range nor a list with matching objects.
        /// </summary>
        private void UpdateMinMaxOutOfBounds(DataValue rangeValue)
        {
            // Matches the exact runtime type name, so a subclass with another name falls through.
            switch (rangeValue.GetType().Name.ToString())
            {
                case "FloatRangeValue":
                    float act_min = 0.0f;
                    float act_max = 0.0f;
                    float min = (rangeValue as FloatRangeValue).PendingValue.Lower;
                    float max = (rangeValue as FloatRangeValue).PendingValue.Upper;

                    if (_currentValue is FloatRangeValue)
                    {
                        var r = (FloatRangeValue)_currentValue;
                        act_min = r.ActualValue.Lower;
                        act_max = r.ActualValue.Upper;
                    }
                    else if (_currentValue is ObjectListValue)
                    {
                        var r = (ObjectListValue)_currentValue;
                        // Bright tests with at least one polarity-1 object use those widths.
                        // Otherwise the widths of objects with any other polarity are used, when
                        // any exist.
                        if (_isEnabledValue.TextID.Contains("Bright") && r.ActualValue.Where(ob => ob.polarity == 1).Count() > 0) //Bright
                        {
                            act_min = r.ActualValue.Where(ob => ob.polarity == 1).Min(x => x.widthInImageCoordinate);
                            act_max = r.ActualValue.Where(ob => ob.polarity == 1).Max(x => x.widthInImageCoordinate);
                        }
                        else if (r.ActualValue.Where(ob => ob.polarity != 1).Count() > 0) //Dark
                        {
                            act_min = r.ActualValue.Where(ob => ob.polarity != 1).Min(x => x.widthInImageCoordinate);
                            act_max = r.ActualValue.Where(ob => ob.polarity != 1).Max(x => x.widthInImageCoordinate);
                        }
                    }

                    MinCurrentValue = act_min.ToStringForDisplay(GroupSeparator.Thousands, rangeValue.CalibrationSettings.PrecisionDecimalDigits);
                    MaxCurrentValue = act_max.ToStringForDisplay(GroupSeparator.Thousands, rangeValue.CalibrationSettings.PrecisionDecimalDigits);
                    // Flags are cleared first so that a value back inside the limits removes an
                    // earlier flag.
                    IsMinCurrentValueOutOfBounds = false;
                    IsMaxCurrentValueOutOfBounds = false;
                    if (act_min < min || act_min > max)
                        IsMinCurrentValueOutOfBounds = true;
                    if (act_max < min || act_max > max)
                        IsMaxCurrentValueOutOfBounds = true;
                    break;
            }
        }

        /// <summary>
        /// Shared handler for blob filter type and index changes, also called with null arguments
        /// to force a refresh. It acts only on a null event or a PendingValue change. All casts the
        /// current value to FloatRangeValue and shows omitted strings or the min/max pair. First
        /// and Specific go through UpdateBlobAdvanced with index 1 or the pending blob index.
        /// </summary>
        private void Type_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || e.PropertyName == nameof(_blobType.PendingValue))
            {
                // Single-value display is the default; only the All branch turns it off, after the
                // min/max strings are set.
                IsResultSingleValue = true;
                if (_blobType.PendingValue.TextID.Contains("All"))
                {
                    if (((FloatRangeValue)_currentValue).IsResultOmitted)
                    {
                        MinCurrentValue = _OmittedString;
                        MaxCurrentValue = _OmittedString;
                    }
                    else
                    {
                        UpdateMinMaxOutOfBounds(_rangeValue);
                    }
                    IsResultSingleValue = false;
                    return;
                }
                else if (_blobType.PendingValue.TextID.Contains("First"))
                {
                    UpdateBlobAdvanced(1);
                }
                else //Specific
                {
                    UpdateBlobAdvanced(_blobIndex.PendingValue);
                }
            }
        }
        #endregion

        public TextKey TestName
        {
            get { return _testName; }
            set { Set(() => TestName, ref _testName, value); }
        }

        public string Min
        {
            get { return _min; }
            set { Set(() => Min, ref _min, value); }
        }

        public string Max
        {
            get { return _max; }
            set { Set(() => Max, ref _max, value); }
        }

        /// <summary>
        /// Equal strings are ignored. A change also raises IsResultOutOfBounds, so bindings re-read
        /// the flag along with the new text.
        /// </summary>
        public string Result
        {
            get { return _result; }
            set
            {
                if (value == _result)
                {
                    return;
                }
                _result = value;
                NotifyPropertyChanged(() => Result);
                NotifyPropertyChanged(() => IsResultOutOfBounds);
            }
        }

        /// <summary>
        /// Also raises IsResultSingleValue and the min flag, so the two-value layout and its
        /// highlighting refresh together with the text.
        /// </summary>
        public string MinCurrentValue
        {
            get { return _minCurrentValue; }
            set
            {
                if (value == _minCurrentValue)
                {
                    return;
                }
                _minCurrentValue = value;
                NotifyPropertyChanged(() => MinCurrentValue);
                NotifyPropertyChanged(() => IsResultSingleValue);
                NotifyPropertyChanged(() => IsMinCurrentValueOutOfBounds);
            }
        }

        /// <summary>
        /// Mirrors MinCurrentValue for the max side and the max flag.
        /// </summary>
        public string MaxCurrentValue
        {
            get { return _maxCurrentValue; }
            set
            {
                if (value == _maxCurrentValue)
                {
                    return;
                }
                _maxCurrentValue = value;
                NotifyPropertyChanged(() => MaxCurrentValue);
                NotifyPropertyChanged(() => IsResultSingleValue);
                NotifyPropertyChanged(() => IsMaxCurrentValueOutOfBounds);
            }
        }

        public bool IsResultSingleValue
        {
            get { return _isResultSingleValue; }
            set { Set(() => IsResultSingleValue, ref _isResultSingleValue, value); }
        }

        /// <summary>
        /// Written only by the outcome handler in the constructor.
        /// </summary>
        public bool IsResultOutOfBounds
        {
            get { return _IsResultOutOfBounds; }
            set { Set(() => IsResultOutOfBounds, ref _IsResultOutOfBounds, value); }
        }

        public bool IsMinCurrentValueOutOfBounds
        {
            get { return _isMinCurrentValueOutOfBounds; }
            set { Set(() => IsMinCurrentValueOutOfBounds, ref _isMinCurrentValueOutOfBounds, value); }
        }

        public bool IsMaxCurrentValueOutOfBounds
        {
            get { return _isMaxCurrentValueOutOfBounds; }
            set
            {
                Set(() => IsMaxCurrentValueOutOfBounds, ref _isMaxCurrentValueOutOfBounds, value);
            }
        }

        /// <summary>
        /// The constructor assigns this through the setter. The enable handlers raise its change
        /// explicitly when inner properties change, since the reference itself stays the same.
        /// </summary>
        public BooleanValue IsEnabledValue
        {
            get { return _isEnabledValue; }
            set
            {
                Set(() => IsEnabledValue, ref _isEnabledValue, value);
            }
        }

        #region Methods
        /// <summary>
        /// Turns the pending limits into Min and Max strings, chosen by runtime type name. Float
        /// ranges use Precision and integer ranges plain numbers. Booleans show the same localized
        /// True or False in both. Byte arrays go as text into Min, with Max left empty. Any other
        /// range type throws. Calibration settings, when present, are copied to transformSettings
        /// first.
        /// </summary>
        private void UpdateMinMaxRange(DataValue rangeValue)
        {
            if (rangeValue.CalibrationSettings != null)
            {
                transformSettings = rangeValue.CalibrationSettings; //update PrecisionDecimalDigits
            }
            switch (rangeValue.GetType().Name.ToString())
            {
                case "FloatRangeValue":
                    // Both bounds are read from _rangeValue rather than the parameter; every
                    // caller passes _rangeValue, so the two are the same object.
                    FloatRange tempRange = ((FloatRangeValue)_rangeValue).PendingValue;
                    Min = tempRange.Lower.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                    tempRange = ((FloatRangeValue)_rangeValue).PendingValue;
                    Max = tempRange.Upper.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                    break;
                case "Integer32RangeValue":
                    Min = $"{(rangeValue as Integer32RangeValue).PendingValue.Lower}";
                    Max = $"{(rangeValue as Integer32RangeValue).PendingValue.Upper}";
                    break;
                case "BooleanValue":
                    Min = BelveTor.Converters.LanguageConverter.ConvertTextKey((rangeValue as BooleanValue).PendingValue ? Languages.TextKey.TestResults_True : Languages.TextKey.TestResults_False);
                    Max = BelveTor.Converters.LanguageConverter.ConvertTextKey((rangeValue as BooleanValue).PendingValue ? Languages.TextKey.TestResults_True : Languages.TextKey.TestResults_False);
                    break;
                case "ByteArrayValue":
                    Min = ByteArrayValue.ToText((rangeValue as ByteArrayValue).PendingValue.ToArray(), true);
                    Max = "";
                    break;
                default:
                    throw new Exception("TestResultsSummary.");
            }
            //Update the OutOfBounds value
            if (_currentValue is FloatRangeValue || _currentValue is ObjectListValue)
            {
                // Only these current-value types carry a measured min and max to compare against
                // the new limits.
                UpdateMinMaxOutOfBounds(rangeValue);
            }
        }

        /// <summary>
        /// Shows one property of the blob at the 1-based index in the tool's area blob list, chosen
        /// by the enable TextID. Example: index 2 with three blobs reads ActualValue[1]; index 0 or
        /// 4 shows the omitted string. A TextID matching none of the names leaves Result unchanged.
        /// Values are formatted with Precision.
        /// </summary>
        private void UpdateBlobAdvanced(int index)
        {
            var blobs = (AreaResultValue)_Tool.GetDataValue("Sensor.Inspection.Tools.Blob.Results.AreaBlobs");
            if (blobs.CalibrationSettings != null)
            {
                transformSettings = blobs.CalibrationSettings; //update PrecisionDecimalDigits
            }
            if (index > 0 && index <= blobs.ActualValue.Count)
            {
                if (_isEnabledValue.TextID.Contains("Advanced.Area"))
                {
                    Result = blobs.ActualValue[index - 1].PixelArea.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.Perimeter"))
                {
                    Result = blobs.ActualValue[index - 1].Perimeter.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.Compactness"))
                {
                    Result = blobs.ActualValue[index - 1].Compactness.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.MajorAxisLength"))
                {
                    Result = blobs.ActualValue[index - 1].MajorAxisLength.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.MinorAxisLength"))
                {
                    Result = blobs.ActualValue[index - 1].MinorAxisLength.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.Eccentricity"))
                {
                    Result = blobs.ActualValue[index - 1].Eccentricity.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.MinRadius"))
                {
                    Result = blobs.ActualValue[index - 1].RadiusRangeLower.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.MaxRadius"))
                {
                    Result = blobs.ActualValue[index - 1].RadiusRangeUpper.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
                else if (_isEnabledValue.TextID.Contains("Advanced.MajorAxisAngle"))//Orientation
                {
                    Result = blobs.ActualValue[index - 1].MajorAxisAngle.ToStringForDisplay(GroupSeparator.Thousands, Precision);
                }
            }
            else
            {
                Result = _OmittedString;
            }
        }

        /// <summary>
        /// Builds the quiet-zone display from a FloatListValue current value; any other type
        /// returns at once with nothing changed. Format ID 0 shows grades through
        /// BarcodeDetails.ConvertToGrade; any other ID shows one decimal. The limits are refreshed
        /// on every call that gets past the type check, which casts _rangeValue to FloatRangeValue.
        /// </summary>
        private void UpdateScanGrade(int scanGradeFormatNumericID)
        {
            var currentList = _currentValue as FloatListValue;
            if (currentList == null)
            {
                return;
            }

            var currentArray = currentList.ActualValue;

            if (currentArray.Count > 0)
            {
                //if this reader is grid and no decoder details... or Orientation only, only show one value
                if (currentArray.Count == 1 || (currentArray.Count == 2 && currentArray[1] >= 10)) //to support orientation and multi reader decoder details
                {
                    IsResultSingleValue = true;

                    float x = currentArray[0];
                    Result = "";
                    //minus "decoderResultStart"=10 for grid reader that only shows one value but I need the reader number        
                    if (currentArray.Count == 2)
                    {
                        // Example: [2.5, 13] takes this path and gives "[3] " followed by the
                        // grade of 2.5, or by "2.5" with a numeric format.
                        int readernum = (int)(currentArray[1] - 10f);
                        Result = String.Format("[{0}] ", readernum);
                    }
                    if (scanGradeFormatNumericID == 0)
                    {
                        Result += BarcodeDetails.ConvertToGrade(x);
                    }
                    else
                    {
                        Result += String.Format("{0:F1}", x);
                    }
                }
                else
                {
                    //Update the min
                    IsResultSingleValue = false;
                    // Finds the lowest and highest entries and their positions. The minimum starts
                    // at 4 and the maximum at 0, and strict comparisons keep the first position on
                    // ties. Example: [3.2, 1.5, 2.8] gives min 1.5 at position 1 and max 3.2 at
                    // position 0.
                    int minPosn = 0, maxPosn = 0;
                    float minValue = 4f, maxValue = 0f;
                    for (int i = 0; i < currentArray.Count; i++)
                    {
                        if (minValue > currentArray[i])
                        {
                            minValue = currentArray[i];
                            minPosn = i;
                        }
                        if (maxValue < currentArray[i])
                        {
                            maxValue = currentArray[i];
                            maxPosn = i;
                        }
                    }
                    MinCurrentValue = "";
                    MaxCurrentValue = "";

                    // Each extreme is checked against the actual limits with
                    // FloatCompare_EmulateDSP, whose sign is read as below the lower bound or
                    // above the upper bound.
                    if (currentArray[minPosn].FloatCompare_EmulateDSP(((FloatRangeValue)_rangeValue).ActualValue.Lower) < 0 || currentArray[minPosn].FloatCompare_EmulateDSP(((FloatRangeValue)_rangeValue).ActualValue.Upper) > 0)
                        IsMinCurrentValueOutOfBounds = true;
                    else
                        IsMinCurrentValueOutOfBounds = false;
                    if (currentArray[maxPosn].FloatCompare_EmulateDSP(((FloatRangeValue)_rangeValue).ActualValue.Lower) < 0 || currentArray[maxPosn].FloatCompare_EmulateDSP(((FloatRangeValue)_rangeValue).ActualValue.Upper) > 0)
                        IsMaxCurrentValueOutOfBounds = true;
                    else
                        IsMaxCurrentValueOutOfBounds = false;

                    // 1-based positions are shown only when either extreme is out of bounds. With
                    // limits 2..4, the example above flags min 1.5 and prefixes "[2] " and "[1] ".
                    if (IsMinCurrentValueOutOfBounds || IsMaxCurrentValueOutOfBounds)
                    {
                        MinCurrentValue = String.Format("[{0}] ", minPosn + 1);
                        MaxCurrentValue = String.Format("[{0}] ", maxPosn + 1);
                    }

                    if (scanGradeFormatNumericID == 0)
                    {
                        MinCurrentValue += BarcodeDetails.ConvertToGrade(minValue);
                        MaxCurrentValue += BarcodeDetails.ConvertToGrade(maxValue);
                    }
                    else
                    {
                        MinCurrentValue += String.Format("{0:F1}", minValue);
                        MaxCurrentValue += String.Format("{0:F1}", maxValue);
                    }
                }
            }
            else
            {
                // An empty list shows the omitted string in all three result fields.
                Result = _OmittedString;
                MinCurrentValue = _OmittedString;
                MaxCurrentValue = _OmittedString;
            }

            // Grade limits read the ActualValue bounds; numeric limits read the PendingValue
            // bounds with one decimal.
            if (scanGradeFormatNumericID == 0)
            {
                Min = Results.ViewModel.BarcodeDetails.ConvertToGrade(((FloatRangeValue)_rangeValue).ActualValue.Lower);
                Max = Results.ViewModel.BarcodeDetails.ConvertToGrade(((FloatRangeValue)_rangeValue).ActualValue.Upper);
            }
            else
            {
                Min = ((FloatRangeValue)_rangeValue).PendingValue.Lower.ToStringForDisplay(GroupSeparator.Thousands, 1);
                Max = ((FloatRangeValue)_rangeValue).PendingValue.Upper.ToStringForDisplay(GroupSeparator.Thousands, 1);
            }

        }
        #endregion

        /// <summary>
        /// Detaches the blob filter handlers; the null checks cover tests that never fetched the
        /// blob values.
        /// </summary>
        public void Cleanup()
        {
            if (_blobType != null) _blobType.PropertyChanged -= Type_PropertyChanged;
            if (_blobIndex != null) _blobIndex.PropertyChanged -= Type_PropertyChanged;
        }
    }
}
