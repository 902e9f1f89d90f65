/*
 * Holds the session's state and settings members. The Ethernet and FTP settings updates write
 * argument values onto a prepared command object and then execute that command on the server. The
 * Ethernet update also stores a caller's callback and a handler that runs it once when the request
 * completes. The properties expose the component services and the session's state, status text,
 * frame rates and UI refresh timings, raising change notifications when values are set. Port
 * validation sorts a port number into reserved groups. Dispose detaches this session from every
 * child service and then stops their threads.
 */
using System;
using System.ComponentModel;
using System.Linq;
using log4net;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Services.SystemDebugLog;
using BelveTor.Languages;

namespace BelveTor.Services
{
	/// <summary>
	/// Maintains a session with one or more sensors.  The session concept helps to integrate all
	/// the various background services that until now have been accessed individually.
	/// </summary>
	public partial class SensorSessionService : ISensorController, IInspectionNotifier, INotifyPropertyChanged
	{

		/// <summary>
		/// One logger for all instances, named after the declaring type.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public static readonly uint CAPTURED_IMAGE_OBJECT_ID = 0x402;


		/// <summary>
		/// Manages the service of writing the Ethernet settings
		/// </summary>
		public void EthernetSettingsUpdate(string ipAddress, string subnetMask, string gateway, Action completionAction)
		{
			// This check runs first, so a null callback throws even when the command object is not
			// ready.
			if (completionAction == null)
			{
				throw new ArgumentNullException("completionAction");
			}
			// When the command object is not set, the call only logs and returns, and the caller's
			// callback is never invoked.
			if (_UpdateEthernetSettingsCommandValue == null)
			{
				Log.ErrorFormat("Trying to set {0} {1} {2} before method _UpdateEthernetSettingsCommandValue initialized", ipAddress, subnetMask, gateway);
				
			}
			else
			{
				// Each lookup is cast with `as`, so the assignments below rely on every argument
				// existing as a StringValue.
				var ipParam = _UpdateEthernetSettingsCommandValue.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.IPAddress") as StringValue;
				var snmParam = _UpdateEthernetSettingsCommandValue.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.SubnetMask") as StringValue;
				var gwParam = _UpdateEthernetSettingsCommandValue.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.Gateway") as StringValue;
				ipParam.PendingValue = ipAddress;
				snmParam.PendingValue = subnetMask;
				gwParam.PendingValue = gateway;
				// Only one callback is held, so a second call before the first request completes
				// replaces the first callback. It is stored before executing so the completion
				// handler can find it.
				_EthernetSettingsCompletionAction = completionAction;
				// The handler is added for each call and removed inside the handler, so it acts
				// once per request.
				_UpdateEthernetSettingsCommandValue.ClientRequestCompleted += OnUpdateEthernetSettingsClientRequestCompleted;
				_UpdateEthernetSettingsCommandValue.ExecuteCommandOnServer();
			}
		}

		/// <summary>
		/// Unsubscribes first, then runs the stored callback once and clears it. A later completion
		/// finds the field null and does nothing.
		/// </summary>
		private void OnUpdateEthernetSettingsClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
		{
			if (_UpdateEthernetSettingsCommandValue != null)
			{
				_UpdateEthernetSettingsCommandValue.ClientRequestCompleted -= OnUpdateEthernetSettingsClientRequestCompleted;
			}
			if (_EthernetSettingsCompletionAction != null)
			{
				// The field is cleared only after the callback returns, so a callback that throws
				// leaves it set.
				_EthernetSettingsCompletionAction();
				_EthernetSettingsCompletionAction = null;
			}
		}
		
		public void FTPServerSettingsUpdate(string serverIPAddress, int serverPortNumber, string serverUserName, string serverPassword, bool serverPassiveMode, int serverConnectionModeIndex)
		{
			// As with the Ethernet update, an uninitialized command is only logged. The logged
			// values leave out the password and the connection mode index.
			if (_UpdateFTPServerSettingsCommandValue == null)
			{
				Log.ErrorFormat("Trying to set {0} {1} {2} {3} before method _UpdateFTPServerSettingsCommandValue initialized", serverIPAddress, serverPortNumber, serverUserName, serverPassiveMode);
			}
			else
			{
				var ipParam = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerIPAddress") as StringValue;
				var portNumParam = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPortNumber") as Integer32Value;
				var userParam = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerUsername") as StringValue;
				var passParam = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPassword") as StringValue;
				var passiveModeParam = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPassiveMode") as BooleanValue;
				var connModeParam = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ConnectionMode") as EnumerationValue;
				ipParam.PendingValue = serverIPAddress;
				portNumParam.PendingValue = serverPortNumber;
				userParam.PendingValue = serverUserName;
				passParam.PendingValue = serverPassword;
				passiveModeParam.PendingValue = serverPassiveMode;
				// The index picks from PossibleEntries in enumeration order: index 1 selects the
				// second entry. It must be from 0 to Count − 1, or the list indexer throws.
				connModeParam.PendingValue = _FTPServerConnectionMode.PossibleEntries.ToList()[serverConnectionModeIndex];
				// No completion handler is attached here, so callers get no notice when this
				// request finishes.
				_UpdateFTPServerSettingsCommandValue.ExecuteCommandOnServer();
			}
		}

		/// <summary>
		/// Reads and writes go straight to the request handler service. This class keeps no copy.
		/// </summary>
		public bool AllowWritesToServer
		{
			get
			{
				return _RequestHandlerService.AllowWritesToServer;
			}
			set
			{
				_RequestHandlerService.AllowWritesToServer = value;
			}
		}
		public LiveDeviceStatusService LiveDeviceStatusService
		{
			get
			{
				return _LiveDeviceStatusService;
			}
		}
		/// <summary>
		/// Returns the same field as InspectionCaptureService below.
		/// </summary>
		public LiveInspectionCaptureService LiveInspectionCaptureService
		{
			get
			{
				return _InspectionCaptureService;
			}
		}
		public RequestHandlerService RequestHandlerService
		{
			get
			{
				return _RequestHandlerService;
			}
		}
		public LiveInspectionCaptureService InspectionCaptureService
		{
			get
			{
				return _InspectionCaptureService;
			}
		}
		public InspectionLogsCaptureService InspectionLogsCaptureService
		{
			get
			{
				return _InspectionLogsCaptureService;
			}
		}
		public SystemDebugLogService SystemDebugLogService
		{
			get
			{
				return _SystemDebugLogService;
			}
		}
		public ChannelStatus ChannelStatusSensorDiscovery
		{
			get
			{
				return _ChannelStatusSensorDiscovery;
			}
		}
		/// <summary>
		/// Always returns false.
		/// </summary>
		public bool IsinspectionReceived
		{
			get
			{
				return false;
			}
		}
		public ServiceStateType ServiceState
		{
			get
			{
				return _ServiceState;
			}
			// Setting the current value does nothing. On a change, the property notification fires
			// before the state-updated event.
			private set
			{
				if (value != _ServiceState)
				{
					_ServiceState = value;
					FirePropertyChanged("ServiceState");
					// Only the running state clears the descriptor's connecting flag and passes
					// the sensor with the event. Every other state passes null.
					if (_ServiceState == ServiceStateType.SERVICE_RUNNING)
					{
						ActiveDescriptor.IsConnecting = false;
						FireEvent_ServiceStateUpdated(_ServiceState, _Sensor);
					}
					else
					{
						FireEvent_ServiceStateUpdated(_ServiceState, null);
					}
				}
			}
		}
		public string ServiceStatusInfo
		{
			get
			{
				return _ServiceStatusInfo;
			}
			// Null is stored as an empty string, so readers never see null. The notification fires
			// on every set, even if the text is unchanged.
			private set
			{
				if (value == null)
				{
					_ServiceStatusInfo = "";
				}
				else
				{
					_ServiceStatusInfo = value;
				}
				FirePropertyChanged("ServiceStatusInfo");
			}
		}
		public double InspectedFramesPerSecond
		{
			get
			{
				return _InspectedFramesPerSecond;
			}
			// The double values are compared exactly, so any difference, however small, raises a
			// notification.
			set
			{
				if (value != _InspectedFramesPerSecond)
				{
					_InspectedFramesPerSecond = value;
					FirePropertyChanged("InspectedFramesPerSecond");
				}
			}
		}
		public double PublishedFramesPerSecond
		{
			get
			{
				return _PublishedFramesPerSecond;
			}
			// Same exact-compare rule as the inspected rate.
			set
			{
				if (value != _PublishedFramesPerSecond)
				{
					_PublishedFramesPerSecond = value;
					FirePropertyChanged("PublishedFramesPerSecond");
				}
			}
		}
		public double RenderThreadFramesPerSecond
		{
			get
			{
				return _RenderThreadFramesPerSecond;
			}
			// Same exact-compare rule as the inspected rate.
			set
			{
				if (value != _RenderThreadFramesPerSecond)
				{
					_RenderThreadFramesPerSecond = value;
					FirePropertyChanged("RenderThreadFramesPerSecond");
				}
			}
		}
		public double UIThreadFramesPerSecond
		{
			get
			{
				return _UIThreadFramesPerSecond;
			}
			// Same exact-compare rule as the inspected rate.
			set
			{
				if (value != _UIThreadFramesPerSecond)
				{
					_UIThreadFramesPerSecond = value;
					FirePropertyChanged("UIThreadFramesPerSecond");
				}
			}
		}
		public int UIThreadRefreshMinMsec
		{
			get
			{
				return _UIThreadRefreshMinMsec;
			}
			// Integer milliseconds. A notification fires only when the value changes.
			set
			{
				if (value != _UIThreadRefreshMinMsec)
				{
					_UIThreadRefreshMinMsec = value;
					FirePropertyChanged("UIThreadRefreshMinMsec");
				}
			}
		}
		public int UIThreadRefreshMaxMsec
		{
			get
			{
				return _UIThreadRefreshMaxMsec;
			}
			// Same change-only notification as the minimum.
			set
			{
				if (value != _UIThreadRefreshMaxMsec)
				{
					_UIThreadRefreshMaxMsec = value;
					FirePropertyChanged("UIThreadRefreshMaxMsec");
				}
			}
		}
		public int UIThreadRefreshAvgMsec
		{
			get
			{
				return _UIThreadRefreshAvgMsec;
			}
			// Same change-only notification as the minimum.
			set
			{
				if (value != _UIThreadRefreshAvgMsec)
				{
					_UIThreadRefreshAvgMsec = value;
					FirePropertyChanged("UIThreadRefreshAvgMsec");
				}
			}
		}
		/// <summary>
		/// PINGER_NOT_USED is pinned to 0, so a default-initialized field of this type reads as
		/// PINGER_NOT_USED.
		/// </summary>
		private enum PingerStateType : int
		{
			PINGER_NOT_USED = 0,
			DEVICE_NOT_FOUND,
			DEVICE_FOUND
		}
		/// <summary>
		/// Checks if port number is okay to use or reserved by other device/standard.
		/// Port number range (0 - 65535).
		/// Detail for port numbers mapping from: https://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers
		/// </summary>
		/// <param name="portNum">port number to check</param>
		/// <param name="msgKey">message key to show to the user.  Value is meaningfull only when return false.</param>
		/// <returns>true - port number is not reserved.
		///          false - port number is reserved and usage may result problems.</returns>
		public bool IsPortNumberOkToUse(uint portNum, out TextKey msgKey)
		{
			// General 
			// well-known system/service ports
			if (portNum >= 0 && portNum <= 1024)
			{
				// The checks run top to bottom and the first match wins. Because portNum is
				// unsigned, the lower bound always holds, so 0 through 1024 all return
				// PORT_USED_SYSTEM. That includes 502, which is reported here rather than as
				// common use.
				msgKey = TextKey.PORT_USED_SYSTEM;
				return false;
			}

			// Common known ports used by manufacturer services    
			if (portNum == 502) // ModBus connections
			{
				msgKey = TextKey.PORT_USED_TCP_COMMON_USE;
				return false;
			}
			if (portNum == 2222) // EtherNet/IP
			{
				msgKey = TextKey.PORT_USED_TCP_COMMON_USE;
				return false;
			}
			if (portNum == 44818) // Allen-Bradley's EtherNet/IP-to-DF1
			{
				msgKey = TextKey.PORT_USED_TCP_COMMON_USE;
				return false;
			}
			if (portNum >= 34962 && portNum <= 34964) // EtherCAT
			{
				// 34962, 34963 and 34964 are all rejected because both bounds are inclusive.
				msgKey = TextKey.PORT_USED_TCP_COMMON_USE;
				return false;
			}
			if (portNum == 49162) // FTP used for Teknic Motor Controller Communication
			{
				msgKey = TextKey.PORT_USED_TCP_COMMON_USE;
				return false;
			}

			//Ports used by LN2/Cognex

			// TCP/UDP (ports: 38510 - UDP, 38511 - 38536 - TCP)
			if (portNum >= 38536 && portNum <= 38539)
			{
				// Together the LN2 checks cover 38510 through 38534, 38536 through 38539, and
				// 19995. For example, 38520 matches the 38519 to 38523 range.
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38534)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum >= 38528 && portNum <= 38533)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38527)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38526)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38525)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38524)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum >= 38519 && portNum <= 38523)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38518)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38517)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38516)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38515)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38514)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38513)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38512)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38511)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 38510)
			{
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}
			if (portNum == 19995)
			{
				// This single port sits outside the 385xx block.
				msgKey = TextKey.PORT_USED_LN2;
				return false;
			}



			//Check if port range is valid as well
			if (portNum > 65535)
			{
				// Every listed reserved port is at most 65535, so this check can sit last without
				// hiding any of them. For example, 70000 reaches here and returns
				// PORT_OUT_OF_RANGE.
				msgKey = TextKey.PORT_OUT_OF_RANGE;
				return false;
			}

			// An out parameter must be assigned on every path, so the success path sets the
			// TextKey whose underlying value is 0. For example, 8080 passes every check and
			// returns true.
			msgKey = 0;
			return true;
		}
		public void Dispose()
		{
			// The session's own event subscribers are cleared first, so nothing outside is
			// notified during teardown.
			this.PropertyChanged = null;
			ServiceStateUpdated = null;
			CapturedInspectionReceived = null;
			NewDeviceSettingsReceived = null;
			NewInspectionDefinitionReceived = null;
			// Each child service must still be non-null here. Unsubscribing before stopping
			// threads keeps late events from those threads out of this session.
			_DeviceDictionaryService.ServiceEvent -= OnServiceEvent;
			_LayoutDictionaryService.ServiceEvent -= OnServiceEvent;
			_RequestHandlerService.ServiceEvent -= OnServiceEvent;
			_ChangeSetCaptureService.ServiceEvent -= OnServiceEvent;
			_SystemDebugLogService.ServiceEvent -= OnServiceEvent;
			_InspectionCaptureService.ServiceEvent -= OnServiceEvent;
			_InspectionLogsCaptureService.ServiceEvent -= OnServiceEvent;
			_LiveDeviceStatusService.ServiceEvent -= OnServiceEvent;
			_MaintenanceService.ServiceEvent -= OnServiceEvent;
			_BackgroundInspectionCaptureService.ServiceEvent -= OnServiceEvent;
			_DeviceDictionaryService.DictionaryEvent -= OnDeviceDictionaryEvent;
			_LayoutDictionaryService.DictionaryEvent -= OnLayoutDictionaryEvent;
			_InspectionCaptureService.NewCapturedInspectionReceived -= OnCapturedInspectionReceived;
			_InspectionCaptureService.CapturedInspectionFrozenForPreview -= OnCapturedInspectionFrozenForPreview;
			_InspectionCaptureService.CapturedInspectionFrozenForTeach -= OnCapturedInspectionFrozenForTeach;
			_RequestHandlerService.PropertyChanged -= OnRequestHandlerPropertyChanged;
			_ChangeSetCaptureService.NewDeviceSettingsReceived -= OnNewDeviceSettingsReceived;
			_ChangeSetCaptureService.NewInspectionDefinitionReceived -= OnNewInspectionDefinitionReceived;
			_ChangeSetCaptureService.NewInspectionInputsReceived -= OnNewInspectionInputsReceived;
			_BackgroundInspectionCaptureService.BackgroundInspectionReceived -= OnBackgroundInspectionReceived;
			_BackgroundInspectionCaptureService.BackgroundPreviewAborted -= OnBackgroundPreviewAborted;
			_BackgroundInspectionCaptureService.BackgroundTeachAborted -= OnBackgroundTeachAborted;
			// Drops the request handler's reference to the frame locker.
			_RequestHandlerService.FrameLocker = null;
			// The port's state handler is removed before its thread stops, so the stop raises no
			// state event here.
			_CommandPort.PortStateEvent -= OnCommandPortStateEvent;
			_CommandPort.StopThread();
			// Service threads are stopped only after all handlers are detached.
			_LiveDeviceStatusService.StopThreads();
			_SystemDebugLogService.StopThreads();
			_ChangeSetCaptureService.StopThreads();
			_InspectionCaptureService.StopThreads();
			_BackgroundInspectionCaptureService.StopThreads();
			_InspectionLogsCaptureService.StopThreads();
			_MaintenanceService.StopThreads();
		}
	}
}
