/*
 * Covers editing regions of interest: ROIPathRules moving a path line back inside its bounds, a
 * tool adding masks up to its list's maximum, and a bead value whose pending copy is edited while
 * the value read from the sensor stays unchanged.
 */
using System.Collections.Generic;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    public class ROIsTests
    {
        [Fact]
        public void PathLineDraggedPastTheAreaIsShiftedBackWhole()
        {
            ROIPathRules rules = new ROIPathRules { MaximumX = 100, MaximumY = 100 };
            ROILine line = new ROILine { Width = 5 };
            line.Start.Set(new XYPoint(90, 10));
            line.End.Set(new XYPoint(120, 30));

            // The end's X of 120 lies 20 past MaximumX 100, so both points move left by 20: the
            // start goes from 90 to 70, and Y and width stay the same.
            ROILine moved = rules.ValidateMoveShape(line);

            Assert.Equal(70, moved.Start.X);
            Assert.Equal(100, moved.End.X);
            Assert.Equal(10, moved.Start.Y);
            Assert.Equal(5u, moved.Width);
        }

        [Fact]
        public void ToolAddsMasksUntilTheListIsFull()
        {
            ROI2DListValue masks = new ROI2DListValue("Sensor.Inspection.Tools.Bead.Masks") { MaximumCount = 1 };
            masks.SetValueFromServer("");
            Tool tool = new Tool(0, "Bead", new List<DataValue> { masks });

            Assert.True(tool.AddMask());
            Assert.False(tool.AddMask());
            Assert.Single(masks.PendingValue);
        }

        [Fact]
        public void BeadFromTheSensorIsEditedOnACopy()
        {
            BeadROIValue bead = new BeadROIValue("Sensor.Inspection.Tools.Bead.BeadROI");
            bead.SetValueFromServer("12,0.5;10,20;30,40");

            // Editing the pending copy changes the text to be sent but not ActualValue, whose
            // first click stays at 10.
            bead.PendingValue.Clicks[0].X = 11;

            Assert.Equal(12, bead.ActualValue.Width);
            Assert.Equal(0.5f, bead.ActualValue.SampleRate.SingleValue);
            Assert.Equal(2, bead.ActualValue.Clicks.Count);
            Assert.Equal(10f, bead.ActualValue.Clicks[0].X);
            Assert.Equal("12,0.5;11,20;30,40", bead.PendingValueText);
        }
    }
}
