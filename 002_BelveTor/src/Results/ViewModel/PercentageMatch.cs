/*
 * Fills a match list row by formatting a MatchPoint's centre and rotation into the text fields of
 * one MatchLocation; ClearValue puts the omitted string in all three fields.
 */
using BelveTor.Common.Extensions;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One row of the match tool's match list: where the match lies and how far it is turned.
    /// </summary>
    public class PercentageMatch : ResultsListItemViewModel<MatchPoint>
    {
        /// <summary>
        /// Created once and never replaced, so SetValue and ClearValue change its fields in place
        /// rather than swapping the object.
        /// </summary>
        private MatchLocation _Location = new MatchLocation();
        public MatchLocation Location
        {
            get { return _Location; }
        }

        protected override void SetValue(MatchPoint value)
        {
            // Without transform settings the values show with 2 decimal digits; otherwise the
            // settings' precision applies.
            int precision = value.transformSettings == null ? 2 : value.transformSettings.PrecisionDecimalDigits;
            Location.X = value.Center.X.ToStringForDisplay(GroupSeparator.On, precision);
            Location.Y = value.Center.Y.ToStringForDisplay(GroupSeparator.On, precision);
            Location.Angle = value.RotationDegrees.ToStringForDisplay(GroupSeparator.On, precision);
        }

        protected override void ClearValue()
        {
            Location.X = Location.Y = Location.Angle = OmittedString;
        }
    }
}
