using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One row of the edge tool's result lists: where the edge lies along the tool's path and its
    /// polarity.
    /// </summary>
    public class EdgeResult : ResultsListItemViewModel<EdgeListValue.Edge_T>
    {
        public float PathX { get; private set; }

        public float PathY { get; private set; }

        public uint Polarity { get; private set; }

        protected override void SetValue(EdgeListValue.Edge_T value)
        {
            PathX = value.pathX;
            PathY = value.pathY;
            Polarity = value.polarity;
        }

        protected override void ClearValue()
        {
            PathX = PathY = 0;
            Polarity = 0;
        }
    }
}
