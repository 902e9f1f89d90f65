/*
 * Loads the sensor's device dictionary on the base class's worker thread. StartService clears the
 * stopped flag, starts the worker and queues LoadDictionary, which sends READ DICTIONARY, parses
 * the reply and checks the firmware protocol version. When the version is accepted, the values,
 * inspection and dictionary are published through the properties. An accepted, refused or unread
 * dictionary is reported as both a ServiceEvent and a DictionaryEvent, raised on the worker
 * thread. StopService sets the flag and clears the published results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Core;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Networking.Commands;

namespace BelveTor.Model.DeviceDictionary
{
    /// <summary>
    /// Reads the device dictionary (every named value of the sensor, with its current value)
    /// over the command port, and refuses a sensor whose firmware protocol version lies outside
    /// the range this client supports.
    /// </summary>
    public class DeviceDictionaryService : SensorServiceBase
    {
        public const string FIRMWARE_PROTOCOL_VERSION = "Sensor.Info.FirmwareProtocolVersion";

        private readonly SensorCommandPort _CommandPort;
        private readonly uint _FirmwareProtocolMinimum;
        private readonly uint _FirmwareProtocolMaximum;
        private readonly string _ReleaseType;
        /// <summary>
        /// Starts true, so a reply is only used after StartService; volatile because the worker
        /// thread reads it while callers set it.
        /// </summary>
        private volatile bool _IsStopped = true;

        public event EventHandler<DictionaryEventArgs> DictionaryEvent;

        public DeviceDictionaryService(SensorCommandPort commandPort, uint firmwareProtocolMinimum,
            uint firmwareProtocolMaximum, string releaseType) : base("Device Dictionary")
        {
            _CommandPort = commandPort;
            _FirmwareProtocolMinimum = firmwareProtocolMinimum;
            _FirmwareProtocolMaximum = firmwareProtocolMaximum;
            _ReleaseType = releaseType;
        }

        public List<DataValue> Values { get; private set; }

        public Inspection Inspection { get; private set; }

        public BelveTor.Model.Dictionary.DeviceDictionary Dictionary { get; private set; }

        /// <summary>
        /// Starts reading the dictionary; DictionaryEvent tells when it is loaded or has failed.
        /// </summary>
        public void StartService()
        {
            _IsStopped = false;
            StartThreads();
            Post(LoadDictionary);
        }

        public void StopService(bool isAborted)
        {
            _IsStopped = true;
            Values = null;
            Inspection = null;
            Dictionary = null;
        }

        private void LoadDictionary()
        {
            CommandReply reply = CommandExchange.For(_CommandPort).Request("READ", "DICTIONARY");
            // If a stop arrived while the request was pending, the reply is dropped and no event
            // is raised.
            if (_IsStopped)
            {
                return;
            }
            if (!reply.IsOk)
            {
                FireDictionaryEvent(false, "Device dictionary not read: " + reply.Error);
                return;
            }

            // A null payload is parsed as empty text. A parse error throws out to the worker loop,
            // which reports it only as a failed ServiceEvent, with no DictionaryEvent.
            DeviceDictionaryParser dictionary = DeviceDictionaryParser.Parse(reply.Payload ?? "");
            Uint32Value protocolVersion = dictionary.Values.OfType<Uint32Value>().FirstOrDefault(v => v.TextID == FIRMWARE_PROTOCOL_VERSION);
            // A sensor that does not report the version is accepted. Both bounds are inclusive:
            // with a range of 3 to 5, version 5 passes and 6 is refused.
            if (protocolVersion != null &&
                (protocolVersion.ActualValue < _FirmwareProtocolMinimum || protocolVersion.ActualValue > _FirmwareProtocolMaximum))
            {
                FireDictionaryEvent(false, string.Format("Sensor firmware protocol {0} is not supported by this {1} release ({2} to {3})",
                    protocolVersion.ActualValue, _ReleaseType, _FirmwareProtocolMinimum, _FirmwareProtocolMaximum));
                return;
            }
            // Results are stored only after the version check, so a refused sensor leaves the
            // properties as they were.
            Values = dictionary.Values;
            Inspection = dictionary.Inspection;
            Dictionary = dictionary.Dictionary;
            FireDictionaryEvent(true, "Device dictionary loaded");
        }

        private void FireDictionaryEvent(bool isLoaded, string info)
        {
            // isLoaded is inverted to become the ServiceEvent's failure flag.
            FireServiceEvent(info, !isLoaded);
            EventHandler<DictionaryEventArgs> handler = DictionaryEvent;
            if (handler != null)
            {
                handler(this, new DictionaryEventArgs(isLoaded, info));
            }
        }
    }
}
