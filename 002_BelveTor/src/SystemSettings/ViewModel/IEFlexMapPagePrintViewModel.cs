using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// One printed page of the industrial protocol flex map: the entries of that page.
    /// </summary>
    public class IEFlexMapPagePrintViewModel : ViewModelBase
    {
        public IEFlexMapPagePrintViewModel(ISensorController sensorController, uint pageIndex, uint pageCount, uint rowsPerPage)
        {
            Entries = sensorController.IndustrialEthernetMap.FlexMapEntries
                .Skip((int)(pageIndex * rowsPerPage)).Take((int)rowsPerPage).ToList();
        }

        public List<MapEntry> Entries { get; private set; }
    }
}
