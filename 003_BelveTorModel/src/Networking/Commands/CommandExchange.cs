using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BelveTor.Model;

namespace BelveTor.Networking.Commands
{
    /// <summary>
    /// The sensor's answer to one command: OK with its payload (null when it sent none), or the
    /// error text it refused the command with.
    /// </summary>
    public class CommandReply
    {
        public CommandReply(string payload, string error)
        {
            Payload = payload;
            Error = error;
        }

        public bool IsOk
        {
            get { return Error == null; }
        }

        public string Payload { get; private set; }

        public string Error { get; private set; }
    }

    /// <summary>
    /// Runs whole request/reply exchanges on a command port. The port takes one request at a
    /// time, so every service sharing a port goes through that port's single exchange, which
    /// holds each caller until its reply (or the port's close) has arrived.
    /// </summary>
    public class CommandExchange
    {
        private static readonly ConditionalWeakTable<SensorCommandPort, CommandExchange> _Exchanges =
            new ConditionalWeakTable<SensorCommandPort, CommandExchange>();

        private readonly SensorCommandPort _Port;
        private readonly object _RequestLock = new object();
        private readonly ManualResetEvent _Answered = new ManualResetEvent(false);
        private CommandReply _Reply;

        private CommandExchange(SensorCommandPort port)
        {
            _Port = port;
            _Port.ProtocolEvent += OnProtocolEvent;
            _Port.PortStateEvent += OnPortStateEvent;
        }

        public static CommandExchange For(SensorCommandPort port)
        {
            return _Exchanges.GetValue(port, p => new CommandExchange(p));
        }

        /// <summary>
        /// Sends "operation command" and waits for the reply.
        /// </summary>
        public CommandReply Request(string operation, string command)
        {
            lock (_RequestLock)
            {
                _Reply = null;
                _Answered.Reset();
                if (!_Port.BeginCommandRequest(operation, command))
                {
                    return new CommandReply(null, "Command channel not connected");
                }
                _Answered.WaitOne();
                return _Reply;
            }
        }

        private void OnProtocolEvent(object sender, CommandProtocolEventArgs e)
        {
            string payload = null;
            if (e.ResponsePayloadReader != null)
            {
                payload = Encoding.UTF8.GetString(e.ResponsePayloadReader.ReadBytes(e.ResponsePayloadLength));
            }
            if (e.EventType == CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED)
            {
                Answer(new CommandReply(payload, null));
            }
            else
            {
                Answer(new CommandReply(null, payload ?? "Command failed"));
            }
        }

        private void OnPortStateEvent(object sender, PortStateEventArgs e)
        {
            if (e.EventType != PortEventType.CONNECTED && e.EventType != PortEventType.CONNECTING)
            {
                Answer(new CommandReply(null, "Command channel closed: " + e.EventType));
            }
        }

        private void Answer(CommandReply reply)
        {
            if (_Reply == null)
            {
                _Reply = reply;
            }
            _Answered.Set();
        }
    }
}
