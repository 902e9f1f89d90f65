/*
 * Keeps a live collection of this PC's IPv4 addresses on adapters that are up, skipping loopback
 * addresses and those without a mask. The constructor fills the collection once and then hooks the
 * system's address-change notification, so Refresh runs again on each change. Each refresh reads a
 * fresh snapshot with ReadNetworkInterfaces and brings the shared collection in line with it:
 * entries that are gone are removed and new ones are added, without clearing the collection.
 * ReadNetworkInterfaces is static, and SensorNeighborhoodDiscoveryService calls it directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using BelveTor.Common.Collections;
using BelveTor.Networking;
using NetworkInterface = BelveTor.Networking.NetworkInterface;

namespace BelveTor.Services
{
    /// <summary>
    /// The IPv4 network adapters of this PC that are up, kept current as the PC's addresses
    /// change.
    /// </summary>
    public class NetworkNeighborhoodDiscoveryService
    {
        private readonly BulkObservableCollection<NetworkInterface> _NetworkInterfaces = new BulkObservableCollection<NetworkInterface>();

        public NetworkNeighborhoodDiscoveryService()
        {
            Refresh();
            // The framework raises this event on a thread other than the constructor's, so Refresh
            // locks the collection before changing it.
            NetworkChange.NetworkAddressChanged += (s, e) => Refresh();
        }

        public IBulkObservableCollection<NetworkInterface> NetworkInterfaces
        {
            get { return _NetworkInterfaces; }
        }

        private void Refresh()
        {
            List<NetworkInterface> current = ReadNetworkInterfaces();
            lock (_NetworkInterfaces)
            {
                // Removals go before additions, and each side is copied with ToList, so the
                // collection is never enumerated while it changes. Entries are matched by
                // NetworkInterface's Equals, so an unchanged entry stays in place rather than
                // being replaced.
                _NetworkInterfaces.RemoveRange(_NetworkInterfaces.Where(ni => !current.Contains(ni)).ToList());
                _NetworkInterfaces.AddRange(current.Where(ni => !_NetworkInterfaces.Contains(ni)).ToList());
            }
        }

        /// <summary>
        /// The adapters as they are now (none when they can't be listed).
        /// </summary>
        public static List<NetworkInterface> ReadNetworkInterfaces()
        {
            List<NetworkInterface> interfaces = new List<NetworkInterface>();
            try
            {
                foreach (var card in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up))
                {
                    foreach (UnicastIPAddressInformation unicast in card.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(unicast.Address) || unicast.IPv4Mask == null)
                            continue;
                        // Each qualifying address becomes its own entry, so a card with two IPv4
                        // addresses gives two entries. BitConverter reads the four bytes in the
                        // machine's byte order.
                        interfaces.Add(new NetworkInterface(card.Name,
                            new IPv4Address(System.BitConverter.ToUInt32(unicast.Address.GetAddressBytes(), 0)),
                            new IPv4Address(System.BitConverter.ToUInt32(unicast.IPv4Mask.GetAddressBytes(), 0))));
                    }
                }
            }
            catch (NetworkInformationException)
            {
            }
            return interfaces;
        }
    }
}
