/*
 * Holds the sensor's uptime and hour count for display and turns each into text, with zero shown
 * as an empty string. Each setter raises notifications for both the raw value and its string form,
 * even when the value is unchanged, so bindings to either refresh. IsEmulator is fixed at
 * construction.
 */
using System;
namespace BelveTor.SystemDebugLog
{
    using BelveTor.ViewModel;
    public class SystemTimeViewModel : ViewModelBase
    {
        private readonly bool _IsEmulator;
        public SystemTimeViewModel(bool isEmulator)
        {
            _IsEmulator = isEmulator;
        }

        public bool IsEmulator
        {
            get { return _IsEmulator; }
        }

        uint _HourCount;
        public uint HourCount
        {
            get
            {
                return _HourCount;
            }

            set
            {
                _HourCount = value;
                NotifyPropertyChanged("HourCount");
                NotifyPropertyChanged(() => HourCountString);
            }
        }

        public string HourCountString
        {
            get
            {
                if (HourCount == 0)
                {
                    return string.Empty;
                }
                return _HourCount.ToString();
            }
        }

        TimeSpan _UpTime;
        public TimeSpan UpTime
        {
            get
            {
                return _UpTime;
            }

            set
            {
                _UpTime = value;
                NotifyPropertyChanged("UpTime");
                NotifyPropertyChanged(() => UpTimeString);
            }
        }

        public string UpTimeString
        {
            get
            {
                if (UpTime == TimeSpan.Zero)
                {
                    return string.Empty;
                }
                // Days are padded to at least three digits before the time, e.g. 1 day 2 h 3 min 4
                // s gives "001 02:03:04".
                return string.Format(@"{0:ddd\ hh\:mm\:ss}", UpTime);
            }
        }
    }
}
