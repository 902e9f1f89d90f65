using System.Linq;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.Tests.Shared;
using BelveTor.UserControls.ViewModel;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// A tool's parameter page, built from the layout and the values of the sensor stand-in the
    /// session is connected to, as the tool's page shows it.
    /// </summary>
    [Collection("Sensor session")]
    public class ToolLayoutTests : System.IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();
        private readonly SensorContext _Context;

        public ToolLayoutTests()
        {
            foreach (string toolType in new[] { "10", "19" })
                _StandIn.Sensor.Handle("EXECUTE Sensor.Inspection.AddTool Sensor.Inspection.AddTool.Arguments.ToolType=" + toolType);
            _StandIn.StartSession();
            _Context = new SensorContext(_StandIn.Session);
        }

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        /// <summary>
        /// The nodes of the tool type's first page, joined to the values of the session's tool of
        /// that type, and the tool's view model. (The page's view model, ToolPageViewModel, picks
        /// the aggregates' editors in LayoutDataAggregateViewModel.GetViewModel, which names WPF
        /// editors too and so can't be compiled by Mono; the tests build the editor it picks.)
        /// </summary>
        private LayoutData[] Page(string toolType, out ToolViewModel toolVM)
        {
            Tool tool = _StandIn.Session.Sensor.Inspection.Tools.Single(t => t.ToolTypeString == toolType);
            toolVM = new ToolViewModel(_Context, tool);
            return _StandIn.Session.Sensor.LayoutDictionary.LookupLayoutSet(toolType).Pages[0].SubItems
                .Select(item => LayoutData.Create(item, tool.GetDataValue, _StandIn.Session.FeatureFlags)).ToArray();
        }

        [Fact]
        public void Layout_GroupsTheTestsAndGivesTheRangeItsEditor()
        {
            ToolViewModel blob;
            LayoutDataGroup tests = Assert.IsType<LayoutDataGroup>(Page("Blob", out blob).Single());
            Assert.True(tests.IsCheckEnabled && tests.IsChecked);
            LayoutDataAggregate area = Assert.IsType<LayoutDataAggregate>(tests.DataValues.Single());
            Assert.Equal("CombinedRange", area.ViewType);

            BannerCombinedRangeControlViewModel range = new BannerCombinedRangeControlViewModel(blob, area);
            Assert.Equal(1000, Assert.IsType<Integer32RangeValueViewModel>(range.RangeViewModel).Upper);
        }

        [Fact]
        public void LogicOutput_ChoosingAnOutputSendsItAndNamesTheToolAsItsUser()
        {
            ToolViewModel logic;
            LayoutDataAggregate outputLayout = Page("Logic", out logic).OfType<LayoutDataAggregate>().Single(a => a.ViewType == "LogicOutputIO");
            LogicOutputIOViewModel output = new LogicOutputIOViewModel(logic, outputLayout);
            DIO_InfoVM dio3 = output.Items.Single(i => i.IO == "3");
            int dio3Output = _StandIn.Session.Sensor.GetDataValue("Sensor.Inspection.Cached.Discrete.Outputs.DIO3").NumericID;

            output.SelectedValue = dio3;

            StandInSession.WaitFor(() => output.OutputIOList.ActualValue.Any(n => n.OperandNumericId == dio3Output), "the output to be sent");
            string sent;
            Assert.True(_StandIn.State.TryGet(output.OutputIOList.TextID, out sent));
            Assert.Contains("," + dio3Output + ",", sent);
            Assert.Equal("Logic3", _StandIn.Session.Sensor.Inspection.LogicToolsUsingIO(dio3Output));
        }
    }
}
