// Stand-in for the sensor device: what its TCP ports have in common. Each listens on 127.0.0.1,
// serves every client on a thread of its own, and frames its packets with the 64-byte export
// header (header size, payload type, payload size, then reserved zeros).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SensorStandIn
{
    public abstract class PortServer
    {
        public const int EXPORT_HEADER_SIZE = 64;

        private readonly TcpListener _Listener;
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private readonly CancellationTokenSource _Stopping = new CancellationTokenSource();

        protected PortServer(int port)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port it listens on (the one it was given, or the one picked for port 0).</summary>
        public int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        protected CancellationToken Stopping { get { return _Stopping.Token; } }

        /// <summary>When set, each client that connects is logged in it.</summary>
        public SystemDebugLog DebugLog { get; set; }

        public void Start()
        {
            _Listener.Start();
            new Thread(AcceptClients) { IsBackground = true, Name = GetType().Name }.Start();
        }

        /// <summary>Stops listening and closes every connection, as a sensor that goes down.</summary>
        public void Stop()
        {
            _Stopping.Cancel();
            _Listener.Stop();
            CloseClients();
        }

        /// <summary>Closes every open connection, as a sensor does when the port's service is turned off.</summary>
        public void CloseClients()
        {
            lock (_Clients)
            {
                foreach (TcpClient client in _Clients)
                    client.Close();
                _Clients.Clear();
            }
        }

        /// <summary>Talks to one client until it leaves or the server stops.</summary>
        protected abstract void Serve(NetworkStream stream);

        private void AcceptClients()
        {
            while (!_Stopping.IsCancellationRequested)
            {
                TcpClient client;
                try { client = _Listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }

                lock (_Clients)
                    _Clients.Add(client);
                new Thread(() => ServeClient(client)) { IsBackground = true, Name = GetType().Name + " client" }.Start();
            }
        }

        private void ServeClient(TcpClient client)
        {
            try
            {
                if (DebugLog != null)
                    DebugLog.Log(SystemDebugLog.CONNECTION, GetType().Name + " " + Port + " from " + client.Client.RemoteEndPoint);
                Serve(client.GetStream());
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            finally
            {
                lock (_Clients)
                    _Clients.Remove(client);
                client.Close();
            }
        }

        protected static void WritePacket(Stream stream, uint payloadType, byte[] payload)
        {
            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(packet);
            writer.Write((uint)EXPORT_HEADER_SIZE);
            writer.Write(payloadType);
            writer.Write((uint)payload.Length);
            writer.Write(new byte[EXPORT_HEADER_SIZE - 12]);
            writer.Write(payload);
            writer.Flush();
            stream.Write(packet.ToArray(), 0, (int)packet.Length);
        }

        /// <summary>
        /// Sends the first packet, then one more for each change of the sensor's state, until the
        /// server stops or the client is gone.
        /// </summary>
        protected void StreamUpdates(Stream stream, SensorState state, uint payloadType, byte[] first,
                                     Func<uint, string, string, byte[]> onChange)
        {
            BlockingCollection<byte[]> updates = new BlockingCollection<byte[]>();
            Action<uint, string, string> changed = (index, name, value) => updates.Add(onChange(index, name, value));
            state.Changed += changed;
            try
            {
                WritePacket(stream, payloadType, first);
                foreach (byte[] payload in updates.GetConsumingEnumerable(Stopping))
                    WritePacket(stream, payloadType, payload);
            }
            catch (OperationCanceledException) { }
            finally
            {
                state.Changed -= changed;
            }
        }
    }
}
