/*
 * Builds the result details for edge and object inspection tools and keeps them in step with the
 * tool's live data values. CreateEdge and CreateObject each set a waiting placeholder, create the
 * details object and forward its PropertyChanged to ToolDataGridSelectedItemChangedEvent. They
 * then subscribe lambdas to the tool's count, strength, polarity, threshold-type and list values,
 * which copy each change into the ToolResult as display text. Polarity and threshold-type checks
 * go through IsContains and IsEquals, which upper-case the enumeration's TextID before comparing.
 * Handlers are added with += and never removed in this file, so a second call for the same
 * ToolResult and tool adds a second set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BelveTor.Common;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.ViewModel;
using BelveTor.Services;
using System.Windows.Threading;
using System.Windows;
using ApplicationInstanceManager;
using Mindscape.Raygun4Net;
using Ookii.Dialogs.Wpf;
using BelveTor.Common.Extensions;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Converters;

namespace BelveTor.Results.ViewModel
{
    public partial class ToolResultsViewModel : ViewModelBase
    {
        private void CreateEdge(ToolResult tr, Tool t)
        {
            // The result text stays at this placeholder until the TotalCount value raises its
            // first relevant change.
            tr.Result = LanguageResource.Create(TextKey.NotAvailable, "Waiting For Trigger...");

            // EdgeDetails must exist before any lambda below fires. The lambdas capture tr and
            // read tr.EdgeDetails at event time, so they write to whatever object it holds then.
            tr.EdgeDetails = new EdgeDetails(transformSettings);
            tr.EdgeDetails.PropertyChanged += new PropertyChangedEventHandler(ToolDataGridSelectedItemChangedEvent);
            // The chained assignment gives both counts the same placeholder until their values
            // report.
            tr.EdgeDetails.BrightCount = tr.EdgeDetails.DarkCount = "Waiting For Trigger...";

#pragma warning disable
            (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.TotalCount") as Integer32Value).PropertyChanged += ((s, e) =>
            {
                // IsResultOmitted shows the omitted text, ActualValue shows the integer as a
                // string, and any other property name leaves the result unchanged.
                if (e.PropertyName == "IsResultOmitted")
                    tr.Result = OmittedStringLang;
                else if (e.PropertyName == "ActualValue")
                    tr.Result = LanguageResource.CreateLiteral(((Integer32Value)s).ActualValue + "");
            });

            (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.BrightToDarkCount") as Integer32Value).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.EdgeDetails.BrightCount = _OmittedString;
                else if (e.PropertyName == "ActualValue")
                    tr.EdgeDetails.BrightCount = ((Integer32Value)s).ActualValue + "";
            });
            (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.DarkToBrightCount") as Integer32Value).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.EdgeDetails.DarkCount = _OmittedString;
                else if (e.PropertyName == "ActualValue")
                    tr.EdgeDetails.DarkCount = ((Integer32Value)s).ActualValue + "";
            });
            // Each `as` cast is dereferenced at once, so a path that is missing or holds another
            // value type throws NullReferenceException during setup. Unlike the counts, the
            // maximum strength is seeded from its current value with thousands grouping and
            // Precision.
            tr.EdgeDetails.MaxEdgeStrength = (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.MaximumEdgeStrength") as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Thousands, Precision);
            (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.MaximumEdgeStrength") as FloatValue).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.EdgeDetails.MaxEdgeStrength = _OmittedString;
                else if (e.PropertyName == "ActualValue")
                    tr.EdgeDetails.MaxEdgeStrength = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.Thousands, Precision);
            });

            // Polarity is applied once now and again from the handler. The handler does not filter
            // on the property name, so any change on this value reruns SetBrightOrDark.
            var emv = t.GetDataValue("Sensor.Inspection.Tools.Edge.Inputs.Characteristics.Polarity") as EnumerationValue;
            SetBrightOrDark(emv, tr);
            emv.PropertyChanged += ((s, e) => SetBrightOrDark(emv, tr));

            // Any TextID that contains EDGESTRENGTH after upper-casing counts as edge-strength
            // thresholding, and the handler below rechecks it on every property change.
            tr.EdgeDetails.IsEdgeStrength = IsContains((t.GetDataValue("Sensor.Inspection.Tools.Edge.Inputs.Threshold.Type") as EnumerationValue), "EDGESTRENGTH");
            (t.GetDataValue("Sensor.Inspection.Tools.Edge.Inputs.Threshold.Type") as EnumerationValue).PropertyChanged += ((s, e) =>
            {
                tr.EdgeDetails.IsEdgeStrength = IsContains(s as EnumerationValue, "EDGESTRENGTH");
            });


            // The unit key is read here and updated only when the Edges value raises UnitsTextKey.
            tr.EdgeDetails.GUI_UNIT_LENGTH = (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.Edges") as EdgeListValue).UnitsTextKey;
            (t.GetDataValue("Sensor.Inspection.Tools.Edge.Results.Edges") as EdgeListValue).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    var emLst = ((EdgeListValue)s).ActualValue;

                    // The total list gets every edge. The bright list gets polarity 1, and the
                    // dark list gets every other polarity value, not only 0. The fourth argument
                    // is the negated expanded flag of each list. These calls pass the ToolResult's
                    // transformSettings.
                    ReplaceList<EdgeResult, EdgeListValue.Edge_T>(tr.EdgeDetails.TotalEdgeResults, emLst, !tr.EdgeDetails.IsTotalExpanded, tr.transformSettings);
                    ReplaceList<EdgeResult, EdgeListValue.Edge_T>(tr.EdgeDetails.BrightEdgeResults, emLst.Where(edge => edge.polarity == 1), !tr.EdgeDetails.IsBrightExpanded, tr.transformSettings);
                    ReplaceList<EdgeResult, EdgeListValue.Edge_T>(tr.EdgeDetails.DarkEdgeResults, emLst.Where(edge => edge.polarity != 1), !tr.EdgeDetails.IsDarkExpanded, tr.transformSettings);
                }

                else if (e.PropertyName == "UnitsTextKey")
                    tr.EdgeDetails.GUI_UNIT_LENGTH = (s as EdgeListValue).UnitsTextKey;
            });
#pragma warning restore
        }

        /// <summary>
        /// Matching is by substring, so a TextID that contains neither pattern leaves both flags
        /// false.
        /// </summary>
        void SetBrightOrDark(EnumerationValue emv, ToolResult tr)
        {
            tr.EdgeDetails.IsBright = IsContains(emv, "BRIGHTTODARK");
            tr.EdgeDetails.IsDark = IsContains(emv, "DARKTOBRIGHT");
            // GetPolarityTextKey returns OtherPolarity for every flag combination, so TextKey does
            // not vary with polarity.
            tr.EdgeDetails.TextKey = GetPolarityTextKey(tr.EdgeDetails.IsBright, tr.EdgeDetails.IsDark);
        }

        /// <summary>
        /// Uses exact matches. The dark text keys are chosen only when IsDark is true, so any value
        /// other than DARK, including one that is neither, gets the bright keys.
        /// </summary>
        void SetObjectBrightOrDark(EnumerationValue emv, ToolResult tr)
        {
            tr.ObjectDetails.IsBright = IsEquals(emv, "BRIGHT");
            tr.ObjectDetails.IsDark = IsEquals(emv, "DARK");
            tr.ObjectDetails.CountTextKey = tr.ObjectDetails.IsDark ? TextKey.ObjectWidthCount_DarkFeature : TextKey.ObjectWidthCount_BrightFeature;
            tr.ObjectDetails.WidthTextKey = tr.ObjectDetails.IsDark ? TextKey.ObjectWidth_DarkObject : TextKey.ObjectWidth_BrightObject;
        }

        private TextKey GetPolarityTextKey(bool isBright, bool isDark)
        {
            return TextKey.OtherPolarity;
        }

        /// <summary>
        /// Unlike CreateEdge, the TotalCount handler is registered before ObjectDetails is created,
        /// and the bright and dark counts get no placeholder in this method.
        /// </summary>
        void CreateObject(ToolResult tr, Tool t)
        {
            tr.Result = LanguageResource.Create(TextKey.NotAvailable, "Waiting For Trigger...");

            (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.TotalCount") as Integer32Value).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.Result = OmittedStringLang;
                else if (e.PropertyName == "ActualValue")
                    tr.Result = LanguageResource.CreateLiteral(((Integer32Value)s).ActualValue + "");
            });

            // ObjectDetails is built from the tool itself and must exist before the count,
            // strength and list handlers below first fire.
            tr.ObjectDetails = new ObjectDetails(t, transformSettings);
            tr.ObjectDetails.PropertyChanged += new PropertyChangedEventHandler(ToolDataGridSelectedItemChangedEvent);

            (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.BrightCount") as Integer32Value).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.ObjectDetails.BrightCount = _OmittedString;
                else if (e.PropertyName == "ActualValue")
                    tr.ObjectDetails.BrightCount = ((Integer32Value)s).ActualValue + "";
            });

            (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.DarkCount") as Integer32Value).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.ObjectDetails.DarkCount = _OmittedString;
                else if (e.PropertyName == "ActualValue")
                    tr.ObjectDetails.DarkCount = ((Integer32Value)s).ActualValue + "";
            });

            // The maximum strength is seeded from its current value, and the handler below later
            // replaces it with the omitted text or a new formatted value.
            tr.ObjectDetails.MaxEdgeStrength = (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.MaximumEdgeStrength") as FloatValue).ActualValue.ToStringForDisplay(GroupSeparator.Thousands, Precision);
            (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.MaximumEdgeStrength") as FloatValue).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "IsResultOmitted")
                    tr.ObjectDetails.MaxEdgeStrength = _OmittedString;
                else if (e.PropertyName == "ActualValue")
                    tr.ObjectDetails.MaxEdgeStrength = ((FloatValue)s).ActualValue.ToStringForDisplay(GroupSeparator.Thousands, Precision);
            });

            var emv = t.GetDataValue("Sensor.Inspection.Tools.Object.Inputs.Characteristics.Polarity") as EnumerationValue;
            SetObjectBrightOrDark(emv, tr);
            emv.PropertyChanged += ((s, e) =>
            {
                // This handler filters on ActualValue, unlike the edge polarity handler.
                if (e.PropertyName == "ActualValue")
                    SetObjectBrightOrDark(emv, tr);
            });

            tr.ObjectDetails.IsEdgeStrength = IsContains((t.GetDataValue("Sensor.Inspection.Tools.Object.Inputs.Threshold.Type") as EnumerationValue), "EDGESTRENGTH");
            (t.GetDataValue("Sensor.Inspection.Tools.Object.Inputs.Threshold.Type") as EnumerationValue).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                    tr.ObjectDetails.IsEdgeStrength = IsContains(s as EnumerationValue, "EDGESTRENGTH");
            });

            // The unit key comes from the MinDarkWidth value and is set only once here, because no
            // handler updates it later.
            tr.ObjectDetails.GUI_UNIT_LENGTH = (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.MinDarkWidth") as FloatValue).UnitsTextKey;
            (t.GetDataValue("Sensor.Inspection.Tools.Object.Results.Objects") as ObjectListValue).PropertyChanged += ((s, e) =>
            {
                if (e.PropertyName == "ActualValue")
                {
                    var emLst = ((ObjectListValue)s).ActualValue;

                    // These calls pass the view model's transformSettings. Dark widths again take
                    // every polarity other than 1.
                    ReplaceList<ObjectResult, ObjectListValue.Object_T>(tr.ObjectDetails.TotalWidths, emLst, !tr.ObjectDetails.IsTotalExpanded, transformSettings);
                    ReplaceList<ObjectResult, ObjectListValue.Object_T>(tr.ObjectDetails.BrightWidths, emLst.Where(ob => ob.polarity == 1), !tr.ObjectDetails.IsBrightExpanded, transformSettings);
                    ReplaceList<ObjectResult, ObjectListValue.Object_T>(tr.ObjectDetails.DarkWidths, emLst.Where(ob => ob.polarity != 1), !tr.ObjectDetails.IsDarkExpanded, transformSettings);

                    // Smallest and largest are marked only when there are at least two objects,
                    // after TotalWidths has been rebuilt above.
                    if (emLst.Count > 1)
                    {
                        // The first TotalWidths entry whose WidthRaw exactly equals the minimum
                        // gets the suffix. If none matches, nothing is marked. For widths 3.0,
                        // 5.0, 3.0, only the first 3.0 entry gets SmallestWidths and the 5.0 entry
                        // gets LargestWidths. If all widths are equal, the same entry gets both
                        // suffixes.
                        double min = emLst.Min(x => x.widthInImageCoordinate);
                        var minim = tr.ObjectDetails.TotalWidths.FirstOrDefault(x => x.WidthRaw == min);
                        if (minim != null)
                            minim.Id = minim.Id + LanguageConverter.ConvertTextKey(TextKey.SmallestWidths);

                        double max = emLst.Max(x => x.widthInImageCoordinate);
                        var maxim = tr.ObjectDetails.TotalWidths.FirstOrDefault(x => x.WidthRaw == max);
                        if (maxim != null)
                            maxim.Id = maxim.Id + LanguageConverter.ConvertTextKey(TextKey.LargestWidths);
                    }
                }
            });
        }

        /// <summary>
        /// Upper-cases the TextID with invariant rules, then does an ordinal substring search. A
        /// pattern that contains lower-case letters can never match. For example, "BrightToDark"
        /// becomes "BRIGHTTODARK", which contains BRIGHTTODARK.
        /// </summary>
        private bool IsContains(EnumerationValue value, string s)
        {
            if (value.ActualValue.TextID.ToUpperInvariant().Contains(s))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true only when CompareTo gives 0 for the upper-cased TextID. So "Dark" matches
        /// DARK, but "DarkToBright" does not.
        /// </summary>
        private bool IsEquals(EnumerationValue value, string s)
        {
            if (value.ActualValue.TextID.ToUpperInvariant().CompareTo(s) != 0)
                return false;
            else
                return true;
        }    
    }
}
