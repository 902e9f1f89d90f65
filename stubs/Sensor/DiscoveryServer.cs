// Stand-in for the sensor device: its answer to the sensor discovery of the neighborhood, over UDP
// on 127.0.0.1. DISCOVER is answered with SENSOR and the sensor's name, addresses, series, longest
// name and whether a login is needed; LOGIN with LOGIN_REPLY (0 allowed, 2 unknown user,
// 3 incorrect password, and a token); SET (with the token of an allowed login, when users are
// set) changes the sensor's name and addresses. Datagrams are UTF-8 lines: the kind, then
// name=value lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SensorStandIn
{
    public class DiscoveryServer
    {
        private const string Ethernet = "Sensor.Communications.Ethernet.";

        private readonly UdpClient _Socket;
        private readonly SensorState _State;
        private readonly IDictionary<string, string> _Users;
        private readonly HashSet<uint> _Tokens = new HashSet<uint>();
        private uint _NextToken = 1;

        public DiscoveryServer(int port, SensorState state, IDictionary<string, string> users)
        {
            _Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _State = state;
            _Users = users;
        }

        public int Port { get { return ((IPEndPoint)_Socket.Client.LocalEndPoint).Port; } }

        public void Start()
        {
            new Thread(Serve) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public void Stop()
        {
            _Socket.Close();
        }

        private void Serve()
        {
            while (true)
            {
                IPEndPoint client = null;
                byte[] request;
                try
                {
                    request = _Socket.Receive(ref client);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                string[] lines = Encoding.UTF8.GetString(request).Split('\n');
                Dictionary<string, string> fields = lines.Skip(1).Where(l => l.Contains('='))
                    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
                string reply = null;
                if (lines[0] == "DISCOVER")
                    reply = Announcement();
                else if (lines[0] == "LOGIN" && IsMe(fields))
                    reply = Login(fields);
                else if (lines[0] == "SET" && IsMe(fields))
                    reply = Set(fields);
                if (reply != null)
                {
                    byte[] datagram = Encoding.UTF8.GetBytes(reply);
                    _Socket.Send(datagram, datagram.Length, client);
                }
            }
        }

        private string Value(string name)
        {
            string value;
            return _State.TryGet(name, out value) ? value : "";
        }

        private bool IsMe(Dictionary<string, string> fields)
        {
            string mac;
            return fields.TryGetValue("MAC", out mac) && string.Equals(mac.Replace(':', '-'), Value(Ethernet + "MACAddress").Replace(':', '-'), StringComparison.OrdinalIgnoreCase);
        }

        private string Announcement()
        {
            return "SENSOR\nName=" + Value("Sensor.Info.Name") + "\nMAC=" + Value(Ethernet + "MACAddress") + "\nIP=" + Value(Ethernet + "IPAddress") +
                "\nSubnet=" + Value(Ethernet + "SubnetMask") + "\nGateway=" + Value(Ethernet + "Gateway") + "\nSeries=" + Value("Sensor.Info.SeriesID") +
                "\nMaxNameLength=32\nSecurity=" + (_Users.Count > 0 ? "1" : "0") + "\n";
        }

        private string Login(Dictionary<string, string> fields)
        {
            string password;
            int response = !_Users.TryGetValue(fields["User"], out password) ? 2 : password != fields["Password"] ? 3 : 0;
            uint token = 0;
            if (response == 0)
            {
                token = _NextToken++;
                _Tokens.Add(token);
            }
            return "LOGIN_REPLY\nMAC=" + Value(Ethernet + "MACAddress") + "\nResponse=" + response + "\nToken=" + token.ToString(CultureInfo.InvariantCulture) + "\n";
        }

        private string Set(Dictionary<string, string> fields)
        {
            if (_Users.Count > 0 && !_Tokens.Remove(uint.Parse(fields["Token"], CultureInfo.InvariantCulture)))
                return null;
            _State.Set("Sensor.Info.Name", fields["Name"]);
            _State.Set(Ethernet + "IPAddress", fields["IP"]);
            _State.Set(Ethernet + "SubnetMask", fields["Subnet"]);
            _State.Set(Ethernet + "Gateway", fields["Gateway"]);
            return Announcement();
        }
    }
}
