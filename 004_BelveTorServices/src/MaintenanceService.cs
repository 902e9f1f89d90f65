using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BelveTor.Communications.Networking;
using BelveTor.Model;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Networking.Commands;

namespace BelveTor.Services
{
    /// <summary>
    /// Transfers files to and from the sensor on its maintenance channel: inspections, the
    /// list of filled slots, and images to inspect.
    /// </summary>
    public class MaintenanceService : PortServiceBase<SensorCommandPort>
    {
        private const string USER_PROFILE_VALUE = "Sensor.System.UserProfile";
        private const ushort FIRMWARE_MANIFEST_INVALID = 130;
        private bool _KeepUserProfiles;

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

        /// <summary>
        /// Running while its channel to the sensor is connected.
        /// </summary>
        public ServiceStateType ServiceState
        {
            get { return _Port.IsConnected ? ServiceStateType.SERVICE_RUNNING : ServiceStateType.SERVICE_STOPPED; }
        }

        /// <summary>
        /// Opens the channel to the sensor the descriptor names; it connects on the port's thread.
        /// </summary>
        public void StartService(BaseSensorDescriptor descriptor)
        {
            StartThreads();
            StartService(descriptor.IPAddress.Text);
        }

        public void StopService()
        {
            StopService(false);
            StopThreads();
        }

        /// <summary>
        /// Whether the sensor lets a client in only after a login.
        /// </summary>
        public bool IsLoginRequired()
        {
            CommandReply reply = Request("READ", "LOGIN");
            return reply.IsOk && reply.Payload == "REQUIRED";
        }

        /// <summary>
        /// Logs the user in: CMD_OK with the login's token, or the sensor's refusal (a
        /// failed request counts as a wrong password).
        /// </summary>
        public UartResult Login(string username, string password, out uint token)
        {
            token = 0;
            CommandReply reply = Request("GET", "LOGIN " + username + " " + (password ?? ""));
            if (reply.IsOk)
            {
                token = uint.Parse(reply.Payload, CultureInfo.InvariantCulture);
                return UartResult.CMD_OK;
            }
            UartResult refusal;
            return Enum.TryParse(reply.Error.Trim(), out refusal) ? refusal : UartResult.CMD_LOGIN_INVALID_PASSWORD;
        }

        /// <summary>
        /// Opens the channel and waits for it to connect; TimeoutException when it does not.
        /// </summary>
        public void StartServiceWaitForComplete(BaseSensorDescriptor descriptor, TimeSpan timeout)
        {
            StartService(descriptor);
            if (!SpinWait.SpinUntil(() => ServiceState == ServiceStateType.SERVICE_RUNNING, timeout))
                throw new TimeoutException("Timeout starting service");
        }

        public void StopServiceWaitForComplete(bool isAborted, TimeSpan timeout)
        {
            StopService(isAborted);
            StopThreads();
        }

        /// <summary>
        /// Each transfer stands alone here, so the last one (endOfTransmission) needs nothing more.
        /// </summary>
        public byte[] DownloadInspectionFromSensor(ushort inspectionNumber, bool endOfTransmission)
        {
            return DownloadInspectionFromSensor(inspectionNumber);
        }

        public byte[] DownloadSensorInfoFromSensor(bool endOfTransmission)
        {
            return TOCUtils.StructToBytes(DownloadSensorInfoFromSensor());
        }

        /// <summary>
        /// What the sensor says of itself, read from its values.
        /// </summary>
        public SensorInfo2 DownloadSensorInfoFromSensor()
        {
            var info = new SensorInfo2
            {
                Model = ReadValue("Sensor.Info.ModelNumber"),
                SensorName = ReadValue("Sensor.Info.Name"),
                SerialNumber = ReadValue("Sensor.Info.SerialNumber"),
                Family = ReadValue("Sensor.Info.FamilyID"),
                FirmwareVersion = ReadValue("Sensor.Info.FirmwareVersion"),
                ReleaseType = ReadValue("Sensor.Info.ReleaseType"),
                BuildNumber = ReadValue("Sensor.Info.BuildNumber"),
            };
            uint.TryParse(ReadValue("Sensor.Info.FirmwareProtocolVersion"), out info.FirmwareProtocolVersion);
            uint.TryParse(ReadValue("Sensor.Info.PlatformNumericId"), out info.PlatformID);
            uint.TryParse(ReadValue("Sensor.Info.PlatformVersion"), out info.PlatformVersion);
            IPv4Address address;
            if (IPv4Address.TryParse(ReadValue("Sensor.Communications.Ethernet.IPAddress"), out address))
                info.IPAddress = address.AddressInt;
            info.HandleBackwardCompatibility();
            return info;
        }

        public CompatiblePlatformAndVersionInfo DownloadCompatibleInspectionPlatformListFromSensor()
        {
            return CompatiblePlatformAndVersionInfo.FromBytes(ValueText.FromHex(ReadValue("Sensor.Info.CompatiblePlatforms")));
        }

        /// <summary>
        /// The sensor's settings (its values apart from its commands, its own information and its
        /// inspection's), one "name TAB value" line each, as its device dictionary gives them.
        /// </summary>
        public byte[] DownloadDeviceSettingsFromSensor()
        {
            IEnumerable<string> settings = (Request("READ", "DICTIONARY").Payload ?? "").Split('\n')
                .Select(line => line.Split('\t'))
                .Where(fields => fields.Length > 2 && fields[1] != "Command" &&
                                 !fields[0].StartsWith("Sensor.Info.") && !fields[0].StartsWith("Sensor.Inspection."))
                .Select(fields => fields[0] + "\t" + fields[2]);
            return Encoding.UTF8.GetBytes(string.Join("\n", settings));
        }

        /// <summary>
        /// Sets the sensor's settings from a DownloadDeviceSettingsFromSensor block; the user
        /// profile is left as it is when EnterRestoreMode was told to keep it.
        /// </summary>
        public void UploadDeviceSettingsToSensor(byte[] settings)
        {
            foreach (string line in Encoding.UTF8.GetString(settings).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(new[] { '\t' }, 2);
                if (fields.Length < 2 || (_KeepUserProfiles && fields[0] == USER_PROFILE_VALUE))
                    continue;
                Request("SET", fields[0] + " " + fields[1]);
            }
        }

        /// <summary>
        /// Starts a restore: whether the sensor keeps its user profile or takes the backup's.
        /// </summary>
        public void EnterRestoreMode(bool keepUserProfiles)
        {
            _KeepUserProfiles = keepUserProfiles;
        }

        public void RebootSensor()
        {
            Request("EXECUTE", "Sensor.System.Reboot");
        }

        /// <summary>
        /// The sensor's verdict on a firmware manifest, as a firmware confirmation shows it
        /// (e.g. 120: valid, upgrading); 130, an invalid manifest, when the sensor gives none.
        /// </summary>
        public ushort CheckFirmwareManifest(byte[] manifest)
        {
            CommandReply reply = Request("GET", "FIRMWARE " + ValueText.ToHex(manifest));
            ushort verdict;
            return reply.IsOk && ushort.TryParse(reply.Payload, out verdict) ? verdict : FIRMWARE_MANIFEST_INVALID;
        }

        /// <summary>
        /// Sends the firmware image of the manifest last checked; the sensor restarts on it.
        /// </summary>
        public void UploadFirmwareToSensor(byte[] image)
        {
            Request("WRITE", "FIRMWARE " + ValueText.ToHex(image));
        }

        private string ReadValue(string name)
        {
            return Request("READ", name).Payload ?? string.Empty;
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
