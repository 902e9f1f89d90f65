/*
 * Holds one location as three display strings, x, y and angle, plus the flag IsResultDisabled.
 * Several tool details classes use it for their points; it holds no numbers or unit, so values
 * must be formatted before they are set.
 */
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// A location shown in the results: x, y and angle as text.
    /// </summary>
    public class MatchLocation : ViewModelBase
    {
        private string _X;
        public string X
        {
            get { return _X; }
            set { Set(() => X, ref _X, value); }
        }

        private string _Y;
        public string Y
        {
            get { return _Y; }
            set { Set(() => Y, ref _Y, value); }
        }

        private string _Angle;
        public string Angle
        {
            get { return _Angle; }
            set { Set(() => Angle, ref _Angle, value); }
        }

        /// <summary>
        /// Kept beside the three texts; setting it does not clear X, Y or Angle.
        /// </summary>
        private bool _IsResultDisabled;
        public bool IsResultDisabled
        {
            get { return _IsResultDisabled; }
            set { Set(() => IsResultDisabled, ref _IsResultDisabled, value); }
        }
    }
}
