/*
 * Holds the measure tool's results as bindable state. The raw values are distance, angle and tool
 * status, and the display texts are distance, its X and Y parts, angle and the midpoint's X and Y.
 * PointType and GUI_UNIT_LENGTH are text keys for the kind of point and the length unit. Values
 * and texts are set separately from outside, and nothing is computed here.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The measure tool's results: distance, angle and the point measured to.
    /// </summary>
    public class MeasureDetails : ToolDetails
    {
        /// <summary>
        /// Numeric form of the distance; the Distance text is written separately.
        /// </summary>
        private FloatValue _DistanceVal;
        public FloatValue DistanceVal
        {
            get { return _DistanceVal; }
            set { Set(() => DistanceVal, ref _DistanceVal, value); }
        }

        private FloatValue _AngleVal;
        public FloatValue AngleVal
        {
            get { return _AngleVal; }
            set { Set(() => AngleVal, ref _AngleVal, value); }
        }

        /// <summary>
        /// The tool's status as an enumeration, with no display text in this class.
        /// </summary>
        private EnumerationValue _ToolStatusVal;
        public EnumerationValue ToolStatusVal
        {
            get { return _ToolStatusVal; }
            set { Set(() => ToolStatusVal, ref _ToolStatusVal, value); }
        }

        private string _Distance;
        public string Distance
        {
            get { return _Distance; }
            set { Set(() => Distance, ref _Distance, value); }
        }

        /// <summary>
        /// DistanceX and DistanceY have no FloatValue counterpart here; they exist only as text.
        /// </summary>
        private string _DistanceX;
        public string DistanceX
        {
            get { return _DistanceX; }
            set { Set(() => DistanceX, ref _DistanceX, value); }
        }

        private string _DistanceY;
        public string DistanceY
        {
            get { return _DistanceY; }
            set { Set(() => DistanceY, ref _DistanceY, value); }
        }

        private string _Angle;
        public string Angle
        {
            get { return _Angle; }
            set { Set(() => Angle, ref _Angle, value); }
        }

        /// <summary>
        /// The midpoint is two loose strings here, not a MatchLocation as in LineDetectDetails, so
        /// it carries no angle.
        /// </summary>
        private string _MidpointX;
        public string MidpointX
        {
            get { return _MidpointX; }
            set { Set(() => MidpointX, ref _MidpointX, value); }
        }

        private string _MidpointY;
        public string MidpointY
        {
            get { return _MidpointY; }
            set { Set(() => MidpointY, ref _MidpointY, value); }
        }

        /// <summary>
        /// Held as a TextKey rather than a string, so the shown word comes from the language layer.
        /// </summary>
        private TextKey _PointType;
        public TextKey PointType
        {
            get { return _PointType; }
            set { Set(() => PointType, ref _PointType, value); }
        }

        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }
    }
}
