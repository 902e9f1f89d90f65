/*
 * Holds the circle detect tool's results as bindable view state, mostly held twice. Radius,
 * minimum and maximum radius, circumference, arc start, end, angle and length and average error
 * each have a FloatValue and a matching string Text property. Nothing here converts between the
 * pairs, so whatever fills the object must keep each text in step with its value. Center and the
 * two radius points are MatchLocation objects with their own x, y and angle texts, and
 * GUI_UNIT_LENGTH carries the length unit's text key. No constructor takes TransformSettings, so
 * transformSettings is never set in this class.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The circle detect tool's results: center, radii, arc and fit, as values and as text.
    /// </summary>
    public class CircleDetectDetails : ToolDetails
    {
        /// <summary>
        /// The centre as display texts; there is no FloatValue form of the centre here.
        /// </summary>
        private MatchLocation _Center;
        public MatchLocation Center
        {
            get { return _Center; }
            set { Set(() => Center, ref _Center, value); }
        }

        /// <summary>
        /// Paired with MinRadius and MinRadiusText, but all three are set independently.
        /// </summary>
        private MatchLocation _MinRadiusPoint;
        public MatchLocation MinRadiusPoint
        {
            get { return _MinRadiusPoint; }
            set { Set(() => MinRadiusPoint, ref _MinRadiusPoint, value); }
        }

        /// <summary>
        /// Paired with MaxRadius and MaxRadiusText, and likewise set on its own.
        /// </summary>
        private MatchLocation _MaxRadiusPoint;
        public MatchLocation MaxRadiusPoint
        {
            get { return _MaxRadiusPoint; }
            set { Set(() => MaxRadiusPoint, ref _MaxRadiusPoint, value); }
        }

        /// <summary>
        /// Numeric form of the radius; setting it leaves RadiusText unchanged.
        /// </summary>
        private FloatValue _Radius;
        public FloatValue Radius
        {
            get { return _Radius; }
            set { Set(() => Radius, ref _Radius, value); }
        }

        private FloatValue _MinRadius;
        public FloatValue MinRadius
        {
            get { return _MinRadius; }
            set { Set(() => MinRadius, ref _MinRadius, value); }
        }

        private FloatValue _MaxRadius;
        public FloatValue MaxRadius
        {
            get { return _MaxRadius; }
            set { Set(() => MaxRadius, ref _MaxRadius, value); }
        }

        /// <summary>
        /// Numeric form; CircumferenceText is the display form and is written separately.
        /// </summary>
        private FloatValue _Circumference;
        public FloatValue Circumference
        {
            get { return _Circumference; }
            set { Set(() => Circumference, ref _Circumference, value); }
        }

        /// <summary>
        /// ArcStart, ArcEnd, ArcAngle and ArcLength are four separate values; the class does not
        /// derive one from the others.
        /// </summary>
        private FloatValue _ArcStart;
        public FloatValue ArcStart
        {
            get { return _ArcStart; }
            set { Set(() => ArcStart, ref _ArcStart, value); }
        }

        private FloatValue _ArcEnd;
        public FloatValue ArcEnd
        {
            get { return _ArcEnd; }
            set { Set(() => ArcEnd, ref _ArcEnd, value); }
        }

        private FloatValue _ArcAngle;
        public FloatValue ArcAngle
        {
            get { return _ArcAngle; }
            set { Set(() => ArcAngle, ref _ArcAngle, value); }
        }

        private FloatValue _ArcLength;
        public FloatValue ArcLength
        {
            get { return _ArcLength; }
            set { Set(() => ArcLength, ref _ArcLength, value); }
        }

        /// <summary>
        /// Numeric fit error; its display form is AverageErrorText.
        /// </summary>
        private FloatValue _AverageError;
        public FloatValue AverageError
        {
            get { return _AverageError; }
            set { Set(() => AverageError, ref _AverageError, value); }
        }

        /// <summary>
        /// Display text of Radius, already formatted when set; this class does no rounding or unit
        /// conversion.
        /// </summary>
        private string _RadiusText;
        public string RadiusText
        {
            get { return _RadiusText; }
            set { Set(() => RadiusText, ref _RadiusText, value); }
        }

        private string _MinRadiusText;
        public string MinRadiusText
        {
            get { return _MinRadiusText; }
            set { Set(() => MinRadiusText, ref _MinRadiusText, value); }
        }

        private string _MaxRadiusText;
        public string MaxRadiusText
        {
            get { return _MaxRadiusText; }
            set { Set(() => MaxRadiusText, ref _MaxRadiusText, value); }
        }

        private string _CircumferenceText;
        public string CircumferenceText
        {
            get { return _CircumferenceText; }
            set { Set(() => CircumferenceText, ref _CircumferenceText, value); }
        }

        /// <summary>
        /// Display texts of the arc values, each set separately from its FloatValue.
        /// </summary>
        private string _ArcStartText;
        public string ArcStartText
        {
            get { return _ArcStartText; }
            set { Set(() => ArcStartText, ref _ArcStartText, value); }
        }

        private string _ArcEndText;
        public string ArcEndText
        {
            get { return _ArcEndText; }
            set { Set(() => ArcEndText, ref _ArcEndText, value); }
        }

        private string _ArcAngleText;
        public string ArcAngleText
        {
            get { return _ArcAngleText; }
            set { Set(() => ArcAngleText, ref _ArcAngleText, value); }
        }

        private string _ArcLengthText;
        public string ArcLengthText
        {
            get { return _ArcLengthText; }
            set { Set(() => ArcLengthText, ref _ArcLengthText, value); }
        }

        /// <summary>
        /// Display form of AverageError, written by the same outside code that sets the value.
        /// </summary>
        private string _AverageErrorText;
        public string AverageErrorText
        {
            get { return _AverageErrorText; }
            set { Set(() => AverageErrorText, ref _AverageErrorText, value); }
        }

        /// <summary>
        /// Text key of the length unit; a view can show it beside the radius, circumference and arc
        /// length texts.
        /// </summary>
        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }
    }
}
