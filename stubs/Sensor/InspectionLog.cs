// Stand-in for the sensor device: its inspection log. It keeps the inspections it captures, each
// as the frame its capture port sent, as its log settings say: only failed ones when the
// collection filter is Failed, only those of CollectSlotNumber's slot when that is not 0, and at
// most CaptureLimit of them, after which it stops (QueueMode Stop) or drops the oldest (Wrap).
// TotalCaptured counts them. Publish hands them to the inspection logs port, which sends them one
// by one until they are all sent or the publish is aborted; Flush empties the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace SensorStandIn
{
    public class InspectionLog
    {
        private const string SETTINGS = "Sensor.InspectionLogs.";
        private const ushort PASS = 2;

        private readonly SensorState _State;
        private readonly SessionDictionary _Dictionary;
        private readonly List<byte[]> _Frames = new List<byte[]>();
        private readonly AutoResetEvent _Published = new AutoResetEvent(false);
        private Queue<byte[]> _Publishing;
        private bool _Aborted;

        public InspectionLog(SensorState state, SessionDictionary dictionary)
        {
            _State = state;
            _Dictionary = dictionary;
        }

        /// <summary>Keeps a frame the capture port sent (frame number, slot, pass/fail status, ...) when the settings allow.</summary>
        public void Captured(byte[] frame)
        {
            string slot = BitConverter.ToUInt16(frame, sizeof(uint)).ToString(CultureInfo.InvariantCulture);
            bool passed = BitConverter.ToUInt16(frame, sizeof(uint) + sizeof(ushort)) == PASS;
            lock (_Frames)
            {
                if ((passed && Setting("CollectionFilter") == "Failed") || (Value("CollectSlotNumber") != "0" && Value("CollectSlotNumber") != slot))
                    return;
                int limit = int.Parse(Setting("CaptureLimit"), CultureInfo.InvariantCulture);
                if (_Frames.Count >= limit && Setting("QueueMode") != "Wrap")
                    return;
                if (_Frames.Count >= limit)
                    _Frames.RemoveRange(0, _Frames.Count - limit + 1);
                _Frames.Add(frame);
                _State.Set(SETTINGS + "TotalCaptured", _Frames.Count.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Starts sending the inspections kept so far on the inspection logs port.</summary>
        public void Publish()
        {
            lock (_Frames)
            {
                _Publishing = new Queue<byte[]>(_Frames);
                _Aborted = false;
            }
            _Published.Set();
        }

        /// <summary>Stops a publish that is under way; the port ends it with an aborted packet.</summary>
        public void AbortPublish()
        {
            lock (_Frames)
                _Aborted = _Publishing != null;
        }

        public void Flush()
        {
            lock (_Frames)
            {
                _Frames.Clear();
                _State.Set(SETTINGS + "TotalCaptured", "0");
            }
        }

        /// <summary>For the inspection logs port: waits for a publish; false when the port stops first.</summary>
        public bool WaitForPublish(CancellationToken stopping)
        {
            return WaitHandle.WaitAny(new[] { _Published, stopping.WaitHandle }) == 0;
        }

        /// <summary>For the inspection logs port: the next frame to send; null after the last, or once aborted.</summary>
        public byte[] NextPublished(out bool aborted)
        {
            lock (_Frames)
            {
                aborted = _Aborted;
                if (_Publishing == null || _Aborted || _Publishing.Count == 0)
                {
                    _Publishing = null;
                    _Aborted = false;
                    return null;
                }
                return _Publishing.Dequeue();
            }
        }

        private string Value(string name)
        {
            string value;
            return _State.TryGet(SETTINGS + name, out value) ? value : "";
        }

        private string Setting(string name)
        {
            return _Dictionary.EntryText(SETTINGS + name, Value(name));
        }
    }
}
