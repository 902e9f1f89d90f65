using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One row of the object tool's width lists: the object's centre and width along the tool's
    /// path, its polarity, and the width as the sensor sent it.
    /// </summary>
    public class ObjectResult : ResultsListItemViewModel<ObjectListValue.Object_T>
    {
        public float PathX { get; private set; }

        public float PathWidth { get; private set; }

        public uint Polarity { get; private set; }

        public double WidthRaw { get; private set; }

        protected override void SetValue(ObjectListValue.Object_T value)
        {
            PathX = value.pathX;
            PathWidth = value.widthInImageCoordinate;
            Polarity = value.polarity;
            WidthRaw = value.widthInImageCoordinate;
        }

        protected override void ClearValue()
        {
            PathX = PathWidth = 0;
            Polarity = 0;
            WidthRaw = double.NaN;
        }
    }
}
