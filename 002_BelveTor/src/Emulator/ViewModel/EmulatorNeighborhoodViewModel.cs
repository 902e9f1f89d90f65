using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.ViewModel;

namespace BelveTor.Emulator.ViewModel
{
    /// <summary>
    /// The home screen's emulators (see EmulatorNeighborhoodView).
    /// </summary>
    public class EmulatorNeighborhoodViewModel : ViewModelBase
    {
        public EmulatorNeighborhoodViewModel(IEventAggregator aggregator, MainWindowViewModel mainWindowViewModel)
        {
        }
    }
}
