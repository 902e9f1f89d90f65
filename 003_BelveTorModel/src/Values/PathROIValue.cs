/*
 * Converts a tool's path region between its wire text and an ROILine or ROIArc object, and keeps
 * an editable pending shape beside the received actual one. Parse and Format are the two
 * directions of the same text. A received value resets the pending shape from the actual one. A
 * change to the pending shape is announced only when FirePropertyChangedPath is called.
 */
using System;
using System.Globalization;
using System.Linq;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A path region of a tool: a line or an arc, sent as its shape type, ';', then
    /// "startX,startY,endX,endY,width" for a line or "centerX,centerY,radius,width" for an arc.
    /// The pending path is a copy of the actual one, edited in place and announced with
    /// FirePropertyChangedPath.
    /// </summary>
    public class PathROIValue : DataValue<ROIShape>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.PathROI; }
        }

        public PathROIValue(string textID) : base(textID)
        {
            PathRules = new ROIPathRules();
        }

        public ROIPathRules PathRules { get; set; }

        public ROIShapeType ActualROIType
        {
            get { return ActualValue.ShapeType; }
        }

        public ROIShapeType PendingROIType
        {
            get { return PendingValue.ShapeType; }
        }

        public ROILine ActualLine
        {
            get { return ActualValue as ROILine; }
        }

        public ROILine PendingLine
        {
            get { return PendingValue as ROILine; }
        }

        public ROIArc ActualArc
        {
            get { return ActualValue as ROIArc; }
        }

        public ROIArc PendingArc
        {
            get { return PendingValue as ROIArc; }
        }

        public override void SetValueFromServer(string text)
        {
            base.SetValueFromServer(text);
            // The pending shape is replaced by a clone of what was just received, so any pending
            // edit not yet sent is dropped on each update from the sensor.
            PendingValue = ActualValue.Clone();
        }

        /// <summary>
        /// Tells the editors the pending path changed.
        /// </summary>
        public void FirePropertyChangedPath()
        {
            // Only the property matching the pending shape's kind is raised, and any shape that is
            // not an ROIArc counts as a line.
            FirePropertyChanged(PendingValue is ROIArc ? "PendingArc" : "PendingLine");
        }

        protected override string Format(ROIShape value)
        {
            ROIArc arc = value as ROIArc;
            ROILine line = value as ROILine;
            // Any value that is not an ROIArc is written as an ROILine, so the number of fields
            // (four or five) follows the object's class while the prefix comes from ShapeType.
            double[] fields = arc != null
                ? new[] { arc.Center.X, arc.Center.Y, arc.Radius, arc.Width }
                : new[] { line.Start.X, line.Start.Y, line.End.X, line.End.Y, line.Width };
            // "R" in invariant culture writes each double so that Parse reads back the same value:
            // a line from (1,2) to (3.5,4) with width 2 gives its type, then ";1,2,3.5,4,2".
            return value.ShapeType + ";" + string.Join(",", fields.Select(f => f.ToString("R", CultureInfo.InvariantCulture)));
        }

        protected override ROIShape Parse(string text)
        {
            string[] parts = text.Split(';');
            ROIShapeType type = (ROIShapeType)Enum.Parse(typeof(ROIShapeType), parts[0]);
            double[] v = parts[1].Split(',').Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            // Every type other than Arc is built as an ROILine of that type. For example,
            // "Arc;10,20,5,2" gives center (10,20), radius 5 and width 2.
            if (type == ROIShapeType.Arc)
            {
                // The width is cast to uint, so any fraction is dropped: 2.9 becomes 2.
                ROIArc arc = new ROIArc { Radius = v[2], Width = (uint)v[3] };
                arc.Center.Set(new XYPoint(v[0], v[1]));
                return arc;
            }
            ROILine line = new ROILine(type) { Width = (uint)v[4] };
            line.Start.Set(new XYPoint(v[0], v[1]));
            line.End.Set(new XYPoint(v[2], v[3]));
            return line;
        }
    }
}
