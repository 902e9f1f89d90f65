using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One row of the blemish tool's edge list: the length in pixels of one blemish edge.
    /// </summary>
    public class BlemishEdge : ResultsListItemViewModel<int>
    {
        public int LengthRaw { get; private set; }

        private string _Length;
        public string Length
        {
            get { return _Length; }
            set { Set(ref _Length, value, "Length"); }
        }

        protected override void SetValue(int value)
        {
            LengthRaw = value;
            Length = value.ToString();
        }

        protected override void ClearValue()
        {
            LengthRaw = 0;
            Length = OmittedString;
        }
    }
}
