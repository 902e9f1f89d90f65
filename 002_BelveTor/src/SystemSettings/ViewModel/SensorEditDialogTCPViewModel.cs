/*
 * Lets the user edit a TCP-connected sensor's name and Ethernet settings in a dialog. The
 * constructor copies the controller's pending name, IP, subnet and gateway into the dialog's text
 * properties and snapshots the resulting addresses so Save can detect changes. Save runs the base
 * save and, if any Ethernet field differs, asks the user to confirm. It then closes the window,
 * pushes a changed name, and for Ethernet changes updates the active descriptor and sends the new
 * settings. When the controller reports completion, a 200 ms dispatcher timer switches to the home
 * tab and publishes a disconnect.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Enums;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.SensorNeighborhood.ViewModel;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// Used for editing a TCP-connected sensor's settings
    /// </summary>
    public class SensorEditDialogTCPViewModel : SensorEditDialogViewModelBase
    {
        private readonly ISensorController _sensorController;
        private readonly IEventAggregator _aggregator;
        private readonly IPv4Address _origIPAddress;
        private readonly IPv4Address _origSubnetMask;
        private readonly IPv4Address _origGateway;

        /// <summary>
        /// Its Tick handler is attached inside the Ethernet completion callback and detached again
        /// by the handler itself.
        /// </summary>
        private readonly DispatcherTimer _ChangeEthernetSettingsCompletionTimer = new DispatcherTimer();

        ~SensorEditDialogTCPViewModel()
        {
        }

        public SensorEditDialogTCPViewModel(ISensorController sensorController, IEventAggregator aggregator)
        {
            _sensorController = sensorController;
            _aggregator = aggregator;

            //local copies for dialog
            SensorNameText = _sensorController.NameValue.PendingValue;
            // These texts are assigned before the snapshot below, which reads IPAddress, Subnet
            // and Gateway.
            IPAddressText = _sensorController.IPAddressValue.PendingValue;
            SubnetText = _sensorController.SubnetMaskValue.PendingValue;
            GatewayText = _sensorController.GatewayValue.PendingValue;

            // save originals to check for changes in the save method
            _origIPAddress = IPAddress;
            _origSubnetMask = Subnet;
            _origGateway = Gateway;
        }

        public ConnectionStateType ConnectionState
        {
            // This view model always reports Disconnected, whatever state the controller is in.
            get { return ConnectionStateType.Disconnected; }
        }

        public MACAddress MACAddress
        {
            // The controller's pending MAC text is parsed again on every read, and nothing is
            // cached.
            get { return MACAddress.FromString(_sensorController.MACAddressValue.PendingValue); }
        }

        public override TextKey? IPAddressValidationMessage
        {
            get
            {
                // Null means no validation message. If the user reopens the dialog and keeps the
                // current IP, base validation is skipped and no error is shown.
                TextKey? result = null;

                // if the IP address didn't change then there is no work to do
                if (IPAddress == _origIPAddress)
                    return result;

                // if the IP address changed use the default validation
                result = base.IPAddressValidationMessage;

                return result;
            }
        }

        /// <summary>Saves the dialog settings to the sensor</summary>
        public override void Save(object param)
        {
            base.Save(param);

            // Fields are compared with the construction-time snapshot, so an edit the user reverts
            // in the dialog counts as unchanged.
            bool ipChanged = _origIPAddress != IPAddress;
            bool maskChanged = _origSubnetMask != Subnet;
            bool gateChanged = _origGateway != Gateway;
            bool ethernetChanged = ipChanged || maskChanged || gateChanged;

            if (ethernetChanged)
            {
                AlertWindowViewModel alertViewModel = new AlertWindowViewModel(false);

                alertViewModel.Buttons.Clear();
                alertViewModel.Buttons.Add(TextKey.OK, true);
                alertViewModel.Buttons.Add(TextKey.CANCEL, null);

                alertViewModel.Body.Add(TextKey.IP_CHANGE_WARNING);
                alertViewModel.HeaderText = TextKey.HEADER_WARNING;
                // OK yields true and Cancel yields null. A null result returns before the window
                // closes or anything is saved.
                bool? dialogResult = AlertWindowViewModel.Show(alertViewModel) as bool?;

                //Check for pressed CANCEL button
                if (dialogResult == null)
                {
                    return;
                }
            }

            //close out dialog
            CloseWindowCommand.Execute(null);

            // The name is pushed only when it differs from the controller's pending value. This
            // happens after the dialog closes, whether or not Ethernet settings changed.
            StringValue propToSave = _sensorController.NameValue;

            if (SensorNameText != propToSave.PendingValue)
            {
                propToSave.PendingValue = SensorNameText;
                propToSave.PushValueToServer();
            }

            if (ethernetChanged)
            {
                // update the sensor descriptor IP address immediately, because every 500ms we've checking to see if the subnet changed
                var descriptor = ApplicationService.Instance.VESensorSessionService.ActiveDescriptor as SensorDescriptor;
                if (descriptor != null)
                {
                    //put the sensor in the reconnecting state after 500ms
                    Task.Delay(500).ContinueWith(t =>
                    {
                        descriptor.ConnectionState = ConnectionStateType.Reconnecting;
                    });

                    // The address is assigned at once. The Reconnecting state is set only when the
                    // 500 ms delay started above has elapsed.
                    descriptor.IPAddress = IPAddress;
                }

                // The three address texts go to the controller. The delegate is the completion
                // callback, which only starts the timer and does not navigate directly.
                _sensorController.EthernetSettingsUpdate(IPAddress.Text, Subnet.Text, Gateway.Text, delegate
                {
                    // after the settings are saved wait 200 ms and go back to the home page
                    _ChangeEthernetSettingsCompletionTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                    _ChangeEthernetSettingsCompletionTimer.Tick += OnChangeEthernetSettingsCompletionTimerTick;
                    _ChangeEthernetSettingsCompletionTimer.Start();
                });
            }
        }

        private void OnChangeEthernetSettingsCompletionTimerTick(object sender, EventArgs e)
        {
            // Stopping and unsubscribing first means each Start produces one navigation. The
            // handler then requests the home tab and publishes a disconnect with a null
            // descriptor.
            _ChangeEthernetSettingsCompletionTimer.Stop();
            _ChangeEthernetSettingsCompletionTimer.Tick -= OnChangeEthernetSettingsCompletionTimerTick;
            _aggregator.GetEvent<RequestTabEvent>().Publish(GlobalEnums.MainTabPageID.HOME_PAGE_ID);
            _aggregator.GetEvent<DisconnectSensorEvent>().Publish((SensorDescriptor)null);
        }
    }
}
