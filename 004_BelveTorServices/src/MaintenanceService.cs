using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelveTor.Model;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.Values;
using BelveTor.Networking.Commands;

namespace BelveTor.Services
{
    /// <summary>
    /// Transfers files to and from the sensor on its maintenance channel: inspections, the
    /// list of filled slots, and images to inspect.
    /// </summary>
    public class MaintenanceService : PortServiceBase<SensorCommandPort>
    {
        public event EventHandler ImageSnapSentCompleted;

        public MaintenanceService()
            : base("Maintenance", new SensorCommandPort("Maintenance", Scope.MaintenanceChannel), () => ServicePortAssignments.MaintenanceChannel)
        {
        }

        /// <summary>
        /// Writes the inspection into the slot. The sensor's refusal names the outcome; a refusal
        /// it doesn't name counts as a corrupted file.
        /// </summary>
        public MaintenanceOperationEventType UploadInspectionToSensor(ushort inspectionNumber, byte[] buffer)
        {
            CommandReply reply = Request("WRITE", "INSPECTION " + inspectionNumber + " " + ValueText.ToHex(buffer));
            if (reply.IsOk)
            {
                return MaintenanceOperationEventType.UploadProfileComplete;
            }
            MaintenanceOperationEventType outcome;
            return Enum.TryParse(reply.Error.Trim(), out outcome) ? outcome : MaintenanceOperationEventType.UploadFileCorrupted;
        }

        /// <summary>
        /// The inspection file of the slot, or null when the sensor has none there.
        /// </summary>
        public byte[] DownloadInspectionFromSensor(ushort inspectionNumber)
        {
            CommandReply reply = Request("READ", "INSPECTION " + inspectionNumber);
            return reply.IsOk ? ValueText.FromHex(reply.Payload ?? "") : null;
        }

        /// <summary>
        /// The numbers of the slots holding an inspection, or null when the sensor didn't answer.
        /// </summary>
        public List<uint> DownloadInspectionSlotListFromSensor()
        {
            CommandReply reply = Request("READ", "SLOTS");
            if (!reply.IsOk)
            {
                return null;
            }
            return (reply.Payload ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(slot => uint.Parse(slot, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Sends an exported image (its export header and pixels) for the sensor to inspect.
        /// </summary>
        public void SendRawImageToSensor(byte[] buffer, uint offset, uint sizeBytes)
        {
            Request("WRITE", "IMAGE " + ValueText.ToHex(buffer.Skip((int)offset).Take((int)sizeBytes)));
        }

        /// <summary>
        /// Sends a bitmap file for the sensor to inspect.
        /// </summary>
        public void SendBmpToSensor(string bmpFileName)
        {
            Request("WRITE", "BMP " + ValueText.ToHex(File.ReadAllBytes(bmpFileName)));
        }

        public void FireEvent_ImageSnapSentCompleted()
        {
            EventHandler handler = ImageSnapSentCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private CommandReply Request(string operation, string command)
        {
            CommandReply reply = CommandExchange.For(_Port).Request(operation, command);
            if (!reply.IsOk)
            {
                FireServiceEvent(operation + " " + command.Split(' ')[0] + ": " + reply.Error, true);
            }
            return reply;
        }
    }
}
