using System.Collections.Generic;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A tool's list of rectangular regions (its masks), each sent as "x,y,width,height,angle",
    /// the regions separated by ';'. Holds at most MaximumCount regions.
    /// </summary>
    public class ROI2DListValue : RecordListValue<ROIRectangle>
    {
        public ROI2DListValue(string textID) : base(textID)
        {
        }

        public override ObjectType ObjectType
        {
            get { return ObjectType.ROI2D_LIST; }
        }

        public int MaximumCount { get; set; } = int.MaxValue;

        /// <summary>Whether one more region fits in the pending list.</summary>
        public bool CanAddShape
        {
            get { return (PendingValue == null ? 0 : PendingValue.Count) < MaximumCount; }
        }

        /// <summary>Adds a region to the pending list when one more fits.</summary>
        public bool AddShape(ROIRectangle shape)
        {
            if (!CanAddShape)
                return false;
            PendingValue = new List<ROIRectangle>(PendingValue ?? new List<ROIRectangle>()) { shape };
            return true;
        }

        protected override float[] ToFields(ROIRectangle r)
        {
            return new[] { (float)r.Corner.X, (float)r.Corner.Y, (float)r.Width, (float)r.Height, (float)r.RotationAngle };
        }

        protected override ROIRectangle FromFields(float[] f)
        {
            ROIRectangle r = new ROIRectangle { Width = f[2], Height = f[3], RotationAngle = f[4] };
            r.Corner.Set(new XYPoint(f[0], f[1]));
            return r;
        }
    }
}
