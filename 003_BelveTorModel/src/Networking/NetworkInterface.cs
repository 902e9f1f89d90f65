using System.Linq;

namespace BelveTor.Networking
{
    /// <summary>
    /// A network adapter of this PC, by its IPv4 address and mask.
    /// </summary>
    public class NetworkInterface
    {
        public NetworkInterface(string name, IPv4Address address, IPv4Address subnetMask)
        {
            Name = name;
            Address = address;
            SubnetMask = subnetMask;
        }

        public string Name { get; private set; }

        public IPv4Address Address { get; private set; }

        public IPv4Address SubnetMask { get; private set; }

        /// <summary>
        /// The address reaching every host of the adapter's network.
        /// </summary>
        public IPv4Address BroadcastAddress
        {
            get
            {
                byte[] mask = SubnetMask.AddressBytes;
                return new IPv4Address(System.BitConverter.ToUInt32(Address.AddressBytes.Select((b, i) => (byte)(b | ~mask[i])).ToArray(), 0));
            }
        }

        public override bool Equals(object obj)
        {
            NetworkInterface other = obj as NetworkInterface;
            return other != null && other.Name == Name && other.Address == Address && other.SubnetMask == SubnetMask;
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }
    }
}
