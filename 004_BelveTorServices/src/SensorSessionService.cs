/*
 * Runs one sensor session by joining a set of sub-services around a single shared command port.
 * The constructor builds the dictionary, layout and request handler services on that port, and
 * routes every sub-service's ServiceEvent to OnServiceEvent. It also subscribes the capture,
 * change-set and status handlers, gathers all channel status objects into one list, fills the
 * calibration option lists and then starts the worker threads. StartService accepts only a stopped
 * or aborted service, resets the channels and session counters, and records the descriptor. It
 * then starts an asynchronous ping whose result arrives in OnSensorPingCompleted; if the ping
 * cannot be sent, it opens the command connection directly. UnbindFromWellKnownValues drops the
 * cached data value references, and Bind forwards a data value's initialized ActualValue changes
 * to a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Core;
using BelveTor.Model.DeviceDictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.Values;
using BelveTor.Networking.Commands;
using BelveTor.Services.SystemDebugLog;

namespace BelveTor.Services
{
	// ********************************************************************************************************************
	/// <summary>
	/// This class is a service to support different tasks related to the sensor session
	/// </summary>
	// ********************************************************************************************************************
	public partial class SensorSessionService : ISensorController,
										IInspectionNotifier, INotifyPropertyChanged
	{
		// ========================================================================================
		#region --- Private Scope Channels ---

		private readonly SensorSessionServiceChannels _ScopeChannels = Scope.SensorSessionService;

		#endregion Private Scope Channels

		// ========================================================================================
		#region --- Private Variables and Instances ---

		private readonly int MAX_SYSTEM_DEBUG_LOG_ENTRIES = 100000;

		/// <summary>
		/// These services are created by field initializers, so they already exist when the
		/// constructor subscribes to their events and collects their ChannelStatus objects; their
		/// threads start only at the end of the constructor.
		/// </summary>
		private readonly ChangeSetCaptureService _ChangeSetCaptureService = new ChangeSetCaptureService();
		private readonly LiveInspectionCaptureService _InspectionCaptureService = new LiveInspectionCaptureService();
		private readonly InspectionLogsCaptureService _InspectionLogsCaptureService = new InspectionLogsCaptureService();
		private readonly MaintenanceService _MaintenanceService = new MaintenanceService();
		private readonly SystemDebugLogService _SystemDebugLogService = new SystemDebugLogService();
		private readonly LiveDeviceStatusService _LiveDeviceStatusService = new LiveDeviceStatusService();
		private readonly BackgroundInspectionCaptureService _BackgroundInspectionCaptureService = new BackgroundInspectionCaptureService();

		/// <summary>
		/// One Ping instance is reused for every start; StartService cancels any pending
		/// asynchronous ping first, because Ping rejects a new SendAsync while another is still in
		/// progress. Completions are delivered to OnSensorPingCompleted.
		/// </summary>
		private readonly Ping _SensorPinger = new Ping();
		/// <summary>
		/// The single command port shared by the dictionary, layout and request handler services
		/// built in the constructor; its ChannelStatus also appears in _ChannelStatusList.
		/// </summary>
		private readonly SensorCommandPort _CommandPort = new SensorCommandPort("Remote GUI Command", Scope.CommandChannel);

		/// <summary>
		/// Holds channel statuses in the order the constructor adds them; being observable, bound
		/// views see each add as it happens.
		/// </summary>
		private readonly ObservableCollection<ChannelStatus> _ChannelStatusList =
			new ObservableCollection<ChannelStatus>();
		/// <summary>
		/// These statuses are created with a null second argument and have no owning port object
		/// here; the constructor marks each one pre-reserved on a fixed ServicePortAssignments
		/// number.
		/// </summary>
		private ChannelStatus _ChannelStatusSensorDiscovery = new ChannelStatus("Sensor Discovery", null);
		private ChannelStatus _ReservedChannelStatusAdminCommand = new ChannelStatus("Admin Command", null);
		private ChannelStatus _ReservedChannelStatusDiscoveryRedirect = new ChannelStatus("Discovery Redirect", null);
		private ChannelStatus _ReservedChannelStatusSoftwareScope = new ChannelStatus("Software Scope", null);
		private ChannelStatus _ReservedChannelStatusIEDiagnostics = new ChannelStatus("IE Diagnostics", null);
		private ChannelStatus _ReservedChannelStatusMemoryMonitor = new ChannelStatus("Memory Monitor", null);

		private string _DeviceTypeID = "";

		private FeatureFlags _FeatureFlags = new FeatureFlags();
		/// <summary>
		/// Starts as an empty array and empty lists rather than null, so code can enumerate them
		/// before a sensor has reported anything.
		/// </summary>
		private DIO_Info[] _DIO_InfoList = new DIO_Info[0];
		/// <summary>
		/// UnbindFromWellKnownValues empties this list when the session's values are released.
		/// </summary>
		private List<DataValue> _DeviceSettingsDataValues = new List<DataValue>();
		private readonly TransformSettings _CalibrationSettings = new TransformSettings();
		/// <summary>
		/// Filled once by the constructor; the order of the adds there is the order callers see.
		/// </summary>
		private List<TransformModeType> _AvailableCalibrationModes = new List<TransformModeType>();
		private List<UnitsType> _AvailableCalibrationUnits = new List<UnitsType>();

		private readonly ObservableCollection<ToolBoxEntry> _ToolBox = new ObservableCollection<ToolBoxEntry>();

		// This is the fixed account of the tools that can be added.
		private readonly ToolBoxEntry _ToolArea = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Area", 1, "Area", "Detects connected pixel areas");
		/// <summary>
		/// Across these entries, Camera is the only one using SOURCE_TOOL and
		/// AddToolRuleType.CAMERA, and Math, Measure and Logic are SCRIPT_TOOL. All the rest are
		/// INSPECTION_TOOL, and the boolean argument is true only for Barcode and Bead.
		/// </summary>
		private readonly ToolBoxEntry _ToolAverageGray = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "AverageGray", 12
				, "Average Gray", "Computes average pixel intensity and standard deviation");
		private readonly ToolBoxEntry _ToolBarcode = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, true, AddToolRuleType.NOT_ASSOCIATED, "Barcode", 7, "Barcode", "Scan many different 1D and 2D barcodes");
		private readonly ToolBoxEntry _ToolBead = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, true, AddToolRuleType.NOT_ASSOCIATED, "Bead", 11, "Bead", "Verifies bead uniformity");
		private readonly ToolBoxEntry _ToolBlemish = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Blemish", 5, "Blemish", "Detects blemishes");
		private readonly ToolBoxEntry _ToolBlob = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Blob", 10, "Blob", "Detects BLOBS with support for advanced statistics");
		/// <summary>
		/// The only source entry, and the only entry given the CAMERA add rule rather than
		/// NOT_ASSOCIATED.
		/// </summary>
		private readonly ToolBoxEntry _ToolCamera = new ToolBoxEntry(
				ToolCategoryType.SOURCE_TOOL, false, AddToolRuleType.CAMERA, "Camera", 9, "Camera", "Acquires an image when triggered");
		private readonly ToolBoxEntry _ToolEdge = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Edge", 14, "Edge", "Detects multiple edges along a path");
		private readonly ToolBoxEntry _ToolLocateEx = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "LocateEx", 17, "Locate", "Produces location offset and rotation to downstream tools");
		private readonly ToolBoxEntry _ToolMatch = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Match", 3, "Match", "Detects matches based on a trained object");
		private readonly ToolBoxEntry _ToolMath = new ToolBoxEntry(
				ToolCategoryType.SCRIPT_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Math", 13, "Math", "Performs various math operations");
		private readonly ToolBoxEntry _ToolMeasure = new ToolBoxEntry(
				ToolCategoryType.SCRIPT_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Measure", 18, "Measure", "Measures distance and angle between two objects");
		private readonly ToolBoxEntry _ToolObject = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Object", 16, "Object", "Detects multiple objects along a path");
		private readonly ToolBoxEntry _ToolLogic = new ToolBoxEntry(
				ToolCategoryType.SCRIPT_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "Logic", 19, "Logic", "Performs various logic operations");
		private readonly ToolBoxEntry _ToolLineDetect = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "LineDetect", 20, "Line Detect", "Finds edges that form a line");
		private readonly ToolBoxEntry _ToolCircleDetect = new ToolBoxEntry(
				ToolCategoryType.INSPECTION_TOOL, false, AddToolRuleType.NOT_ASSOCIATED, "CircleDetect", 21, "Circle Detect", "Finds edges that form a circle");

		/// <summary>
		/// Begins as a CapturedInspection constructed with 0, so the field is non-null before any
		/// captured inspection arrives.
		/// </summary>
		private CapturedInspection _capturedInspection = new CapturedInspection(0);
		/// <summary>
		/// Backing field for ServiceStatusInfo, which StartService sets to report each stage of
		/// detecting and connecting to the sensor.
		/// </summary>
		private string _ServiceStatusInfo = "";

		#endregion Private Variables and Instances

		// ========================================================================================
		#region --- Public Constructors ---

		/// <summary>
		/// This is the constructor for the service.
		/// </summary>
		public SensorSessionService()
		{
			// Built here rather than by field initializers because they take _CommandPort, and a
			// C# field initializer cannot refer to another instance field. The device dictionary
			// also receives the supported firmware protocol range and the release type.
			_DeviceDictionaryService = new DeviceDictionaryService(_CommandPort,
				Versions.FirmwareProtocolMinimum, Versions.FirmwareProtocolMaximum, Versions.RELEASE_TYPE);
			_LayoutDictionaryService = new LayoutDictionaryService(_CommandPort);
			_RequestHandlerService = new RequestHandlerService(_CommandPort);

			// Wire up the service event handlers
			_DeviceDictionaryService.ServiceEvent += OnServiceEvent;
			// Every sub-service reports through the same OnServiceEvent handler, so that one
			// method sees service events from all of them.
			_LayoutDictionaryService.ServiceEvent += OnServiceEvent;
			_RequestHandlerService.ServiceEvent += OnServiceEvent;
			_ChangeSetCaptureService.ServiceEvent += OnServiceEvent;
			_SystemDebugLogService.ServiceEvent += OnServiceEvent;
			_InspectionCaptureService.ServiceEvent += OnServiceEvent;
			_InspectionLogsCaptureService.ServiceEvent += OnServiceEvent;
			_LiveDeviceStatusService.ServiceEvent += OnServiceEvent;
			_MaintenanceService.ServiceEvent += OnServiceEvent;
			_BackgroundInspectionCaptureService.ServiceEvent += OnServiceEvent;

			// Wire up the dictionary event handlers
			_DeviceDictionaryService.DictionaryEvent += OnDeviceDictionaryEvent;
			// Device and layout dictionary changes go to separate handlers, unlike the shared
			// service event handler above.
			_LayoutDictionaryService.DictionaryEvent += OnLayoutDictionaryEvent;

			// Wire up inspection property change handlers
			_LiveDeviceStatusService.RawDeviceStatus.PropertyChanged += OnLiveDeviceStatusRawDeviceStatusPropertyChanged;
			// New captures, and frames frozen for preview or for teach, each have their own
			// handler.
			_InspectionCaptureService.NewCapturedInspectionReceived += OnCapturedInspectionReceived;
			_InspectionCaptureService.CapturedInspectionFrozenForPreview += OnCapturedInspectionFrozenForPreview;
			_InspectionCaptureService.CapturedInspectionFrozenForTeach += OnCapturedInspectionFrozenForTeach;
			// The request handler is also given the inspection capture service as its FrameLocker
			// just below, which ties request handling to frame freezing.
			_RequestHandlerService.PropertyChanged += OnRequestHandlerPropertyChanged;

			// Wire up the request handlers frame locker
			_RequestHandlerService.FrameLocker = _InspectionCaptureService;

			// Wire up the change set capture event handlers
			_ChangeSetCaptureService.NewDeviceSettingsReceived += OnNewDeviceSettingsReceived;
			// Device settings, inspection definitions and inspection inputs arriving in change
			// sets are handled separately.
			_ChangeSetCaptureService.NewInspectionDefinitionReceived += OnNewInspectionDefinitionReceived;
			_ChangeSetCaptureService.NewInspectionInputsReceived += OnNewInspectionInputsReceived;

			// Wire up the background inspection capture services
			_BackgroundInspectionCaptureService.BackgroundInspectionReceived += OnBackgroundInspectionReceived;
			// Aborted background previews and teaches are reported apart from received background
			// inspections.
			_BackgroundInspectionCaptureService.BackgroundPreviewAborted += OnBackgroundPreviewAborted;
			_BackgroundInspectionCaptureService.BackgroundTeachAborted += OnBackgroundTeachAborted;

			// Assigned once here from the request handler; this constructor does nothing further
			// to keep the two values in step.
			_ChangeSetCaptureService.ActiveSequenceNumber = _RequestHandlerService.SequenceNumber;

			// Marks the statuses that have no port object as reserved on their assigned numbers.
			// StartService later pre-closes any status not already closed or closing, reusing its
			// PortNumber.
			_ChannelStatusSensorDiscovery.SetPreReserved(ServicePortAssignments.SensorDiscoveryDefaultPortNum);
			_ReservedChannelStatusAdminCommand.SetPreReserved(ServicePortAssignments.AdminCommandChannel);
			_ReservedChannelStatusDiscoveryRedirect.SetPreReserved(ServicePortAssignments.DiscoveryRedirectChannel);
			_ReservedChannelStatusSoftwareScope.SetPreReserved(ServicePortAssignments.SoftwareScopeChannel);
			_ReservedChannelStatusIEDiagnostics.SetPreReserved(ServicePortAssignments.IEDiagnosticsChannel);
			_ReservedChannelStatusMemoryMonitor.SetPreReserved(ServicePortAssignments.MemoryMonitorChannel);

			// Provide a list of all the sensor channel status objects
			_ChannelStatusList.Add(_ChannelStatusSensorDiscovery);
			// The list mixes the reserved statuses, the command port's status and each
			// sub-service's own status, with discovery and admin first and the remaining reserved
			// channels last; StartService walks this same list to reset channels.
			_ChannelStatusList.Add(_ReservedChannelStatusAdminCommand);
			_ChannelStatusList.Add(_CommandPort.ChannelStatus);
			_ChannelStatusList.Add(_MaintenanceService.ChannelStatus);
			_ChannelStatusList.Add(_SystemDebugLogService.ChannelStatus);
			_ChannelStatusList.Add(_LiveDeviceStatusService.ChannelStatus);
			_ChannelStatusList.Add(_InspectionLogsCaptureService.ChannelStatus);
			_ChannelStatusList.Add(_ChangeSetCaptureService.ChannelStatus);
			_ChannelStatusList.Add(_BackgroundInspectionCaptureService.ChannelStatus);
			_ChannelStatusList.Add(_InspectionCaptureService.ChannelStatus);
			_ChannelStatusList.Add(_ReservedChannelStatusDiscoveryRedirect);
			_ChannelStatusList.Add(_ReservedChannelStatusSoftwareScope);
			_ChannelStatusList.Add(_ReservedChannelStatusIEDiagnostics);
			_ChannelStatusList.Add(_ReservedChannelStatusMemoryMonitor);

			// The modes the calibration screen offers (none, scaled units, and the four-point
			// calibration the sensor edits), and these eight units; the order of adds is the order
			// exposed to callers.
			_AvailableCalibrationModes.Add(TransformModeType.Disabled);
			_AvailableCalibrationModes.Add(TransformModeType.ScaledUnits);
			_AvailableCalibrationModes.Add(TransformModeType.FourPointLinear);

			_AvailableCalibrationUnits.Add(UnitsType.METERS);
			_AvailableCalibrationUnits.Add(UnitsType.MILLIMETERS);
			_AvailableCalibrationUnits.Add(UnitsType.CENTIMETERS);
			_AvailableCalibrationUnits.Add(UnitsType.MICRONS);
			_AvailableCalibrationUnits.Add(UnitsType.DECIMILS);
			_AvailableCalibrationUnits.Add(UnitsType.MILES);
			_AvailableCalibrationUnits.Add(UnitsType.INCHES);
			_AvailableCalibrationUnits.Add(UnitsType.FEET);

			// The image loader receives this service and the maintenance service, so it must be
			// created after the maintenance service exists.
			_ImageLoader = new ImageLoader(this, _MaintenanceService);

			// Wire up the ping handlers
			_SensorPinger.PingCompleted += OnSensorPingCompleted;

			// Wire up the channel event handlers
			_CommandPort.ChannelStatus.SetPreClosed(ServicePortAssignments.GUICommandChannel);
			// The command port's status is pre-closed on the GUI command channel before its state
			// events are subscribed and its thread started, so its first reported state is a known
			// closed one.
			_CommandPort.PortStateEvent += OnCommandPortStateEvent;

			// Start the threads
			_CommandPort.StartThread();
			// Threads start only after every handler above is subscribed, so events raised by a
			// running thread are not lost to a handler that has not been attached yet.
			_LiveDeviceStatusService.StartThreads();
			_SystemDebugLogService.StartThreads();
			_ChangeSetCaptureService.StartThreads();
			_InspectionCaptureService.StartThreads();
			_BackgroundInspectionCaptureService.StartThreads();
			_InspectionLogsCaptureService.StartThreads();
			_MaintenanceService.StartThreads();

		}

		#region --- Unbind from Well Known Values ---
		/// <summary>
		/// Releases the references the session cached, so a later session starts with every
		/// well-known value unset.
		/// </summary>
		private void UnbindFromWellKnownValues()
		{
			// CLear the list of data values so we don't try to unbind
			_DeviceSettingsDataValues.Clear();
			// After this runs, each field below is null until values are bound again, so code that
			// reads them between sessions must handle null.
			_TriggerImmediateCommandValue = null;
			_InspectionResultsResetCommandValue = null;
			_ProductChangeByNameCommandValue = null;
			_ProductChangeByNumberCommandValue = null;
			_ReleaseFrameCommandValue = null;
			_InspectionLogsPauseCommandValue = null;
			_InspectionLogsPublishCommandValue = null;
			_InspectionLogsAbortPublishCommandValue = null;
			_InspectionLogsFlushCommandValue = null;
			_InspectionLogsTotalCapturedValue = null;
			_InspectionLogsQueueModeValue = null;
			_InspectionLogsCollectionFilterValue = null;
			_InspectionLogsCaptureLimit = null;
			_InspectionLogsCollectSlotNumberValue = null;
			_InspectionDirectoryValue = null;
			_InspectionNameValue = null;
			_InspectionNumberValue = null;
			_ModelNumberValue = null;
			_RemoveInspectionCommandValue = null;
			_AddInspectionCommandValue = null;
			_AddNewInspectionCommandValue = null;
			_AvailableToolListValue = null;
			_AddToolCommandValue = null;
			_RemoveToolCommandValue = null;
			_RemoveAllToolsFromCommandValue = null;
			_CopyToolCommandValue = null;
			_MoveToolCommandValue = null;
			_SeriesIDValue = null;
			_FamilyIDValue = null;
			_SerialNumberValue = null;
			_PlatformNumericIdValue = null;
			_PlatformVersionValue = null;
			_CompatiblePlatformsValue = null;
			_globalCRCValue = null;
			_BootCountValue = null;
			_HourCountValue = null;
			_StartAutoExposureCommandValue = null;
			_AbortAutoExposureCommandValue = null;
			_UndoAutoExposureCommandValue = null;
			_NameValue = null;
			_FirmwareVersionValue = null;
			_BuildNumberValue = null;
			_ReleaseTypeValue = null;
			_ReleaseLabelValue = null;
			_IPAddressValue = null;
			_MACAddressValue = null;
			_SubnetMaskValue = null;
			_GatewayValue = null;
			_MaxNegotiationSpeedValue = null;
			_AllowedMaxNegotiationSpeedListValue = null;
			_CurrentNegotiationSpeedValue = null;
			_SystemErrorValue = null;
			_RebootSensorCommandValue = null;
			_FOVMaximumWidthValue = null;
			_FOVMaximumHeightValue = null;
			_BitsPerPixelValue = null;
			_SupportsColorValue = null;
			_DIO1Definition = null;
			_DIO2Definition = null;
			_DIO3Definition = null;
			_DIO4Definition = null;
			_DIO5Definition = null;
			_DIO1Pin = null;
			_DIO2Pin = null;
			_DIO3Pin = null;
			_DIO4Pin = null;
			_DIO5Pin = null;
			_DIO1Status = null;
			_DIO2Status = null;
			_DIO3Status = null;
			_DIO4Status = null;
			_DIO5Status = null;
			_DIO1CableColor = null;
			_DIO2CableColor = null;
			_DIO3CableColor = null;
			_DIO4CableColor = null;
			_DIO5CableColor = null;
			_MinimumHoldReadyTime = null;
			_MinimumHoldReadyTimeEnabled = null;
			_ImageExportImageFilter = null;
			_ImageExportImageType = null;
			_ImageExportFrameTransmitControl = null;
			_ImageExportPortNumber = null;
			_ImageExportChannelType = null;
			_ImageExportFTPFileNameUseDeviceName = null;
			_ImageExportFTPFileNameUseFrameNumber = null;
			_ImageExportFTPFileNameUseSlotNumber = null;
			_ImageExportFTPFileNameUseInspectionName = null;
			_ImageExportFTPFileNameUsePassFail = null;
			_ImageExportFTPFileNameUseGUICustomString = null;
			_ImageExportFTPFileNameGUICustomString = null;
			_ImageExportFTPFileNameUseIECustomString = null;
			_IndustrialProtocolsMode = null;
			_IndustrialProtocolsWordFormat = null;
			_IndustrialProtocolsStringPacking = null;
			_IndustrialProtocolsStringLengths = null;
			_IndustrialEthernetResetMapCommandValue = null;
			_IndustrialEthernetMapDataValue = null;
			_IndustrialEthernetMap = null;
			_DataExportChannel = null;
			_DataExportFilter = null;
			_DataExportPortNumber = null;
			_DataExportFrameTransmitControl = null;
			_DataExportResetMapCommandValue = null;
			_DataExportMapDataValue = null;
			_UserProfile = null;
			_UserProfileValue = null;
			_SerialPortBaudRate = null;
			_SerialPortDataBits = null;
			_SerialPortParityControl = null;
			_SerialPortStopBits = null;
			_FTPServerIPAddress = null;
			_FTPServerPortNumber = null;
			_FTPServerUserName = null;
			_FTPServerPassword = null;
			_FTPServerPassiveMode = null;
			_FTPServerConnectionMode = null;
			_CalibrationSettingsDataValue = null;
			_CalibrationFeedbackComputedValue = null;
			_RWCCalibrationsValue = null;
			_EditCalibrationCommandValue = null;
			_ApplyCalibrationCommandValue = null;
			_AbortCalibrationCommandValue = null;
			_ClearSystemErrorCommandValue = null;
			_UptimeValue = null;
			_UpdateEthernetSettingsCommandValue = null;
			_ConfigurationResetCommandValue = null;
			_UpdateFTPServerSettingsCommandValue = null;
			_UserProfileResetFeaturesMapCommandValue = null;
		}
		#endregion Unbind From Well Known Values

		/// <summary>
		/// This functions binds the data value object to a function call that is called whenever the ActualValue
		/// Property is updated. Values for the generic are int, uint, string...
		/// </summary>
		/// <param name="dataValue"></param>
		/// <param name="action"></param>
		private void Bind<T>(IDataValue<T> dataValue, Action<T> action)
		{
			// The handler is an anonymous lambda that is not stored, and this method gives no way
			// to detach it; it stays attached for the life of dataValue.
			dataValue.PropertyChanged += (s, e) =>
			{
				// The state check comes first, so an ActualValue change while the value is still
				// Uninitialized never reaches the action. For example, if a change on
				// "DataValueState" arrives once the value is initialized, it is also ignored,
				// because only "ActualValue" passes the second test.
				if (dataValue.DataValueState == DataValueState.Uninitialized)
				{
					return;
				}
				else if (e.PropertyName != "ActualValue")
				{
					return; // Some other property changed
				}
				// Passes the value read from dataValue at the time the handler runs, not a value
				// carried by the event arguments.
				action(dataValue.ActualValue); // Update w/ latest value
			};
		}

		#endregion Public Constructors

		// ========================================================================================
		#region --- Public Methods ---

		/// <summary>
		/// This function is called to start the sensor service
		/// </summary>
		public void StartService(BaseSensorDescriptor sensorDescriptor)
		{
			// Everything in StartService runs inside this ScopeSentinel, which is disposed on
			// exit, including when one of the guards below throws.
			using (new ScopeSentinel(_ScopeChannels.Start, true))
			{
				// A null descriptor is recorded on its scope channel before the exception is
				// thrown.
				if (sensorDescriptor == null)
				{
					_ScopeChannels.SetStartWithNullDescriptor();
					throw new ArgumentNullException("sensorDescriptor");
				}

				// Starting is allowed only from SERVICE_ABORTED or SERVICE_STOPPED; for example, a
				// call while the state is SERVICE_STARTING throws here.
				if (ServiceState != ServiceStateType.SERVICE_ABORTED &&
					ServiceState != ServiceStateType.SERVICE_STOPPED)
				{
					_ScopeChannels.SetStartWhenNotStopped();
					throw new Exception("Attempting to start SensorService when already started.  ServiceState=" + ServiceState);
				}

				// A second guard: a non-null _Sensor rejects the start even when ServiceState
				// reports stopped or aborted.
				if (_Sensor != null)
				{
					throw new Exception("Attempting to start SensorService when already started (Sensor <> null)");
				}

				//RESET THE THREADS (Must be done here)
				foreach (ChannelStatus channelStatus in _ChannelStatusList)
				{
					// Channels that are already closed or closing are left alone; every other
					// channel is pre-closed on the port number it currently holds.
					if ((channelStatus.ChannelState != ChannelStateType.CLOSED_CONNECTION) &&
						(channelStatus.ChannelState != ChannelStateType.CLOSING_CONNECTION))
					{
						channelStatus.SetPreClosed(channelStatus.PortNumber);
					}
				}

				// Resets the failure count, pinger state, change-set index, directory change count
				// and active inspection CRC and slot, so a new session does not inherit values
				// from the previous one.
				_TotalServiceFailures = 0;
				_SensorPingerState = PingerStateType.PINGER_NOT_USED;
				_LastChangeSetIndex = 0u;
				_InspectionDirectoryChangeCount = 0u;
				_ActiveInspectionCRC = 0u;
				_ActiveInspectionSlotNumber = 0u;

				// The descriptor is stored and marked connected before the ping, and the emulator
				// flag is taken from it.
				ActiveDescriptor = sensorDescriptor;
				ActiveDescriptor.IsConnected = true;
				WasEmulatorConnectAttempted = ActiveDescriptor.IsEmulator;

				// Before doing a ping, make sure the service state is starting
				ServiceState = ServiceStateType.SERVICE_STARTING;

				// Initiate the detect sensor thread
				ServiceStatusInfo = "Detecting Sensor: Pinging";
				// Builds a fresh IPAddress from the descriptor's address bytes to use as the ping
				// target.
				IPAddress ipAddress = new IPAddress(sensorDescriptor.IPAddress.AddressBytes);

				// Cancel any existing ping
				_SensorPinger.SendAsyncCancel();

				try
				{
					// The Pinging scope flag is raised before the send and lowered again in the
					// catch block if the send fails.
					_ScopeChannels.Pinging.State = true;

					// The descriptor's IPAddress is passed as the user token, so the completion
					// handler receives it back as the ping's user state.
					_SensorPinger.SendAsync(ipAddress, SensorPortConstants._SENSOR_DETECTION_PING_TIMEOUT_MSEC, sensorDescriptor.IPAddress);
				}
				catch (Exception)
				{
					// If the ping cannot even be sent, pinging is skipped: the pinger is marked
					// unused and the command channel is opened directly.
					_SensorPingerState = PingerStateType.PINGER_NOT_USED;
					_ScopeChannels.Pinging.State = false;

					ServiceStatusInfo = "Establishing Connection: Command Channel (Ping: Exception)";
					// Connects to the GUI command channel at the descriptor's address text, using
					// the connect timeout constant.
					_CommandPort.OpenConnection(ActiveDescriptor.IPAddress.Text,
						ServicePortAssignments.GUICommandChannel, SensorPortConstants.CONNECT_TIMED_OUT_MSEC);
				}
			}
		}
		#endregion Public Methods
	}
}
