/*
 * Builds and maintains a bindable list of result rows for the loaded inspection: one row for the
 * inspection itself followed by one row per tool. OnInspectionLoaded clears and rebuilds the list
 * from the sensor's data values, and CreateInnerToolResult builds each tool row. Every row copies
 * the current values, then subscribes to their PropertyChanged events so the rows keep tracking
 * the sensor. The emulator flag on SensorController decides whether execution times are shown or
 * replaced with the omitted string. One shared ScaledUnitDetails instance carries the pixel,
 * scaled or calibrated unit display, and ShowInspectionUnitNode and the inspection's change
 * handler update it in place.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common.Extensions;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.SystemSettings.ViewModel;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// The ResultsViewModel is a bindable class to be used in all views
    public partial class ToolResultsViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the event aggregator, sensor controller, session service and inspection
        /// notifier; every handler below reads the current sensor through it, not through a stored
        /// copy.
        /// </summary>
        private readonly SensorContext _sensorContext;

        /// <summary>
        /// Raised by FireHighlightAToolResultEvent with the Tool behind the currently selected row.
        /// </summary>
        public event EventHandler<HighlightToolEventArgs> HighlightAToolResultEvent;

        /// <summary>
        /// After a load, index 0 holds the inspection row and the tool rows follow in the order of
        /// sensor.Inspection.Tools; AppendTool adds further tool rows at the end.
        /// </summary>
        private ObservableCollection<ToolResult> _ToolResults;

        /// <summary>
        /// Rebuilt on every inspection load; the CRC and frame-number handlers write their display
        /// values into whichever instance is current.
        /// </summary>
        private InspectionDetails _InspectionDetails;

        #region Subscription Tokens

        /// <summary>
        /// Created once in the constructor and never replaced, so the inspection row built on each
        /// load points at this same object, and later updates reach it in place.
        /// </summary>
        private ScaledUnitDetails _ScaledUnitDetails;
        /// <summary>
        /// Tokens returned by the Prism Subscribe calls, which identify each subscription to the
        /// aggregator.
        /// </summary>
        private SubscriptionToken _TokenInspectionLoadedEvent;
        private SubscriptionToken _TokenSelectedToolChangedEvent;
        private SubscriptionToken _TokenInspectionModifiedEvent;

        #endregion


        private int _SelectedToolIndex;

        /// <summary>
        /// Wires the aggregator subscriptions; no rows exist until the first InspectionLoadedEvent
        /// is received.
        /// </summary>
        public ToolResultsViewModel(SensorContext sensorContext)
            : base()
        {
            _sensorContext = sensorContext;
            // Starting transform settings; OnInspectionLoaded and CreateInnerToolResult may
            // overwrite this later.
            transformSettings = sensorContext.InspectionNotifier.Sensor.Inspection.TransformSettingsForInputs;
            _ToolResults = new ObservableCollection<ToolResult>();

            // Each load clears the rows and rebuilds them from the sensor.
            _TokenInspectionLoadedEvent = _sensorContext.EventAggregator
                .GetEvent<InspectionLoadedEvent>()
                .Subscribe(OnInspectionLoaded);

            // This handler also subscribes to InspectionLoadedEvent, so every load runs
            // ShowInspectionUnitNode through here as well as from inside OnInspectionLoaded.
            _TokenInspectionModifiedEvent = _sensorContext.EventAggregator
                .GetEvent<InspectionLoadedEvent>()
                .Subscribe(x => OnInspectionModified(x));

            // Keeps the selected row in step with the tool selected elsewhere; matching is by Tool
            // reference.
            this._TokenSelectedToolChangedEvent = this._sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>()
                .Subscribe(selectedTool =>
                {
                    // FirstOrDefault gives null when no row holds that tool, for example the
                    // inspection row or a tool from a different load, so the selection is cleared.
                    SelectedToolResult = ToolResults.FirstOrDefault(tr => tr.Tool == selectedTool);
                });

            _ScaledUnitDetails = new ScaledUnitDetails();
        }

        /// <summary>
        /// The null-conditional Invoke does nothing when no handler is attached; SelectedToolResult
        /// is read, so a selection has to exist when this runs.
        /// </summary>
        private void FireHighlightAToolResultEvent()
        {
            HighlightAToolResultEvent?.Invoke(this, new HighlightToolEventArgs(SelectedToolResult.Tool));
        }

        /// <summary>
        /// Adds one tool row without rebuilding the list; the row uses the same emulator rule that
        /// OnInspectionLoaded uses.
        /// </summary>
        public void AppendTool(Tool t)
        {
            bool showExecutionTimes = true;
            // Execution times are hidden only when a controller exists and reports IsEmulator; a
            // null controller counts as real hardware.
            if ((this._sensorContext.SensorController != null && this._sensorContext.SensorController.IsEmulator))
            {
                showExecutionTimes = false;
            }

            ToolResult toolResult = CreateInnerToolResult(t, showExecutionTimes);
            _ToolResults.Add(toolResult);
        }

        /// <summary>
        /// Copies each tool value into the new row and attaches a PropertyChanged handler that
        /// copies later changes across. The type-specific helper picked by ToolTypeString then adds
        /// the details object and execution times.
        /// </summary>
        private ToolResult CreateInnerToolResult(Tool t, bool showExecutionTimes)
        {
            //Initialize all of the data and create the ToolResult object (for inner tools)
            ToolResult innertoolresult = new ToolResult(t.ToolNameValue.ActualValue, t.ToolTypeString, OmittedStringLang, _OmittedString, 0, 0, transformSettings);
            // The selection handler in the constructor matches rows to tools through this
            // reference.
            innertoolresult.Tool = t;
            // Tries the type-specific path first. For a tool whose ToolTypeString is "Blob", that
            // is "Sensor.Inspection.Tools.Blob.Inputs.Name"; when it is not a StringValue, the
            // Base path is used.
            StringValue toolNameStringValue = t.GetDataValue($"Sensor.Inspection.Tools.{t.ToolTypeString}.Inputs.Name") as StringValue;
            if (toolNameStringValue == null)
                toolNameStringValue = t.GetDataValue(@"Sensor.Inspection.Tools.Base.Inputs.Name") as StringValue;
            innertoolresult.Name = toolNameStringValue.ActualValue;
            // The handler captures the found value and the row, so later renames of the tool
            // update the row's Name.
            toolNameStringValue.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    innertoolresult.Name = toolNameStringValue.ActualValue;
                }
            };

            BooleanValue passValue = t.GetDataValue(@"Sensor.Inspection.Tools.Base.Results.Pass") as BooleanValue;
            innertoolresult.Pass = passValue.ActualValue;
            passValue.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    innertoolresult.Pass = passValue.ActualValue;
                }
            };

            // The contribution flag is read only when the sensor's feature flags support it and
            // the tool is not the unspecified kind; otherwise PassFailContribution keeps its
            // default.
            if (_sensorContext.InspectionNotifier.FeatureFlags.SupportsIndividualToolContributeToInspectionPassFail
                && !t.IsUnspecifiedTool)
            {
                BooleanValue passFailContributionValue = t.GetDataValue(@"Sensor.Inspection.Tools.Base.Inputs.ContributeToInspectionPassFail")
                    as BooleanValue;
                innertoolresult.PassFailContribution = passFailContributionValue.ActualValue;
                passFailContributionValue.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        innertoolresult.PassFailContribution = passFailContributionValue.ActualValue;
                    }
                };
            }

            if (showExecutionTimes)
            {
                // When a tool has no ExecutionTime FloatValue, the row keeps the execution-time
                // text it was constructed with.
                FloatValue tmpFloatValue = t.GetDataValue(@"Sensor.Inspection.Tools.Base.Results.ExecutionTime") as FloatValue;
                if (tmpFloatValue != null && tmpFloatValue.CalibrationSettings != null)
                {
                    // Overwrites the shared transformSettings field. The current row was already
                    // constructed with the earlier value, so the change reaches only rows built
                    // after this one.
                    transformSettings = tmpFloatValue.CalibrationSettings;
                }

                if (tmpFloatValue != null)
                {
                    innertoolresult.ExecutionTime = tmpFloatValue.ActualValue.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);

                    tmpFloatValue.PropertyChanged += (s, e) =>
                    {
                        // An omitted result shows the omitted string; a new ActualValue is
                        // formatted again without group separators at ViewModelBase.Precision.
                        if (e.PropertyName == "IsResultOmitted")
                        {
                            innertoolresult.ExecutionTime = _OmittedString;
                        }
                        else if (e.PropertyName == "ActualValue")
                        {
                            innertoolresult.ExecutionTime = tmpFloatValue.ActualValue.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                        }
                    };
                }
            }
            else
            {
                innertoolresult.ExecutionTime = _OmittedString;
            }

            // Unlike the name lookup, the totals try the Base path first and fall back to the
            // type-specific path.
            Integer32Value passedValue = t.GetDataValue(@"Sensor.Inspection.Tools.Base.History.Totals.Passed") as Integer32Value;
            if (passedValue == null)
                passedValue = t.GetDataValue($@"Sensor.Inspection.Tools.{t.ToolTypeString}.History.Totals.Passed") as Integer32Value;
            innertoolresult.Passed = passedValue.ActualValue;
            passedValue.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    innertoolresult.Passed = passedValue.ActualValue;
                }
            };

            Integer32Value failedValue = t.GetDataValue(@"Sensor.Inspection.Tools.Base.History.Totals.Failed") as Integer32Value;
            if (failedValue == null)
                failedValue = t.GetDataValue($@"Sensor.Inspection.Tools.{t.ToolTypeString}.History.Totals.Failed") as Integer32Value;
            innertoolresult.Failed = failedValue.ActualValue;
            failedValue.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    innertoolresult.Failed = failedValue.ActualValue;
                }
            };

            // Status and error code show these starting values until the tool's status value first
            // changes.
            innertoolresult.ToolStatus = LanguageResource.Create(TextKey.ToolStatus_WaitingForTrigger, "Waiting For Trigger...");
            innertoolresult.ErrorCode = $"Error Code: {10000}";
            t.ToolStatusValue.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // The TextKeyName is passed as both arguments of LanguageResource, and the
                    // error code text is rebuilt from NumericID, for example "Error Code: 3" for
                    // NumericID 3.
                    innertoolresult.ToolStatus = new LanguageResource(t.ToolStatusValue.ActualValue.TextKeyName, t.ToolStatusValue.ActualValue.TextKeyName);
                    innertoolresult.ErrorCode = $"Error Code: {t.ToolStatusValue.ActualValue.NumericID}";
                }
            };

            // handle properties for sub-controls
            switch (innertoolresult.ToolTypeString)
            {
                // Each case calls its Create helper before AttachExecutionTimes, because the
                // helper creates the details object (as CreateCamera creates CameraDetails) whose
                // ExecutionTimes is then filled.
                case @"Camera":
                    CreateCamera(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.CameraDetails.ExecutionTimes, t);
                    break;
                case @"Barcode":
                    CreateBarcode(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.BarcodeDetails.ExecutionTimes, t);
                    break;
                case @"Area":
                    CreateArea(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.AreaDetails.ExecutionTimes, t);
                    break;
                case @"Blemish":
                    CreateBlemish(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.BlemishDetails.ExecutionTimes, t);
                    break;
                case @"Match":
                    CreateMatch(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.MatchDetails.ExecutionTimes, t);
                    break;
                case @"Bead":
                    CreateBead(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.BeadDetails.ExecutionTimes, t);
                    break;
                case @"Blob":
                    CreateBlob(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.BlobDetails.ExecutionTimes, t);
                    break;
                case @"AverageGray":
                    CreateAverageGray(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.AverageGrayDetails.ExecutionTimes, t);
                    break;
                case @"Math":
                    CreateMath(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.MathDetails.ExecutionTimes, t);
                    break;
                case @"Edge":
                    CreateEdge(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.EdgeDetails.ExecutionTimes, t);
                    break;
                case @"Object":
                    CreateObject(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.ObjectDetails.ExecutionTimes, t);
                    break;
                case @"LocateEx":
                    CreateLocateEx(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.LocateExDetails.ExecutionTimes, t);
                    break;
                case @"Measure":
                    CreateMeasure(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.MeasureDetails.ExecutionTimes, t);
                    break;
                case @"Logic":
                    CreateLogic(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.LogicDetails.ExecutionTimes, t);
                    break;
                case @"LineDetect":
                    CreateLineDetect(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.LineDetectDetails.ExecutionTimes, t);
                    break;
                case @"CircleDetect":
                    CreateCircleDetect(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.CircleDetectDetails.ExecutionTimes, t);
                    break;
                case @"Unspecified":
                    CreateUnspecified(innertoolresult, t);
                    AttachExecutionTimes(innertoolresult.UnspecifiedDetails.ExecutionTimes, t);
                    break;
                // A type not listed gets only the common fields set above and no details object.
                default:
                    // this is a as yet unsupported type of tool
                    break;
            }
            return innertoolresult;
        }


        /// <summary>
        /// The argument is not used; the unit display is re-read from the sensor context.
        /// </summary>
        void OnInspectionModified(IInspectionNotifier inspectionNotifierContext)
        {
            ShowInspectionUnitNode();
        }

        /// <summary>
        /// Rebuilds every row. The rows are cleared before the sensor is checked, so a null sensor
        /// leaves the list empty.
        /// </summary>
        void OnInspectionLoaded(IInspectionNotifier inspectionNotifierContext)
        {
            if (_ToolResults.Count != 0)
                _ToolResults.Clear();

            bool showExecutionTimes = true;

            // Same emulator rule as AppendTool; the result is passed to every tool row built
            // below.
            if ((this._sensorContext.SensorController != null && this._sensorContext.SensorController.IsEmulator))
            {
                showExecutionTimes = false;
            }

            Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
            if (sensor == null)
            {
                return;
            }

            //Initialize all of the data and create the ToolResult object (for external tools)
            EnumerationValue result = sensor.GetDataValue(@"Sensor.Inspection.Results.Status") as EnumerationValue;

            // This inspection-level FloatValue seeds the inspection row's execution time and is
            // watched for later changes.
            FloatValue firstExecTime = sensor.GetDataValue(@"Sensor.Inspection.Results.ExecutionTime") as FloatValue;

            // Inspection-wide pass and fail totals, kept current on the inspection row by the
            // handlers below.
            Integer32Value pass = sensor.GetDataValue(@"Sensor.Inspection.History.Totals.Passed") as Integer32Value;
            Integer32Value fail = sensor.GetDataValue(@"Sensor.Inspection.History.Totals.Failed") as Integer32Value;

            object inspectionNumber = sensor.GetDataValue(@"Sensor.Inspection.Inputs.Number");
            object sensorName = sensor.GetDataValue(@"Sensor.Inspection.Results.SensorName");

            // The details take values and value objects straight from sensor.Inspection, plus new
            // viewer view models built on the same context.
            _InspectionDetails = new InspectionDetails
            {
                InspectionName = sensor.Inspection.InspectionName,
                CRC = sensor.Inspection.CRC,
                InspectionNumber = sensor.Inspection.InspectionNumber,
                FrameNumberValue = sensor.Inspection.FrameNumberValue,
                SensorNameValue = sensor.Inspection.SensorNameValue,
                IpAddressValue = sensor.Inspection.IpAddressValue,
                FirmwareVersionValue = sensor.Inspection.FirmwareVersionValue,
                HourCountValue = sensor.Inspection.HourCountValue,
                CaptureTimeValue = sensor.Inspection.CaptureTimeValue,
                BootNumberValue = sensor.Inspection.BootNumberValue,

                DataExportViewerVM = new BelveTor.UserControls.ViewModel.BannerBinaryStreamViewerControlViewModel(_sensorContext),
                ImageExportViewerVM = new BelveTor.ControlLibrary.UserControls.ViewModel.BannerImageExportViewerControlViewModel(_sensorContext)
            };

            // The global CRC stays hidden unless the inspection has a GlobalCRCValue.
            _InspectionDetails.HideGlobalCRC = true;
            Uint32Value globalCRC = sensor.Inspection.GlobalCRCValue;
            if (globalCRC != null)
            {
                globalCRC.PropertyChanged += GlobalCRCValue_PropertyChanged;
                _InspectionDetails.GlobalCRCDisplayValue = globalCRC.FormattedValue;
                _InspectionDetails.HideGlobalCRC = false;
            }

            Uint32Value inspectionCRC = sensor.Inspection.InspectionCRCValue;
            if (inspectionCRC != null)
            {
                inspectionCRC.PropertyChanged += InspectionCRCValue_PropertyChanged;
                // X4 pads to at least four hex digits: 255 shows as "0x00FF", while 74565 shows as
                // "0x12345".
                _InspectionDetails.InspectionCRCDisplayValue = $"0x{inspectionCRC.ActualValue:X4}";
            }

            // Runs after the details exist, so the shared unit details match the new inspection
            // before the inspection row is created.
            ShowInspectionUnitNode();

            _InspectionDetails.FrameNumberValue.PropertyChanged += FrameNumberValue_PropertyChanged;

            // Keeps the previous transformSettings when the new inspection has none.
            if (sensor.Inspection.TransformSettingsForInputs != null)
            {
                transformSettings = _sensorContext.InspectionNotifier.Sensor.Inspection.TransformSettingsForInputs;
            }

            // create tool result for inspection first
            // use this opportunity to create the status bar display values
            ToolResult toolresult = (showExecutionTimes) ?
                   new ToolResult(sensor.Inspection.InspectionName, "Inspection", result.ActualValue, firstExecTime.ActualValue.ToStringForDisplay(GroupSeparator.NoGroupSeparator, Precision: ViewModelBase.Precision),
                      pass.ActualValue, fail.ActualValue, sensor.Inspection.TransformSettingsForInputs) :
                   new ToolResult(sensor.Inspection.InspectionName, "Inspection", result.ActualValue, _OmittedString, pass.ActualValue, fail.ActualValue, sensor.Inspection.TransformSettingsForInputs);

            // Only the inspection row receives InspectionDetails and the shared ScaledUnitDetails.
            toolresult.InspectionDetails = _InspectionDetails;
            toolresult.ScaledUnitDetails = _ScaledUnitDetails;
            toolresult.Pass = ResultToBool(result.ActualValue.TextID);
            // A null tool makes AttachExecutionTimes read the inspection-level time and range
            // paths.
            AttachExecutionTimes(_InspectionDetails.ExecutionTimes, null);
            // Added before any tool row, so the inspection row is always at index 0 after a
            // successful load.
            _ToolResults.Add(toolresult);

            // Bindings read both properties again after the list has been rebuilt.
            this.NotifyPropertyChanged("SelectedToolResult");
            this.NotifyPropertyChanged("SelectedToolIndex");

            // Tracks renames and changes to result transform settings for the life of the
            // inspection object.
            sensor.Inspection.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "InspectionName")
                {
                    toolresult.Name = sensor.Inspection.InspectionName;
                    _InspectionDetails.InspectionName = sensor.Inspection.InspectionName;
                }
                else if (e.PropertyName == "TransforSettingsForResults")
                {
                    // Unlike ShowInspectionUnitNode, this path sets ShowData and does not change
                    // ModeName, CalibrationId or the Show flags.
                    TransformSettings t = sensor.Inspection.TransforSettingsForResults;
                    _ScaledUnitDetails.TFModeType = t.TransformMode;
                    // Pixel mode fixes a one-to-one scale, 1.0 unit per 1.0 pixel, with an empty
                    // multiplier; other modes copy the user and pixel values and the multiplier,
                    // which is formatted with no decimals.
                    if (_ScaledUnitDetails.TFModeType == TransformModeType.PixelMode)
                    {
                        _ScaledUnitDetails.ShowData = false;
                        _ScaledUnitDetails.UnitsTextKey = TextKey.Enum_Pixels;
                        _ScaledUnitDetails.MeasurementInUnit = 1.0f;
                        _ScaledUnitDetails.MeasurementInPixels = 1.0f;
                        _ScaledUnitDetails.Multiplier = string.Empty;
                    }
                    else
                    {
                        _ScaledUnitDetails.ShowData = true;
                        _ScaledUnitDetails.UnitsTextKey = CalibrationViewModel.GetUnitsTextKey(t.UnitsSpatial);
                        _ScaledUnitDetails.MeasurementInUnit = t.ScaledModeValueUser;
                        _ScaledUnitDetails.MeasurementInPixels = t.ScaledModeValuePixels;
                        _ScaledUnitDetails.Multiplier = t.ScaledModeMultiplier.ToStringForDisplay(GroupSeparator.CurrentCulture, 0);
                    }
                }
            };

            // An omitted status shows the omitted text; a new status sets both the Result text and
            // the Pass flag through ResultToBool.
            result.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                {
                    toolresult.Result = OmittedStringLang;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    toolresult.Result = result.ActualValue;
                    toolresult.Pass = ResultToBool(result.ActualValue.TextID);
                }
            };

            fail.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                    toolresult.Failed = fail.ActualValue;
            };

            pass.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                    toolresult.Passed = pass.ActualValue;
            };

            // In the emulator the inspection execution time is fixed to the omitted string and no
            // handler is attached.
            if ((showExecutionTimes))
            {
                if (firstExecTime != null)
                {
                    firstExecTime.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "IsResultOmitted")
                        {
                            toolresult.ExecutionTime = _OmittedString;
                        }
                        else
                            if (e.PropertyName == "ActualValue")
                        {
                            // Reads the new value through the event sender, which here is
                            // firstExecTime itself.
                            toolresult.ExecutionTime = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                        }
                    };
                }
            }
            else
            {
                toolresult.ExecutionTime = _OmittedString;
            }


            // append tools executed
            foreach (Tool t in sensor.Inspection.Tools)
            {
                // Each tool row is built with the showExecutionTimes value worked out once at the
                // start of the load.
                ToolResult innertoolresult = CreateInnerToolResult(t, showExecutionTimes);
                _ToolResults.Add(innertoolresult);
            }
        }

        /// <summary>
        /// Picks the transform source: in the emulator, the VESessionService calibration settings;
        /// otherwise the inspection's settings for results. When neither exists, the shared details
        /// keep their previous values.
        /// </summary>
        private void ShowInspectionUnitNode()
        {
            TransformSettings t = null;
            if (this._sensorContext.SensorController?.IsEmulator == true)
            {
                // The cast with as gives null when the session service is of another type, so
                // nothing is changed.
                t = (_sensorContext.SensorSessionService as VESessionService)?.CalibrationSettings;
            }
            else
            {
                t = this._sensorContext?.InspectionNotifier?.Sensor?.Inspection.TransforSettingsForResults;
            }

            if (t != null)
            {
                TransformModeType type = t.TransformMode;
                _ScaledUnitDetails.TFModeType = type;
                _ScaledUnitDetails.ModeName = CalibrationViewModel.GetDisplayUnitMode(type)?.ModeName;
                _ScaledUnitDetails.UnitsTextKey = CalibrationViewModel.GetUnitsTextKey(t.UnitsSpatial);
                _ScaledUnitDetails.MeasurementInUnit = t.ScaledModeValueUser;
                _ScaledUnitDetails.MeasurementInPixels = t.ScaledModeValuePixels;
                _ScaledUnitDetails.Multiplier = t.ScaledModeMultiplier.ToStringForDisplay(GroupSeparator.CurrentCulture, 0);
                _ScaledUnitDetails.CalibrationId = t.CalibrationID;
                // All three flags are cleared first, so at most one is set. ScaledMode sets only
                // ShowScaling, and a mode other than the three leaves all three false.
                _ScaledUnitDetails.ShowUnits = false;
                _ScaledUnitDetails.ShowScaling = false;
                _ScaledUnitDetails.ShowCalibration = false;
                // Pixel mode replaces the values copied above with a fixed one-to-one scale and an
                // empty multiplier.
                if (type == TransformModeType.PixelMode)
                {
                    _ScaledUnitDetails.ShowUnits = true;
                    _ScaledUnitDetails.UnitsTextKey = TextKey.Enum_Pixels;
                    _ScaledUnitDetails.MeasurementInUnit = 1.0f;
                    _ScaledUnitDetails.MeasurementInPixels = 1.0f;
                    _ScaledUnitDetails.Multiplier = string.Empty;
                }
                else if (type == TransformModeType.ScaledMode)
                {
                    _ScaledUnitDetails.ShowScaling = true;
                }
                else if (type == TransformModeType.CalibratedMode)
                {
                    _ScaledUnitDetails.ShowCalibration = true;
                }
            }
        }

        /// <summary>
        /// Formats the CRC from the sensor's current inspection, not from the sender, and skips the
        /// update when there is no sensor or no CRC value.
        /// </summary>
        private void InspectionCRCValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
                if (sensor != null && sensor.Inspection.InspectionCRCValue != null)
                {
                    _InspectionDetails.InspectionCRCDisplayValue = $"0x{sensor.Inspection.InspectionCRCValue.ActualValue:X4}";
                }
            }
        }

        /// <summary>
        /// Same pattern as the inspection CRC handler, but it uses the value's FormattedValue
        /// instead of a hex format.
        /// </summary>
        private void GlobalCRCValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
                if (sensor != null && sensor.Inspection.GlobalCRCValue != null)
                {
                    _InspectionDetails.GlobalCRCDisplayValue = sensor.Inspection.GlobalCRCValue.FormattedValue;
                }
            }
        }

        /// <summary>
        /// Attached in OnInspectionLoaded to the frame-number value of that load's details object.
        /// </summary>
        private void FrameNumberValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
                if (sensor != null)
                {
                    // Reassigns the details' FrameNumberValue from the sensor's current
                    // inspection.
                    _InspectionDetails.FrameNumberValue = sensor.Inspection.FrameNumberValue;
                }
            }
        }

        /// <summary>
        /// The comparison ignores case, so "Pass", "PASS" and "idle" give true, while any other
        /// text, such as "FAIL", gives false.
        /// </summary>
        private bool ResultToBool(String s)
        {
            if (s.ToUpperInvariant() == "PASS" || s.ToUpperInvariant() == "IDLE")
                return true;
            else return false;
        }

        /// <summary>
        /// A null tool selects the inspection-level paths, and a tool selects its Base tool paths.
        /// Fills the time, min and max texts, then keeps them current through PropertyChanged.
        /// </summary>
        private void AttachExecutionTimes(BelveTor.ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel times, Tool t)
        {
            FloatValue execTime;
            FloatRangeValue execTimeRange;
            if (t == null)
            {
                execTime = _sensorContext.InspectionNotifier.Sensor.GetDataValue(@"Sensor.Inspection.Results.ExecutionTime") as FloatValue;
                execTimeRange = _sensorContext.InspectionNotifier.Sensor.GetDataValue(@"Sensor.Inspection.History.ExecutionTimes") as FloatRangeValue;
            }
            else
            {
                execTime = t.GetDataValue(@"Sensor.Inspection.Tools.Base.Results.ExecutionTime") as FloatValue;
                execTimeRange = t.GetDataValue(@"Sensor.Inspection.Tools.Base.History.Ranges.ExecutionTimes") as FloatRangeValue;
            }
            // The units key is set before the emulator check, so it is filled in the emulator too.
            times.TimeTextKey = execTime.UnitsTextKey;

            bool showExecutionTimes = true;

            if ((this._sensorContext.SensorController != null && this._sensorContext.SensorController.IsEmulator))
            {
                showExecutionTimes = false;
            }

            if ((showExecutionTimes))
            {
                // The range's Upper becomes the max text and Lower the min text, with the same
                // formatting as the single time.
                times.ExecutionTime = execTime.ActualValue.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                times.ExecutionTimeMax = execTimeRange.ActualValue.Upper.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                times.ExecutionTimeMin = execTimeRange.ActualValue.Lower.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);

                execTime.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsResultOmitted")
                    {
                        times.ExecutionTime = _OmittedString;
                        // An omitted result sets only the current time text; the min and max texts
                        // are handled by the range handler below.
                        return;
                    }
                    else if (e.PropertyName == "ActualValue")
                        times.ExecutionTime = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                };

                execTimeRange.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsResultOmitted")
                    {
                        // An omitted range blanks min and max together with the omitted string.
                        times.ExecutionTimeMin = times.ExecutionTimeMax = _OmittedString;
                    }
                    else if (e.PropertyName == "ActualValue")
                    {
                        times.ExecutionTimeMin = (s as FloatRangeValue).ActualValue.Lower.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                        times.ExecutionTimeMax = (s as FloatRangeValue).ActualValue.Upper.ToStringForDisplay(GroupSeparator.NoGroupSeparator, ViewModelBase.Precision);
                    }
                };
            }
            else
            {
                // In the emulator all three texts show the omitted string and no handlers are
                // attached.
                times.ExecutionTime = _OmittedString;
                times.ExecutionTimeMin = times.ExecutionTimeMax = _OmittedString;
            }
        }

        #region Helper functions

        /// Using the toolresult and the tool, create connections to the tools that change (and update the toolresults)
        private void CreateCamera(ToolResult tr, Tool t)
        {
            // Shows the waiting text until the tool's status value first changes.
            tr.Result = LanguageResource.Create(TextKey.ToolStatus_WaitingForTrigger, "Waiting For Trigger...");
            (t.GetDataValue(@"Sensor.Inspection.Tools.Base.Results.ToolStatus") as EnumerationValue).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // Enum.Parse matches TextKeyName to a TextKey member regardless of case and
                    // throws ArgumentException when no member matches.
                    TextKey tkey = (TextKey)Enum.Parse(typeof(TextKey), (s as EnumerationValue).ActualValue.TextKeyName, true);
                    tr.Result = LanguageResource.CreateLiteral(BelveTor.Converters.LanguageConverter.ConvertTextKey(tkey));
                }
            };

            // Must exist before the focus handler runs and before the caller attaches execution
            // times to CameraDetails.ExecutionTimes.
            tr.CameraDetails = new CameraDetails();
            (t.GetDataValue(@"Sensor.Inspection.Tools.Camera.Results.FocusNumber") as Integer32Value).PropertyChanged += (s, e) =>
            {
                // The focus handler reacts to "IsResultDisabled" rather than "IsResultOmitted";
                // Focus stays unset until the first change event arrives.
                if (e.PropertyName == "IsResultDisabled")
                {
                    tr.CameraDetails.Focus = _OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                    tr.CameraDetails.Focus = (s as Integer32Value).ActualValue.ToString();
            };
        }
        #endregion
    }
}
