using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The shape of a region of interest, in image pixels.
    /// </summary>
    public abstract class ROIShape
    {
        public abstract ROIShapeType ShapeType { get; }

        public abstract ROIShape Clone();
    }
}
