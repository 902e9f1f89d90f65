/*
 * Wraps each network interface the discovery service reports in a view model with an
 * AllowConnections toggle, and keeps the sensor discovery service's selected interfaces in step
 * with those toggles. The constructor first builds a transformed collection from the discovery
 * service's interfaces, then derives a filtered copy from it using the AllowConnections predicate,
 * so the transform must exist before the filter. A bulk change to the transformed collection
 * raises a change notice for Adapters. A bulk change to the filtered copy hands its interfaces to
 * the sensor discovery service.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common.Collections;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SensorNeighborhood.ViewModel
{
    public class NetworkInterfaceViewModel : ViewModelBase
    {
        private readonly NetworkInterface _NetworkInterface;

        /// <summary>
        /// Starts true, so a newly discovered interface satisfies the AllowConnections predicate as
        /// soon as it is wrapped.
        /// </summary>
        private bool _AllowConnections = true;

        public NetworkInterfaceViewModel(NetworkInterface networkInterface)
        {
            _NetworkInterface = networkInterface;
        }

        public NetworkInterface NetworkInterface { get => _NetworkInterface; }
        /// <summary>
        /// Set raises PropertyChanged only on a real change, and the filtered copy is built on
        /// property changes, so toggling this value is what re-runs the predicate.
        /// </summary>
        public bool AllowConnections { get => _AllowConnections; set => Set(() => AllowConnections, ref _AllowConnections, value); }
    }

    public class NetworkNeighborhoodViewModel : ViewModelBase
    {
        private readonly IEventAggregator _aggregator;

        private readonly IBulkObservableCollection<NetworkInterfaceViewModel> _NetworkInterfaces;
        private readonly IBulkObservableCollection<NetworkInterfaceViewModel> _NetworkInterfacesSelected;

        public NetworkNeighborhoodViewModel(IEventAggregator aggregator)
        {
            _aggregator = aggregator;

            _NetworkInterfaces = ApplicationService.Instance.NetworkNeighborhoodDiscoveryService.NetworkInterfaces.CreateTransform(ni => { return new NetworkInterfaceViewModel(ni); });
            _NetworkInterfaces.CollectionChangedBulk += NetworkInterfaces_CollectionChangedBulk;

            // Built from _NetworkInterfaces rather than the service's raw list, so its items are
            // the same view model instances whose AllowConnections the user toggles.
            _NetworkInterfacesSelected = _NetworkInterfaces.CreateFilteredCopyOnPropertyChanged(nivm => nivm.AllowConnections);
            _NetworkInterfacesSelected.CollectionChangedBulk += NetworkInterfacesSelected_CollectionChangedBulk;
        }

        private void NetworkInterfacesSelected_CollectionChangedBulk(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Select is deferred, so the value assigned is a query over _NetworkInterfacesSelected
            // that maps each view model back to its NetworkInterface, not a fixed list.
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.SelectedNetworkInterfaces = _NetworkInterfacesSelected.Select(vm => vm.NetworkInterface);
        }

        private void NetworkInterfaces_CollectionChangedBulk(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(() => Adapters);
        }

        /// <summary>
        /// Holds no state of its own; it re-yields _NetworkInterfaces through an iterator, which is
        /// why the bulk-change handler only has to raise a notification for it.
        /// </summary>
        public IEnumerable<NetworkInterfaceViewModel> Adapters
        {
            get
            {
                foreach (var adapter in _NetworkInterfaces)
                {
                    yield return adapter;
                }
            }
        }
    }
}
