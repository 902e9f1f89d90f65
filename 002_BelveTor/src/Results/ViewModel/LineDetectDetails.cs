/*
 * Holds the line detect tool's results as bindable state. There are four MatchLocation points,
 * each with its own x, y and angle texts, and display texts for length, angle, average error and
 * worst distance, plus the length unit's text key. Every value arrives already formatted as a
 * string; the class holds no raw numbers and no calibration settings.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The line detect tool's results: the line's points, length, angle and fit.
    /// </summary>
    public class LineDetectDetails : ToolDetails
    {
        private MatchLocation _StartPoint;
        public MatchLocation StartPoint
        {
            get { return _StartPoint; }
            set { Set(() => StartPoint, ref _StartPoint, value); }
        }

        private MatchLocation _EndPoint;
        public MatchLocation EndPoint
        {
            get { return _EndPoint; }
            set { Set(() => EndPoint, ref _EndPoint, value); }
        }

        private MatchLocation _Midpoint;
        public MatchLocation Midpoint
        {
            get { return _Midpoint; }
            set { Set(() => Midpoint, ref _Midpoint, value); }
        }

        /// <summary>
        /// A point apart from the two ends and the middle, which pairs with the WorstDistance text.
        /// </summary>
        private MatchLocation _WorstPoint;
        public MatchLocation WorstPoint
        {
            get { return _WorstPoint; }
            set { Set(() => WorstPoint, ref _WorstPoint, value); }
        }

        /// <summary>
        /// Formatting and unit choice happen before the text is set here.
        /// </summary>
        private string _Length;
        public string Length
        {
            get { return _Length; }
            set { Set(() => Length, ref _Length, value); }
        }

        /// <summary>
        /// The line's angle as text, separate from the Angle string inside each MatchLocation
        /// point.
        /// </summary>
        private string _Angle;
        public string Angle
        {
            get { return _Angle; }
            set { Set(() => Angle, ref _Angle, value); }
        }

        private string _AverageError;
        public string AverageError
        {
            get { return _AverageError; }
            set { Set(() => AverageError, ref _AverageError, value); }
        }

        private string _WorstDistance;
        public string WorstDistance
        {
            get { return _WorstDistance; }
            set { Set(() => WorstDistance, ref _WorstDistance, value); }
        }

        /// <summary>
        /// Text key of the length unit, for the length and distance texts.
        /// </summary>
        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }
    }
}
