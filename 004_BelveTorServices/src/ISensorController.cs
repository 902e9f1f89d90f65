/*
 * Declares the contract that screens use to reach a sensor session, without saying how it is
 * carried out. Five events announce a changed service state, a captured inspection, and newly
 * received device settings, inspection definitions and inspection inputs. The session's sensor
 * values are exposed as typed value objects next to capability flags such as SupportsGlobalCRC,
 * and through the interface all are read-only apart from IsMaxToolsReached and
 * CalibrationSettings. Methods send commands for inspections, addressed by ushort slot number, and
 * for tools, addressed by int index. IInspectionNotifier is a narrower view holding only the
 * sensor and its feature flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.DataExport;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Inspections;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    /// <summary>
    /// What the screens use of the sensor session: the sensor's values and the commands sent to
    /// it.
    /// </summary>
    public interface ISensorController
    {
        event EventHandler<SensorSessionServiceEventArgs> ServiceStateUpdated;
        /// <summary>
        /// Declared with plain EventHandler, so it passes no data about the capture, unlike the
        /// change-set events that follow.
        /// </summary>
        event EventHandler CapturedInspectionReceived;
        event EventHandler<ChangeSetNotifierEventArgs> NewDeviceSettingsReceived;
        event EventHandler<ChangeSetNotifierEventArgs> NewInspectionDefinitionReceived;
        event EventHandler<ChangeSetNotifierEventArgs> NewInspectionInputsReceived;

        Sensor Sensor { get; }
        bool IsEmulator { get; }
        SensorFamily Family { get; }
        FeatureFlags FeatureFlags { get; }
        LiveDeviceStatusService LiveDeviceStatusService { get; }
        int FOVMaximumWidth { get; }
        int FOVMaximumHeight { get; }
        bool SupportsGlobalCRC { get; }
        bool SupportsMinHoldReadyTime { get; }
        bool SupportsVMBandwidthLimit { get; }
        Integer32Value VMBandwidthLimit { get; }
        bool SupportsInputString { get; }
        /// <summary>
        /// One of the two members a caller can set through the interface; the other is
        /// CalibrationSettings.
        /// </summary>
        bool IsMaxToolsReached { get; set; }
        ObservableCollection<ToolBoxEntry> ToolBox { get; }
        TransformSettings CalibrationSettings { get; set; }
        List<TransformModeType> AvailableCalibrationModes { get; }
        List<UnitsType> AvailableCalibrationUnits { get; }
        IEnumerable<DIO_Info> DIO_InfoList { get; }
        DataExportMap DataExportMap { get; }
        IndustrialEthernetMap IndustrialEthernetMap { get; }
        UserProfile UserProfile { get; }

        StringValue NameValue { get; }
        StringValue ModelNumberValue { get; }
        StringValue SerialNumberValue { get; }
        StringValue SeriesIDValue { get; }
        StringValue FamilyIDValue { get; }
        StringValue FirmwareVersionValue { get; }
        StringValue BuildNumberValue { get; }
        StringValue ReleaseTypeValue { get; }
        StringValue IPAddressValue { get; }
        StringValue MACAddressValue { get; }
        StringValue SubnetMaskValue { get; }
        StringValue GatewayValue { get; }
        EnumerationValue MaxNegotiationSpeedValue { get; }
        EnumListValue AllowedMaxNegotiationSpeedListValue { get; }
        EnumerationValue CurrentNegotiationSpeedValue { get; }
        Uint32Value PlatformNumericIdValue { get; }
        Uint32Value PlatformVersionValue { get; }
        Integer32Value BootCountValue { get; }
        Integer32Value HourCountValue { get; }
        TimeStampValue UptimeValue { get; }
        Integer32Value StartupInspectionNumber { get; }
        BooleanValue SystemErrorValue { get; }
        BooleanValue EnableDebugInfoLogsValue { get; }
        BooleanValue EnableDebugErrorLogsValue { get; }
        Uint32Value MinimumHoldReadyTime { get; }
        BooleanValue MinimumHoldReadyTimeEnabled { get; }
        EnumListValue AvailableToolListValue { get; }
        InspectionInfoListValue InspectionDirectory { get; }
        ByteArrayValue IndustrialEthernetMapDataValue { get; }
        ByteArrayValue RWCCalibrations { get; }
        EnumerationValue IndustrialProtocolsMode { get; }

        void Snap();
        void ProductChange(ushort inspectionNumber);
        /// <summary>
        /// Callbacks of this kind take a CommandValueException, whose message is the sensor's error
        /// text when it refuses a command.
        /// </summary>
        void AddInspection(Action<CommandValueException> onComplete);
        /// <summary>
        /// onComplete defaults to null here, so callers may leave it out; the other inspection
        /// commands that take a callback require it.
        /// </summary>
        void AddNewInspection(ushort inspectionNumber, string inspectionName, Action<CommandValueException> onComplete = null);
        /// <summary>
        /// Copy, Move and Rename answer with a bool, while Add and Remove return nothing.
        /// </summary>
        bool CopyInspection(ushort sourceSlotNum, ushort destinationSlotNum, string newName, Action<CommandValueException> onComplete);
        bool MoveInspection(ushort sourceSlotNum, ushort destinationSlotNum);
        bool RenameInspection(ushort slotNum, string newName, Action<CommandValueException> onComplete);
        void RemoveInspection(ushort inspectionNumber, Action<CommandValueException> onComplete);
        void RemoveInspections(IEnumerable<ushort> inspectionNumbers, Action<CommandValueException> onComplete);
        /// <summary>
        /// The return type is the same outcome enumeration that
        /// MaintenanceService.UploadInspectionToSensor returns.
        /// </summary>
        BelveTor.Model.MaintenanceOperationEventType UploadInspection(ushort inspectionNumber, byte[] buffer);
        byte[] DownloadInspection(ushort inspectionNumber);
        void AddTool(string toolTypeName);
        void MoveTool(int sourceToolIndex, int targetToolIndex);
        void CopyTool(int toolIndex);
        void RemoveTool(int toolIndex);
        /// <summary>
        /// Tools are addressed by int index, whereas inspections use ushort slot numbers.
        /// </summary>
        void RemoveAllToolsFrom(int toolIndex);
        void ClearSystemError();
        /// <summary>
        /// Of the settings updates, only this one takes a completion callback;
        /// FTPServerSettingsUpdate has none.
        /// </summary>
        void EthernetSettingsUpdate(string ipAddress, string subnetMask, string gateway, Action completionAction);
        StringValue FTPServerIPAddress { get; }
        Integer32Value FTPServerPortNumber { get; }
        StringValue FTPServerUserName { get; }
        StringValue FTPServerPassword { get; }
        BooleanValue FTPServerPassiveMode { get; }
        EnumerationValue FTPServerConnectionMode { get; }
        /// <summary>
        /// The connection mode is passed as an int index, while FTPServerConnectionMode exposes it
        /// as an EnumerationValue.
        /// </summary>
        void FTPServerSettingsUpdate(string serverIPAddress, int serverPortNumber, string serverUserName, string serverPassword, bool serverPassiveMode, int serverConnectionModeIndex);
        void ResetIndustrialEthernetMap();
        void ResetDataExportMap();
        void ResetUserProfileFeatures();
    }

    /// <summary>
    /// What the inspection views need of the session.
    /// </summary>
    public interface IInspectionNotifier
    {
        /// <summary>
        /// Sensor and FeatureFlags match ISensorController's by name and type, so one class can
        /// implement both interfaces with a single pair of properties.
        /// </summary>
        Sensor Sensor { get; }
        FeatureFlags FeatureFlags { get; }
    }
}
