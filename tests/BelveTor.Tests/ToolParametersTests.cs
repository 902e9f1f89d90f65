/*
 * Checks, without a sensor, how parameter view models turn edits into push requests on their
 * DataValue, and how a layout dictionary's XML becomes layout data and survives a round trip
 * through the cache. Each value gets a RecordingRequestHandler as its RequestHandler, so each Push
 * the value enqueues is captured as a text, in order, and the tests compare that list. Values are
 * first seeded with SetValueFromServer, so every edit starts from a known server value.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTor.Cache;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.UserControls.ViewModel;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The editors of a tool's parameters, the region of interest, and the layout they come from.
    /// </summary>
    public class ToolParametersTests
    {
        /// <summary>
        /// Records only Push requests. Any other request type is ignored, so Pushed lists exactly
        /// the texts the value tried to send, in the order it sent them.
        /// </summary>
        private class RecordingRequestHandler : IDataValueRequestHandler
        {
            public readonly List<string> Pushed = new List<string>();

            public void EnqueueRequest(DataValue value, DataValueRequestType requestType)
            {
                // PendingValueText is read when the request is enqueued, so a later edit to the
                // same value leaves earlier entries unchanged.
                if (requestType == DataValueRequestType.Push)
                    Pushed.Add(value.PendingValueText);
            }
        }

        [Fact]
        public void Uint32_HeldChangesAreSentOnceWhenTheHoldIsReleased()
        {
            var handler = new RecordingRequestHandler();
            var value = new Uint32Value("Sensor.Inspection.Tools.Camera.Inputs.Exposure") { RequestHandler = handler };
            value.SetValueFromServer("100");
            // HoldChanges is set at construction, before any edit, so both edits below are held
            // back.
            var vm = new Uint32ValueViewModel(value) { HoldChanges = true };

            vm.ParameterValue = 150;
            vm.ParameterValue = 200;
            Assert.Empty(handler.Pushed);

            // Releasing twice checks that the second release sends nothing more. Only 200, the
            // last held value, is pushed, and only once; 150 is never sent.
            vm.HoldChanges = false;
            vm.HoldChanges = false;
            Assert.Equal(new[] { "200" }, handler.Pushed);
        }

        [Fact]
        public void Uint16_ValueOutsideTheLimitsIsNeitherStoredNorSent()
        {
            var handler = new RecordingRequestHandler();
            var value = new Uint16Value("Sensor.Inspection.Tools.Blob.Inputs.MinArea") { RequestHandler = handler };
            value.SetValueFromServer("10");
            // Limits are set after the server value; 10 lies inside 5..20.
            value.Limits = new NumericLimits<ushort>(5, 20);
            var vm = new Uint16ValueViewModel(value);

            // 21 is one past the upper limit of 20, so the test expects it to be neither stored
            // nor pushed. 12 then passes, and it is the only push.
            vm.ParameterValue = 21;
            vm.ParameterValue = 12;

            Assert.Equal(12, vm.ParameterValue);
            Assert.Equal(new[] { "12" }, handler.Pushed);
        }

        [Fact]
        public void FloatPointList_EachEditOfXOrYKeepsTheOtherCoordinate()
        {
            var value = new FloatPointListValue("Sensor.Inspection.Tools.Measure.Inputs.Points") { RequestHandler = new RecordingRequestHandler() };
            value.SetValueFromServer("1,2");
            var vm = new FloatPointListValueViewModel(value);

            // Starting from point 1,2: X=5 gives 5,2, X=6 gives 6,2, and Y=7 gives 6,7. The
            // pending text shows that Y's edit kept X at 6 rather than the server's 1.
            vm.ParameterValueX = 5;
            vm.ParameterValueX = 6;
            vm.ParameterValueY = 7;

            Assert.Equal("6,7", value.PendingValueText);
        }

        [Fact]
        public void ROI_LazyMoveIsSentOnlyByPushValue_AndALockedRegionDoesNotMove()
        {
            var handler = new RecordingRequestHandler();
            var value = new ROI2DValue("Sensor.Inspection.Tools.Base.Inputs.SearchROI.ROI2D") { RequestHandler = handler };
            // Read here as corner 10,20, size 100 by 50, angle 0, which is the field order of the
            // pushed text below.
            value.SetValueFromServer("10,20,100,50,0");
            var roi = new ROIViewModel(value, null);

            // The final argument true defers the push. The region's properties still change at
            // once (height becomes 60), but nothing is sent until PushValue.
            roi.UpdateROILocation(15, 25, 100, 60, 30, true);
            Assert.Empty(handler.Pushed);
            Assert.Equal(60, roi.ROIHeight);
            roi.PushValue();
            Assert.Equal(new[] { "15,25,100,60,30" }, handler.Pushed);

            // Once the value is locked, UpdateROILocation leaves X at 15 and pushes nothing, even
            // with the deferral flag false.
            value.IsLocked = true;
            roi.UpdateROILocation(0, 0, 1, 1, 0, false);
            Assert.Equal(15, roi.X);
            Assert.Single(handler.Pushed);
        }

        [Fact]
        public void PathLine_EditsAreKeptInTheAreaAndToTheWidthStep_AndLeaveTheActualLine()
        {
            var handler = new RecordingRequestHandler();
            var value = new PathROIValue("Sensor.Inspection.Tools.Edge.Inputs.PathROI") { RequestHandler = handler };
            value.SetValueFromServer("Line;10,10,50,10,4");
            // The rules limit X to 100 and the width to multiples of 2.
            value.PathRules.MaximumX = 100;
            value.PathRules.WidthModulus = 2;
            var vm = new BannerPathLineRoiViewModel(value);

            // EndX 120 is clamped to MaximumX 100. Width 7 becomes 6 under WidthModulus 2. Each
            // edit pushes its own full path text, and the second one keeps the clamped end of 100.
            vm.EndX = 120;
            vm.Width = 7;

            Assert.Equal(new[] { "Line;10,10,100,10,4", "Line;10,10,100,10,6" }, handler.Pushed);
            // ActualLine still holds the server's end X of 50, because the edits change only the
            // pending value.
            Assert.Equal(50, value.ActualLine.End.X);
        }

        [Fact]
        public void Enumeration_WithLimitsOffersOnlyTheChoicesTheSensorAllows()
        {
            var entries = new[] { new EnumerationEntry(0, "Off"), new EnumerationEntry(1, "Low"), new EnumerationEntry(2, "High") };
            var value = new EnumerationValue("Sensor.Inspection.Tools.Camera.Inputs.Gain", entries);
            value.SetValueFromServer("1");
            // One rule per entry value; the rule bits decide which entries are offered.
            value.Limits = new EnumerationValue.EnumerationLimits(new[]
            {
                new EnumerationValue.EnumerationRule(0, (ushort)EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED),
                new EnumerationValue.EnumerationRule(1, (ushort)EnumerationEntry.ENUM_BITS.CONDITIONAL_ON),
                new EnumerationValue.EnumerationRule(2, (ushort)EnumerationEntry.ENUM_BITS.RESULT_ON),
            });

            var vm = new EnumerationValueViewModel(value);

            // Entry 0, whose rule is VARIABLE_OMITTED, is left out; entries 1 and 2 remain, in
            // their original order.
            Assert.Equal(new[] { "Low", "High" }, vm.PossibleValues.Select(v => v.TextID));
            // The selected entry follows the server value 1.
            Assert.Equal("Low", vm.ParameterValue.TextID);
        }

        [Fact]
        public void Layout_ItemsBecomeSinglesGroupsAndAggregates_AndUntickingMakesInputsInactive()
        {
            // A page with three items: a plain access item, a titled item with a CheckAccessID
            // around one child, and a BannerSlider view item whose child has ValueType "Value".
            var dictionary = LayoutDictionary.Create(
                "<LayoutDictionary><LayoutSet Name=\"Blob\"><Page>" +
                "<Item AccessID=\"T.Exposure\"/>" +
                "<Item Text=\"Area\" CheckAccessID=\"T.AreaTest\"><Item AccessID=\"T.MinArea\"/></Item>" +
                "<Item ViewType=\"BannerSlider\"><Item AccessID=\"T.Threshold\" ValueType=\"Value\"/></Item>" +
                "</Page></LayoutSet></LayoutDictionary>");
            var check = new BooleanValue("T.AreaTest");
            check.SetValueFromServer("1");
            var values = new DataValue[] { new Uint32Value("T.Exposure"), check, new Uint32Value("T.MinArea"), new Integer32Value("T.Threshold") };

            var data = dictionary.LookupLayoutSet("Blob").Pages[0].SubItems
                .Select(item => LayoutData.Create(item, id => values.FirstOrDefault(v => v.TextID == id))).ToList();

            // Plain item becomes a single, checked item becomes a group, and the view-typed item
            // becomes an aggregate indexed by its child's ValueType.
            Assert.IsType<LayoutDataSingle>(data[0]);
            var group = Assert.IsType<LayoutDataGroup>(data[1]);
            var aggregate = Assert.IsType<LayoutDataAggregate>(data[2]);
            Assert.Same(values[3], aggregate["Value"].DataValue);
            Assert.Same(values[2], group.DataValues.Single().DataValue);
            Assert.False(group.IsInputInactive);
            // Clearing the check value's PendingValue is enough to make the group inactive; no
            // reply from the server is involved.
            check.PendingValue = false;
            Assert.True(group.IsInputInactive);
            // An unknown set name gives null, not an exception.
            Assert.Null(dictionary.LookupLayoutSet("Camera"));
        }

        [Fact]
        public void LayoutCache_RebuildsAStoredLayoutUnderTheSameKey()
        {
            // The smallest useful dictionary: one set with one empty page.
            var layout = LayoutDictionary.Create("<LayoutDictionary><LayoutSet Name=\"DataExport\"><Page/></LayoutSet></LayoutDictionary>");
            var cache = LayoutDictionaryCache.Instance;

            // Round trip: GetSource gives the stored form, and FromSource rebuilds a dictionary
            // from it.
            var rebuilt = cache.FromSource(cache.GetSource(layout));

            Assert.Equal(cache.GetKey(layout), cache.GetKey(rebuilt));
            Assert.Single(rebuilt.LookupLayoutSet("DataExport").Pages);
            // An empty dictionary gets a different key, so the key depends on the content and not
            // only on the type.
            Assert.NotEqual(cache.GetKey(layout), cache.GetKey(LayoutDictionary.Create("<LayoutDictionary/>")));
        }
    }
}
