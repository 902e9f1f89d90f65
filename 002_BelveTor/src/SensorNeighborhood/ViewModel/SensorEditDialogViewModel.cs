/*
 * Backs a dialog that edits a sensor's name and IPv4 settings. Each text property parses its input
 * into a typed value and re-raises the matching validation message. SaveCanExecute allows saving
 * only when all four messages are null. Setting a new non-null IP address cancels any pending ping
 * and, unless AddressInt is 0, starts an asynchronous ping with a one-second timeout; the reply
 * sets IPAddressTaken only if it still matches the current address. The derived
 * SensorEditDialogViewModel seeds the fields from a SensorDescriptor and accepts the descriptor's
 * own address. On save it may ask for confirmation, sends the values through the sensor discovery
 * service, and closes its window.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using BelveTor.Common.WeakEvents;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SensorNeighborhood.ViewModel
{
    public abstract class SensorEditDialogViewModelBase : ViewModelBase
    {
        private string _SensorNameText;
        /// <summary>
        /// Stays -1 until a caller sets it and is passed unchanged to StringLimitsValidator.
        /// </summary>
        private int _MaxSensorNameLength = -1;

        private string _IPAddressText;
        public IPv4Address _IPAddress;
        /// <summary>
        /// Null means unknown: no valid address yet, a ping still pending, or a failed ping. True
        /// means a reply came back, false means the ping timed out; only true produces a message.
        /// </summary>
        private bool? _IPAddressTaken;
        /// <summary>
        /// One Ping instance is reused for every address, so a pending request must be cancelled
        /// before the next SendAsync.
        /// </summary>
        private readonly Ping _ping = new Ping();

        private string _SubnetText;
        private IPv4Address _Subnet;

        private string _GatewayText;
        private IPv4Address _Gateway;

        public SensorEditDialogViewModelBase()
        {
            _ping.PingCompleted += ping_PingCompleted;
        }

        /// <summary>
        /// Drops cancelled or failed pings, and any reply whose UserState is not the current
        /// IPAddress, so a late answer for an earlier address cannot mark the new one. Statuses
        /// other than the three handled leave IPAddressTaken unchanged.
        /// </summary>
        private void ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            if (e.Cancelled) return;
            if (e.Error != null || e.Reply == null) return;

            var ip = e.UserState as IPv4Address;

            if (ip == null) return;
            if (ip != this.IPAddress) return;

            switch (e.Reply.Status)
            {
                case IPStatus.Success:
                    {
                        IPAddressTaken = true;
                        break;
                    }

                // No answer within the timeout is taken to mean the address is free.
                case IPStatus.TimedOut:
                case IPStatus.TimeExceeded:
                    {
                        IPAddressTaken = false;
                        break;
                    }
            }
        }

        public string SensorNameText { get => _SensorNameText; set { if (Set(() => SensorNameText, ref _SensorNameText, value)) NotifyPropertyChanged(() => SensorNameValidationMessage); } }
        public int MaxSensorNameLength { get => _MaxSensorNameLength; set => Set(() => MaxSensorNameLength, ref _MaxSensorNameLength, value); }

        public virtual TextKey? SensorNameValidationMessage
        {
            get => StringLimitsValidator.Validate(SensorNameText, StringValue.StringType.SensorName, MaxSensorNameLength);
        }

        /// <summary>
        /// Input that fails TryParse, or parses but fails IsIPAddressValid, sets IPAddress to null,
        /// which IPAddressValidationMessage reports as NotAValidIPAddress.
        /// </summary>
        public string IPAddressText { get => _IPAddressText; set { if (Set(() => IPAddressText, ref _IPAddressText, value)) { IPv4Address ip; if (IPv4Address.TryParse(IPAddressText, out ip)) { if (IPv4Address.IsIPAddressValid(ip)) IPAddress = ip; else IPAddress = null; } else IPAddress = null; NotifyPropertyChanged(() => IPAddressValidationMessage); } } }
        public IPv4Address IPAddress
        {
            get => _IPAddress;

            private set
            {
                if (Set(() => IPAddress, ref _IPAddress, value))
                {
                    // Cleared before any new ping so a result for the previous address never
                    // carries over.
                    IPAddressTaken = null;

                    if (IPAddress == null) return;

                    // Ping permits one asynchronous request at a time; without this cancel, a
                    // second SendAsync would throw InvalidOperationException.
                    _ping.SendAsyncCancel();

                    // An address whose AddressInt is 0 is not pinged, so IPAddressTaken stays null
                    // and no taken message can appear for it.
                    if (IPAddress.AddressInt != 0)
                    {
                        try
                        {
                            var ip = new System.Net.IPAddress(IPAddress.AddressBytes);
                            // The IPv4Address object travels as UserState so ping_PingCompleted
                            // can match the reply to the address it was sent for.
                            _ping.SendAsync(ip, 1000, IPAddress);
                        }
                        catch (PingException)
                        {
                            // A PingException leaves the state unknown instead of propagating out
                            // of the property setter.
                            _ping.SendAsyncCancel();
                            IPAddressTaken = null;
                        }
                    }
                }
            }
        }

        public bool? IPAddressTaken { get => _IPAddressTaken; set { if (Set(() => IPAddressTaken, ref _IPAddressTaken, value)) { NotifyPropertyChanged(() => IPAddressValidationMessage); } } }

        public virtual TextKey? IPAddressValidationMessage
        {
            get
            {
                // An invalid address is reported ahead of a taken one.
                if (IPAddress == null) return TextKey.NotAValidIPAddress;
                if (IPAddressTaken == true) return TextKey.IPAddressIsTaken;
                return null;
            }
        }

        public string SubnetText { get => _SubnetText; set { if (Set(() => SubnetText, ref _SubnetText, value)) { IPv4Address subnet; if (IPv4Address.TryParse(SubnetText, out subnet)) { if (IPv4Address.IsSubNetMaskValid(subnet)) Subnet = subnet; else Subnet = null; } else Subnet = null; NotifyPropertyChanged(() => SubnetValidationMessage); } } }
        public IPv4Address Subnet { get => _Subnet; private set { Set(() => Subnet, ref _Subnet, value); } }

        public virtual TextKey? SubnetValidationMessage
        {
            get
            {
                if (Subnet == null) return TextKey.NotAValidSubnetMask;
                return null;
            }
        }

        /// <summary>
        /// Unlike the IP address and subnet, the gateway only has to parse; no further validity
        /// check is applied.
        /// </summary>
        public string GatewayText { get => _GatewayText; set { if (Set(() => GatewayText, ref _GatewayText, value)) { IPv4Address gateway; if (IPv4Address.TryParse(GatewayText, out gateway))   Gateway = gateway; else Gateway = null; NotifyPropertyChanged(() => GatewayValidationMessage); } } }
        public IPv4Address Gateway { get => _Gateway; private set { Set(() => Gateway, ref _Gateway, value); } }

        public virtual TextKey? GatewayValidationMessage
        {
            get
            {
                if (Gateway == null) return TextKey.NotAValidGatewayAddress;
                return null;
            }
        }

        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // Closes every open window whose DataContext is this view model.
                return new DelegateCommand((param) => { foreach (Window win in Application.Current.Windows) { if (win.DataContext == this) { win.Close(); } } });
            }
        }

        public DelegateCommand SaveCommand
        {
            get
            {
                // A new command is created on each read; its CanExecute calls SaveCanExecute, so
                // overrides take effect.
                return new DelegateCommand((param) => Save(param), (param) => SaveCanExecute(param));
            }
        }

        /// <summary>
        /// The base does nothing; subclasses supply the actual save.
        /// </summary>
        public virtual void Save(Object param)
        {

        }

        public virtual bool SaveCanExecute(Object param)
        {
            if (SensorNameValidationMessage == null && IPAddressValidationMessage == null && SubnetValidationMessage == null && GatewayValidationMessage == null) return true;

            return false;
        }
    }

    /// <summary>
    /// Edits one discovered sensor through its SensorDescriptor. Setting the text properties in the
    /// constructor runs the same parsing and pinging as user input does.
    /// </summary>
    public class SensorEditDialogViewModel : SensorEditDialogViewModelBase
    {
        private readonly SensorDescriptor _descriptor;

        public SensorEditDialogViewModel(SensorDescriptor descriptor)
        {
            _descriptor = descriptor;
            SensorNameText = _descriptor.Name;
            IPAddressText = _descriptor.IPAddress.Text;
            SubnetText = _descriptor.SubNetMask.Text;
            GatewayText = _descriptor.GatewayAddress.Text;
            MaxSensorNameLength = (int)_descriptor.MaxSensorNameLength;

            // Both stay zero here and are passed unchanged to ChangeSensorPropertiesViaUDP; their
            // internal setters let other code in the assembly set them.
            RequestIdUDP = 0;
            RequestTokenUDP = 0;

            // Any descriptor change re-raises ConnectionState and MACAddress, which read straight
            // through to the descriptor.
            _descriptor.PropertyChangedWeakSubscribe(this, (t, s, e) => t.descriptor_PropertyChanged(s, e));

            this.PropertyChanged += (s, e) =>
            {
                // Every property change asks WPF to requery CanExecute, so the Save button follows
                // the validation messages and the connection state.
                CommandManager.InvalidateRequerySuggested();

                switch (e.PropertyName)
                {
                    case "Name":
                    case "IPAddress":
                    case "IPAddressTaken":
                        {
                            NotifyPropertyChanged(() => SensorNameValidationMessage);
                            NotifyPropertyChanged(() => IPAddressValidationMessage);
                            break;
                        }
                }
            };
        }

        public SensorDescriptor Descriptor { get => _descriptor; }

        public ConnectionStateType ConnectionState { get => _descriptor.ConnectionState; }
        public MACAddress MACAddress { get => _descriptor.MACAddress; }

        public override TextKey? IPAddressValidationMessage
        {
            get
            {
                // The descriptor's current address is accepted even when the ping reports it
                // taken, as it would be when the sensor itself answers, so an unchanged address
                // never blocks saving.
                if (IPAddress != null && IPAddress == _descriptor.IPAddress) return null;

                return base.IPAddressValidationMessage;
            }
        }

        public override TextKey? SensorNameValidationMessage
        {
            get
            {
                // iVu sensors are validated against a different string type.
                StringValue.StringType type = Descriptor.IsiVuSensor ? StringValue.StringType.iVuSensorName : StringValue.StringType.SensorName;

                return StringLimitsValidator.Validate(SensorNameText, type, MaxSensorNameLength);
            }
        }

        public UInt32 RequestIdUDP { get; internal set; }
        public UInt32 RequestTokenUDP { get; internal set; }

        public override void Save(Object param)
        {
            base.Save(param);

            bool changeIP = false;

            // Any difference in address, gateway or subnet counts as an IP change.
            if (IPAddress != Descriptor.IPAddress || Gateway != Descriptor.GatewayAddress || Subnet != Descriptor.SubNetMask)
            {
                changeIP = true;
            }

            // Computed before the UDP call, so the name refresh below depends on whether the name
            // was edited.
            bool nameBeforeChange = SensorNameText.Equals(Descriptor.Name);

            if (Descriptor.IsConnected && changeIP)
            {
                var wvm = new AlertWindowViewModel(false);

                wvm.Buttons.Clear();
                wvm.Buttons.Add(TextKey.OK, true);
                wvm.Buttons.Add(TextKey.Cancel, null);

                wvm.Body.Add(TextKey.SensorWillBeReset);
                wvm.HeaderText = TextKey.SensorIPChange;

                // OK returns true and Cancel returns null; null aborts without sending anything.
                if (AlertWindowViewModel.Show(wvm) == null) return;
            }

            // Marks the descriptor as changing, which also makes SaveCanExecute false until the
            // discovery's next reply makes it Available again.
            if (changeIP) { Descriptor.ConnectionState = ConnectionStateType.ChangingProperties; }

            // Sends all four values even when only the name changed.
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.ChangeSensorPropertiesViaUDP(_descriptor, SensorNameText, IPAddress, Subnet, Gateway, RequestIdUDP, RequestTokenUDP);

            // When the name changed and the session service has a sensor and implements
            // ISensorController, it blocks the calling thread for one second, then reloads the
            // name from the sensor.
            if (!nameBeforeChange)
            {
                if (ApplicationService.Instance.VESensorSessionService.Sensor != null)
                {
                    var currentSns = ApplicationService.Instance.VESensorSessionService as ISensorController;

                    if (currentSns != null)
                    {
                        System.Threading.Thread.Sleep(1000); //wait a moment to allow the sensor to update later pull name froms sensor
                        currentSns.NameValue.PullValueFromServer();
                    }
                }
            }

            // Closes the dialog after a save that was not cancelled.
            CloseWindowCommand.Execute(null);
        }

        public override bool SaveCanExecute(object param)
        {
            // Busy sensors (changing properties, connecting) cannot be edited here, even with valid
            // input; a sensor the discovery has found (Available) can.
            return base.SaveCanExecute(param) && (Descriptor.ConnectionState == ConnectionStateType.Disconnected || Descriptor.ConnectionState == ConnectionStateType.Available);
        }

        /// <summary>
        /// The sender and the property name are ignored; both derived properties are re-raised for
        /// any change.
        /// </summary>
        private void descriptor_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(() => ConnectionState);
            NotifyPropertyChanged(() => MACAddress);
        }
    }
}
