/*
 * Loads the layout dictionary on the base worker thread. StartService queues LoadLayout, which
 * sends READ LAYOUT and, unless StopService has set the stopped flag meanwhile, stores the payload
 * and reports the outcome as both a ServiceEvent and a DictionaryEvent. StopService clears
 * LayoutSource.
 */
using System;
using BelveTor.Model.Core;
using BelveTor.Networking.Commands;

namespace BelveTor.Model.DeviceDictionary
{
    /// <summary>
    /// Reads the sensor's layout dictionary (how its values are laid out on pages) over the
    /// command port.
    /// </summary>
    public class LayoutDictionaryService : SensorServiceBase
    {
        private readonly SensorCommandPort _CommandPort;
        /// <summary>
        /// Starts true; volatile because the worker thread reads it while callers set it.
        /// </summary>
        private volatile bool _IsStopped = true;

        public event EventHandler<DictionaryEventArgs> DictionaryEvent;

        public LayoutDictionaryService(SensorCommandPort commandPort) : base("Layout Dictionary")
        {
            _CommandPort = commandPort;
        }

        /// <summary>
        /// The layout dictionary as the sensor sent it; null until loaded.
        /// </summary>
        public string LayoutSource { get; private set; }

        public void StartService()
        {
            _IsStopped = false;
            StartThreads();
            Post(LoadLayout);
        }

        public void StopService(bool isAborted)
        {
            _IsStopped = true;
            LayoutSource = null;
        }

        private void LoadLayout()
        {
            CommandReply reply = CommandExchange.For(_CommandPort).Request("READ", "LAYOUT");
            // If a stop came during the request, the reply is dropped silently.
            if (_IsStopped)
            {
                return;
            }
            if (reply.IsOk)
            {
                // Only an accepted reply replaces LayoutSource, and a null payload becomes empty
                // text, so a non-null value means loaded.
                LayoutSource = reply.Payload ?? "";
            }
            string info = reply.IsOk ? "Layout dictionary loaded" : "Layout dictionary not read: " + reply.Error;
            FireServiceEvent(info, !reply.IsOk);
            EventHandler<DictionaryEventArgs> handler = DictionaryEvent;
            if (handler != null)
            {
                handler(this, new DictionaryEventArgs(reply.IsOk, info));
            }
        }
    }
}
