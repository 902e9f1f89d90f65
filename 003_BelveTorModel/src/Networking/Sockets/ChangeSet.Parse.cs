using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelveTor.Networking.Sockets
{
    public enum ChangeSetType
    {
        DEVICE_SETTINGS,
        INSPECTION_DEFINITION,
        INSPECTION_INPUTS,
    }

    /// <summary>
    /// The synchronization header at the start of a change set's payload: the change set's
    /// running index.
    /// </summary>
    public class SynchHeader
    {
        public const int SIZE_BYTES = sizeof(uint);

        public uint ChangeSetIndex { get; set; }
    }

    /// <summary>
    /// A change set's payload: the synchronization header, then one UTF-8 "name=value" line per
    /// changed value.
    /// </summary>
    public partial class ChangeSet
    {
        private readonly SynchHeader _SynchHeader = new SynchHeader();
        private readonly List<KeyValuePair<string, string>> _ChangedValues = new List<KeyValuePair<string, string>>();

        public SynchHeader SynchHeader
        {
            get { return _SynchHeader; }
        }

        /// <summary>
        /// The changed values as names and their values' text.
        /// </summary>
        public IList<KeyValuePair<string, string>> ChangedValues
        {
            get { return _ChangedValues; }
        }

        /// <summary>
        /// What the change set changes: the loaded inspection's inputs, the rest of the inspection,
        /// or else the device settings.
        /// </summary>
        public ChangeSetType ChangeSetType
        {
            get
            {
                if (_ChangedValues.Count > 0 && _ChangedValues.All(v => v.Key.StartsWith("Sensor.Inspection.Inputs.", StringComparison.Ordinal)))
                    return ChangeSetType.INSPECTION_INPUTS;
                if (_ChangedValues.Any(v => v.Key.StartsWith("Sensor.Inspection.", StringComparison.Ordinal)))
                    return ChangeSetType.INSPECTION_DEFINITION;
                return ChangeSetType.DEVICE_SETTINGS;
            }
        }

        /// <summary>
        /// Reads the synchronization header and the changed values from the received payload.
        /// </summary>
        public void Parse()
        {
            if (ReceivedBytes < SynchHeader.SIZE_BYTES)
            {
                throw new InvalidDataException("Change set shorter than its synchronization header");
            }
            _SynchHeader.ChangeSetIndex = BitConverter.ToUInt32(RXBuffer, 0);
            _ChangedValues.Clear();
            string lines = Encoding.UTF8.GetString(RXBuffer, SynchHeader.SIZE_BYTES, (int)ReceivedBytes - SynchHeader.SIZE_BYTES);
            foreach (string line in lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    _ChangedValues.Add(new KeyValuePair<string, string>(line.Substring(0, split), line.Substring(split + 1)));
                }
            }
        }
    }
}
