/*
 * Abstract base shared by EdgeDetails and ObjectDetails for tools that find bright and dark
 * features along a path. It holds the bright and dark counts and the maximum edge strength as
 * text, plus flags for bright, dark and edge strength. It also holds the length unit key and one
 * expander state for each of the subclasses' total, bright and dark lists. Every member is plain
 * bindable state; the class enforces no link between counts, flags and lists.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The results of a tool that finds bright and dark features along a path (edges, objects).
    /// </summary>
    public abstract class PolarityDetails : ToolDetails
    {
        /// <summary>
        /// Counts arrive as formatted text; they are not taken from the subclasses' list lengths.
        /// </summary>
        private string _BrightCount;
        public string BrightCount
        {
            get { return _BrightCount; }
            set { Set(() => BrightCount, ref _BrightCount, value); }
        }

        private string _DarkCount;
        public string DarkCount
        {
            get { return _DarkCount; }
            set { Set(() => DarkCount, ref _DarkCount, value); }
        }

        private string _MaxEdgeStrength;
        public string MaxEdgeStrength
        {
            get { return _MaxEdgeStrength; }
            set { Set(() => MaxEdgeStrength, ref _MaxEdgeStrength, value); }
        }

        /// <summary>
        /// IsBright and IsDark are separate flags, so both can be true at once. Neither is checked
        /// against the counts.
        /// </summary>
        private bool _IsBright;
        public bool IsBright
        {
            get { return _IsBright; }
            set { Set(() => IsBright, ref _IsBright, value); }
        }

        private bool _IsDark;
        public bool IsDark
        {
            get { return _IsDark; }
            set { Set(() => IsDark, ref _IsDark, value); }
        }

        /// <summary>
        /// Flag beside MaxEdgeStrength; setting it does not change the strength text.
        /// </summary>
        private bool _IsEdgeStrength;
        public bool IsEdgeStrength
        {
            get { return _IsEdgeStrength; }
            set { Set(() => IsEdgeStrength, ref _IsEdgeStrength, value); }
        }

        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }

        /// <summary>
        /// Three expander states, named to match the subclasses' total, bright and dark lists, each
        /// kept separately.
        /// </summary>
        private bool _IsBrightExpanded;
        public bool IsBrightExpanded
        {
            get { return _IsBrightExpanded; }
            set { Set(() => IsBrightExpanded, ref _IsBrightExpanded, value); }
        }

        private bool _IsDarkExpanded;
        public bool IsDarkExpanded
        {
            get { return _IsDarkExpanded; }
            set { Set(() => IsDarkExpanded, ref _IsDarkExpanded, value); }
        }

        private bool _IsTotalExpanded;
        public bool IsTotalExpanded
        {
            get { return _IsTotalExpanded; }
            set { Set(() => IsTotalExpanded, ref _IsTotalExpanded, value); }
        }
    }
}
