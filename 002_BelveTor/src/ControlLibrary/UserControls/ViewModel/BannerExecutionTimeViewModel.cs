using BelveTor.Languages;
using BelveTor.ViewModel;

namespace BelveTor.ControlLibrary.UserControls.ViewModel
{
    /// <summary>
    /// The last, lowest and highest execution time of an inspection or a tool, as display text,
    /// with the key of their unit.
    /// </summary>
    public class BannerExecutionTimeViewModel : ViewModelBase
    {
        private string _executionTime;
        private string _executionTimeMin;
        private string _executionTimeMax;
        private TextKey _timeTextKey;

        public string ExecutionTime
        {
            get { return _executionTime; }
            set { Set(() => ExecutionTime, ref _executionTime, value); }
        }

        public string ExecutionTimeMin
        {
            get { return _executionTimeMin; }
            set { Set(() => ExecutionTimeMin, ref _executionTimeMin, value); }
        }

        public string ExecutionTimeMax
        {
            get { return _executionTimeMax; }
            set { Set(() => ExecutionTimeMax, ref _executionTimeMax, value); }
        }

        public TextKey TimeTextKey
        {
            get { return _timeTextKey; }
            set { Set(() => TimeTextKey, ref _timeTextKey, value); }
        }
    }
}
