using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// Serves the software scope on 127.0.0.1: each client that connects gets the state of every
    /// scope channel and the counts of the recorded reasons, as text, and is then closed.
    /// </summary>
    public static class ScopeServer
    {
        public static readonly int SCOPE_SERVER_PORT_NUMBER = 32150;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ScopeServer));
        private static TcpListener _Listener;

        public static void StartServer()
        {
            if (_Listener != null)
            {
                return;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, SCOPE_SERVER_PORT_NUMBER);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                // Another program holds the port: the application runs without the scope.
                Log.Warn("Scope server not started", e);
                return;
            }
            _Listener = listener;
            new Thread(Serve) { IsBackground = true, Name = "Scope Server" }.Start();
        }

        private static void Serve()
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = _Listener.AcceptTcpClient())
                    using (StreamWriter writer = new StreamWriter(client.GetStream()))
                    {
                        ScopeChannels.WriteAll(writer);
                    }
                }
                catch (IOException)
                {
                    // The client left before it had read everything.
                }
            }
        }
    }
}
