using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The industrial protocol flex map as the settings screen shows it.
    /// </summary>
    public class MapViewModel : ViewModelBase
    {
        private readonly ISensorController _SensorController;
        private bool _HasMapGaps;

        public MapViewModel(ISensorController sensorController, IEventAggregator aggregator)
        {
            _SensorController = sensorController;
        }

        /// <summary>The edited section has free room between entries from the last updated entry on.</summary>
        public bool HasMapGaps
        {
            get { return _HasMapGaps; }
        }

        /// <summary>
        /// After the entry at startLocation changed (and maybe its size), looks for free room
        /// between it and the entries after it in the edited section.
        /// </summary>
        public void CheckMapGapsAfterEntryUpdate(int startLocation)
        {
            var map = _SensorController.IndustrialEthernetMap;
            var entries = map.FlexMapEntries.Where(e => e.SectionIndex == map.GetSectionIndexValue() && e.StartLocation >= startLocation)
                .OrderBy(e => e.StartLocation).ToList();
            bool gaps = entries.Skip(1).Zip(entries, (next, previous) => next.StartLocation > previous.EndLocation).Any(g => g);
            Set(ref _HasMapGaps, gaps, "HasMapGaps");
        }
    }
}
