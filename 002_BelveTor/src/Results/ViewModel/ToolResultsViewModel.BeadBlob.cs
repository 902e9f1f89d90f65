/*
 * Binds a tool's bead and blob result data values to the display objects on a ToolResult, so that
 * each change notification from a data value rewrites the matching display string or list.
 * CreateBead and CreateBlob each create a details object on the result and then attach lambdas to
 * PropertyChanged of values looked up by node path on the Tool. The bead path reads most values
 * once up front, while the blob path reads only unit keys up front and otherwise waits for
 * notifications. The HookBeadDetails and HookBeadDetals helpers repeat one read-and-subscribe
 * pattern for the Good, Narrow and Wide regions, and ReplaceList copies incoming list values into
 * reusable row view models.
 */
using System;
using System.Collections.Generic;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.Common.Extensions;

namespace BelveTor.Results.ViewModel
{
    public partial class ToolResultsViewModel : ViewModelBase
    {
        /// <summary>
        /// Fills tr from the bead result nodes of t: it creates BeadDetails, writes each current
        /// value as a display string, and subscribes a handler per node so later notifications
        /// rewrite the same strings; the handlers capture tr, so they keep writing into it as long
        /// as the data values raise events.
        /// </summary>
        private void CreateBead(ToolResult tr, Tool t)
        {
            tr.Result = LanguageResource.Create(TextKey.NO_RESULT, "Waiting For Trigger...");

            // BeadDetails must exist before the writes below and before the Hook calls, which
            // receive its Good, Narrow and Wide regions by reference.
            tr.BeadDetails = new BeadDetails();
            // The result text is the current NumberGood value as a literal; the hard cast requires
            // that node to be an Integer32Value, otherwise setup throws.
            tr.Result = LanguageResource.CreateLiteral(((Integer32Value)t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.NumberGood")).ActualValue.ToString());
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.NumberGood") as Integer32Value)).PropertyChanged += (s, e) =>
                                                                                                                                        {
                                                                                                                                            // Omission is decided by the event name, not the
                                                                                                                                            // flag value: any IsResultOmitted notification shows
                                                                                                                                            // OmittedStringLang, and only a later ActualValue
                                                                                                                                            // notification puts a number back.
                                                                                                                                            if (e.PropertyName == "IsResultOmitted")
                                                                                                                                            {
                                                                                                                                                tr.Result = OmittedStringLang;
                                                                                                                                                return;
                                                                                                                                            }

                                                                                                                                            if (e.PropertyName == "ActualValue")
                                                                                                                                                tr.Result = LanguageResource.CreateLiteral(((Integer32Value) s).ActualValue.ToString());
                                                                                                                                        };
            // Read as an Integer16Value here, whereas the blob path reads its ThresholdUsed node
            // as an Integer32Value.
            tr.BeadDetails.ThresholdUsed = ((Integer16Value)t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.ThresholdUsed")).ActualValue.ToString();
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.ThresholdUsed") as Integer16Value)).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.BeadDetails.ThresholdUsed = _OmittedString;

                // A disabled result shows the same plain _OmittedString text as an omitted one;
                // the plain string is used for detail fields, while tr.Result uses
                // OmittedStringLang.
                if (e.PropertyName == "IsResultDisabled")
                {
                    tr.BeadDetails.ThresholdUsed = _OmittedString;
                    return;
                }

                if (e.PropertyName == "ActualValue")
                    tr.BeadDetails.ThresholdUsed = ((Integer16Value)s).ActualValue.ToString();
            };

            // The one length unit key for all bead widths and lengths is taken from MinWidthFound,
            // and only the MinWidthFound handler below refreshes it on a UnitsTextKey change.
            tr.BeadDetails.GUI_UNIT_LENGTH = t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.MinWidthFound").UnitsTextKey;
            // Every float in this file is formatted with group separators on and the class's
            // Precision, so changing Precision affects all these strings.
            tr.BeadDetails.MinWidth = ((FloatValue)t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.MinWidthFound")).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.MinWidthFound") as FloatValue)).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.BeadDetails.MinWidth = _OmittedString;

                if (e.PropertyName == "ActualValue")
                    tr.BeadDetails.MinWidth = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);

                // Unit changes are followed here only; the MaxWidth, AvgWidth and length handlers
                // do not react to UnitsTextKey.
                if (e.PropertyName == "UnitsTextKey")
                    tr.BeadDetails.GUI_UNIT_LENGTH = ((DataValue)s).UnitsTextKey;
            };

            // Same read-then-subscribe pattern as MinWidth, without the unit update.
            tr.BeadDetails.MaxWidth = ((FloatValue)t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.MaxWidthFound")).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.MaxWidthFound") as FloatValue)).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.BeadDetails.MaxWidth = _OmittedString;

                if (e.PropertyName == "ActualValue")
                    tr.BeadDetails.MaxWidth = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            };

            // Same pattern again for the average width.
            tr.BeadDetails.AverageWidth = ((FloatValue)t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.AvgWidthFound")).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Bead.Results.AvgWidthFound") as FloatValue)).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.BeadDetails.AverageWidth = _OmittedString;

                if (e.PropertyName == "ActualValue")
                    tr.BeadDetails.AverageWidth = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            };

            // NumberGood now gets a second handler: the one above feeds tr.Result, this one feeds
            // Good.Count, and both run on the same notification.
            HookBeadDetailsForCount("Sensor.Inspection.Tools.Bead.Results.NumberGood", tr.BeadDetails.Good, t);
            HookBeadDetailsForCount("Sensor.Inspection.Tools.Bead.Results.NumberNarrow", tr.BeadDetails.Narrow, t);
            HookBeadDetailsForCount("Sensor.Inspection.Tools.Bead.Results.NumberWide", tr.BeadDetails.Wide, t);

            // Total lengths per region, formatted like the widths.
            HookBeadDetalsForTotalLength("Sensor.Inspection.Tools.Bead.Results.TotalLengthGood", tr.BeadDetails.Good, t);
            HookBeadDetalsForTotalLength("Sensor.Inspection.Tools.Bead.Results.TotalLengthNarrow", tr.BeadDetails.Narrow, t);
            HookBeadDetalsForTotalLength("Sensor.Inspection.Tools.Bead.Results.TotalLengthWide", tr.BeadDetails.Wide, t);

            // Longest segment length per region, formatted like the widths.
            HookBeadDetalsForLongest("Sensor.Inspection.Tools.Bead.Results.LongestGood", tr.BeadDetails.Good, t);
            HookBeadDetalsForLongest("Sensor.Inspection.Tools.Bead.Results.LongestNarrow", tr.BeadDetails.Narrow, t);
            HookBeadDetalsForLongest("Sensor.Inspection.Tools.Bead.Results.LongestWide", tr.BeadDetails.Wide, t);

            // Length lists are not read now; each region's Lengths list stays as it is until the
            // first ActualValue notification.
            HookBeadDetalsForLengths("Sensor.Inspection.Tools.Bead.Results.GoodLengths", tr.BeadDetails.Good, t);
            HookBeadDetalsForLengths("Sensor.Inspection.Tools.Bead.Results.NarrowLengths", tr.BeadDetails.Narrow, t);
            HookBeadDetalsForLengths("Sensor.Inspection.Tools.Bead.Results.WideLengths", tr.BeadDetails.Wide, t);
        }

        /// <summary>
        /// Writes the current count into the region, then keeps it in step; the node must be an
        /// Integer32Value, since a failed as-cast leaves null and the subscription throws.
        /// </summary>
        private void HookBeadDetailsForCount(string nodename, BeadDetailsRegion beadDetailsRegion, Tool t)
        {
            var dv = t.GetDataValue(nodename) as Integer32Value;
            beadDetailsRegion.Count = dv.ActualValue.ToString();
            ((DataValue)dv).PropertyChanged +=
                (s, e) =>
                {
                    if (e.PropertyName == "IsResultOmitted")
                        beadDetailsRegion.Count = _OmittedString;

                    // Reads the captured dv rather than the sender; it is the same object the
                    // handler was attached to.
                    if (e.PropertyName == "ActualValue")
                        beadDetailsRegion.Count = dv.ActualValue.ToString();
                };
        }

        /// <summary>
        /// Same shape as the count hook, but for a FloatValue formatted with Precision, writing
        /// TotalLength.
        /// </summary>
        private void HookBeadDetalsForTotalLength(string nodename, BeadDetailsRegion beadDetailsRegion, Tool t)
        {
            beadDetailsRegion.TotalLength = ((FloatValue)t.GetDataValue(nodename)).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            ((DataValue)(t.GetDataValue(nodename) as FloatValue)).PropertyChanged +=
                (s, e) =>
                {
                    if (e.PropertyName == "IsResultOmitted")
                        beadDetailsRegion.TotalLength = _OmittedString;

                    if (e.PropertyName == "ActualValue")
                        beadDetailsRegion.TotalLength = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
                };
        }

        /// <summary>
        /// Same shape as TotalLength, writing LongestLength.
        /// </summary>
        private void HookBeadDetalsForLongest(string nodename, BeadDetailsRegion beadDetailsRegion, Tool t)
        {
            beadDetailsRegion.LongestLength = ((FloatValue)t.GetDataValue(nodename)).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
            ((DataValue)(t.GetDataValue(nodename) as FloatValue)).PropertyChanged +=
                (s, e) =>
                {
                    if (e.PropertyName == "IsResultOmitted")
                        beadDetailsRegion.LongestLength = _OmittedString;

                    if (e.PropertyName == "ActualValue")
                        beadDetailsRegion.LongestLength = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);
                };
        }

        /// <summary>
        /// Copies newList into mainList in order, reusing existing rows and appending new T rows
        /// only when newList is longer. Example: 5 rows and 3 items set rows 0 to 2 with numbers 1
        /// to 3; with trimExtra rows 4 and 3 are removed, without it they are cleared and the count
        /// stays 5. An empty newList removes or clears every row.
        /// </summary>
        private void ReplaceList<T, U>(IList<T> mainList, IEnumerable<U> newList, bool trimExtra, TransformSettings transformSettings = null) where T : ResultsListItemViewModel<U>, new()
        {
            int index = 0;
            foreach (U item in newList)
            {
                // Rows are created with the parameterless constructor the new() constraint
                // guarantees, then filled by Set like reused rows.
                if (index >= mainList.Count)
                    mainList.Add(new T());
                // Row numbers passed to Set are one-based, so the first item gets 1.
                mainList[index].Set(index + 1, item, transformSettings);
                index++;
            }
            if (trimExtra) // was not expanded last time
            {
                // Removing from the end backwards keeps the remaining indices valid while the list
                // shrinks.
                for (int i = mainList.Count - 1; i >= index; i--)
                    mainList.RemoveAt(i);
            }
            else
            {
                // in case there were more rows previous time
                for (int i = mainList.Count - 1; i >= index; i--)
                    mainList[i].Clear();
            }
        }

        /// <summary>
        /// Subscribes only, with no initial fill; each ActualValue notification replaces the
        /// region's Lengths rows.
        /// </summary>
        private void HookBeadDetalsForLengths(string nodename, BeadDetailsRegion beadDetailsRegion, Tool t)
        {
            ((DataValue)(t.GetDataValue(nodename) as FloatListValue)).PropertyChanged +=
                (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        // The list is trimmed only while the region is collapsed; while expanded
                        // its row count never shrinks and surplus rows are cleared instead. The
                        // class field transformSettings is passed to every row.
                        ReplaceList(beadDetailsRegion.Lengths, ((FloatListValue)s).ActualValue, !beadDetailsRegion.IsExpanded, transformSettings);
                    }
                };
        }
        /// <summary>
        /// Fills tr from the blob result nodes of t; apart from the unit keys, nothing is read up
        /// front, so every field keeps its initial value until its node raises a notification.
        /// </summary>
        private void CreateBlob(ToolResult tr, Tool t)
        {
            // Because Count is not read here, this placeholder stays until the first Count
            // notification.
            tr.Result = LanguageResource.Create(TextKey.NO_RESULT, "Waiting For Trigger...");
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Base.Results.Count") as Integer32Value)).PropertyChanged += (s, e) =>
                                                                                                                             {
                                                                                                                                 if (e.PropertyName == "IsResultOmitted")
                                                                                                                                 {
                                                                                                                                     tr.Result = OmittedStringLang;
                                                                                                                                     return;
                                                                                                                                 }

                                                                                                                                 if (e.PropertyName == "ActualValue")
                                                                                                                                     tr.Result = LanguageResource.CreateLiteral(((Integer32Value) s).ActualValue.ToString());
                                                                                                                             };
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Base.Results.PartialResults") as BooleanValue)).PropertyChanged += (s, e) =>
                                                                                                                                      {
                                                                                                                                          // Only ActualValue changes are copied; the partial
                                                                                                                                          // flag keeps its prior value on other notifications.
                                                                                                                                          if (e.PropertyName == "ActualValue")
                                                                                                                                              tr.IsPartial = ((BooleanValue)s).ActualValue;
                                                                                                                                      };
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Base.Results.AnnotationClipped") as BooleanValue)).PropertyChanged += (s, e) =>
                                                                                                                                         {
                                                                                                                                             // Same rule for the clipped flag.
                                                                                                                                             if (e.PropertyName == "ActualValue")
                                                                                                                                                 tr.IsClipped = ((BooleanValue)s).ActualValue;
                                                                                                                                         };

            // BlobDetails gets the result's own transformSettings, while the area rows below use
            // the class field.
            tr.BlobDetails = new BlobDetails(tr.transformSettings);
            // maintain backwards compat, though currently required FF isnt available from below sensor
            if (_sensorContext.InspectionNotifier != null)
            {
                // Without an InspectionNotifier, ShowBoundingBox keeps whatever value BlobDetails
                // starts with.
                tr.BlobDetails.ShowBoundingBox =
                    _sensorContext.InspectionNotifier.FeatureFlags.SupportsFeatureBlobBoundingBoxPositions;
            }
            // Every property change on the blob details, including the count and list updates
            // below, is forwarded to ToolDataGridSelectedItemChangedEvent.
            tr.BlobDetails.PropertyChanged += ToolDataGridSelectedItemChangedEvent;

            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Base.Results.Count") as Integer32Value)).PropertyChanged += (s, e) =>
                                                                                                                             {
                                                                                                                                 // A second handler on the same Count node; the first
                                                                                                                                 // sets tr.Result, this one sets BlobDetails.Count,
                                                                                                                                 // and both run on each notification.
                                                                                                                                 if (e.PropertyName == "IsResultOmitted")
                                                                                                                                     tr.BlobDetails.Count = _OmittedString;

                                                                                                                                 if (e.PropertyName == "ActualValue")
                                                                                                                                     tr.BlobDetails.Count = ((Integer32Value) s).ActualValue.ToString();
                                                                                                                             };

            // Area and length units come from two different nodes, TotalArea and Centroid.X.
            tr.BlobDetails.GUI_UNIT_AREA = t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.TotalArea").UnitsTextKey;
            tr.BlobDetails.GUI_UNIT_LENGTH = t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X").UnitsTextKey;
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.TotalArea") as FloatValue)).PropertyChanged += (s, e) =>
                                                                                                                             {
                                                                                                                                 // Unlike the bead handlers, this checks the flag
                                                                                                                                 // value: while the value is omitted, every
                                                                                                                                 // notification, including ActualValue and
                                                                                                                                 // UnitsTextKey, shows _OmittedString and stops
                                                                                                                                 // there.
                                                                                                                                 if (((DataValue)s).IsResultOmitted)
                                                                                                                                 {
                                                                                                                                     tr.BlobDetails.TotalArea = _OmittedString;
                                                                                                                                     return;
                                                                                                                                 }

                                                                                                                                 if (e.PropertyName == "ActualValue")
                                                                                                                                     tr.BlobDetails.TotalArea = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.On, Precision);

                                                                                                                                 if (e.PropertyName == "UnitsTextKey")
                                                                                                                                     tr.BlobDetails.GUI_UNIT_AREA = ((DataValue)s).UnitsTextKey;
                                                                                                                             };
            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X") as FloatRangeValue)).PropertyChanged +=
                (s, e) =>
                {
                    // Re-reads the node by path rather than using the sender, which is that same
                    // node.
                    if (e.PropertyName == "UnitsTextKey")
                        tr.BlobDetails.GUI_UNIT_LENGTH = t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X").UnitsTextKey;
                };

            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.ThresholdUsed") as Integer32Value)).PropertyChanged += (s, e) =>
                                                                                                                                      {
                                                                                                                                          // Omitted and disabled both show _OmittedString and
                                                                                                                                          // stop.
                                                                                                                                          if (((DataValue)s).IsResultOmitted)
                                                                                                                                          {
                                                                                                                                              tr.BlobDetails.ThresholdLevel = _OmittedString;
                                                                                                                                              return;
                                                                                                                                          }

                                                                                                                                          if (((DataValue)s).IsResultDisabled)
                                                                                                                                          {
                                                                                                                                              tr.BlobDetails.ThresholdLevel = _OmittedString;
                                                                                                                                              return;
                                                                                                                                          }

                                                                                                                                          // Reached for any property name, not only
                                                                                                                                          // ActualValue, whenever the result is neither
                                                                                                                                          // omitted nor disabled.
                                                                                                                                          tr.BlobDetails.ThresholdLevel = ((Integer32Value)s).ActualValue.ToString();
                                                                                                                                      };

            // Passes the RangeBlobs collection of the new details to AddAreaBlobRange.
            AddAreaBlobRange(t, tr.BlobDetails.RangeBlobs);

            ((DataValue)(t.GetDataValue("Sensor.Inspection.Tools.Blob.Results.AreaBlobs") as AreaResultValue)).PropertyChanged +=
                (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        // Each incoming item gets the class field transformSettings before it is
                        // copied, since ReplaceList is called here without settings.
                        foreach (var item in ((AreaResultValue)s).ActualValue)
                        {
                            item.transformSettings = transformSettings; // this is a pain! other services will need to set them
                        }
                        // Rows are trimmed only when both the main and the statistics sections are
                        // collapsed; if either is expanded, surplus rows are cleared and the row
                        // count is kept.
                        ReplaceList(tr.BlobDetails.AreaBlobs, ((AreaResultValue)s).ActualValue, !tr.BlobDetails.IsExpanded && !tr.BlobDetails.IsStatisticExpanded);
                        // HasStatistics follows the first blob; an empty list leaves the previous
                        // value unchanged.
                        if (((AreaResultValue)s).ActualValue.Count > 0)
                        {
                            tr.BlobDetails.HasStatistics = ((AreaResultValue) s).ActualValue[0].HasStatistics;
                        }
                    }
                };
        }
    }
}
