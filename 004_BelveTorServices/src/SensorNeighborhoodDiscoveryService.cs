/*
 * Finds sensors over UDP for as long as this object lives. The constructor binds a
 * broadcast-enabled client to a port the system picks, starts a background receive thread, and
 * starts a timer that sends DISCOVER at once and then every two seconds. Outgoing datagrams are a
 * kind line followed by key=value lines, sent to the discovery port. Replies are parsed on the
 * receive thread: a SENSOR reply creates or updates a descriptor in DiscoveredSensors, and a
 * LOGIN_REPLY raises LoginResponseReceived. LOGIN and SET go only to one sensor's current IP
 * address. Dispose stops the timer and closes the client, which ends the receive loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelveTor.Common.Collections;
using BelveTor.Model;
using BelveTor.Networking;

namespace BelveTor.Services
{
    /// <summary>
    /// Finds the sensors on the networks of this PC and talks to them outside a session, over UDP
    /// on the sensor discovery port. Each datagram is UTF-8 "name=value" lines after a first line
    /// naming it: DISCOVER asks every sensor to answer with SENSOR (Name, MAC, IP, Subnet, Gateway,
    /// Series, MaxNameLength, Security); LOGIN (MAC, User, Password, RequestId) is answered with
    /// LOGIN_REPLY (MAC, Response, Token); SET (MAC, Name, IP, Subnet, Gateway, RequestId, Token)
    /// changes the sensor's properties, which its next SENSOR reply shows.
    /// </summary>
    public class SensorNeighborhoodDiscoveryService : IDisposable
    {
        /// <summary>
        /// Period of the timer; the first DISCOVER goes out immediately.
        /// </summary>
        private static readonly TimeSpan DiscoveryInterval = TimeSpan.FromSeconds(2);

        private readonly BulkObservableCollection<SensorDescriptor> _DiscoveredSensors = new BulkObservableCollection<SensorDescriptor>();
        private readonly UdpClient _Client;
        private readonly Timer _DiscoveryTimer;
        private readonly Thread _ReceiveThread;

        public SensorNeighborhoodDiscoveryService()
        {
            // Port 0 lets the system pick a free local port. Replies are read from this same
            // client, so they must come back to that port.
            _Client = new UdpClient(0);
            _Client.EnableBroadcast = true;
            _ReceiveThread = new Thread(Receive) { IsBackground = true, Name = "Sensor Discovery" };
            _ReceiveThread.Start();
            // The timer is created last, so the receive thread is already listening when the first
            // DISCOVER leaves. Its callback runs on thread-pool threads, so a slow send can
            // overlap the next tick.
            _DiscoveryTimer = new Timer(state => ForceRefresh(), null, TimeSpan.Zero, DiscoveryInterval);
        }

        /// <summary>
        /// The answer of a sensor to a login.
        /// </summary>
        public class DiscoveryLoginServiceEventArgs : EventArgs
        {
            public DiscoveryLoginServiceEventArgs(MACAddress macAddress, byte loginResponse, uint loginToken)
            {
                MacAddress = macAddress;
                LoginResponse = loginResponse;
                LoginToken = loginToken;
            }

            public MACAddress MacAddress { get; private set; }

            public byte LoginResponse { get; private set; }

            public uint LoginToken { get; private set; }
        }

        /// <summary>
        /// Raised on the receive thread. The argument is a DiscoveryLoginServiceEventArgs, so
        /// handlers cast e to read the MAC, response and token.
        /// </summary>
        public event EventHandler LoginResponseReceived;

        /// <summary>
        /// The sensors that have answered, one per MAC address; changed under its own lock.
        /// </summary>
        public IBulkObservableCollection<SensorDescriptor> DiscoveredSensors
        {
            // OnSensorReply changes this collection while holding a lock on the collection object
            // itself; readers on other threads take the same lock to see a consistent list.
            get { return _DiscoveredSensors; }
        }

        /// <summary>
        /// Asks the sensors to answer now: on each chosen network of this PC (to its broadcast
        /// address) and on this PC itself.
        /// </summary>
        public void ForceRefresh()
        {
            foreach (IPAddress address in BroadcastAddresses())
            {
                // DISCOVER carries no fields, so its datagram is only the kind line.
                Send(address, "DISCOVER", new Dictionary<string, string>());
            }
        }

        public void UserLoginViaUDP(SensorDescriptor descriptor, string username, string password, uint requestId)
        {
            // A descriptor without a MAC sends an empty MAC field. The request ID is written in
            // invariant-culture digits.
            Send(descriptor, "LOGIN", new Dictionary<string, string>
            {
                { "MAC", descriptor.MACAddress == null ? "" : descriptor.MACAddress.Text },
                { "User", username },
                { "Password", password },
                { "RequestId", requestId.ToString(CultureInfo.InvariantCulture) },
            });
        }

        public void ChangeSensorPropertiesViaUDP(SensorDescriptor descriptor, string name, IPv4Address ipAddress, IPv4Address subnetMask,
            IPv4Address gateway, uint requestId, uint token)
        {
            // Addresses go as their text form. The token and request ID are passed through as
            // given, in invariant-culture digits.
            Send(descriptor, "SET", new Dictionary<string, string>
            {
                { "MAC", descriptor.MACAddress == null ? "" : descriptor.MACAddress.Text },
                { "Name", name },
                { "IP", ipAddress.Text },
                { "Subnet", subnetMask.Text },
                { "Gateway", gateway.Text },
                { "RequestId", requestId.ToString(CultureInfo.InvariantCulture) },
                { "Token", token.ToString(CultureInfo.InvariantCulture) },
            });
        }

        private void Send(SensorDescriptor descriptor, string kind, Dictionary<string, string> fields)
        {
            // When a sensor has no IP address, nothing is sent and no error is reported.
            if (descriptor.IPAddress != null)
            {
                Send(new IPAddress(descriptor.IPAddress.AddressBytes), kind, fields);
            }
        }

        private void Send(IPAddress address, string kind, Dictionary<string, string> fields)
        {
            // Example: DISCOVER becomes "DISCOVER\n". A SET adds one line per field, such as
            // "Name=Cam1\n", in the dictionary's enumeration order.
            byte[] datagram = Encoding.UTF8.GetBytes(kind + "\n" + string.Concat(fields.Select(f => f.Key + "=" + f.Value + "\n")));
            try
            {
                _Client.Send(datagram, datagram.Length, new IPEndPoint(address, ServicePortAssignments.SensorDiscoveryDefaultPortNum));
            }
            catch (SocketException)
            {
                // A network that cannot be reached now is tried again at the next refresh.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The adapters the search goes out on; all of them while none have been chosen.
        /// </summary>
        public IEnumerable<NetworkInterface> SelectedNetworkInterfaces
        {
            get { return _SelectedNetworkInterfaces; }
            // The selection is copied, so later changes to the caller's sequence don't alter the
            // search. Null returns to searching every adapter; an empty list selects none, which
            // leaves only loopback.
            set { _SelectedNetworkInterfaces = value == null ? null : value.ToList(); }
        }

        private List<NetworkInterface> _SelectedNetworkInterfaces;

        private List<IPAddress> BroadcastAddresses()
        {
            // Loopback is always the first target, so something listening on this PC itself is
            // reached even with no adapters; after it comes one broadcast per adapter entry.
            List<IPAddress> addresses = new List<IPAddress> { IPAddress.Loopback };
            // Without a selection, the adapters are read afresh at each refresh, so newly
            // connected networks join the search.
            foreach (NetworkInterface adapter in _SelectedNetworkInterfaces ?? NetworkNeighborhoodDiscoveryService.ReadNetworkInterfaces())
            {
                addresses.Add(new IPAddress(adapter.BroadcastAddress.AddressBytes));
            }
            return addresses;
        }

        private void Receive()
        {
            // Loops until the client is disposed. A socket error on one receive is skipped and the
            // loop continues.
            while (true)
            {
                byte[] datagram;
                try
                {
                    // The sender's endpoint is not used; a sensor is identified only by the MAC
                    // field in its reply.
                    IPEndPoint from = null;
                    datagram = _Client.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                string[] lines = Encoding.UTF8.GetString(datagram).Split('\n');
                // Lines without '=' are dropped, and each key ends at the first '='. Example:
                // "Name=a=b" gives the key Name and the value "a=b".
                Dictionary<string, string> fields = lines.Skip(1).Where(l => l.Contains('='))
                    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
                // Only the data in the datagram is checked: a missing field, an unreadable number
                // or address, or an out-of-range number drops this datagram alone, and receiving
                // continues.
                try
                {
                    // A datagram with any other first line is ignored.
                    if (lines[0] == "SENSOR")
                        OnSensorReply(fields, datagram);
                    else if (lines[0] == "LOGIN_REPLY")
                        OnLoginReply(fields);
                }
                catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is OverflowException)
                {
                    // A malformed reply is dropped.
                }
            }
        }

        private void OnSensorReply(Dictionary<string, string> fields, byte[] datagram)
        {
            // A MAC that FromString cannot read gives null, and the reply is dropped without
            // touching the list.
            MACAddress mac = MACAddress.FromString(fields["MAC"]);
            if (mac == null)
                return;
            // Lookup, update and add happen under one lock, so each MAC has a single entry and
            // readers holding the lock never see a half-updated descriptor.
            lock (_DiscoveredSensors)
            {
                SensorDescriptor sensor = _DiscoveredSensors.FirstOrDefault(s => mac.Equals(s.MACAddress));
                bool isNew = sensor == null;
                if (isNew)
                {
                    sensor = new SensorDescriptor { MACAddress = mac, ConnectionState = ConnectionStateType.Available };
                }
                // Fields are written one by one into the existing descriptor. A bad later field,
                // such as Gateway, leaves Name and IP already updated, and a new sensor is not
                // added.
                sensor.Name = fields["Name"];
                sensor.IPAddress = Address(fields["IP"]);
                sensor.SubNetMask = Address(fields["Subnet"]);
                sensor.GatewayAddress = Address(fields["Gateway"]);
                sensor.SeriesID = fields["Series"];
                sensor.MaxSensorNameLength = uint.Parse(fields["MaxNameLength"], CultureInfo.InvariantCulture);
                // Only the exact text "1" turns security on.
                sensor.SecurityEnabled = fields["Security"] == "1";
                // A reply shows that the sensor answers at its address, so these two states go
                // back to Available. Other states are left alone.
                if (sensor.ConnectionState == ConnectionStateType.UnknownIPAddress || sensor.ConnectionState == ConnectionStateType.ChangingProperties)
                {
                    sensor.ConnectionState = ConnectionStateType.Available;
                }
                sensor.LastReplyPacket = datagram;
                if (isNew)
                {
                    // A new sensor is added last, after every field has parsed, so observers see
                    // it complete.
                    _DiscoveredSensors.Add(sensor);
                }
            }
        }

        private void OnLoginReply(Dictionary<string, string> fields)
        {
            var handler = LoginResponseReceived;
            if (handler != null)
            {
                // Unlike a SENSOR reply, an unreadable MAC reaches handlers as null. Response must
                // fit a byte: "300" throws OverflowException, and Receive drops the reply.
                handler(this, new DiscoveryLoginServiceEventArgs(MACAddress.FromString(fields["MAC"]),
                    byte.Parse(fields["Response"], CultureInfo.InvariantCulture), uint.Parse(fields["Token"], CultureInfo.InvariantCulture)));
            }
        }

        private static IPv4Address Address(string text)
        {
            IPv4Address address;
            // An unparsable address becomes a FormatException, so Receive drops the reply like any
            // other malformed one.
            if (!IPv4Address.TryParse(text, out address))
                throw new FormatException(text);
            return address;
        }

        public void Dispose()
        {
            // The timer stops first, so no new DISCOVER starts on a closed client. After Close,
            // the receive loop returns once a receive reports ObjectDisposedException.
            _DiscoveryTimer.Dispose();
            _Client.Close();
        }
    }
}
