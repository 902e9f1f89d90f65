/*
 * Builds the line-detect part of a tool result row. Every displayed field starts as the omitted
 * placeholder, then the method subscribes to PropertyChanged on the tool's result data values so
 * that later sensor updates rewrite those strings. After setup, all work happens in the lambdas,
 * which capture tr, the value objects and the view model's Precision. The four point lists share
 * one GUI_UNIT_LENGTH field, so whichever list last reports its units decides what is shown. Only
 * the midpoint handler also rebuilds the row's summary text in tr.Result.
 */
using System;
using BelveTor.Common;
using BelveTor.Common.Extensions;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.Services;
using System.Windows;
using BelveTor.Model.Inspections;
using System.IO;
using BelveTor.Networking;
using System.Windows.Controls;
#region Class Documentation
/// <summary>
/// The ToolResultsViewModel is the view model class for the 
/// ResultsView which shows only the results but not the images and 
/// graphics in the SensorUI.
/// </summary>
#endregion Class Documentation
namespace BelveTor.Results.ViewModel
{
    public partial class ToolResultsViewModel : ViewModelBase
    {
        #region Line Detect
        /// <summary>
        /// Expects every path read below to resolve to a data value of the type named in its cast,
        /// because each result is used without a null check. Nothing here unsubscribes, so the
        /// handlers live as long as the value objects raise events.
        /// </summary>
        private void CreateLineDetect(ToolResult tr, BelveTor.Model.Inspections.Tool t)
        {
            // This waiting text stays until the midpoint list raises its first PropertyChanged,
            // which replaces it with the coordinate pair.
            tr.Result = LanguageResource.Create(TextKey.Waiting, "Waiting For Trigger...");
            tr.LineDetectDetails = new LineDetectDetails();

            var midpointlist = t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.Midpoint") as EdgeListValue;
            tr.LineDetectDetails.Midpoint = new MatchLocation();
            // The chained assignment sets both coordinates to the placeholder, so the view shows
            // them as omitted until a measurement arrives.
            tr.LineDetectDetails.Midpoint.X = tr.LineDetectDetails.Midpoint.Y = ViewModelBase._OmittedString;

            // The units key is read once here and refreshed only when the list later raises
            // UnitsTextKey.
            tr.LineDetectDetails.GUI_UNIT_LENGTH = midpointlist.UnitsTextKey;
            midpointlist.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // An empty list leaves the previous coordinates unchanged. When the list has
                    // entries, only the first one is shown.
                    if (midpointlist.ActualValue.Count > 0)
                    {
                        // Coordinates are formatted with group separators on and the view model's
                        // Precision, so large values read like 1,024.5 rather than 1024.5.
                        tr.LineDetectDetails.Midpoint.X = midpointlist.ActualValue[0].locationInImageCoordsX.ToStringForDisplay(GroupSeparator.On, Precision);
                        tr.LineDetectDetails.Midpoint.Y = midpointlist.ActualValue[0].locationInImageCoordsY.ToStringForDisplay(GroupSeparator.On, Precision);
                    }
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    // Omission clears both coordinates together, so the view never pairs a fresh X
                    // with a stale Y.
                    tr.LineDetectDetails.Midpoint.X =
                    tr.LineDetectDetails.Midpoint.Y = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "UnitsTextKey")
                {
                    // All four point lists write this same field. A units change on any one of
                    // them replaces what the others set.
                    tr.LineDetectDetails.GUI_UNIT_LENGTH = midpointlist.UnitsTextKey;
                }
                // Runs after every property change on the midpoint list, whatever its name, so
                // tr.Result always mirrors the current strings. For example, X "12.5" and Y "40"
                // give "(12.5 , 40)". After an omission, both positions hold the placeholder.
                tr.Result = LanguageResource.CreateLiteral(String.Format("({0} , {1})", tr.LineDetectDetails.Midpoint.X, tr.LineDetectDetails.Midpoint.Y));
            };

            var startpointlist = t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.StartPoint") as EdgeListValue;
            tr.LineDetectDetails.StartPoint = new MatchLocation();
            tr.LineDetectDetails.StartPoint.X = tr.LineDetectDetails.StartPoint.Y = ViewModelBase._OmittedString;
            // Overwrites the unit key that the midpoint list just set. After setup the worst point
            // list, assigned last, holds the field.
            tr.LineDetectDetails.GUI_UNIT_LENGTH = startpointlist.UnitsTextKey;
            // Same pattern as the midpoint handler, but without updating tr.Result. Start point
            // changes alone never alter the summary text.
            startpointlist.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // An empty list keeps the last shown start point, and only the first entry is
                    // displayed.
                    if (startpointlist.ActualValue.Count > 0)
                    {
                        tr.LineDetectDetails.StartPoint.X = startpointlist.ActualValue[0].locationInImageCoordsX.ToStringForDisplay(GroupSeparator.On, Precision);
                        tr.LineDetectDetails.StartPoint.Y = startpointlist.ActualValue[0].locationInImageCoordsY.ToStringForDisplay(GroupSeparator.On, Precision);
                    }
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.StartPoint.X =
                    tr.LineDetectDetails.StartPoint.Y = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "UnitsTextKey")
                {
                    tr.LineDetectDetails.GUI_UNIT_LENGTH = startpointlist.UnitsTextKey;
                }
            };

            // End point follows the start point pattern: placeholder first, then updates from the
            // first list entry.
            var endpointlist = t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.EndPoint") as EdgeListValue;
            tr.LineDetectDetails.EndPoint = new MatchLocation();
            tr.LineDetectDetails.EndPoint.X = tr.LineDetectDetails.EndPoint.Y = ViewModelBase._OmittedString;
            tr.LineDetectDetails.GUI_UNIT_LENGTH = endpointlist.UnitsTextKey;
            endpointlist.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // Guards the index below; with no entries, the end point keeps its previous
                    // text.
                    if (endpointlist.ActualValue.Count > 0)
                    {
                        tr.LineDetectDetails.EndPoint.X = endpointlist.ActualValue[0].locationInImageCoordsX.ToStringForDisplay(GroupSeparator.On, Precision);
                        tr.LineDetectDetails.EndPoint.Y = endpointlist.ActualValue[0].locationInImageCoordsY.ToStringForDisplay(GroupSeparator.On, Precision);
                    }
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.EndPoint.X =
                    tr.LineDetectDetails.EndPoint.Y = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "UnitsTextKey")
                {
                    tr.LineDetectDetails.GUI_UNIT_LENGTH = endpointlist.UnitsTextKey;
                }
            };

            // The worst distance point uses the same pattern. Because its unit key is assigned
            // last, it is the initial units shown for all points.
            var worstpointlist = t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.WorstDistancePoint") as EdgeListValue;
            tr.LineDetectDetails.WorstPoint = new MatchLocation();
            tr.LineDetectDetails.WorstPoint.X = tr.LineDetectDetails.WorstPoint.Y = ViewModelBase._OmittedString;
            tr.LineDetectDetails.GUI_UNIT_LENGTH = worstpointlist.UnitsTextKey;
            worstpointlist.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // Only the first entry of the worst point list is displayed, and an empty list
                    // changes nothing.
                    if (worstpointlist.ActualValue.Count > 0)
                    {
                        tr.LineDetectDetails.WorstPoint.X = worstpointlist.ActualValue[0].locationInImageCoordsX.ToStringForDisplay(GroupSeparator.On, Precision);
                        tr.LineDetectDetails.WorstPoint.Y = worstpointlist.ActualValue[0].locationInImageCoordsY.ToStringForDisplay(GroupSeparator.On, Precision);
                    }
                }
                else if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.WorstPoint.X =
                    tr.LineDetectDetails.WorstPoint.Y = ViewModelBase._OmittedString;
                }
                else if (e.PropertyName == "UnitsTextKey")
                {
                    tr.LineDetectDetails.GUI_UNIT_LENGTH = worstpointlist.UnitsTextKey;
                }
            };

            // Scalar results follow a simpler pattern: a placeholder now, then a handler that
            // formats each new ActualValue or resets on omission. Units changes are not handled
            // for these values.
            tr.LineDetectDetails.WorstDistance = ViewModelBase._OmittedString;
            (t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.WorstDistance") as FloatValue).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.WorstDistance = _OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    // The sender is cast back to FloatValue and formatted in compact form with the
                    // shared Precision.
                    tr.LineDetectDetails.WorstDistance = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
                }
            };

            // Line length uses the same placeholder and handler pattern as worst distance.
            tr.LineDetectDetails.Length = ViewModelBase._OmittedString;
            (t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.Length") as FloatValue).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.Length = _OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    tr.LineDetectDetails.Length = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
                }
            };

            // Angle uses the same placeholder and handler pattern.
            tr.LineDetectDetails.Angle = ViewModelBase._OmittedString;
            (t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.Angle") as FloatValue).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.Angle = _OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    tr.LineDetectDetails.Angle = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
                }
            };

            // Average error uses the same pattern, the last of the scalar results.
            tr.LineDetectDetails.AverageError = ViewModelBase._OmittedString;
            (t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.AverageError") as FloatValue).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                {
                    tr.LineDetectDetails.AverageError = _OmittedString;
                }
                else if (e.PropertyName == "ActualValue")
                {
                    tr.LineDetectDetails.AverageError = (s as FloatValue).ActualValue.ToStringForDisplayCompact(Precision);
                }
            };

            (t.GetDataValue("Sensor.Inspection.Tools.Base.Results.AnnotationClipped") as BooleanValue).PropertyChanged += (s, e) =>
            {
                // No initial value is assigned to tr.IsClipped, so it keeps whatever the row had
                // until this flag first changes. This value is read from the base tool results
                // path, not the line-detect one.
                if (e.PropertyName == "ActualValue")
                {
                    tr.IsClipped = ((BooleanValue)s).ActualValue;
                }
            };

            (t.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.IterationLimit") as BooleanValue).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    // The IterationLimit flag drives tr.IsInconclusive directly. Like IsClipped,
                    // it is set only on change and never reset on omission.
                    tr.IsInconclusive = ((BooleanValue)s).ActualValue;
                }
            };
        }
        #endregion
    }
}
