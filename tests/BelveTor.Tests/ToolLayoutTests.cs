using System.Linq;
using BelveTor.Model.Inspections;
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

        private ToolPageViewModel Page(string toolType)
        {
            Tool tool = _StandIn.Session.Sensor.Inspection.Tools.Single(t => t.ToolTypeString == toolType);
            return new ToolPageViewModel(tool, new ToolViewModel(_Context, tool), _StandIn.Session.Sensor.LayoutDictionary.LookupLayoutSet(toolType).Pages[0]);
        }

        [Fact]
        public void Page_GivesEachLayoutNodeItsEditor()
        {
            LayoutDataGroupViewModel tests = Assert.IsType<LayoutDataGroupViewModel>(Page("Blob").Children.Single());
            BannerCombinedRangeControlViewModel range = Assert.IsType<BannerCombinedRangeControlViewModel>(tests.Items.Single());
            Assert.Equal(1000, Assert.IsType<Integer32RangeValueViewModel>(range.RangeViewModel).Upper);

            LayoutDataViewModel[] logic = Page("Logic").Children.ToArray();
            Assert.IsType<StringValueViewModel>(Assert.IsType<LayoutDataSingleViewModel>(logic[0]).ChildVM);
            Assert.IsType<LogicOutputIOViewModel>(logic[1]);
        }

        [Fact]
        public void LogicOutput_ChoosingAnOutputSendsItAndNamesTheToolAsItsUser()
        {
            LogicOutputIOViewModel output = Page("Logic").Children.OfType<LogicOutputIOViewModel>().Single();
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
