// Stand-in for the sensor device: the requests of a sensor session on its command and maintenance
// ports. It keeps inspections in slots (a name and a list of tools each), one of them loaded, and
// answers READ DICTIONARY / READ LAYOUT, EXECUTE <command> <name=value tab ...>, and the
// maintenance transfers (READ SLOTS, READ INSPECTION n, WRITE INSPECTION n hex, WRITE IMAGE hex,
// WRITE BMP hex), the login (READ LOGIN: whether one is needed; GET LOGIN user password,
// answered with a token or the refusal's code) and the firmware update (GET FIRMWARE manifest-hex:
// the verdict; WRITE FIRMWARE image-hex: runs it); other requests go to the SensorCommandHandler.
// It also keeps real-world calibrations in slots (points, units, whether computed), one of them
// edited at a time (EXECUTE of their edit, apply and abort), published as the block BelveTor's
// RWCCalibrations reads, with the calibration state in the device status (Uninitialized when none
// is edited). Apply keeps the user's points and computes their feedback (CalibrationFit); points
// that fix no mapping leave the edit open in the ErrorCalib state.
// Its inspection log's commands (flush, publish, abort publish) go to its InspectionLog.
// A command it refuses is answered "ERROR 103 <reason>" and logged in its system debug log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SensorStandIn
{
    public class SessionCommandHandler : SensorCommandHandler
    {
        public const string REFUSED = "103";
        private const string USER_PROFILE = "Sensor.System.UserProfile";

        private class StandInInspection
        {
            public string Name;
            public List<string> Tools = new List<string>();
        }

        // The calibration states (BelveTor's SensorCalibrationState) and statuses
        // (CalibrationPointList.PointListStatus, CalibrationPoint.PointStatus) it uses.
        private const string CALIBRATION_STATE = "Sensor.System.Calibration.State", UNINITIALIZED = "0", SELECTING_POINTS = "2", ERROR_CALIB = "5";
        private const ushort CALIBRATION_ACTIVE = 0, CALIBRATION_EDITING = 1, CALIBRATION_VALID_POINTS = 2, POINT_NA = 0, POINT_VALID = 1, MILLIMETERS = 1;
        // The points a calibration has room for.
        private const int MAX_POINTS = 20;

        private class StandInCalibration
        {
            public int Slot;
            public string Name;
            public ushort Status, Units = MILLIMETERS;
            public bool FeedbackComputed;
            /// <summary>Each point's real-world X and Y, then its pixel X and Y.</summary>
            public List<float[]> Points = new List<float[]>();
        }

        private readonly SensorState _State;
        private readonly SessionDictionary _Dictionary = new SessionDictionary();
        private readonly SortedDictionary<int, StandInInspection> _Slots = new SortedDictionary<int, StandInInspection>();
        private readonly object _Lock = new object();
        private int _ActiveSlot = 1;
        private uint _LoginCount;
        private Dictionary<string, string> _FirmwareManifest;
        private List<StandInCalibration> _Calibrations;
        private StandInCalibration _EditedCalibration;
        private ushort _StatusBeforeEdit;
        private string _StateBeforeEdit;
        /// <summary>Each tool type's Base.Results.Pass, as the last frame judged it ("1" or "0").</summary>
        private readonly Dictionary<string, string> _ToolPasses = new Dictionary<string, string>();

        public SessionCommandHandler(SensorState state) : base(state)
        {
            _State = state;
            DebugLog = new SystemDebugLog(state);
            InspectionLog = new InspectionLog(state, _Dictionary);
            _Dictionary.Reset(state);
            _Slots[1] = NewInspection("Inspection 1");
            InspectionChanged();
            ResetCalibrations();
        }

        /// <summary>
        /// The live device status (loaded slot, its CRC, the inspection directory's change count),
        /// for the device status port, apart from the many values of the device dictionary.
        /// </summary>
        public SensorState DeviceStatus { get; } = new SensorState();

        /// <summary>The system debug log, for its port: the connections, refused commands, reboots and resets.</summary>
        public SystemDebugLog DebugLog { get; }

        /// <summary>The inspections it captured, for its capture port to fill and its inspection logs port to send.</summary>
        public InspectionLog InspectionLog { get; }

        /// <summary>Raised by a trigger, or an image sent to inspect: the sensor captures a frame.</summary>
        public event Action Triggered;

        /// <summary>The slots holding an inspection, with its name and tools.</summary>
        public IDictionary<int, KeyValuePair<string, string[]>> Slots
        {
            get
            {
                lock (_Lock)
                    return _Slots.ToDictionary(s => s.Key, s => new KeyValuePair<string, string[]>(s.Value.Name, s.Value.Tools.ToArray()));
            }
        }

        /// <summary>
        /// The users who may log in, by name, with their passwords; with none, no login is needed.
        /// </summary>
        public IDictionary<string, string> Users { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Adds a user who may log in, and to the user profile as a full user: with a user, the
        /// device dictionary carries the user profile.
        /// </summary>
        public void AddUser(string name, string password)
        {
            lock (_Lock)
            {
                Users[name] = password;
                _State.Set(USER_PROFILE, ToHex(FromHex(Value(USER_PROFILE)).Concat(Encoding.UTF8.GetBytes("User=" + name + "|" + password + "|1\n")).ToArray()));
            }
        }

        /// <summary>Puts back the default user profile, with the users who may log in as full users.</summary>
        private void ResetUserProfile()
        {
            _State.Set(USER_PROFILE, _Dictionary.Definitions.First(d => d.Name == USER_PROFILE).ResetValue);
            foreach (KeyValuePair<string, string> user in Users.ToList())
                AddUser(user.Key, user.Value);
        }

        public int ActiveSlot
        {
            get { lock (_Lock) return _ActiveSlot; }
        }

        public override byte[] Handle(string request)
        {
            string[] parts = request.Split(new[] { ' ' }, 3);
            string operation = parts[0].ToUpperInvariant();
            string what = parts.Length > 1 ? parts[1] : "";
            string rest = parts.Length > 2 ? parts[2] : "";
            lock (_Lock)
            {
                try
                {
                    if (operation == "READ" && what == "DICTIONARY")
                        return OkWithPayload(DictionaryText());
                    if (operation == "READ" && what == "LAYOUT")
                        return OkWithPayload("<LayoutDictionary Sensor=\"" + Value("Sensor.Info.ModelNumber") + "\"><LayoutSet Name=\"DataExport\"><Page Text=\"Data Export\"/></LayoutSet>" + SessionDictionary.TOOL_LAYOUTS + "</LayoutDictionary>");
                    if (operation == "READ" && what == "LOGIN")
                        return OkWithPayload(Users.Count > 0 ? "REQUIRED" : "NONE");
                    if (operation == "GET" && what == "LOGIN")
                        return Login(rest);
                    if (operation == "GET" && what == "FIRMWARE")
                        return OkWithPayload(CheckFirmware(rest));
                    if (operation == "READ" && what == "SLOTS")
                        return OkWithPayload(string.Join(",", _Slots.Keys));
                    if (operation == "READ" && what == "INSPECTION")
                        return OkWithPayload(ToHex(Encoding.UTF8.GetBytes(Serialize(Slot(Number(rest))))));
                    if (operation == "WRITE")
                        return Write(what, rest);
                    if (operation == "EXECUTE")
                    {
                        Execute(what, ParseArguments(rest));
                        return Reply("OK");
                    }
                }
                catch (CommandRefusedException refused)
                {
                    DebugLog.Log(SystemDebugLog.COMMAND_FAILED, request + ": " + refused.Message);
                    return Reply("ERROR " + REFUSED + " " + refused.Message);
                }
            }
            return base.Handle(request);
        }

        private class CommandRefusedException : Exception
        {
            public CommandRefusedException(string reason) : base(reason)
            {
            }
        }

        private string DictionaryText()
        {
            StringBuilder text = new StringBuilder();
            foreach (SessionDictionary.Definition definition in _Dictionary.Definitions)
            {
                if (Users.Count == 0 && definition.Name.StartsWith(USER_PROFILE, StringComparison.Ordinal))
                    continue;
                string value = definition.Type == "Command" ? "" : Value(definition.Name);
                text.Append(definition.Name).Append('\t').Append(definition.Type).Append('\t').Append(value).Append('\t')
                    .Append(definition.Entries).Append("\t\t\t").Append(_Dictionary.NumericID(definition.Name)).Append('\n');
            }
            List<string> tools = _Slots[_ActiveSlot].Tools;
            for (int i = 0; i < tools.Count; i++)
            {
                int index = i;
                Func<string, string> tool = name => "\t" + (index + 1) + "\t" + tools[index] + "\t" + _Dictionary.NumericID(name) + "\n";
                text.Append("Sensor.Inspection.Tools.Base.Inputs.Name\tString\t").Append(SessionDictionary.Escape(tools[i] + (i + 1))).Append("\t")
                    .Append(tool("Sensor.Inspection.Tools.Base.Inputs.Name"));
                text.Append("Sensor.Inspection.Tools.Base.Operations.SetReferenceAnchor\tCommand\t\t").Append(tool("Sensor.Inspection.Tools.Base.Operations.SetReferenceAnchor"));
                foreach (SessionDictionary.Definition input in _Dictionary.ToolDefinitions(tools[i]))
                {
                    string value;
                    text.Append(input.Name).Append('\t').Append(input.Type).Append('\t')
                        .Append((input.Name == "Sensor.Inspection.Tools.Base.Results.Pass" && _ToolPasses.TryGetValue(tools[i], out value)) || _State.TryGet(input.Name, out value) ? value : input.ResetValue)
                        .Append('\t').Append(input.Entries).Append(tool(input.Name));
                }
                if (tools[i] == "Camera")
                {
                    foreach (string operation in new[] { "StartAutoExposure", "AbortAutoExposure", "UndoAutoExposure" })
                        text.Append("Sensor.Inspection.Tools.Camera.Operations." + operation + "\tCommand\t\t").Append(tool("Sensor.Inspection.Tools.Camera.Operations." + operation));
                }
            }
            return text.ToString();
        }

        private void Execute(string command, Dictionary<string, string> arguments)
        {
            Func<string, string> text = name => SessionDictionary.Unescape(Argument(arguments, command, name));
            Func<string, int> number = name => Number(Argument(arguments, command, name));
            switch (command)
            {
                case "Sensor.Inspection.TriggerImmediate":
                    Trigger();
                    break;
                case "Sensor.System.ProductChange.ChangeByNumber":
                    Slot(number("InspectionNumber"));
                    _ActiveSlot = number("InspectionNumber");
                    break;
                case "Sensor.System.ProductChange.ChangeByName":
                    KeyValuePair<int, StandInInspection> named = _Slots.FirstOrDefault(s => s.Value.Name == text("InspectionName"));
                    if (named.Value == null)
                        throw new CommandRefusedException("NO_INSPECTION_OF_THAT_NAME");
                    _ActiveSlot = named.Key;
                    break;
                case "Sensor.Inspection.AddInspection":
                    int free = Enumerable.Range(1, 999).First(slot => !_Slots.ContainsKey(slot));
                    _Slots[free] = Copy(_Slots[_ActiveSlot], "Inspection " + free);
                    break;
                case "Sensor.System.ProductChange.AddNewInspection":
                    _Slots[EmptySlot(number("InspectionNumber"))] = NewInspection(text("InspectionName"));
                    break;
                case "Sensor.System.ProductChange.ChangeInspectionName":
                    Slot(number("InspectionNumber")).Name = text("InspectionName");
                    break;
                case "Sensor.System.ProductChange.CopyInspection":
                    StandInInspection source = Slot(number("InspectionNumberSource"));
                    _Slots[EmptySlot(number("InspectionNumberDestination"))] = Copy(source, text("InspectionName"));
                    break;
                case "Sensor.System.ProductChange.MoveInspection":
                    StandInInspection moved = Slot(number("InspectionNumberSource"));
                    _Slots[EmptySlot(number("InspectionNumberDestination"))] = moved;
                    _Slots.Remove(number("InspectionNumberSource"));
                    if (_ActiveSlot == number("InspectionNumberSource"))
                        _ActiveSlot = number("InspectionNumberDestination");
                    break;
                case "Sensor.System.ProductChange.RemoveInspection":
                    Slot(number("InspectionNumber"));
                    if (number("InspectionNumber") == _ActiveSlot)
                        throw new CommandRefusedException("INSPECTION_IS_LOADED");
                    _Slots.Remove(number("InspectionNumber"));
                    break;
                case "Sensor.Inspection.AddTool":
                    string toolType = SessionDictionary.ToolTypeName(Argument(arguments, command, "ToolType"));
                    if (toolType == null)
                        throw new CommandRefusedException("UNKNOWN_TOOL_TYPE");
                    _Slots[_ActiveSlot].Tools.Add(toolType);
                    break;
                case "Sensor.Inspection.RemoveTool":
                    _Slots[_ActiveSlot].Tools.RemoveAt(ToolAt(number("ToolIndex")));
                    break;
                case "Sensor.Inspection.RemoveAllToolsFrom":
                    List<string> tools = _Slots[_ActiveSlot].Tools;
                    int from = ToolAt(number("ToolIndex"));
                    tools.RemoveRange(from, tools.Count - from);
                    break;
                case "Sensor.Inspection.CopyTool":
                    int copied = ToolAt(number("ToolIndex"));
                    _Slots[_ActiveSlot].Tools.Insert(copied + 1, _Slots[_ActiveSlot].Tools[copied]);
                    break;
                case "Sensor.Inspection.MoveTool":
                    int sourceTool = ToolAt(number("SourceIndex"));
                    int targetTool = ToolAt(number("TargetIndex"));
                    string movedTool = _Slots[_ActiveSlot].Tools[sourceTool];
                    _Slots[_ActiveSlot].Tools.RemoveAt(sourceTool);
                    _Slots[_ActiveSlot].Tools.Insert(targetTool, movedTool);
                    break;
                case "Sensor.System.Reboot":
                    _State.Set("Sensor.Info.BootCount", (Number(Value("Sensor.Info.BootCount")) + 1).ToString(CultureInfo.InvariantCulture));
                    _State.Set("Sensor.Info.Uptime", "0");
                    DebugLog.Rebooted();
                    return;
                case "Sensor.System.ConfigurationReset":
                    _Dictionary.Reset(_State);
                    ResetUserProfile();
                    InspectionLog.Flush();
                    _Slots.Clear();
                    _Slots[1] = NewInspection("Inspection 1");
                    _ActiveSlot = 1;
                    ResetCalibrations();
                    DebugLog.Log(SystemDebugLog.CONFIGURATION_RESET, "");
                    break;
                case "Sensor.Communications.Ethernet.UpdateSettings":
                    foreach (string setting in new[] { "IPAddress", "SubnetMask", "Gateway" })
                        _State.Set("Sensor.Communications.Ethernet." + setting, Argument(arguments, command, setting));
                    return;
                case "Sensor.Communications.FTP.UpdateServerSettings":
                    foreach (string setting in new[] { "ServerIPAddress", "ServerPortNumber", "ServerUsername", "ServerPassword", "ServerPassiveMode", "ConnectionMode" })
                        _State.Set("Sensor.Communications.FTP." + setting, Argument(arguments, command, setting));
                    return;
                case "Sensor.Inspection.Results.Reset":
                    foreach (string total in new[] { "Passed", "Failed", "MissedTriggers" })
                        SetWithStatus("Sensor.Inspection.History.Totals." + total, "0");
                    return;
                case "Sensor.System.DebugLog.Reset":
                    DebugLog.Reset();
                    return;
                case "Sensor.System.ClearError":
                    _State.Set("Sensor.System.Error", "0");
                    return;
                case "Sensor.InspectionLogs.Flush":
                    InspectionLog.Flush();
                    return;
                case "Sensor.InspectionLogs.Publish":
                    InspectionLog.Publish();
                    return;
                case "Sensor.InspectionLogs.AbortPublish":
                    InspectionLog.AbortPublish();
                    return;
                case "Sensor.Communications.Channels.IndustrialEthernet.ResetMap":
                    _State.Set("Sensor.Communications.Channels.IndustrialEthernet.Map", "");
                    return;
                case "Sensor.Communications.Channels.DataExport.ResetMap":
                    _State.Set("Sensor.Communications.Channels.DataExport.Map", "");
                    return;
                case "Sensor.System.UserProfile.ResetFeatures":
                    ResetUserProfile();
                    return;
                case "Sensor.System.Calibration.Edit":
                    if (_EditedCalibration != null)
                        throw new CommandRefusedException("CALIBRATION_BEING_EDITED");
                    _EditedCalibration = _Calibrations.FirstOrDefault(c => c.Slot == number("Slot"));
                    if (_EditedCalibration == null)
                        throw new CommandRefusedException("NO_CALIBRATION_IN_SLOT");
                    _StatusBeforeEdit = _EditedCalibration.Status;
                    _StateBeforeEdit = Value(CALIBRATION_STATE);
                    _EditedCalibration.Status = CALIBRATION_EDITING;
                    CalibrationsChanged(SELECTING_POINTS);
                    return;
                case "Sensor.System.Calibration.Apply":
                    // The user's points: units, fit type and point count (16-bit each), then each
                    // point's real-world X and Y and pixel X and Y (32-bit floats).
                    BinaryReader input = new BinaryReader(new MemoryStream(FromHex(Argument(arguments, command, "UserInput"))));
                    ushort units = input.ReadUInt16();
                    input.ReadUInt16();
                    List<float[]> points = Enumerable.Range(0, input.ReadUInt16()).Select(i => new[] { input.ReadSingle(), input.ReadSingle(), input.ReadSingle(), input.ReadSingle() }).ToList();
                    if (_EditedCalibration != null && CalibrationFit.Of(points) == null)
                    {
                        CalibrationsChanged(ERROR_CALIB);
                        return;
                    }
                    StandInCalibration applied = EndCalibrationEdit();
                    applied.Units = units;
                    applied.Points = points;
                    applied.FeedbackComputed = true;
                    CalibrationsChanged(_StateBeforeEdit);
                    return;
                case "Sensor.System.Calibration.Abort":
                    EndCalibrationEdit();
                    CalibrationsChanged(_StateBeforeEdit);
                    return;
                default:
                    if (!_Dictionary.Definitions.Any(d => d.Name == command && d.Type == "Command") && !command.StartsWith("Sensor.Inspection.Tools.", StringComparison.Ordinal))
                        throw new CommandRefusedException("UNKNOWN_COMMAND");
                    return;
            }
            InspectionChanged();
        }

        private byte[] Write(string what, string data)
        {
            if (what == "INSPECTION")
            {
                string[] parts = data.Split(new[] { ' ' }, 2);
                string[] lines = parts.Length < 2 ? new string[0] : Encoding.UTF8.GetString(FromHex(parts[1])).Split('\n');
                if (lines.Length < 1 || lines[0].Length == 0)
                    return Reply("ERROR UploadFileCorrupted");
                StandInInspection uploaded = NewInspection(lines[0]);
                uploaded.Tools = lines.Skip(1).Where(l => l.Length > 0).ToList();
                _Slots[Number(parts[0])] = uploaded;
                InspectionChanged();
                return Reply("OK");
            }
            if (what == "FIRMWARE")
                return InstallFirmware();
            if (what == "IMAGE" || what == "BMP")
            {
                Trigger();
                return Reply("OK");
            }
            return Reply("ERROR " + UNKNOWN_OPERATION);
        }

        /// <summary>
        /// The verdict on a firmware manifest (hex of its "Key=Value" lines): 120 for a version
        /// not older than the running one, 121 for an older one, 130 for no version.
        /// </summary>
        private string CheckFirmware(string hexManifest)
        {
            _FirmwareManifest = Encoding.UTF8.GetString(FromHex(hexManifest)).Split('\n')
                .Select(line => line.TrimEnd('\r').Split(new[] { '=' }, 2)).Where(fields => fields.Length == 2)
                .ToDictionary(fields => fields[0], fields => fields[1]);
            Version offered, running;
            string version;
            if (!_FirmwareManifest.TryGetValue("Version", out version) || !Version.TryParse(version, out offered))
            {
                _FirmwareManifest = null;
                return "130";
            }
            return Version.TryParse(Value("Sensor.Info.FirmwareVersion"), out running) && offered < running ? "121" : "120";
        }

        /// <summary>Runs the firmware of the manifest last checked: its version, then a reboot.</summary>
        private byte[] InstallFirmware()
        {
            if (_FirmwareManifest == null)
                return Reply("ERROR " + REFUSED + " No firmware manifest");
            string value;
            _State.Set("Sensor.Info.FirmwareVersion", _FirmwareManifest["Version"]);
            if (_FirmwareManifest.TryGetValue("Build", out value))
                _State.Set("Sensor.Info.BuildNumber", value);
            if (_FirmwareManifest.TryGetValue("Type", out value))
                _State.Set("Sensor.Info.ReleaseType", value);
            _FirmwareManifest = null;
            Execute("Sensor.System.Reboot", new Dictionary<string, string>());
            return Reply("OK");
        }

        /// <summary>"user password": a new login's token, or the code of the refusal.</summary>
        private byte[] Login(string credentials)
        {
            string[] parts = credentials.Split(new[] { ' ' }, 2);
            string password;
            if (!Users.TryGetValue(parts[0], out password))
                return Reply("ERROR CMD_LOGIN_GUESTID_NOT_FOUND");
            if (password != (parts.Length > 1 ? parts[1] : ""))
                return Reply("ERROR CMD_LOGIN_INVALID_PASSWORD");
            return OkWithPayload((++_LoginCount).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Publishes the loaded inspection and the directory through the sensor's values.</summary>
        private void InspectionChanged()
        {
            StandInInspection active = _Slots[_ActiveSlot];
            _State.Set("Sensor.Inspection.Inputs.Name", SessionDictionary.Escape(active.Name));
            _State.Set("Sensor.System.ProductChange.InspectionDirectory",
                SessionDictionary.Escape(string.Join("\n", _Slots.Select(s => s.Key + ":" + Serialize(s.Value).GetHashCode() + ":" + (s.Key == _ActiveSlot ? 1 : 0) + ":" + s.Value.Name))));
            SetWithStatus("Sensor.Inspection.Inputs.Number", _ActiveSlot.ToString(CultureInfo.InvariantCulture));
            SetWithStatus("Sensor.Inspection.CRC", ((uint)Serialize(active).GetHashCode()).ToString(CultureInfo.InvariantCulture));
            SetWithStatus("Sensor.System.ProductChange.DirectoryChangeCount",
                (Number(Value("Sensor.System.ProductChange.DirectoryChangeCount")) + 1).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The calibrations a sensor starts with (four points each, slot 1's computed), none edited.</summary>
        private void ResetCalibrations()
        {
            _Calibrations = new List<StandInCalibration>
            {
                new StandInCalibration { Slot = 1, Name = "Calibration 1", Status = CALIBRATION_ACTIVE, FeedbackComputed = true,
                    Points = { new[] { 0f, 0f, 0f, 0f }, new[] { 16f, 0f, 32f, 0f }, new[] { 16f, 12f, 32f, 24f }, new[] { 0f, 12f, 0f, 24f } } },
                new StandInCalibration { Slot = 2, Name = "Calibration 2", Status = CALIBRATION_VALID_POINTS,
                    Points = { new[] { 0f, 0f, 0f, 0f }, new[] { 20f, 0f, 40f, 0f }, new[] { 20f, 15f, 40f, 30f }, new[] { 0f, 15f, 0f, 30f } } },
            };
            _EditedCalibration = null;
            CalibrationsChanged(UNINITIALIZED);
        }

        /// <summary>Ends the edit: the calibration's status goes back to what it was.</summary>
        private StandInCalibration EndCalibrationEdit()
        {
            StandInCalibration edited = _EditedCalibration;
            if (edited == null)
                throw new CommandRefusedException("NO_CALIBRATION_BEING_EDITED");
            edited.Status = _StatusBeforeEdit;
            _EditedCalibration = null;
            return edited;
        }

        /// <summary>
        /// Publishes the calibrations through the sensor's values: their block, as BelveTor's
        /// RWCCalibrations reads it (with the feedback of those computed: their fit's scale and
        /// errors; the others scale by 1 without error), whether one of them has its feedback
        /// computed, and last the calibration state.
        /// </summary>
        private void CalibrationsChanged(string calibrationState)
        {
            MemoryStream block = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(block);
            Action<string> name = text =>
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                writer.Write((ushort)bytes.Length);
                writer.Write(bytes);
            };
            writer.Write((ushort)_Calibrations.Count);
            foreach (StandInCalibration calibration in _Calibrations)
            {
                foreach (ushort field in new[] { (ushort)calibration.Slot, calibration.Status, calibration.Units, (ushort)(calibration.FeedbackComputed ? 1 : 0) })
                    writer.Write(field);
                CalibrationFit fit = calibration.FeedbackComputed ? CalibrationFit.Of(calibration.Points) : null;
                foreach (float value in fit != null ? new[] { fit.Scale, fit.Errors.Min(), fit.Errors.Max() } : new[] { 1f, 0f, 0f })
                    writer.Write(value);
                name(calibration.Name);
                writer.Write((ushort)calibration.Points.Count);
                // Its room for points: the valid ones, then those not used.
                for (int point = 0; point < MAX_POINTS; point++)
                {
                    bool valid = point < calibration.Points.Count;
                    writer.Write(valid ? POINT_VALID : POINT_NA);
                    foreach (float value in valid ? calibration.Points[point].Concat(new[] { fit != null ? fit.Errors[point] : 0f }) : new float[5])
                        writer.Write(value);
                    name("P" + (point + 1));
                }
            }
            writer.Flush();
            _State.Set("Sensor.System.Calibration.RWCCalibrations", ToHex(block.ToArray()));
            _State.Set("Sensor.System.Calibration.FeedbackComputed", _Calibrations.Any(c => c.FeedbackComputed) ? "1" : "0");
            SetWithStatus(CALIBRATION_STATE, calibrationState);
        }

        // The result each judged test tests.
        private static readonly Dictionary<string, string> TESTED_RESULTS = new Dictionary<string, string>
        {
            { "Sensor.Inspection.Tools.Blob.Tests.Area", "Sensor.Inspection.Tools.Blob.Results.TotalArea" },
        };

        private void SetWithStatus(string name, string value)
        {
            _State.Set(name, value);
            DeviceStatus.Set(name, value);
        }

        /// <summary>
        /// Inspects a captured frame: each test with a tested result is judged (TestDisabled when
        /// it is not enabled, else TestPassed when the result is in its range, TestFailed when not);
        /// each tool type of the loaded inspection passes (its tools' Base.Results.Pass) when each of
        /// its tests passes (its outcome is TestPassed or TestDisabled), the frame when each test of
        /// the loaded inspection's tools passes, and the totals count it.
        /// </summary>
        public bool Inspect()
        {
            lock (_Lock)
            {
                List<SessionDictionary.Definition> definitions = _Slots[_ActiveSlot].Tools.SelectMany(_Dictionary.ToolDefinitions).ToList();
                Func<string, string> valueOf = name => Value(name) != "" ? Value(name) : definitions.Where(d => d.Name == name).Select(d => d.ResetValue).FirstOrDefault() ?? "";
                List<SessionDictionary.Definition> outcomes = definitions.Where(d => d.Name.Contains(".Tests.") && d.Name.EndsWith(".Outcome")).ToList();
                foreach (SessionDictionary.Definition outcome in outcomes)
                {
                    // A test with a tested result is judged: disabled, or whether the result is in its range.
                    string test = outcome.Name.Substring(0, outcome.Name.Length - ".Outcome".Length), tested;
                    if (!TESTED_RESULTS.TryGetValue(test, out tested))
                        continue;
                    double[] range = valueOf(test + ".Range").Split(',').Select(bound => double.Parse(bound, CultureInfo.InvariantCulture)).ToArray();
                    double result = double.Parse(valueOf(tested), CultureInfo.InvariantCulture);
                    _State.Set(outcome.Name, valueOf(test + ".Enabled") == "0" ? "2" : result >= range[0] && result <= range[1] ? "0" : "1");
                }
                Func<SessionDictionary.Definition, bool> passed = d => new[] { "=TestPassed", "=TestDisabled" }.Any(outcome => d.Entries.Split(',').Contains(valueOf(d.Name) + outcome));
                foreach (string toolType in _Slots[_ActiveSlot].Tools)
                    _ToolPasses[toolType] = _Dictionary.ToolDefinitions(toolType).Where(outcomes.Contains).All(passed) ? "1" : "0";
                bool pass = outcomes.All(passed);
                string total = "Sensor.Inspection.History.Totals." + (pass ? "Passed" : "Failed");
                SetWithStatus(total, (Number(Value(total)) + 1).ToString(CultureInfo.InvariantCulture));
                return pass;
            }
        }

        private void Trigger()
        {
            Action triggered = Triggered;
            if (triggered != null)
                triggered();
        }

        private StandInInspection Slot(int slot)
        {
            StandInInspection inspection;
            if (!_Slots.TryGetValue(slot, out inspection))
                throw new CommandRefusedException("SLOT_EMPTY");
            return inspection;
        }

        private int EmptySlot(int slot)
        {
            if (_Slots.ContainsKey(slot))
                throw new CommandRefusedException("SLOT_OCCUPIED");
            return slot;
        }

        private int ToolAt(int toolIndex)
        {
            if (toolIndex < 1 || toolIndex > _Slots[_ActiveSlot].Tools.Count)
                throw new CommandRefusedException("NO_TOOL_AT_INDEX");
            return toolIndex - 1;
        }

        private static StandInInspection NewInspection(string name)
        {
            StandInInspection inspection = new StandInInspection { Name = name };
            inspection.Tools.Add("Camera");
            return inspection;
        }

        private static StandInInspection Copy(StandInInspection source, string name)
        {
            return new StandInInspection { Name = name, Tools = new List<string>(source.Tools) };
        }

        private static string Serialize(StandInInspection inspection)
        {
            return inspection.Name + "\n" + string.Join("\n", inspection.Tools);
        }

        private string Value(string name)
        {
            string value;
            return _State.TryGet(name, out value) ? value : "";
        }

        private static Dictionary<string, string> ParseArguments(string text)
        {
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            foreach (string argument in text.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = argument.IndexOf('=');
                arguments[argument.Substring(0, split)] = argument.Substring(split + 1);
            }
            return arguments;
        }

        private static string Argument(Dictionary<string, string> arguments, string command, string name)
        {
            string value;
            if (!arguments.TryGetValue(command + ".Arguments." + name, out value))
                throw new CommandRefusedException("MISSING_ARGUMENT_" + name);
            return value;
        }

        private static int Number(string text)
        {
            int number;
            if (!int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw new CommandRefusedException("NOT_A_NUMBER");
            return number;
        }

        private static byte[] OkWithPayload(string payload)
        {
            return Reply("OK\r\n{" + Encoding.UTF8.GetByteCount(payload).ToString("D7") + ":" + payload + "}");
        }

        private static byte[] Reply(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\r\n");
        }

        private static string ToHex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private static byte[] FromHex(string text)
        {
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(2 * i, 2), 16)).ToArray();
        }
    }
}
