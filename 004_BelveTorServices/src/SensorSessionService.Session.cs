/*
 * Takes a sensor connection from a finished ping to a running session and keeps the session's view
 * of the sensor in step with it afterwards. The start runs as a chain of handlers: the ping result
 * opens the command port, the CONNECTED event starts the request handler and the device dictionary
 * service, the device dictionary event builds _Sensor and binds its values, and the layout
 * dictionary event starts the remaining capture and status services and sets the state to running.
 * Each step acts only while ServiceState is still SERVICE_STARTING, so an event that arrives after
 * a stop or a failed step does nothing. A failed dictionary or a lost command channel calls
 * StopService with the reason. Once running, change sets, live device status and value request
 * completions update the session's values and derived objects and raise PropertyChanged or the
 * session's events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Core;
using BelveTor.Model.DataExport;
using BelveTor.Model.DeviceDictionary;
using BelveTor.Model.Dictionary;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Inspections;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;
using BelveTor.Networking.Commands;
using BelveTor.Networking.Sockets;

namespace BelveTor.Services
{
    /// <summary>
    /// The session's state, its events, and the steps from a connected command channel to a
    /// running session: device dictionary, well-known values, layout dictionary, then the
    /// sensor's other channels.
    /// </summary>
    public partial class SensorSessionService : VESessionService
    {
        #region --- Session state ---

        /// <summary>
        /// The two dictionary services load one after the other during the start; the request
        /// handler is set on every sensor value, so the values send their requests through it.
        /// </summary>
        private readonly DeviceDictionaryService _DeviceDictionaryService;
        private readonly LayoutDictionaryService _LayoutDictionaryService;
        private readonly RequestHandlerService _RequestHandlerService;
        private readonly ImageLoader _ImageLoader;

        /// <summary>
        /// Begins stopped; the start handlers compare against SERVICE_STARTING and return early for
        /// any other state.
        /// </summary>
        private ServiceStateType _ServiceState = ServiceStateType.SERVICE_STOPPED;
        /// <summary>
        /// CurrentUser reads LoginName from this descriptor and gives an empty string while it is
        /// null.
        /// </summary>
        private BaseSensorDescriptor _ActiveDescriptor;
        /// <summary>
        /// Null until the device dictionary has loaded; FireChangeSetEvent, SupportsInputString and
        /// ReloadInspectionTools each check for null before using it.
        /// </summary>
        private Sensor _Sensor;
        /// <summary>
        /// OnSensorPingCompleted sets this to DEVICE_FOUND or DEVICE_NOT_FOUND, and the status text
        /// shows it.
        /// </summary>
        private PingerStateType _SensorPingerState = PingerStateType.PINGER_NOT_USED;
        /// <summary>
        /// Incremented by OnServiceEvent for each failure a service reports.
        /// </summary>
        private int _TotalServiceFailures;
        private uint _LastChangeSetIndex;
        /// <summary>
        /// Incremented each time the inspection directory value's request completes, and compared
        /// with the count the live device status reports to decide whether the directory is read
        /// again.
        /// </summary>
        private uint _InspectionDirectoryChangeCount;
        /// <summary>
        /// Taken from the live device status on every ActiveInspectionCRC notification, with no
        /// comparison.
        /// </summary>
        private uint _ActiveInspectionCRC;
        /// <summary>
        /// Compared with the live device status; a different slot number makes the session pull the
        /// inspection number and name again.
        /// </summary>
        private uint _ActiveInspectionSlotNumber;
        private TOCDataSet _dataSet;

        private bool _ImageIOBusy;
        /// <summary>
        /// Starts true; the calibration value's request completion sets it back to true.
        /// </summary>
        private bool _IsCalibrationSendRequestCompleted = true;
        private bool _IsMaxToolsReached;
        private double _InspectedFramesPerSecond;
        private double _PublishedFramesPerSecond;
        private double _RenderThreadFramesPerSecond;
        private double _UIThreadFramesPerSecond;
        private int _UIThreadRefreshMinMsec;
        private int _UIThreadRefreshMaxMsec;
        private int _UIThreadRefreshAvgMsec;

        private Action _EthernetSettingsCompletionAction;
        private Action _RebootSensorCompletionAction;
        private Action _ConfigurationResetCompletionAction;

        /// <summary>
        /// Holds an empty instance until the sensor's compatible platforms value arrives, then
        /// FromBytes replaces it.
        /// </summary>
        private CompatiblePlatformAndVersionInfo _CompatiblePlatformInfo = new CompatiblePlatformAndVersionInfo();
        /// <summary>
        /// Created from the first map bytes and afterwards updated in place through FromSensor.
        /// </summary>
        private IndustrialEthernetMap _IndustrialEthernetMap;
        /// <summary>
        /// Rebuilt as a new instance on each change of the export map bytes.
        /// </summary>
        private DataExportMap _DataExportMap;
        /// <summary>
        /// Created only when the feature flags report user profile support.
        /// </summary>
        private UserProfile _UserProfile;

        #endregion

        #region --- Well-known values ---

        /// <summary>
        /// Each command value stays null when the sensor's dictionary does not contain it, so any
        /// use needs a null check.
        /// </summary>
        private CommandValue _TriggerImmediateCommandValue, _InspectionResultsResetCommandValue, _ProductChangeByNameCommandValue,
            _ProductChangeByNumberCommandValue, _ReleaseFrameCommandValue, _InspectionLogsPauseCommandValue, _InspectionLogsPublishCommandValue,
            _InspectionLogsAbortPublishCommandValue, _InspectionLogsFlushCommandValue, _RemoveInspectionCommandValue, _AddInspectionCommandValue,
            _AddNewInspectionCommandValue, _CopyInspectionCommandValue, _MoveInspectionCommandValue, _RenameInspectionCommandValue,
            _AddToolCommandValue, _RemoveToolCommandValue, _RemoveAllToolsFromCommandValue, _CopyToolCommandValue, _MoveToolCommandValue,
            _StartAutoExposureCommandValue, _AbortAutoExposureCommandValue, _UndoAutoExposureCommandValue, _TeachCommandValue,
            _SetReferenceAnchorCommandValue, _ResetSystemDebugLogCommandValue, _RebootSensorCommandValue, _ClearSystemErrorCommandValue,
            _UpdateEthernetSettingsCommandValue, _ConfigurationResetCommandValue, _UpdateFTPServerSettingsCommandValue,
            _UserProfileResetFeaturesMapCommandValue, _IndustrialEthernetResetMapCommandValue, _DataExportResetMapCommandValue;

        private StringValue _InspectionNameValue, _ModelNumberValue, _SeriesIDValue, _FamilyIDValue, _SerialNumberValue, _NameValue,
            _FirmwareVersionValue, _BuildNumberValue, _ReleaseTypeValue, _ReleaseLabelValue, _IPAddressValue, _MACAddressValue,
            _SubnetMaskValue, _GatewayValue, _FTPServerIPAddress, _FTPServerUserName, _FTPServerPassword,
            _ImageExportFTPFileNameGUICustomString;

        /// <summary>
        /// Integer values read from the sensor; the FOV maximum pair also drives FOVMaximumWidth
        /// and FOVMaximumHeight notifications.
        /// </summary>
        private Integer32Value _InspectionNumberValue, _InspectionLogsTotalCapturedValue, _BootCountValue, _HourCountValue,
            _StartupInspectionNumberValue, _FOVMaximumWidthValue, _FOVMaximumHeightValue, _BitsPerPixelValue, _FTPServerPortNumber,
            _ImageExportPortNumber, _DataExportPortNumber, _VMBandwidthLimit;

        /// <summary>
        /// Whether _globalCRCValue, _MinimumHoldReadyTime and the platform numeric id and version
        /// pair are present decides several of the feature flags.
        /// </summary>
        private Uint32Value _PlatformNumericIdValue, _PlatformVersionValue, _globalCRCValue, _MinimumHoldReadyTime;
        private Uint16Value _InspectionLogsCollectSlotNumberValue;
        private TimeStampValue _UptimeValue;
        private InspectionInfoListValue _InspectionDirectoryValue;
        private EnumListValue _AvailableToolListValue, _AllowedMaxNegotiationSpeedListValue;

        private BooleanValue _SupportsColorValue, _SystemErrorValue, _MinimumHoldReadyTimeEnabled, _FTPServerPassiveMode,
            _EnableDebugInfoLogsValue, _EnableDebugErrorLogsValue, _ImageExportFTPFileNameUseDeviceName, _ImageExportFTPFileNameUseFrameNumber,
            _ImageExportFTPFileNameUseSlotNumber, _ImageExportFTPFileNameUseInspectionName, _ImageExportFTPFileNameUsePassFail,
            _ImageExportFTPFileNameUseGUICustomString, _ImageExportFTPFileNameUseIECustomString;

        private EnumerationValue _InspectionLogsQueueModeValue, _InspectionLogsCollectionFilterValue, _InspectionLogsCaptureLimit,
            _MaxNegotiationSpeedValue, _CurrentNegotiationSpeedValue, _FTPServerConnectionMode, _ImageExportImageFilter, _ImageExportImageType,
            _ImageExportFrameTransmitControl, _ImageExportChannelType, _IndustrialProtocolsMode, _IndustrialProtocolsWordFormat,
            _IndustrialProtocolsStringPacking, _IndustrialProtocolsStringLengths, _DataExportChannel, _DataExportFilter,
            _DataExportFrameTransmitControl, _SerialPortBaudRate, _SerialPortDataBits, _SerialPortParityControl, _SerialPortStopBits,
            _DIO1Status, _DIO2Status, _DIO3Status, _DIO4Status, _DIO5Status,
            _DIO1CableColor, _DIO2CableColor, _DIO3CableColor, _DIO4CableColor, _DIO5CableColor;

        /// <summary>
        /// One field for each of the five numbered discrete lines; only lines whose Definition
        /// exists end up in _DIO_InfoList.
        /// </summary>
        private DIO_DefinitionValue _DIO1Definition, _DIO2Definition, _DIO3Definition, _DIO4Definition, _DIO5Definition;
        private Integer16Value _DIO1Pin, _DIO2Pin, _DIO3Pin, _DIO4Pin, _DIO5Pin;

        /// <summary>
        /// Raw byte arrays from the sensor; the value handlers parse them into the maps, profile,
        /// platform info and calibration settings.
        /// </summary>
        private ByteArrayValue _CompatiblePlatformsValue, _IndustrialEthernetMapDataValue, _DataExportMapDataValue, _UserProfileValue,
            _CalibrationSettingsDataValue;

        private CommandValue _EditCalibrationCommandValue, _ApplyCalibrationCommandValue, _AbortCalibrationCommandValue;
        private ByteArrayValue _RWCCalibrationsValue;
        private BooleanValue _CalibrationFeedbackComputedValue;

        /// <summary>
        /// The as cast also gives null when the ID exists with another value type, so a type
        /// mismatch looks the same as a missing value; _Sensor must already be set or this throws.
        /// </summary>
        private T WellKnown<T>(string textID) where T : DataValue
        {
            return _Sensor.GetDataValue(textID) as T;
        }

        /// <summary>
        /// Takes the values the session works with out of the sensor's dictionary; a value the
        /// sensor doesn't have stays null.
        /// </summary>
        private void BindToWellKnownValues()
        {
            // Prefixes that are joined to the value names below; for example productChange +
            // "ChangeByName" gives "Sensor.System.ProductChange.ChangeByName".
            const string productChange = "Sensor.System.ProductChange.";
            const string logs = "Sensor.InspectionLogs.";
            const string ethernet = "Sensor.Communications.Ethernet.";
            const string ftp = "Sensor.Communications.FTP.";
            const string imageExport = "Sensor.Communications.Channels.ImageExport.";
            const string industrial = "Sensor.Communications.Channels.IndustrialEthernet.";
            const string dataExport = "Sensor.Communications.Channels.DataExport.";
            const string serial = "Sensor.Communications.Serial.";
            const string info = "Sensor.Info.";

            // Inspection commands and inputs use full literal IDs rather than one of the prefixes.
            _TriggerImmediateCommandValue = WellKnown<CommandValue>("Sensor.Inspection.TriggerImmediate");
            _InspectionResultsResetCommandValue = WellKnown<CommandValue>("Sensor.Inspection.Results.Reset");
            _ReleaseFrameCommandValue = WellKnown<CommandValue>("Sensor.Inspection.ReleaseFrame");
            _AddInspectionCommandValue = WellKnown<CommandValue>("Sensor.Inspection.AddInspection");
            _AddToolCommandValue = WellKnown<CommandValue>("Sensor.Inspection.AddTool");
            _RemoveToolCommandValue = WellKnown<CommandValue>("Sensor.Inspection.RemoveTool");
            _RemoveAllToolsFromCommandValue = WellKnown<CommandValue>("Sensor.Inspection.RemoveAllToolsFrom");
            _CopyToolCommandValue = WellKnown<CommandValue>("Sensor.Inspection.CopyTool");
            _MoveToolCommandValue = WellKnown<CommandValue>("Sensor.Inspection.MoveTool");
            _InspectionNameValue = WellKnown<StringValue>("Sensor.Inspection.Inputs.Name");
            _InspectionNumberValue = WellKnown<Integer32Value>("Sensor.Inspection.Inputs.Number");

            _ProductChangeByNameCommandValue = WellKnown<CommandValue>(productChange + "ChangeByName");
            _ProductChangeByNumberCommandValue = WellKnown<CommandValue>(productChange + "ChangeByNumber");
            _AddNewInspectionCommandValue = WellKnown<CommandValue>(productChange + "AddNewInspection");
            _RenameInspectionCommandValue = WellKnown<CommandValue>(productChange + "ChangeInspectionName");
            _CopyInspectionCommandValue = WellKnown<CommandValue>(productChange + "CopyInspection");
            _MoveInspectionCommandValue = WellKnown<CommandValue>(productChange + "MoveInspection");
            _RemoveInspectionCommandValue = WellKnown<CommandValue>(productChange + "RemoveInspection");
            _InspectionDirectoryValue = WellKnown<InspectionInfoListValue>(productChange + "InspectionDirectory");
            _StartupInspectionNumberValue = WellKnown<Integer32Value>(productChange + "StartupInspectionNumber");

            _InspectionLogsPauseCommandValue = WellKnown<CommandValue>(logs + "Pause");
            _InspectionLogsPublishCommandValue = WellKnown<CommandValue>(logs + "Publish");
            _InspectionLogsAbortPublishCommandValue = WellKnown<CommandValue>(logs + "AbortPublish");
            _InspectionLogsFlushCommandValue = WellKnown<CommandValue>(logs + "Flush");
            _InspectionLogsTotalCapturedValue = WellKnown<Integer32Value>(logs + "TotalCaptured");
            _InspectionLogsQueueModeValue = WellKnown<EnumerationValue>(logs + "QueueMode");
            _InspectionLogsCollectionFilterValue = WellKnown<EnumerationValue>(logs + "CollectionFilter");
            _InspectionLogsCaptureLimit = WellKnown<EnumerationValue>(logs + "CaptureLimit");
            _InspectionLogsCollectSlotNumberValue = WellKnown<Uint16Value>(logs + "CollectSlotNumber");

            _NameValue = WellKnown<StringValue>(info + "Name");
            _ModelNumberValue = WellKnown<StringValue>(info + "ModelNumber");
            _SerialNumberValue = WellKnown<StringValue>(info + "SerialNumber");
            _SeriesIDValue = WellKnown<StringValue>(info + "SeriesID");
            _FamilyIDValue = WellKnown<StringValue>(info + "FamilyID");
            _FirmwareVersionValue = WellKnown<StringValue>(info + "FirmwareVersion");
            _BuildNumberValue = WellKnown<StringValue>(info + "BuildNumber");
            _ReleaseTypeValue = WellKnown<StringValue>(info + "ReleaseType");
            _ReleaseLabelValue = WellKnown<StringValue>(info + "ReleaseLabel");
            _PlatformNumericIdValue = WellKnown<Uint32Value>(info + "PlatformNumericId");
            _PlatformVersionValue = WellKnown<Uint32Value>(info + "PlatformVersion");
            _CompatiblePlatformsValue = WellKnown<ByteArrayValue>(info + "CompatiblePlatforms");
            _globalCRCValue = WellKnown<Uint32Value>(info + "GlobalCRC");
            _BootCountValue = WellKnown<Integer32Value>(info + "BootCount");
            _HourCountValue = WellKnown<Integer32Value>(info + "HourCount");
            _UptimeValue = WellKnown<TimeStampValue>(info + "Uptime");

            // The FOV IDs come from constants on Sensor rather than from literals.
            _FOVMaximumWidthValue = WellKnown<Integer32Value>(Sensor.FOV_MAXIMUM_WIDTH);
            _FOVMaximumHeightValue = WellKnown<Integer32Value>(Sensor.FOV_MAXIMUM_HEIGHT);
            _BitsPerPixelValue = WellKnown<Integer32Value>("Sensor.Imager.BitsPerPixel");
            _SupportsColorValue = WellKnown<BooleanValue>("Sensor.Imager.SupportsColor");

            _IPAddressValue = WellKnown<StringValue>(ethernet + "IPAddress");
            _MACAddressValue = WellKnown<StringValue>(ethernet + "MACAddress");
            _SubnetMaskValue = WellKnown<StringValue>(ethernet + "SubnetMask");
            _GatewayValue = WellKnown<StringValue>(ethernet + "Gateway");
            _MaxNegotiationSpeedValue = WellKnown<EnumerationValue>(ethernet + "MaxNegotiationSpeed");
            _VMBandwidthLimit = WellKnown<Integer32Value>(ethernet + "VMBandwidthLimit");
            _AllowedMaxNegotiationSpeedListValue = WellKnown<EnumListValue>(ethernet + "AllowedMaxNegotiationSpeeds");
            _CurrentNegotiationSpeedValue = WellKnown<EnumerationValue>(ethernet + "CurrentNegotiationSpeed");
            _UpdateEthernetSettingsCommandValue = WellKnown<CommandValue>(ethernet + "UpdateSettings");

            _FTPServerIPAddress = WellKnown<StringValue>(ftp + "ServerIPAddress");
            _FTPServerPortNumber = WellKnown<Integer32Value>(ftp + "ServerPortNumber");
            _FTPServerUserName = WellKnown<StringValue>(ftp + "ServerUsername");
            _FTPServerPassword = WellKnown<StringValue>(ftp + "ServerPassword");
            _FTPServerPassiveMode = WellKnown<BooleanValue>(ftp + "ServerPassiveMode");
            _FTPServerConnectionMode = WellKnown<EnumerationValue>(ftp + "ConnectionMode");
            _UpdateFTPServerSettingsCommandValue = WellKnown<CommandValue>(ftp + "UpdateServerSettings");

            _ImageExportImageFilter = WellKnown<EnumerationValue>(imageExport + "ImageFilter");
            _ImageExportImageType = WellKnown<EnumerationValue>(imageExport + "ImageType");
            _ImageExportFrameTransmitControl = WellKnown<EnumerationValue>(imageExport + "FrameTransmitControl");
            _ImageExportPortNumber = WellKnown<Integer32Value>(imageExport + "PortNumber");
            _ImageExportChannelType = WellKnown<EnumerationValue>(imageExport + "ChannelType");
            _ImageExportFTPFileNameUseDeviceName = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_DeviceName");
            _ImageExportFTPFileNameUseFrameNumber = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_FrameNumber");
            _ImageExportFTPFileNameUseSlotNumber = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_SlotNumber");
            _ImageExportFTPFileNameUseInspectionName = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_InspName");
            _ImageExportFTPFileNameUsePassFail = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_PassFail");
            _ImageExportFTPFileNameUseGUICustomString = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_GUI_CustomString");
            _ImageExportFTPFileNameGUICustomString = WellKnown<StringValue>(imageExport + "FTP_Filename_GUI_CustomString");
            _ImageExportFTPFileNameUseIECustomString = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_IE_CustomString");

            _IndustrialProtocolsMode = WellKnown<EnumerationValue>(industrial + "Mode");
            _IndustrialProtocolsWordFormat = WellKnown<EnumerationValue>(industrial + "WordFormat");
            _IndustrialProtocolsStringPacking = WellKnown<EnumerationValue>(industrial + "StringPacking");
            _IndustrialProtocolsStringLengths = WellKnown<EnumerationValue>(industrial + "StringLengths");
            _IndustrialEthernetMapDataValue = WellKnown<ByteArrayValue>(industrial + "Map");
            _IndustrialEthernetResetMapCommandValue = WellKnown<CommandValue>(industrial + "ResetMap");

            _DataExportChannel = WellKnown<EnumerationValue>(dataExport + "State");
            _DataExportFilter = WellKnown<EnumerationValue>(dataExport + "ExportFilter");
            _DataExportPortNumber = WellKnown<Integer32Value>(dataExport + "PortNumber");
            _DataExportFrameTransmitControl = WellKnown<EnumerationValue>(dataExport + "FrameTransmitControl");
            _DataExportMapDataValue = WellKnown<ByteArrayValue>(dataExport + "Map");
            _DataExportResetMapCommandValue = WellKnown<CommandValue>(dataExport + "ResetMap");

            _SerialPortBaudRate = WellKnown<EnumerationValue>(serial + "BaudRate");
            _SerialPortDataBits = WellKnown<EnumerationValue>(serial + "DataBits");
            _SerialPortParityControl = WellKnown<EnumerationValue>(serial + "ParityControl");
            _SerialPortStopBits = WellKnown<EnumerationValue>(serial + "StopBits");

            // The discrete lines are listed one by one; each line number has its own Definition,
            // Pin, Status and CableColor ID.
            _DIO1Definition = WellKnown<DIO_DefinitionValue>("Sensor.IO.Discretes.DIO_1.Definition");
            _DIO2Definition = WellKnown<DIO_DefinitionValue>("Sensor.IO.Discretes.DIO_2.Definition");
            _DIO3Definition = WellKnown<DIO_DefinitionValue>("Sensor.IO.Discretes.DIO_3.Definition");
            _DIO4Definition = WellKnown<DIO_DefinitionValue>("Sensor.IO.Discretes.DIO_4.Definition");
            _DIO5Definition = WellKnown<DIO_DefinitionValue>("Sensor.IO.Discretes.DIO_5.Definition");
            _DIO1Pin = WellKnown<Integer16Value>("Sensor.IO.Discretes.DIO_1.Pin");
            _DIO2Pin = WellKnown<Integer16Value>("Sensor.IO.Discretes.DIO_2.Pin");
            _DIO3Pin = WellKnown<Integer16Value>("Sensor.IO.Discretes.DIO_3.Pin");
            _DIO4Pin = WellKnown<Integer16Value>("Sensor.IO.Discretes.DIO_4.Pin");
            _DIO5Pin = WellKnown<Integer16Value>("Sensor.IO.Discretes.DIO_5.Pin");
            _DIO1Status = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_1.Status");
            _DIO2Status = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_2.Status");
            _DIO3Status = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_3.Status");
            _DIO4Status = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_4.Status");
            _DIO5Status = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_5.Status");
            _DIO1CableColor = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_1.CableColor");
            _DIO2CableColor = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_2.CableColor");
            _DIO3CableColor = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_3.CableColor");
            _DIO4CableColor = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_4.CableColor");
            _DIO5CableColor = WellKnown<EnumerationValue>("Sensor.IO.Discretes.DIO_5.CableColor");

            _RebootSensorCommandValue = WellKnown<CommandValue>("Sensor.System.Reboot");
            _ConfigurationResetCommandValue = WellKnown<CommandValue>("Sensor.System.ConfigurationReset");
            _SystemErrorValue = WellKnown<BooleanValue>("Sensor.System.Error");
            _ClearSystemErrorCommandValue = WellKnown<CommandValue>("Sensor.System.ClearError");
            _MinimumHoldReadyTime = WellKnown<Uint32Value>("Sensor.System.MinimumHoldReadyTime");
            _MinimumHoldReadyTimeEnabled = WellKnown<BooleanValue>("Sensor.System.MinimumHoldReadyTimeEnabled");
            _EnableDebugInfoLogsValue = WellKnown<BooleanValue>("Sensor.System.DebugLog.EnableInfo");
            _EnableDebugErrorLogsValue = WellKnown<BooleanValue>("Sensor.System.DebugLog.EnableErrors");
            _ResetSystemDebugLogCommandValue = WellKnown<CommandValue>("Sensor.System.DebugLog.Reset");
            _UserProfileValue = WellKnown<ByteArrayValue>("Sensor.System.UserProfile");
            _UserProfileResetFeaturesMapCommandValue = WellKnown<CommandValue>("Sensor.System.UserProfile.ResetFeatures");
            _CalibrationSettingsDataValue = WellKnown<ByteArrayValue>("Sensor.System.Calibration");
            _CalibrationFeedbackComputedValue = WellKnown<BooleanValue>("Sensor.System.Calibration.FeedbackComputed");
            _RWCCalibrationsValue = WellKnown<ByteArrayValue>("Sensor.System.Calibration.RWCCalibrations");
            _EditCalibrationCommandValue = WellKnown<CommandValue>("Sensor.System.Calibration.Edit");
            _ApplyCalibrationCommandValue = WellKnown<CommandValue>("Sensor.System.Calibration.Apply");
            _AbortCalibrationCommandValue = WellKnown<CommandValue>("Sensor.System.Calibration.Abort");
            _AvailableToolListValue = WellKnown<EnumListValue>("Sensor.System.AvailableTools");

            // The five lines are filtered on Definition alone; for example, a sensor that defines
            // only DIO_1 to DIO_3 yields three entries numbered 1 to 3, and a kept entry may still
            // hold a null pin, status or cable color.
            _DIO_InfoList = new[]
            {
                new DIO_Info(1, _DIO1Definition, _DIO1Pin, _DIO1Status, _DIO1CableColor),
                new DIO_Info(2, _DIO2Definition, _DIO2Pin, _DIO2Status, _DIO2CableColor),
                new DIO_Info(3, _DIO3Definition, _DIO3Pin, _DIO3Status, _DIO3CableColor),
                new DIO_Info(4, _DIO4Definition, _DIO4Pin, _DIO4Status, _DIO4CableColor),
                new DIO_Info(5, _DIO5Definition, _DIO5Pin, _DIO5Status, _DIO5CableColor),
            }.Where(dio => dio.Definition != null).ToArray();

            // Features are taken from which values exist; the fourth argument needs both platform
            // values, so a sensor that has PlatformNumericId but lacks PlatformVersion gets false
            // there.
            _FeatureFlags = new FeatureFlags(_globalCRCValue != null, _MinimumHoldReadyTime != null, _UserProfileValue != null,
                _PlatformNumericIdValue != null && _PlatformVersionValue != null);
            _FeatureFlags.SupportsFeatureFTP = _FTPServerIPAddress != null;
            // SupportsInputString reads _Sensor, which is already set when this runs.
            _FeatureFlags.SupportsFeatureInputString = SupportsInputString;
            _FeatureFlags.SupportsNumDecimalDigitsPrecision = _CalibrationSettingsDataValue != null;
            // These probe IDs are not kept in fields; only whether the sensor has them is
            // recorded.
            _FeatureFlags.SupportsFeatureInputStringExt =
                WellKnown<EnumerationValue>("Sensor.Communications.Channels.DataExport.MissingValueFormat_Numeric.PublishControl_Numeric") != null;
            _FeatureFlags.SupportsFeatureSerialPort = _SerialPortBaudRate != null;
            _FeatureFlags.SupportsFeatureDataExport = _DataExportPortNumber != null;
            _FeatureFlags.SupportsFeatureImageExportImageType = _ImageExportImageType != null;
            _FeatureFlags.SupportsTextOnExportImage = WellKnown<BooleanValue>(imageExport + "FTP_Filename_Use_Delimiter") != null;
            _FeatureFlags.SupportsFeatureIndustrialEthernetMaps = _IndustrialEthernetMapDataValue != null;
            _FeatureFlags.SupportsFeatureModbusUnitID0 = WellKnown<EnumerationValue>(industrial + "ModbusUID0Enable") != null;
            // ToList takes a snapshot of every non-command value, so values added to DataValueSet
            // later are not in this list.
            _DeviceSettingsDataValues = _Sensor.DataValueSet.Where(v => !(v is CommandValue)).ToList();
        }

        #endregion

        #region --- Events ---

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<SensorSessionServiceEventArgs> ServiceStateUpdated;
        public event EventHandler CapturedInspectionReceived;
        public event EventHandler<ChangeSetNotifierEventArgs> NewDeviceSettingsReceived;
        public event EventHandler<ChangeSetNotifierEventArgs> NewInspectionDefinitionReceived;
        public event EventHandler<ChangeSetNotifierEventArgs> NewInspectionInputsReceived;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a listener that unsubscribes
        /// between the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireEvent_ServiceStateUpdated(ServiceStateType serviceState, Sensor sensor)
        {
            EventHandler<SensorSessionServiceEventArgs> handler = ServiceStateUpdated;
            if (handler != null)
            {
                handler(this, new SensorSessionServiceEventArgs(serviceState, sensor));
            }
        }

        private void FireEvent_CapturedInspectionReceived()
        {
            EventHandler handler = CapturedInspectionReceived;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each of the three change-set events goes through FireChangeSetEvent, so the changed
        /// values are applied before any listener runs.
        /// </summary>
        private void FireEvent_NewDeviceSettingsReceived(ChangeSet changeSet)
        {
            FireChangeSetEvent(NewDeviceSettingsReceived, changeSet);
        }

        private void FireEvent_NewInspectionDefinitionReceived(ChangeSet changeSet)
        {
            FireChangeSetEvent(NewInspectionDefinitionReceived, changeSet);
        }

        private void FireEvent_NewInspectionInputsReceived(ChangeSet changeSet)
        {
            FireChangeSetEvent(NewInspectionInputsReceived, changeSet);
        }

        /// <summary>
        /// Takes the sensor's changed values into the session's values, then tells the
        /// listeners. A value with a request still pending keeps its own, since the request's
        /// answer follows.
        /// </summary>
        private void FireChangeSetEvent(EventHandler<ChangeSetNotifierEventArgs> handler, ChangeSet changeSet)
        {
            // The sensor is read once into a local; before the device dictionary has loaded there
            // are no values to update, but listeners are still notified.
            Sensor sensor = _Sensor;
            if (sensor != null)
            {
                foreach (KeyValuePair<string, string> change in changeSet.ChangedValues)
                {
                    // Keys that the sensor's dictionary lacks give null and are skipped, and
                    // command values are never overwritten.
                    DataValue value = sensor.GetDataValue(change.Key);
                    if (value != null && !(value is CommandValue) && !value.IsRequestPending)
                    {
                        // The change text is unescaped before it is handed to the value.
                        value.SetValueFromServer(ValueText.Unescape(change.Value));
                    }
                }
            }
            // The delegate was read from the event when FireEvent_* called this method; it is null
            // when nobody listens.
            if (handler != null)
            {
                handler(this, new ChangeSetNotifierEventArgs(changeSet));
            }
        }

        #endregion

        #region --- Properties ---

        /// <summary>
        /// Whether the last StartService was for an emulator.
        /// </summary>
        public bool WasEmulatorConnectAttempted { get; private set; }

        /// <summary>
        /// Goes back to true when the calibration settings value's request completes, and raises a
        /// change of the same name at that point.
        /// </summary>
        public bool IsCalibrationSendRequestCompleted
        {
            get { return _IsCalibrationSendRequestCompleted; }
        }

        /// <summary>
        /// The user logged in on the connected sensor; empty when none is.
        /// </summary>
        public string CurrentUser
        {
            get { return _ActiveDescriptor == null ? string.Empty : _ActiveDescriptor.LoginName; }
        }

        public bool SupportsInputString
        {
            // False before the sensor exists; only whether the input string port number value
            // exists matters, not what it holds.
            get { return _Sensor != null && _Sensor.GetDataValue("Sensor.Communications.Channels.InputString.PortNumber") != null; }
        }

        #endregion

        #region --- Start sequence ---

        /// <summary>
        /// A cancelled ping, or one that finishes after the start has ended or been stopped, is
        /// ignored.
        /// </summary>
        private void OnSensorPingCompleted(object sender, PingCompletedEventArgs e)
        {
            if (e.Cancelled || ServiceState != ServiceStateType.SERVICE_STARTING)
            {
                return;
            }
            // The pinging indicator is cleared whatever the ping's result.
            _ScopeChannels.Pinging.State = false;
            // Found only when there was no error, a reply came back and its status is Success; a
            // timed-out reply gives DEVICE_NOT_FOUND.
            bool found = e.Error == null && e.Reply != null && e.Reply.Status == IPStatus.Success;
            _SensorPingerState = found ? PingerStateType.DEVICE_FOUND : PingerStateType.DEVICE_NOT_FOUND;

            // A sensor that doesn't answer the ping may still take the connection (pings can be
            // blocked), so the command channel is opened either way.
            ServiceStatusInfo = "Establishing Connection: Command Channel (Ping: " + _SensorPingerState + ")";
            _CommandPort.OpenConnection(ActiveDescriptor.IPAddress.Text,
                ServicePortAssignments.GUICommandChannel, SensorPortConstants.CONNECT_TIMED_OUT_MSEC);
        }

        private void OnCommandPortStateEvent(object sender, PortStateEventArgs e)
        {
            // The connect outcome from the ping handler arrives here as a port event.
            switch (e.EventType)
            {
                case PortEventType.CONNECTED:
                    // A CONNECTED event outside the start is ignored; the request handler is
                    // started before the device dictionary service.
                    if (ServiceState == ServiceStateType.SERVICE_STARTING)
                    {
                        ServiceStatusInfo = "Loading Device Dictionary";
                        _RequestHandlerService.StartService();
                        _DeviceDictionaryService.StartService();
                    }
                    break;
                // Each of these three cases stops the service with the event type in the reason,
                // for example "Command channel: CONNECTION_LOST"; any other event type is ignored.
                case PortEventType.CONNECTION_TIMED_OUT:
                case PortEventType.CONNECTION_LOST:
                case PortEventType.CLOSED_RECEIVE_TIMED_OUT:
                    StopService(true, "Command channel: " + e.EventType);
                    break;
            }
        }

        /// <summary>
        /// Whether a dictionary's arrival lets the start go on; a dictionary that failed to load
        /// aborts the start with its reason.
        /// </summary>
        private bool IsStartContinued(DictionaryEventArgs e)
        {
            // Returns false without stopping again when the start has already ended, so a late
            // dictionary event does no harm.
            if (ServiceState != ServiceStateType.SERVICE_STARTING)
            {
                return false;
            }
            if (!e.IsLoaded)
            {
                StopService(true, e.Info);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Step three of the start: builds the sensor model and then hands over to the layout
        /// dictionary.
        /// </summary>
        private void OnDeviceDictionaryEvent(object sender, DictionaryEventArgs e)
        {
            if (!IsStartContinued(e))
            {
                return;
            }

            // The sensor is built from the values, inspection and dictionary that the device
            // dictionary service has just loaded.
            _Sensor = new Sensor(ActiveDescriptor, _DeviceDictionaryService.Values, _DeviceDictionaryService.Inspection, _DeviceDictionaryService.Dictionary);
            // The order matters: the request handler is set on all values first,
            // BindToWellKnownValues reads _Sensor and fills the fields and _FeatureFlags, and
            // AttachWellKnownValueHandlers depends on both.
            AttachFixedValueList();
            BindToWellKnownValues();
            AttachWellKnownValueHandlers();
            // Empty when the sensor has no model number value; OnModelNumberValueUpdated refreshes
            // it later.
            _DeviceTypeID = _ModelNumberValue == null ? "" : _ModelNumberValue.ActualValue;
            FirePropertyChanged("Sensor");

            ServiceStatusInfo = "Loading Layout Dictionary";
            // The layout dictionary is loaded only after the device dictionary; its event runs the
            // last step of the start.
            _LayoutDictionaryService.StartService();
        }

        /// <summary>
        /// Reads the device dictionary again and puts its tools in place of the inspection's (the
        /// inspection's own values follow the change sets), their values sending requests through
        /// the request handler like the others.
        /// </summary>
        private void ReloadInspectionTools()
        {
            // A blocking request on the command port; a reply that is not OK, or a session without
            // a sensor, leaves the current tools in place.
            CommandReply reply = CommandExchange.For(_CommandPort).Request("READ", "DICTIONARY");
            if (!reply.IsOk || _Sensor == null)
            {
                return;
            }
            // A null payload is parsed as an empty string, and the new tools are put into a list
            // before the old ones are touched.
            List<Tool> tools = DeviceDictionaryParser.Parse(reply.Payload ?? "").Inspection.Tools.ToList();
            // The old tool values lose their request handler before the tools are cleared, so
            // values that leave the inspection no longer send requests.
            DetachInspectionDataValues();
            _Sensor.Inspection.Tools.Clear();
            foreach (Tool tool in tools)
            {
                _Sensor.Inspection.Tools.Add(tool);
            }
            foreach (DataValue value in InspectionDataValues())
            {
                value.RequestHandler = _RequestHandlerService;
            }
        }

        private void OnLayoutDictionaryEvent(object sender, DictionaryEventArgs e)
        {
            if (!IsStartContinued(e))
            {
                return;
            }

            // The layout source the service loaded becomes the sensor's layout dictionary.
            _Sensor.LayoutDictionary = BelveTor.Model.Layouts.LayoutDictionary.Create(_LayoutDictionaryService.LayoutSource);
            string address = ActiveDescriptor.IPAddress.Text;
            // Every remaining service is started with the same IP address text from the active
            // descriptor.
            _LiveDeviceStatusService.StartService(address);
            _SystemDebugLogService.StartService(address);
            _ChangeSetCaptureService.StartService(address);
            _InspectionCaptureService.StartService(address);
            _BackgroundInspectionCaptureService.StartService(address);
            _InspectionLogsCaptureService.StartService(address);
            _MaintenanceService.StartService(address);

            ServiceStatusInfo = "Running";
            // Set only after every service has been started; from now on IsStartContinued ignores
            // any further dictionary events.
            ServiceState = ServiceStateType.SERVICE_RUNNING;
            _ScopeChannels.Running.State = true;
        }

        private void OnServiceEvent(object sender, ServiceEventArgs e)
        {
            // A failure is counted and logged here only; the session keeps running.
            if (e.IsFailure)
            {
                _TotalServiceFailures++;
                Log.ErrorFormat("{0}: {1}", e.ServiceName, e.Info);
            }
        }

        #endregion

        #region --- Value handlers ---

        /// <summary>
        /// Every value of the sensor sends its requests through the request handler.
        /// </summary>
        private void AttachFixedValueList()
        {
            // AllValues includes the inspection tools' values as well as the sensor's own.
            foreach (DataValue value in AllValues())
            {
                value.RequestHandler = _RequestHandlerService;
            }
        }

        private IEnumerable<DataValue> AllValues()
        {
            return _Sensor.DataValueSet.Concat(InspectionDataValues());
        }

        private IEnumerable<DataValue> InspectionDataValues()
        {
            return _Sensor.Inspection.Tools.SelectMany(t => t.Values);
        }

        /// <summary>
        /// Clears only the sensor's own values; the tools' values need DetachInspectionDataValues
        /// as well.
        /// </summary>
        private void DetachFixedValueList()
        {
            foreach (DataValue value in _Sensor.DataValueSet)
            {
                value.RequestHandler = null;
            }
        }

        private void DetachInspectionDataValues()
        {
            foreach (DataValue value in InspectionDataValues())
            {
                value.RequestHandler = null;
            }
        }

        /// <summary>
        /// Each hookup is guarded because a value the sensor lacks is null. Where the handler is
        /// also called once right away, the session's derived state matches the current value
        /// without waiting for a change; the directory and model number values are not primed like
        /// this.
        /// </summary>
        private void AttachWellKnownValueHandlers()
        {
            if (_InspectionDirectoryValue != null)
                _InspectionDirectoryValue.ClientRequestCompleted += OnInspectionDirectoryValueUpdated;
            if (_ModelNumberValue != null)
                _ModelNumberValue.ClientRequestCompleted += OnModelNumberValueUpdated;
            if (_AvailableToolListValue != null)
            {
                _AvailableToolListValue.ClientRequestCompleted += OnAvailableToolListValueUpdated;
                // The event args are passed as null; the handler does not read them.
                OnAvailableToolListValueUpdated(_AvailableToolListValue, null);
            }
            if (_IndustrialEthernetMapDataValue != null)
            {
                _IndustrialEthernetMapDataValue.PropertyChanged += OnIndustrialEthernetMapValueUpdated;
                // "ActualValue" is passed so that the handler's property-name check lets the call
                // through.
                OnIndustrialEthernetMapValueUpdated(_IndustrialEthernetMapDataValue, new PropertyChangedEventArgs("ActualValue"));
            }
            if (_DataExportMapDataValue != null)
            {
                _DataExportMapDataValue.PropertyChanged += OnDataExportMapDataValue_PropertyChanged;
                OnDataExportMapDataValue_PropertyChanged(_DataExportMapDataValue, new PropertyChangedEventArgs("ActualValue"));
            }
            if (_CompatiblePlatformsValue != null)
            {
                _CompatiblePlatformsValue.PropertyChanged += OnCompatiblePlatformsValue_PropertyChanged;
                OnCompatiblePlatformsValue_PropertyChanged(_CompatiblePlatformsValue, new PropertyChangedEventArgs("ActualValue"));
            }
            // Gated on the feature flag rather than on a null check, and _UserProfileValue is used
            // directly inside it; the profile is built for the user named by CurrentUser.
            if (_FeatureFlags.SupportsFeatureUserProfiles)
            {
                _UserProfile = new UserProfile(_UserProfileValue, CurrentUser);
                _UserProfileValue.PropertyChanged += OnUserProfileDataValue_PropertyChanged;
            }
            if (_CalibrationSettingsDataValue != null)
            {
                _CalibrationSettingsDataValue.PropertyChanged += OnCalibrationSettingsValueUpdated;
                _CalibrationSettingsDataValue.ClientRequestCompleted += _CalibrationSettingsDataValue_ClientRequestCompleted;
                // The first call fills the calibration settings only if the current bytes have the
                // required size.
                OnCalibrationSettingsValueUpdated(_CalibrationSettingsDataValue, new PropertyChangedEventArgs("ActualValue"));
            }
            if (_CalibrationFeedbackComputedValue != null)
            {
                Bind(_CalibrationFeedbackComputedValue, OnCalibrationFeedbackComputedUpdated);
                // The current flag value is copied into the calibration settings straight away.
                OnCalibrationFeedbackComputedUpdated(_CalibrationFeedbackComputedValue.ActualValue);
            }
            // Each change of the FOV maximum values raises the matching property name; the new
            // value is not used.
            if (_FOVMaximumWidthValue != null)
                Bind(_FOVMaximumWidthValue, width => FirePropertyChanged("FOVMaximumWidth"));
            if (_FOVMaximumHeightValue != null)
                Bind(_FOVMaximumHeightValue, height => FirePropertyChanged("FOVMaximumHeight"));
        }

        private void OnInspectionDirectoryValueUpdated(object sender, ClientRequestCompletedEventArgs e)
        {
            // Keeps count of completed directory reads; the live status handler compares this
            // count with the sensor's own count.
            _InspectionDirectoryChangeCount++;
            FirePropertyChanged("InspectionDirectory");
        }

        private void OnModelNumberValueUpdated(object sender, ClientRequestCompletedEventArgs e)
        {
            // A null model number gives an empty device type ID.
            _DeviceTypeID = _ModelNumberValue.ActualValue ?? "";
            FirePropertyChanged("DeviceTypeID");
        }

        /// <summary>
        /// The tool box offers the fixed tool entries whose type the sensor lists as available.
        /// </summary>
        private void OnAvailableToolListValueUpdated(object sender, ClientRequestCompletedEventArgs e)
        {
            // The tool box follows the order of this array, not the sensor's list; for example, a
            // sensor listing Blob before Area still gets Area before Blob.
            ToolBoxEntry[] allTools =
            {
                _ToolCamera, _ToolArea, _ToolAverageGray, _ToolBarcode, _ToolBead, _ToolBlemish, _ToolBlob, _ToolEdge, _ToolLocateEx,
                _ToolMatch, _ToolMath, _ToolMeasure, _ToolObject, _ToolLogic, _ToolLineDetect, _ToolCircleDetect,
            };
            // A null list is treated as empty, which leaves the tool box empty; an entry listed
            // twice by the sensor is still added once, since the loop runs over allTools.
            List<string> available = (_AvailableToolListValue.ActualValue ?? new List<Model.Dictionary.EnumerationEntry>()).Select(t => t.TextID).ToList();
            _ToolBox.Clear();
            foreach (ToolBoxEntry tool in allTools.Where(t => available.Contains(t.TextID)))
            {
                _ToolBox.Add(tool);
            }
        }

        private void OnIndustrialEthernetMapValueUpdated(object sender, PropertyChangedEventArgs e)
        {
            // Only ActualValue changes with non-null bytes are taken; null bytes leave the
            // existing map as it was.
            if (e.PropertyName == "ActualValue" && _IndustrialEthernetMapDataValue.ActualValue != null)
            {
                // The bytes are copied out of the value's list before the map reads them.
                byte[] mapData = _IndustrialEthernetMapDataValue.ActualValue.ToArray();
                if (_IndustrialEthernetMap == null)
                    _IndustrialEthernetMap = new IndustrialEthernetMap(mapData, _IndustrialEthernetMapDataValue);
                else
                    _IndustrialEthernetMap.FromSensor(mapData);
                FirePropertyChanged("IndustrialEthernetMap");
            }
        }

        private void OnDataExportMapDataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue" && _DataExportMapDataValue.ActualValue != null)
            {
                // A new map replaces the old one on each change, unlike the industrial map, which
                // is updated in place; a holder of the previous instance keeps the old data.
                _DataExportMap = new DataExportMap(_DataExportMapDataValue.ActualValue.ToArray(), _DataExportChannel, _DataExportMapDataValue);
                FirePropertyChanged("DataExportMap");
            }
        }

        private void OnCompatiblePlatformsValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue" && _CompatiblePlatformsValue.ActualValue != null)
            {
                // Null bytes leave the previous platform info in place.
                _CompatiblePlatformInfo = CompatiblePlatformAndVersionInfo.FromBytes(_CompatiblePlatformsValue.ActualValue.ToArray());
                FirePropertyChanged("CompatiblePlatformInfo");
            }
        }

        private void OnUserProfileDataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignored until AttachWellKnownValueHandlers has created the profile.
            if (e.PropertyName == "ActualValue" && _UserProfile != null)
            {
                _UserProfile.Load();
                FirePropertyChanged("UserProfile");
            }
        }

        private void OnCalibrationSettingsValueUpdated(object sender, PropertyChangedEventArgs e)
        {
            // The bytes are read before the property name is checked, so they are read on every
            // property change.
            List<byte> bytes = _CalibrationSettingsDataValue.ActualValue;
            // Only an array of exactly the required size is taken; a shorter or longer one leaves
            // the calibration settings as they were.
            if (e.PropertyName == "ActualValue" && bytes != null && bytes.Count == _CalibrationSettings.RequiredStreamSizeBytes)
            {
                // The reader works on a copy of the bytes and is also given the byte count.
                _CalibrationSettings.FromStream(new System.IO.BinaryReader(new System.IO.MemoryStream(bytes.ToArray())), bytes.Count);
                FirePropertyChanged("CalibrationSettings");
            }
        }

        private void OnCalibrationFeedbackComputedUpdated(bool computed)
        {
            // Stores the flag in the calibration settings and raises the same CalibrationSettings
            // change as a settings update.
            _CalibrationSettings.Calibration_Feedback_Computed = computed;
            FirePropertyChanged("CalibrationSettings");
        }

        private void _CalibrationSettingsDataValue_ClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            // Set on every completion of the calibration value's request; the result in e is not
            // checked.
            _IsCalibrationSendRequestCompleted = true;
            FirePropertyChanged("IsCalibrationSendRequestCompleted");
        }

        /// <summary>
        /// Calls onComplete once, when the command's next request has completed: with null when
        /// the sensor accepted it, or with the sensor's error.
        /// </summary>
        private void AttachOnCompletedAction(CommandValue command, Action<CommandValueException> onComplete)
        {
            // Declaring the handler as null first lets the lambda refer to itself, so it
            // unsubscribes on its first run and onComplete is called once for each attach.
            EventHandler<ClientRequestCompletedEventArgs> handler = null;
            handler = (sender, e) =>
            {
                command.ClientRequestCompleted -= handler;
                // The result comes from command.LastError at completion time, not from the event
                // args.
                onComplete(command.LastError == null ? null : new CommandValueException(command));
            };
            command.ClientRequestCompleted += handler;
        }

        #endregion

        #region --- Service handlers ---

        private void OnRequestHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the change set capture's sequence number equal to the request handler's after
            // each change.
            if (e.PropertyName == "SequenceNumber")
            {
                _ChangeSetCaptureService.ActiveSequenceNumber = _RequestHandlerService.SequenceNumber;
            }
        }

        /// <summary>
        /// A change of the loaded inspection or of the inspection directory on the sensor is read
        /// back into the session's values.
        /// </summary>
        private void OnLiveDeviceStatusRawDeviceStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The status is read once, and each branch handles one property name; for example, a
            // slot change from 2 to 5 stores 5 and pulls the inspection number and name.
            DeviceStatus status = _LiveDeviceStatusService.RawDeviceStatus;
            if (e.PropertyName == "ActiveInspectionSlotNumber" && status.ActiveInspectionSlotNumber != _ActiveInspectionSlotNumber)
            {
                _ActiveInspectionSlotNumber = status.ActiveInspectionSlotNumber;
                PullIfBound(_InspectionNumberValue);
                PullIfBound(_InspectionNameValue);
            }
            else if (e.PropertyName == "ActiveInspectionCRC")
            {
                // Recorded on every notification without comparing it with the previous CRC.
                _ActiveInspectionCRC = status.ActiveInspectionCRC;
            }
            else if (e.PropertyName == "InspectionDirectoryChangeCount" && status.InspectionDirectoryChangeCount != _InspectionDirectoryChangeCount)
            {
                // The field is not changed here; it goes up by one when the directory read
                // completes, in OnInspectionDirectoryValueUpdated.
                PullIfBound(_InspectionDirectoryValue);
            }
            else if (e.PropertyName == "DeviceHourCount" || e.PropertyName == "DeviceUpTimeTicks" || e.PropertyName == "DeviceUpTimeDivisor")
            {
                // A change to any of the three time properties passes all three current values on.
                _SystemDebugLogService.UpdateSystemTime(status.DeviceHourCount, status.DeviceUpTimeTicks, status.DeviceUpTimeDivisor);
            }
        }

        private static void PullIfBound(DataValue value)
        {
            // Skips a value the sensor lacks, a value with no request handler (before attach or
            // after detach) and a value whose request is still pending, so pulls never overlap.
            if (value != null && value.RequestHandler != null && !value.IsRequestPending)
            {
                value.PullValueFromServer();
            }
        }

        private void OnCapturedInspectionReceived(object sender, EventArgs e)
        {
            // The received, frozen-for-preview, frozen-for-teach and background-received events
            // all lead to the one CapturedInspectionReceived event.
            FireEvent_CapturedInspectionReceived();
        }

        private void OnCapturedInspectionFrozenForPreview(object sender, EventArgs e)
        {
            FireEvent_CapturedInspectionReceived();
        }

        private void OnCapturedInspectionFrozenForTeach(object sender, EventArgs e)
        {
            FireEvent_CapturedInspectionReceived();
        }

        private void OnBackgroundInspectionReceived(object sender, EventArgs e)
        {
            FireEvent_CapturedInspectionReceived();
        }

        private void OnBackgroundPreviewAborted(object sender, EventArgs e)
        {
            // A background abort is reported only through the status text; the service state does
            // not change.
            ServiceStatusInfo = "Background preview aborted";
        }

        private void OnBackgroundTeachAborted(object sender, EventArgs e)
        {
            ServiceStatusInfo = "Background teach aborted";
        }

        #endregion
    }
}
