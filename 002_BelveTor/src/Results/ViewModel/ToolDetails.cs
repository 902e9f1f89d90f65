using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// What the details of every tool's results show: how long the tool took to run.
    /// </summary>
    public abstract class ToolDetails : ViewModelBase
    {
        private ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel _ExecutionTimes = new ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel();
        public ControlLibrary.UserControls.ViewModel.BannerExecutionTimeViewModel ExecutionTimes
        {
            get { return _ExecutionTimes; }
            set { Set(() => ExecutionTimes, ref _ExecutionTimes, value); }
        }
    }
}
