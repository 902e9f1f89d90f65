/*
 * Holds the locate tool's results as bindable state. The found edge location, the taught location
 * and an offset are each a MatchLocation, and EdgeLocationAngle is held as a language resource.
 * IsTransrotEnabled and IsEdgeStrength are flags a view can use to show or hide parts, and
 * MaxEdgeStrength carries the strength as text. All values are set from outside; nothing is
 * computed here.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The locate tool's results: edge found, taught location and offset.
    /// </summary>
    public class LocateExDetails : ToolDetails
    {
        private MatchLocation _EdgeLocation;
        public MatchLocation EdgeLocation
        {
            get { return _EdgeLocation; }
            set { Set(() => EdgeLocation, ref _EdgeLocation, value); }
        }

        /// <summary>
        /// Held as an ILanguageResource rather than a string, beside the Angle string that
        /// EdgeLocation already carries.
        /// </summary>
        private ILanguageResource _EdgeLocationAngle;
        public ILanguageResource EdgeLocationAngle
        {
            get { return _EdgeLocationAngle; }
            set { Set(() => EdgeLocationAngle, ref _EdgeLocationAngle, value); }
        }

        private MatchLocation _TeachLocation;
        public MatchLocation TeachLocation
        {
            get { return _TeachLocation; }
            set { Set(() => TeachLocation, ref _TeachLocation, value); }
        }

        private MatchLocation _LocationOffset;
        public MatchLocation LocationOffset
        {
            get { return _LocationOffset; }
            set { Set(() => LocationOffset, ref _LocationOffset, value); }
        }

        /// <summary>
        /// Flag only; setting it does not clear or change TeachLocation or LocationOffset.
        /// </summary>
        private bool _IsTransrotEnabled;
        public bool IsTransrotEnabled
        {
            get { return _IsTransrotEnabled; }
            set { Set(() => IsTransrotEnabled, ref _IsTransrotEnabled, value); }
        }

        /// <summary>
        /// Flag beside MaxEdgeStrength's text; the class does not link the two.
        /// </summary>
        private bool _IsEdgeStrength;
        public bool IsEdgeStrength
        {
            get { return _IsEdgeStrength; }
            set { Set(() => IsEdgeStrength, ref _IsEdgeStrength, value); }
        }

        /// <summary>
        /// This class derives from ToolDetails, not PolarityDetails, so it declares its own
        /// MaxEdgeStrength rather than inheriting one.
        /// </summary>
        private string _MaxEdgeStrength;
        public string MaxEdgeStrength
        {
            get { return _MaxEdgeStrength; }
            set { Set(() => MaxEdgeStrength, ref _MaxEdgeStrength, value); }
        }

        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }
    }
}
