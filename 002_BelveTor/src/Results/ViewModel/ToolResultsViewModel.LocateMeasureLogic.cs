/*
 * Builds the live result panels for three kinds of tool: LocateEx, Measure and Logic. Each Create
 * method first sets a waiting placeholder on the ToolResult and gives it a new details object. It
 * then reads named data values from the Tool, seeds display strings from their current state, and
 * subscribes to their PropertyChanged events. The handlers close over tr and the data value, so
 * every later sensor update rewrites strings in that same details object. For Measure and Logic,
 * the summary shown in tr.Result comes from GetMeasureResult or GetLogicResult, which prefer the
 * tool-status text and otherwise fall back to a number or a boolean.
 */
using System;
using System.ComponentModel;
using BelveTor.Common.Extensions;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    public partial class ToolResultsViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Fills tr.LocateExDetails. Some fields take values now and stay in sync (translation
        /// flag, maximum edge strength, threshold type, teach location). Others start as the
        /// omitted string and fill in only once an update event arrives (location offset, edge
        /// location). Numbers are formatted with comma grouping and the view model's Precision.
        /// </summary>
        private void CreateLocateEx(ToolResult tr, Tool t)
        {
            // Stays in place until the edge-list handler below writes the coordinate pair into
            // tr.Result.
            tr.Result = BelveTor.Model.Values.LanguageResource.Create(TextKey._4470, "Waiting For Trigger...");
            tr.LocateExDetails = new LocateExDetails();

            var transrotenable = t.GetDataValue("Sensor.Inspection.Tools.Base.Inputs.EnableTranslation") as BooleanValue;
            // The flag is seeded from the current value here, and the handler keeps it in sync,
            // reacting only to ActualValue changes.
            tr.LocateExDetails.IsTransrotEnabled = transrotenable.ActualValue;
            transrotenable.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ActualValue")
                {
                    tr.LocateExDetails.IsTransrotEnabled = transrotenable.ActualValue;
                }
            };

            // The same path is looked up again for the subscription below, and that handler reads
            // the sender s rather than a captured variable.
            tr.LocateExDetails.MaxEdgeStrength = (t.GetDataValue("Sensor.Inspection.Tools.LocateEx.Results.MaximumEdgeStrength") as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision);

            (t.GetDataValue("Sensor.Inspection.Tools.LocateEx.Results.MaximumEdgeStrength") as FloatValue).PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                // When the result is omitted, the panel shows the shared omitted string rather
                // than the last formatted number.
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LocateExDetails.MaxEdgeStrength = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    tr.LocateExDetails.MaxEdgeStrength = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision);
                }

            };

            // Whether the threshold type counts as edge strength is decided by IsContains against
            // "EDGESTRENGTH".
            tr.LocateExDetails.IsEdgeStrength = IsContains(t.GetDataValue("Sensor.Inspection.Tools.LocateEx.Inputs.Threshold.Type") as EnumerationValue, "EDGESTRENGTH");

            (t.GetDataValue("Sensor.Inspection.Tools.LocateEx.Inputs.Threshold.Type") as EnumerationValue).PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                // This handler has no PropertyName filter, so any change on the threshold
                // enumeration re-evaluates the flag.
                tr.LocateExDetails.IsEdgeStrength = IsContains(s as EnumerationValue, "EDGESTRENGTH");
            };

            // teach location
            var anchor = t.GetDataValue("Sensor.Inspection.Tools.Base.Inputs.ReferenceAnchor") as AnchorPointValue;

            // All three fields start omitted and stay that way while the anchor input is inactive.
            tr.LocateExDetails.TeachLocation = new MatchLocation() { X = ViewModelBase._OmittedString, Y = ViewModelBase._OmittedString, Angle = ViewModelBase._OmittedString };

            if (!anchor.IsInputInactive)
            {
                // UseRWCValues picks between the RWC_x/RWC_y/RWC_theta fields and the plain
                // x/y/theta fields. The same choice is repeated in the handler below.
                if (anchor.UseRWCValues())
                {
                    tr.LocateExDetails.TeachLocation.X = anchor.ActualValue.RWC_x.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    tr.LocateExDetails.TeachLocation.Y = anchor.ActualValue.RWC_y.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    tr.LocateExDetails.TeachLocation.Angle = anchor.ActualValue.RWC_theta.ToStringForDisplay(GroupSeparator.Comma, Precision);
                }
                else
                {
                    tr.LocateExDetails.TeachLocation.X = anchor.ActualValue.x.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    tr.LocateExDetails.TeachLocation.Y = anchor.ActualValue.y.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    tr.LocateExDetails.TeachLocation.Angle = anchor.ActualValue.theta.ToStringForDisplay(GroupSeparator.Comma, Precision);
                }
            }

            // Responds to both a new anchor value and a change in the inactive flag. When
            // inactive, the text goes back to omitted even if ActualValue still holds coordinates.
            anchor.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ActualValue" || e.PropertyName == "IsInputInactive")
                {
                    if (anchor.IsInputInactive)
                    {
                        tr.LocateExDetails.TeachLocation.X = tr.LocateExDetails.TeachLocation.Y = tr.LocateExDetails.TeachLocation.Angle = _OmittedString;
                    }
                    else if (anchor.UseRWCValues())
                    {
                        tr.LocateExDetails.TeachLocation.X = anchor.ActualValue.RWC_x.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.LocateExDetails.TeachLocation.Y = anchor.ActualValue.RWC_y.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.LocateExDetails.TeachLocation.Angle = anchor.ActualValue.RWC_theta.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    }
                    else
                    {
                        tr.LocateExDetails.TeachLocation.X = anchor.ActualValue.x.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.LocateExDetails.TeachLocation.Y = anchor.ActualValue.y.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.LocateExDetails.TeachLocation.Angle = anchor.ActualValue.theta.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    }
                    // The notification is raised on this view model under the name TeachLocation,
                    // not on the details object.
                    NotifyPropertyChanged("TeachLocation");
                }
            };

            // Location Offset
            var transrot = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.TransrotProduced") as TransrotValue;
            // No initial read of the transrot value is made, so the offset shows omitted until the
            // first ActualValue or IsResultOmitted event.
            tr.LocateExDetails.LocationOffset = new MatchLocation() {X = ViewModelBase._OmittedString, Y = ViewModelBase._OmittedString, Angle = ViewModelBase._OmittedString};

            transrot.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ActualValue")
                {
                    // The offset uses the dx, dy and dtheta components, each formatted separately
                    // with the same precision.
                    tr.LocateExDetails.LocationOffset.X = transrot.ActualValue.dx.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    tr.LocateExDetails.LocationOffset.Y = transrot.ActualValue.dy.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    tr.LocateExDetails.LocationOffset.Angle = transrot.ActualValue.dtheta.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    NotifyPropertyChanged("LocationOffset");
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LocateExDetails.LocationOffset.X = tr.LocateExDetails.LocationOffset.Y = tr.LocateExDetails.LocationOffset.Angle = ViewModelBase._OmittedString;
                    NotifyPropertyChanged("LocationOffset");
                }
            };

            // Edge Location
            var edgelist = t.GetDataValue("Sensor.Inspection.Tools.LocateEx.Results.Edges") as EdgeListValue;
            // Starts with every coordinate omitted. Only edge-list events replace them.
            tr.LocateExDetails.EdgeLocation = new MatchLocation();

            tr.LocateExDetails.EdgeLocation.X = tr.LocateExDetails.EdgeLocation.Y = tr.LocateExDetails.EdgeLocation.Angle = ViewModelBase._OmittedString;

            // Rotation is read inside the handler at each update rather than subscribed to, so
            // toggling it alone does not refresh EdgeLocationAngle.
            var enableRotation = (t.GetDataValue("Sensor.Inspection.Tools.LocateEx.Inputs.EnableRotation") as BooleanValue);

            // The unit key is taken from the edge list now and refreshed when that list raises
            // UnitsTextKey.
            tr.LocateExDetails.GUI_UNIT_LENGTH = edgelist.UnitsTextKey;
            // Holds the omitted text until the first edge-list event.
            tr.LocateExDetails.EdgeLocationAngle = OmittedStringLang;
            edgelist.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ActualValue")
                {
                    // Only the first edge in the list is shown. An empty list leaves the previous
                    // strings untouched.
                    if (edgelist.ActualValue.Count > 0)
                    {
                        tr.LocateExDetails.EdgeLocation.X = edgelist.ActualValue[0].locationInImageCoordsX.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.LocateExDetails.EdgeLocation.Y = edgelist.ActualValue[0].locationInImageCoordsY.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.LocateExDetails.EdgeLocation.Angle = edgelist.ActualValue[0].angleInImageCoordsInDegree.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    }
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LocateExDetails.EdgeLocation.X = tr.LocateExDetails.EdgeLocation.Y = tr.LocateExDetails.EdgeLocation.Angle = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "UnitsTextKey")
                {
                    tr.LocateExDetails.GUI_UNIT_LENGTH = edgelist.UnitsTextKey;
                }
                // Runs after every edge-list property change, matched or not. For example, X
                // "12.5" and Y "30" produce "(12.5 , 30)". When omitted, both halves show the
                // omitted string.
                tr.Result = LanguageResource.CreateLiteral(string.Format("({0} , {1})", tr.LocateExDetails.EdgeLocation.X, tr.LocateExDetails.EdgeLocation.Y));
                // The angle string is shown only when rotation is enabled. Otherwise a fixed text
                // resource replaces it.
                tr.LocateExDetails.EdgeLocationAngle = enableRotation.ActualValue ? LanguageResource.CreateLiteral(tr.LocateExDetails.EdgeLocation.Angle) : LanguageResource.Create(TextKey._512, "0 (Rotation not enabled)");
            };


        }
        /// <summary>
        /// Fills tr.MeasureDetails and keeps tr.Result as a single summary from GetMeasureResult.
        /// Only the status, distance and angle handlers recompute that summary. DistanceX,
        /// DistanceY and the midpoint update only their own strings.
        /// </summary>
        private void CreateMeasure(ToolResult tr, Tool t)
        {
            tr.Result = BelveTor.Model.Values.LanguageResource.Create(TextKey._4470, "Waiting For Trigger...");
            tr.MeasureDetails = new MeasureDetails();

            // Tool Status
            tr.MeasureDetails.ToolStatusVal = t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.ToolStatus") as EnumerationValue;
            // Falls back to the generic Base tool-status path when the measure-specific status
            // value is absent.
            if (tr.MeasureDetails.ToolStatusVal == null)
            {
                tr.MeasureDetails.ToolStatusVal = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.ToolStatus") as EnumerationValue;
            }
            if (tr.MeasureDetails.ToolStatusVal != null)
            {
                tr.MeasureDetails.ToolStatusVal.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        // A new status value recomputes the whole summary, while an omitted status
                        // shows the omitted text directly without consulting distance or angle.
                        tr.Result = GetMeasureResult(tr.MeasureDetails);
                    }
                    else if (e.PropertyName == "IsResultOmitted")
                    {
                        tr.Result = OmittedStringLang;
                    }
                };
            }

            // Distance
            tr.MeasureDetails.DistanceVal = t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.Distance") as FloatValue;
            if (tr.MeasureDetails.DistanceVal != null)
            {
                tr.MeasureDetails.DistanceVal.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "IsResultOmitted")
                    {
                        // The Distance string is updated first, but GetMeasureResult reads
                        // DistanceVal itself rather than this string.
                        tr.MeasureDetails.Distance = ViewModelBase._OmittedString;
                        tr.Result = GetMeasureResult(tr.MeasureDetails);
                    }
                    else if (e.PropertyName == "ActualValue")
                    {
                        tr.MeasureDetails.Distance = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.Result = GetMeasureResult(tr.MeasureDetails);
                    }
                };
            }

            // Distance X
            tr.MeasureDetails.GUI_UNIT_LENGTH = (t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.DistanceX") as FloatValue).UnitsTextKey;
            (t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.DistanceX") as FloatValue).PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                // GUI_UNIT_LENGTH is shared by the measure panel and is seeded and refreshed only
                // from DistanceX's unit key.
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.MeasureDetails.DistanceX = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    tr.MeasureDetails.DistanceX = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision);
                }
                else if (e.PropertyName == "UnitsTextKey")
                {
                    tr.MeasureDetails.GUI_UNIT_LENGTH = (s as FloatValue).UnitsTextKey;
                }
            };

            // Distance Y
            (t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.DistanceY") as FloatValue).PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                // DistanceY has no effect on tr.Result. It only feeds its own display string.
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.MeasureDetails.DistanceY = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    tr.MeasureDetails.DistanceY = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision);
                }
            };

            // Angle
            tr.MeasureDetails.AngleVal = t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.Angle") as FloatValue;
            if (tr.MeasureDetails.AngleVal != null)
            {
                tr.MeasureDetails.AngleVal.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
                {
                    // Angle changes recompute the summary because the angle is the last fallback
                    // in GetMeasureResult when status and distance are unusable.
                    if (e.PropertyName == "IsResultOmitted")
                    {
                        tr.MeasureDetails.Angle = ViewModelBase._OmittedString;
                        tr.Result = GetMeasureResult(tr.MeasureDetails);
                    }
                    else if (e.PropertyName == "ActualValue")
                    {
                        tr.MeasureDetails.Angle = (s as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.Result = GetMeasureResult(tr.MeasureDetails);
                    }
                };
            }

            //Mid-Point
            var resultValue = t.GetDataValue("Sensor.Inspection.Tools.Measure.Results.MeasuredResult") as MeasureResultValue;

            // Tracks the measured result point shown as the midpoint, plus the point-type label.
            resultValue.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.MeasureDetails.MidpointX = tr.MeasureDetails.MidpointY = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    // An ActualValue event can arrive while the result is still flagged omitted,
                    // so the flag is checked before reading ResultPoint.
                    if (resultValue.IsResultOmitted)
                    {
                        tr.MeasureDetails.MidpointX = tr.MeasureDetails.MidpointY = ViewModelBase._OmittedString;
                    }
                    else
                    {
                        tr.MeasureDetails.MidpointX = resultValue.ActualValue.ResultPoint.X.ToStringForDisplay(GroupSeparator.Comma, Precision);
                        tr.MeasureDetails.MidpointY = resultValue.ActualValue.ResultPoint.Y.ToStringForDisplay(GroupSeparator.Comma, Precision);
                    }

                    // The operation type is read when each update arrives, and its NumericID picks
                    // the label. 1 gives _486; 2, 3 and 5 to 9 give _508; 4 and any other number
                    // give _497.
                    var operationType = t.GetDataValue("Sensor.Inspection.Tools.Measure.Inputs.OperationType") as EnumerationValue;
                    switch (operationType.ActualValue.NumericID)
                    {
                        case 1: tr.MeasureDetails.PointType = TextKey._486;
                            break;
                        case 2: tr.MeasureDetails.PointType = TextKey._508;
                            break;
                        case 3: tr.MeasureDetails.PointType = TextKey._508;
                            break;
                        case 4: tr.MeasureDetails.PointType = TextKey._497;
                            break;
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9: tr.MeasureDetails.PointType = TextKey._508;
                            break; 
                        default: tr.MeasureDetails.PointType = TextKey._497;
                            break;
                    }
                }
            };
            // Must run after ToolStatusVal, DistanceVal and AngleVal are assigned, because
            // GetMeasureResult reads all three. With no usable value it returns the waiting
            // placeholder.
            tr.Result = GetMeasureResult(tr.MeasureDetails);
        }
        /// <summary>
        /// Chooses the first usable source in priority order: the status text, then the distance,
        /// then the angle, then the waiting placeholder. For example, if the status NumericID is 0
        /// and Distance is valid at 3.25, the result is 3.25 formatted with Precision.
        /// </summary>
        private ILanguageResource GetMeasureResult(MeasureDetails details)
        {
            // Unlike GetLogicResult, this status check does not require IsDataValid. A NumericID
            // of 0 or a null TextKeyName skips straight to the distance check.
            if ((details.ToolStatusVal != null &&
                !details.ToolStatusVal.IsResultDisabled &&
                !details.ToolStatusVal.IsResultOmitted) &&
                details.ToolStatusVal.ActualValue != null &&
                details.ToolStatusVal.ActualValue.NumericID > 0 &&
                details.ToolStatusVal.ActualValue.TextKeyName != null)
            {
                // The status carries its text key by name, and it is matched case-insensitively.
                // Enum.Parse throws ArgumentException if the name matches no TextKey member.
                var textKey =
                    (TextKey)
                        Enum.Parse(typeof (TextKey), details.ToolStatusVal.ActualValue.TextKeyName, ignoreCase: true);
                // The key is translated at this moment and wrapped as a literal, so the summary
                // text does not follow a later language change by itself.
                return LanguageResource.CreateLiteral(LanguageConverter.ConvertTextKey(textKey));
            }
            else if (details.DistanceVal != null &&
                    details.DistanceVal.IsDataValid &&
                    !details.DistanceVal.IsResultDisabled &&
                    !details.DistanceVal.IsResultOmitted)
            {
                var value = details.DistanceVal.ActualValue;
                return LanguageResource.CreateLiteral(
                    details.DistanceVal.ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision));
            }
            else if (details.AngleVal != null &&
                    details.AngleVal.IsDataValid &&
                    !details.AngleVal.IsResultDisabled &&
                    !details.AngleVal.IsResultOmitted)
            {
                var value = details.AngleVal.ActualValue;
                return LanguageResource.CreateLiteral(
                    details.AngleVal.ActualValue.ToStringForDisplay(GroupSeparator.Comma, Precision));
            }

            return LanguageResource.Create(TextKey._4470, "Waiting For Trigger...");
        }
        /// <summary>
        /// Fills tr.LogicDetails with the boolean result and tool status, and keeps tr.Result from
        /// GetLogicResult.
        /// </summary>
        private void CreateLogic(ToolResult tr, Tool t)
        {
            tr.Result = BelveTor.Model.Values.LanguageResource.Create(TextKey._4470, "Waiting For Trigger...");
            tr.LogicDetails = new LogicDetails();


            // Result Boolean
            tr.LogicDetails.ResultBool = t.GetDataValue("Sensor.Inspection.Tools.Logic.Results.Bool") as BooleanValue;
            // Seeds BoolResult from the raw value. The block below overwrites it with an
            // omission-aware value.
            tr.LogicDetails.BoolResult = tr.LogicDetails.ResultBool.ActualValue ? LanguageResource.Create(TextKey._297, "True") : LanguageResource.Create(TextKey._296, "False");
            if (tr.LogicDetails.ResultBool != null)
            {
                tr.LogicDetails.ResultBool.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        tr.LogicDetails.BoolResult = (s as BooleanValue).ActualValue ? LanguageResource.Create(TextKey._297, "True") : LanguageResource.Create(TextKey._296, "False");
                        // A new boolean value refreshes both the label and the summary. An omitted
                        // boolean changes only the label, leaving tr.Result as it was.
                        tr.Result = GetLogicResult(tr.LogicDetails);
                    }
                    else if (e.PropertyName == "IsResultOmitted")
                    {
                        tr.LogicDetails.BoolResult = OmittedStringLang;
                    }
                };

                // The initial label respects the current omission state, which the earlier
                // assignment ignores.
                if (tr.LogicDetails.ResultBool.IsResultOmitted)
                {
                    tr.LogicDetails.BoolResult = OmittedStringLang;
                }
                else
                {
                    tr.LogicDetails.BoolResult = tr.LogicDetails.ResultBool.ActualValue ? LanguageResource.Create(TextKey._297, "True") : LanguageResource.Create(TextKey._296, "False");
                }
            }
            // Tool Status
            tr.LogicDetails.ToolStatus = t.GetDataValue("Sensor.Inspection.Tools.Logic.Results.ToolStatus") as EnumerationValue;
            // As in CreateMeasure, a Logic-specific status is preferred, with the generic Base
            // path as a fallback.
            if (tr.LogicDetails.ToolStatus == null)
            {
                tr.LogicDetails.ToolStatus = t.GetDataValue("Sensor.Inspection.Tools.Base.Results.ToolStatus") as EnumerationValue;
            }
            if (tr.LogicDetails.ToolStatus != null)
            {
                // Only ActualValue changes on the status trigger a summary refresh. Omission or
                // validity changes wait for the next value.
                tr.LogicDetails.ToolStatus.PropertyChanged += delegate(Object s, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "ActualValue")
                    {

                        tr.Result = GetLogicResult(tr.LogicDetails);
                    }
                };
            }
            // Sets the initial summary once both ResultBool and ToolStatus have been resolved.
            tr.Result = GetLogicResult(tr.LogicDetails);
        }
        /// <summary>
        /// Returns the translated status text when the status is valid, enabled, not omitted, has a
        /// NumericID above 0 and a text key name. Otherwise it shows the boolean.
        /// </summary>
        private ILanguageResource GetLogicResult(LogicDetails details)
        {
            if ((details.ToolStatus != null &&
                details.ToolStatus.IsDataValid &&
                !details.ToolStatus.IsResultDisabled &&
                !details.ToolStatus.IsResultOmitted) &&
                details.ToolStatus.ActualValue != null &&
                details.ToolStatus.ActualValue.NumericID > 0 && 
                details.ToolStatus.ActualValue.TextKeyName != null)
            {
                var textKey = (TextKey)Enum.Parse(typeof(TextKey), details.ToolStatus.ActualValue.TextKeyName, ignoreCase: true);
                return LanguageResource.CreateLiteral(LanguageConverter.ConvertTextKey(textKey));
            }
            else
            {
                // The fallback is the boolean's ToString, so it reads "True" or "False"
                // untranslated, unlike BoolResult, which uses text resources.
                return LanguageResource.CreateLiteral(details.ResultBool.ActualValue.ToString());
            }

            
        }
        #endregion



    }
}
