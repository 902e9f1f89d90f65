using System.Globalization;
using System.Linq;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A rectangular region of interest of a tool, sent as "x,y,width,height,angle": the top-left
    /// corner and size in pixels, and the rotation in degrees.
    /// </summary>
    public class ROI2DValue : DataValue<ROIRectangle>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.ROI2D; }
        }

        public ROI2DValue(string textID) : base(textID)
        {
        }

        protected override string Format(ROIRectangle value)
        {
            if (value == null)
                return "";
            return string.Join(",", new[] { value.Corner.X, value.Corner.Y, value.Width, value.Height, value.RotationAngle }
                .Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }

        protected override ROIRectangle Parse(string text)
        {
            double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            ROIRectangle r = new ROIRectangle { Width = v[2], Height = v[3], RotationAngle = v[4] };
            r.Corner.Set(new XYPoint(v[0], v[1]));
            return r;
        }
    }
}
