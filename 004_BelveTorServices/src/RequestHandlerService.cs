/*
 * Sends a data value's read, write or execute request to the sensor over the command channel.
 * EnqueueRequest captures the value's pending text and hands the work to the base class's Post;
 * SendRequest runs later. SendRequest refuses the request when the service is stopped, or when it
 * is a push while writes are disallowed. Otherwise it performs one command exchange, completes the
 * value with the reply's error and result, and reports a failed reply as a service event. Commands
 * marked PreFrameLock hold the frames for the length of the exchange.
 */
using System.ComponentModel;
using BelveTor.Model;
using BelveTor.Model.Core;
using BelveTor.Model.Diagnostics;
using BelveTor.Model.Values;
using BelveTor.Networking.Commands;

namespace BelveTor.Services
{
    /// <summary>
    /// Sends the data values' requests to the sensor over the command channel, one at a time in
    /// the order they were made: READ name, SET name value, EXECUTE name arguments (values escaped
    /// as ValueText does), with the value's pending text as it was when the request was made.
    /// Each request advances SequenceNumber.
    /// </summary>
    public class RequestHandlerService : SensorServiceBase, IDataValueRequestHandler, INotifyPropertyChanged
    {
        private readonly SensorCommandPort _CommandPort;
        /// <summary>
        /// Starts true, so a request posted before StartService is completed with "Session
        /// stopped". It is volatile so that SendRequest sees a value set by StartService or
        /// StopService on another thread.
        /// </summary>
        private volatile bool _IsStopped = true;
        private uint _SequenceNumber;

        public event PropertyChangedEventHandler PropertyChanged;

        public RequestHandlerService(SensorCommandPort commandPort) : base("Request Handler")
        {
            _CommandPort = commandPort;
            // Writes start out allowed. Only Push requests check this flag; Pull and execute
            // requests ignore it.
            AllowWritesToServer = true;
        }

        /// <summary>
        /// While false, pushes of values are refused without reaching the sensor.
        /// </summary>
        public bool AllowWritesToServer { get; set; }

        public uint SequenceNumber
        {
            get { return _SequenceNumber; }
        }

        /// <summary>
        /// Holds the frames around commands sent with PreFrameLock.
        /// </summary>
        public IFrameLocker FrameLocker { get; set; }

        public void StartService()
        {
            _IsStopped = false;
            StartThreads();
        }

        public void StopService(bool isAborted)
        {
            _IsStopped = true;
        }

        public void EnqueueRequest(DataValue value, DataValueRequestType requestType)
        {
            // The pending text is read here rather than in SendRequest, so an edit made after
            // enqueueing doesn't change what is sent. Example: "5" is enqueued and then edited to
            // "7"; the SET still sends 5.
            string pendingText = value.PendingValueText;
            Post(() => SendRequest(value, requestType, pendingText));
        }

        private void SendRequest(DataValue value, DataValueRequestType requestType, string pendingText)
        {
            // Refusals complete the value with a message and return before the sequence number
            // advances, so they are never counted.
            if (_IsStopped)
            {
                value.CompleteRequest("Session stopped", null);
                return;
            }
            if (requestType == DataValueRequestType.Push && !AllowWritesToServer)
            {
                value.CompleteRequest("Writes to the sensor are not allowed", null);
                return;
            }

            CommandValue command = value as CommandValue;
            // The locker is copied once, so the object that locked the frames is the one unlocked
            // in finally, even if FrameLocker is replaced meanwhile.
            IFrameLocker frameLocker = FrameLocker;
            bool lockFrames = command != null && command.FrameLock == FrameLockType.PreFrameLock && frameLocker != null;
            if (lockFrames)
            {
                frameLocker.LockFrames();
            }
            try
            {
                CommandExchange exchange = CommandExchange.For(_CommandPort);
                CommandReply reply;
                switch (requestType)
                {
                    case DataValueRequestType.Pull:
                        reply = exchange.Request("READ", value.TextID);
                        // An OK reply without a payload completes the value with an empty string;
                        // a failed reply passes null as the result.
                        value.CompleteRequest(reply.Error, reply.IsOk ? ValueText.Unescape(reply.Payload ?? "") : null);
                        break;
                    case DataValueRequestType.Push:
                        reply = exchange.Request("SET", value.TextID + " " + ValueText.Escape(pendingText));
                        // On success the value completes with the text that was sent, not with
                        // text read back from the sensor.
                        value.CompleteRequest(reply.Error, reply.IsOk ? pendingText : null);
                        break;
                    default:
                        // Every other request type becomes EXECUTE. The pending text is appended
                        // after a space as it stands; when it is empty, only the name is sent.
                        reply = exchange.Request("EXECUTE", pendingText.Length == 0 ? value.TextID : value.TextID + " " + pendingText);
                        value.CompleteRequest(reply.Error, null);
                        break;
                }
                if (!reply.IsOk)
                {
                    FireServiceEvent(value.TextID + ": " + reply.Error, true);
                }
            }
            finally
            {
                if (lockFrames)
                {
                    frameLocker.UnlockFrames();
                }
            }
            // Reached only when the exchange returned without throwing, whatever the reply said;
            // PropertyChanged then announces the new count.
            _SequenceNumber++;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("SequenceNumber"));
            }
        }
    }
}
