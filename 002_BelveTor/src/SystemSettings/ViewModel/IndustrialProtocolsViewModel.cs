/*
 * Exposes a sensor's industrial Ethernet settings as bindable wrappers: mode, word format, string
 * packing, string lengths and the Modbus unit ID 0 toggle. When the feature flags report map
 * support, it also offers commands to load, apply, reset, save and export the protocol map. The
 * constructor reads the data values from the sensor controller, attaches change handlers, and
 * replays the current mode through modeValue_PropertyChanged so that IsFlexMapEnabled,
 * IsModbusUID0EnableVisible and _LastProtocolName start from the sensor's state.
 * ValidateIEModeComboBox runs when the user picks a new mode; it shows confirmation dialogs,
 * clears the map's change flags and tracks the last enabled protocol. The map's change
 * notifications feed IsMapChanged, which OnSavePdf checks before it lays out print pages, writes
 * them to an in-memory XPS package and converts that package to PDF.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Services;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using System.Windows.Xps.Packaging;
using System.Threading;
using BelveTor.Model.Values;
using System.Printing;
using Microsoft.Win32;
using PdfSharp.Xps;
using PdfSharp.Pdf;
using System.Windows.Media;
using BelveTor.Converters;
using BelveTor.Languages;
using PdfSharp.Xps.XpsModel;
using Microsoft.Practices.Prism.PubSubEvents;
using System.Windows.Threading;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    ///     View-Model for Industrial Protocols.
    /// </summary>
    public class IndustrialProtocolsViewModel : ViewModelBase
    {
        #region Ctor

        /// <summary>
        ///     Initializes a new instance of the <see cref="IndustrialProtocolsViewModel" /> class.
        /// </summary>
        /// <param name="sensorController">
        ///     The sensor controler to read and write configuration.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when specified <paramref name="sensorController" /> is null.
        /// </exception>
        public IndustrialProtocolsViewModel(ISensorController sensorController, IEventAggregator aggregator)
        {
            // Only sensorController is checked; the aggregator is stored as given and is only
            // passed on to each MapViewModel.
            if (sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }
            _sensorController = sensorController;
            _aggregator = aggregator;

            // Without a sensor, the four enumeration wrappers stay null and the Modbus option
            // stays unsupported. The mode replay further down is then skipped because
            // IndustrialProtocolMode is null.
            var s = sensorController.Sensor;
            if (s != null)
            {
                // Each wrapper binds one sensor data value by its dictionary path; the second
                // constructor argument is null for all four.
                IndustrialProtocolMode = new EnumerationValueViewModel(s.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.Mode"), null);
                WordFormat = new EnumerationValueViewModel(s.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.WordFormat"), null);
                StringPacking = new EnumerationValueViewModel(s.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.StringPacking"), null);
                StringLengths = new EnumerationValueViewModel(s.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.StringLengths"), null);
                // The Modbus unit ID 0 value is fetched and listened to only when the feature flag
                // is set. Otherwise _modbusUID0Enable stays null, and the ModbusUID0Enable getter
                // and setter short-circuit on IsModbusUID0EnableSupported before they touch it.
                IsModbusUID0EnableSupported = _sensorController.FeatureFlags.SupportsFeatureModbusUnitID0;
                if (IsModbusUID0EnableSupported)
                {
                    _modbusUID0Enable = s.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.ModbusUID0Enable") as EnumerationValue;
                    _modbusUID0Enable.PropertyChanged += ModbusUID0Enable_PropertyChanged;
                }

                // The validator's boolean decides the fate of a user's selection. It returns true
                // when the same item is picked and when a dialog is not confirmed, and false in
                // every other path.
                IndustrialProtocolMode.setComboBoxSelectionCancelHandler(ValidateIEModeComboBox);

                ((EnumerationValue)IndustrialProtocolMode.Parameter).PropertyChanged += modeValue_PropertyChanged;
            }
            // The map commands and the child view-models are created only with the map feature;
            // without it these properties stay null.
            IsFlexMapSuported = _sensorController.FeatureFlags.SupportsFeatureIndustrialEthernetMaps;
            if (IsFlexMapSuported)
            {
                this.LoadIndustrialEthernetMapCommand = new DelegateCommand(this.LoadIndustrialEthernetMap);
                this.MapVM = new MapViewModel(sensorController, aggregator);

                // CanApplyChanges returns true, so this command never disables the Apply button by
                // itself.
                this.ApplyChangesCommand = new DelegateCommand(this.OnApplyChanges, this.CanApplyChanges);
                this.ResetCommand = new DelegateCommand(this.OnReset);
                this.SaveCommand = new DelegateCommand(this.OnSave);
                this.SavePdfCommand = new DelegateCommand(this.OnSavePdf);

                this.SensorInfoVM = new SensorInfoViewModel(sensorController);
            }

            // The map and the Modbus unit ID 0 option start from the mode the sensor has now.
            if (IndustrialProtocolMode != null && ((EnumerationValue)IndustrialProtocolMode.Parameter).ActualValue != null)
            {
                // Calling the handler directly also runs its first-time branch. That seeds
                // _LastProtocolName from the sensor's current mode, unless the mode is "Disabled",
                // before the user changes anything.
                modeValue_PropertyChanged(IndustrialProtocolMode.Parameter, new PropertyChangedEventArgs("ActualValue"));
            }

            // Completed requests on the map data value let the Load command re-check whether it
            // may run.
            if (_sensorController.IndustrialEthernetMapDataValue != null)
            {
                _sensorController.IndustrialEthernetMapDataValue.ClientRequestCompleted +=
                    this.IndustrialEthernetMap_ClientRequestCompleted;
            }

            // Map change notifications keep IsMapChanged and IsFlexMapEnabled in step with edits
            // made to the map.
            if (_sensorController.IndustrialEthernetMap != null)
            {
                _sensorController.IndustrialEthernetMap.PropertyChanged +=
                    this.IndustrialEthernetMap_PropertyChanged;
            }
        }

        /// <summary>
        /// Only MapEntries and EnableApplyButton changes are handled. IsMapChanged is copied from
        /// the map, and the enable flag is recomputed from the mode wrapper's ParameterValue, not
        /// from the sender.
        /// </summary>
        private void IndustrialEthernetMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "MapEntries") || (e.PropertyName == "EnableApplyButton"))
            {
                if (sender is IndustrialEthernetMap)
                {
                    var o = sender as IndustrialEthernetMap;
                    IsMapChanged = o.IsMapChanged;
                    NotifyPropertyChanged("IsMapChanged");

                    // The flag needs a mode wrapper, a mode other than "Disabled" and map support.
                    // For example, "ModbusTCP" with support gives true, while "Disabled" gives
                    // false.
                    IsFlexMapEnabled = IndustrialProtocolMode != null && IndustrialProtocolMode.ParameterValue.TextID != DisabledString && IsFlexMapSuported;
                    NotifyPropertyChanged("IsFlexMapEnabled");
                }
            }
        }
                

        /// <summary>
        /// Rebuilds the map commands and child view-models and re-attaches ClientRequestCompleted
        /// inside ViewModelBase.Invoke. It throws before any of that runs if the controller or its
        /// sensor is null.
        /// </summary>
        private void OnNewInspectionDefinitionReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            // this can happen when we are pulling from factory and just showing the fixed map
            if (_sensorController == null)
            {
                throw new Exception("invalid _iSensorController during new values received");
            }

            if (_sensorController.Sensor == null)
            {
                throw new Exception("invalid _s during new values received");
            }

            ViewModelBase.Invoke(
                () =>
                {
                    if (IsFlexMapSuported)
                    {
                        this.LoadIndustrialEthernetMapCommand = new DelegateCommand(this.LoadIndustrialEthernetMap);
                        this.MapVM = new MapViewModel(_sensorController, _aggregator);

                        this.ApplyChangesCommand = new DelegateCommand(this.OnApplyChanges, this.CanApplyChanges);
                        this.ResetCommand = new DelegateCommand(this.OnReset);
                        this.SaveCommand = new DelegateCommand(this.OnSave);
                        this.SavePdfCommand = new DelegateCommand(this.OnSavePdf);

                        this.SensorInfoVM = new SensorInfoViewModel(_sensorController);
                    }

                    if (_sensorController.IndustrialEthernetMapDataValue != null)
                    {
                        _sensorController.IndustrialEthernetMapDataValue.ClientRequestCompleted +=
                            this.IndustrialEthernetMap_ClientRequestCompleted;
                    }
                });
        }

        /// <summary>
        /// Recomputes the flex map and Modbus option flags from the mode that raised the event. On
        /// its first call only, it also seeds _LastProtocolName.
        /// </summary>
        private void modeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs once per instance. The first mode seen, normally the one replayed by the
            // constructor, becomes _LastProtocolName unless it is "Disabled".
            if (myFirstTime)
            {
                EnumerationValue value = (EnumerationValue)sender;
                if (value.ActualValue.TextID != DisabledString)
                {
                    _LastProtocolName = value.ActualValue.TextID;
                }
                myFirstTime = false;
            }

            // The flags are recomputed only while the controller has a map object; otherwise they
            // keep their previous values, which start as false.
            if (_sensorController.IndustrialEthernetMap != null)
            {
                if (sender is EnumerationValue)
                {
                    IsFlexMapEnabled = (sender as EnumerationValue).ActualValue.TextID != DisabledString && IsFlexMapSuported;
                    NotifyPropertyChanged("IsFlexMapEnabled");

                    // The Modbus unit ID 0 option shows only for the TextID "ModbusTCP" with
                    // feature support; any other mode, including "Disabled", hides it.
                    IsModbusUID0EnableVisible = ((sender as EnumerationValue).ActualValue.TextID == "ModbusTCP") && IsModbusUID0EnableSupported;
                    NotifyPropertyChanged("IsModbusUID0EnableVisible");
                }
            }
            
        }

        /// <summary>
        ///     for propagation from sensor
        /// </summary>
        private void ModbusUID0Enable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raising the change makes bindings re-read the getter, which derives its value from
            // the sensor value's PendingValue.
            NotifyPropertyChanged(() => ModbusUID0Enable);
        }

        #endregion

        #region Properties
        /// <summary>
        /// True until modeValue_PropertyChanged runs for the first time.
        /// </summary>
        private bool myFirstTime = true;

        #region Industrial Ethernet Map

        /// <summary>
        ///     gets if the flex map feature flag is set
        /// </summary>
        public bool IsFlexMapSuported { get; private set; }

        /// <summary>
        /// Set only by the two change handlers: true when a mode other than "Disabled" is selected
        /// and the map feature is supported.
        /// </summary>
        public bool IsFlexMapEnabled { get; private set; }

        /// <summary>
        ///     gets if the Modbus Unit(Device) ID 0 enable flag is set
        /// </summary>
        public bool IsModbusUID0EnableSupported { get; private set; }

        /// <summary>
        ///     gets if visible
        /// </summary>
        public bool IsModbusUID0EnableVisible { get; private set; }

        /// <summary>
        ///     gets industrial Protocol Mode data value wrapper
        /// </summary>
        public EnumerationValueViewModel IndustrialProtocolMode { get; private set; }

        /// <summary>
        ///     gets word format data value wrapper
        /// </summary>
        public EnumerationValueViewModel WordFormat { get; private set; }

        /// <summary>
        ///     gets string packing data value wrapper
        /// </summary>
        public EnumerationValueViewModel StringPacking { get; private set; }

        /// <summary>
        ///     gets string length data value wrapper
        /// </summary>
        public EnumerationValueViewModel StringLengths { get; private set; }

        /// <summary>
        ///     gets or sets GET or SET enable/disable the Modbus Unit(Device) ID 0 enable feature
        /// </summary>
        public bool ModbusUID0Enable
        {
            // Returns false when the feature is unsupported, without reading _modbusUID0Enable.
            // Otherwise it is true only when the pending TextID is exactly "Enabled".
            get { return (IsModbusUID0EnableSupported) && (_modbusUID0Enable.PendingValue.TextID.Equals("Enabled")); }

            set
            {
                // Writes only when the requested state differs from the derived one, so setting
                // the current value sends nothing to the sensor.
                if (IsModbusUID0EnableSupported && (value != this.ModbusUID0Enable))
                {
                    // True selects the first possible entry whose TextID is "Enabled", and false
                    // selects the first entry that is not. First throws if no entry matches.
                    if (value) _modbusUID0Enable.PendingValue = _modbusUID0Enable.PossibleEntries
                        .First<EnumerationEntry>(pv => pv.TextID.Equals("Enabled"));
                    else _modbusUID0Enable.PendingValue = _modbusUID0Enable.PossibleEntries
                        .First<EnumerationEntry>(pv => !pv.TextID.Equals("Enabled"));

                    // The new pending value is pushed to the sensor at once; there is no separate
                    // apply step for this option.
                    _modbusUID0Enable.PushValueToServer();
                }
            }
        }

        /// <summary>
        ///     gets apply changes button command
        /// </summary>
        public DelegateCommand ApplyChangesCommand { get; private set; }

        /// <summary>
        ///     gets reset button command
        /// </summary>
        public DelegateCommand ResetCommand { get; private set; }

        /// <summary>
        ///     gets LoadIndustrialEthernetMap command
        /// </summary>
        public DelegateCommand LoadIndustrialEthernetMapCommand { get; private set; }

        /// <summary>
        ///     gets Save command
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }

        /// <summary>
        ///     gets  SavePdf command
        /// </summary>
        public DelegateCommand SavePdfCommand { get; private set; }

        /// <summary>
        ///     gets sensor information provider
        /// </summary>
        public SensorInfoViewModel SensorInfoVM { get; private set; }

        /// <summary>
        ///     gets map view model
        /// </summary>
        public MapViewModel MapVM { get; private set; }

        /// <summary>
        ///     gets if map changed
        /// </summary>
        public bool IsMapChanged { get; private set; }

        

        /// <summary>
        /// Chooses what GetToolTypeStringFromToolId returns: TRANSLATED_STRING gives localized
        /// text, TYPE_STRING gives the raw TextID.
        /// </summary>
        private enum ToolStringTypeEnum
        {
            TRANSLATED_STRING,
            TYPE_STRING
        };

        /// <summary>
        /// Reads and writes _LastProtocolName directly; setting it raises no change notification.
        /// </summary>
        public string LastProtocolName
        {
            get { return _LastProtocolName; }
            set { _LastProtocolName = value; }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Looks up the "ToolTypes" enumeration set in the sensor dictionary by numeric ID. It
        /// returns null when the controller, the sensor or the dictionary is missing.
        /// </summary>
        private string GetToolTypeStringFromToolId(ushort VciId,
                                                   ToolStringTypeEnum strType =
                                                       ToolStringTypeEnum.TRANSLATED_STRING)
        {
            if ((_sensorController == null) || (_sensorController.Sensor == null))
            {
                return null;
            }

            DeviceDictionary d = _sensorController.Sensor.Dictionary;
            if (d == null)
            {
                return null;
            }

            if (strType == ToolStringTypeEnum.TYPE_STRING)
            {
                // The first entry whose NumericID equals VciId supplies its TextID unchanged.
                return d.GetEnumerationSet("ToolTypes").FirstOrDefault(r => r.NumericID == VciId).TextID;
            }

            TextKey tk;
            // The entry's TextKeyName is parsed case-insensitively into a TextKey and translated.
            // A name that matches no TextKey member yields null.
            if (Enum.TryParse(d.GetEnumerationSet("ToolTypes").FirstOrDefault(r => r.NumericID == VciId).TextKeyName, true, out tk))
            {
                return LanguageConverter.ConvertTextKey(tk);
            }

            return null;
        }

        /// <summary>
        /// The last mode other than "Disabled" known to this view-model. It is quoted in the
        /// warning shown when the user enables a different protocol from Disabled.
        /// </summary>
        private string _LastProtocolName = null;


        /// <summary>
        ///     The user changeded the Industrial Ethernet Mode - validate
        /// </summary>
        public bool ValidateIEModeComboBox(ComboBoxEnumItem oldItem, ComboBoxEnumItem newItem)
        {
            // Picking the same item again returns true at once, without showing a dialog.
            if (oldItem.TextID == newItem.TextID)
            {
                return true;
            }
            // Four cases follow: going to Disabled with unapplied map edits, switching between two
            // enabled modes, enabling from Disabled, and disabling with no unapplied edits.
            // Both-disabled cannot reach them, because equal TextIDs already returned.
            bool OldIsDisabled = false;
            bool NewIsDisabled = false;

            if (oldItem.TextID == DisabledString)
            { 
                OldIsDisabled = true;
            }
            if (newItem.TextID == DisabledString)
            {
                NewIsDisabled = true;
            }
               
            // User is going to disabled - do unsaved map check
            if (NewIsDisabled && _sensorController.IndustrialEthernetMap != null && _sensorController.IndustrialEthernetMap.IsMapChanged)
            {
                // We have unapplied changes in the map, Mode has changed, and switching to disabled, inform user of this and cancel

                AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                awvm.Buttons.Clear();
                awvm.Buttons.Add(TextKey.OK_Button, true);
                awvm.Buttons.Add(TextKey.Cancel_Button);
                awvm.Body.Add(TextKey.Dictionary_Flex_Type_Unapplied_Changes);
                awvm.HeaderText = TextKey.Information_LIS_Button;
                var result = AlertWindowViewModel.Show(awvm);
                // OK clears the map's IsMapChanged and the data value's truePending flags, then
                // returns false. Any other dialog result, including a non-bool one, returns true.
                if (result is bool && (bool)result)
                {
                    if (_sensorController.IndustrialEthernetMap != null)
                    {
                        _sensorController.IndustrialEthernetMap.IsMapChanged = false;
                        _sensorController.IndustrialEthernetMapDataValue.truePending = false;
                    }
                    return false;
                }
                else 
                {
                    return true;
                }
            }
            else if (!OldIsDisabled && !NewIsDisabled)
            {
                // Mode has changed, between two enabled options. Inform user of this, and cancel.

                AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                awvm.Buttons.Clear();
                awvm.Buttons.Add(TextKey.OK_Button, true);
                awvm.Buttons.Add(TextKey.Cancel_Button);
                awvm.Body.Add(TextKey.Dictionary_Flex_Switch_Between_Types_1);
                // The blank lines separate the two translated message parts in the dialog body.
                awvm.Body.Add("\n\n");
                awvm.Body.Add(TextKey.Dictionary_Flex_Switch_Between_Types_2);

                awvm.HeaderText = TextKey.Information_LIS_Button;
                var result = AlertWindowViewModel.Show(awvm);
                if (result is bool && (bool)result)
                {
                    // A confirmed switch records the new mode as the last protocol before the
                    // change flags are cleared.
                    _LastProtocolName = newItem.TextID;
                    if (_sensorController.IndustrialEthernetMap != null)
                    {
                        _sensorController.IndustrialEthernetMap.IsMapChanged = false;
                        _sensorController.IndustrialEthernetMapDataValue.truePending = false;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (OldIsDisabled && !NewIsDisabled)
            {
                // That change just happend from off to enabled. Lets warn them about the last enabled version
                // but only do that if any of the below conditions are met
                // if they are going BACK to what was there previoulsy - don't warn then.
                if ((_LastProtocolName != null) && (_LastProtocolName != "") && (_LastProtocolName !=newItem.TextID))
                {
                    // the protocol is going to change.  Notify the user first
                    string messagetext;

                    // The message is the translated text followed by the raw TextID of the
                    // remembered protocol and a period.
                    messagetext = LanguageConverter.ConvertTextKey(TextKey.fixedMapLargeImageMessage);
                    messagetext += _LastProtocolName;
                    messagetext += ".";

                    AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                    awvm.Buttons.Clear();
                    awvm.Buttons.Add(TextKey.OK_Button, true);
                    awvm.Buttons.Add(TextKey.Cancel_Button);
                    awvm.Body.Add(messagetext);
                    awvm.HeaderText = TextKey.Information_LIS_Button;
                    var result = AlertWindowViewModel.Show(awvm);
                    if (result is bool && (bool)result)
                    {
                        // In this branch the new item is never "Disabled", so a confirmed choice
                        // always becomes the remembered protocol.
                        if (newItem.TextID != DisabledString)
                        {
                            _LastProtocolName = newItem.TextID;
                        }
                        if (_sensorController.IndustrialEthernetMap != null)
                        {
                            _sensorController.IndustrialEthernetMap.IsMapChanged = false;
                            _sensorController.IndustrialEthernetMapDataValue.truePending = false;
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    if (oldItem.TextID != DisabledString)
                    {
                        _LastProtocolName = oldItem.TextID;
                    }
                }
            }
            else if (NewIsDisabled && !OldIsDisabled)
            {
                // Disabling with no unapplied map edits shows no dialog. It remembers the outgoing
                // mode for a later re-enable warning and clears the map's change flags.
                if (oldItem.TextID !=DisabledString)
                {
                    _LastProtocolName = oldItem.TextID;
                }
                if (_sensorController.IndustrialEthernetMap != null)
                {
                    _sensorController.IndustrialEthernetMap.IsMapChanged = false;
                    _sensorController.IndustrialEthernetMapDataValue.truePending = false;
                }
            }
            
            // Both the warning-free enable path and plain disabling end here with false, the same
            // value that the confirmed dialogs return.
            return false;
        }
        /// <summary>
        /// Created on first use and reused, so later calls configure the same dialog object.
        /// </summary>
        private OpenFileDialog _loadMapDialog;

        /// <summary>
        ///     bring up a dialog box to get industrial ethernet map file from PC
        /// </summary>
        private void LoadIndustrialEthernetMap()
        {
            // Does nothing while a request on the map data value is pending, or when there is no
            // map data value.
            if (!this.CanLoadIndustrialEthernetMap())
            {
                return;
            }

            if (_loadMapDialog == null)
            {
                _loadMapDialog = new OpenFileDialog();
            }

            // Opens in the remembered folder only if that path exists as a directory; null leaves
            // the starting folder to the dialog.
            _loadMapDialog.InitialDirectory = Directory.Exists(SensorPaths.ProtocalsMapsPath)
                ? SensorPaths.ProtocalsMapsPath
                : null;
            _loadMapDialog.Filter = "Industrial Protocol Map (*.ipm)|*.ipm";
            _loadMapDialog.FilterIndex = 0;

            bool? result = _loadMapDialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            // The chosen file's full path is stored in SensorPaths.ProtocalsMapsPath, and the map
            // then reads from that same path.
            SensorPaths.ProtocalsMapsPath = _loadMapDialog.FileName;
            _sensorController.IndustrialEthernetMap.FromDisk(SensorPaths.ProtocalsMapsPath);
        }

        /// <summary>
        ///     can load industrial ethernet map?
        /// </summary>
        private bool CanLoadIndustrialEthernetMap()
        {
            // Loading is refused without a map data value; otherwise it is allowed only while no
            // request is pending.
            if (_sensorController.IndustrialEthernetMapDataValue == null)
            {
                return false;
            }

            return !_sensorController.IndustrialEthernetMapDataValue.IsRequestPending;
        }

        /// <summary>
        /// When the sensor provides a value, the Load command re-queries
        /// CanLoadIndustrialEthernetMap, because IsRequestPending may have changed. All other
        /// states are ignored.
        /// </summary>
        private void IndustrialEthernetMap_ClientRequestCompleted(object sender,
                                                                  ClientRequestCompletedEventArgs e)
        {
            ViewModelBase.Invoke(
                () =>
                {
                    //if updated externally - enable the load button
                    if (e.DataValueState == DataValueState.ServerProvidedValue && this.LoadIndustrialEthernetMapCommand != null)
                    {
                        this.LoadIndustrialEthernetMapCommand.RaiseCanExecuteChanged();
                    }
                });
        }

        /// <summary>
        ///     decide if the apply changes button will be enabled?
        /// </summary>
        private bool CanApplyChanges()
        {
            return true;
        }

        /// <summary>
        ///     invoked when the apply changed button is clicked
        /// </summary>
        private void OnApplyChanges()
        {
            // Sends the map as it now stands to the sensor through ToSensor.
            _sensorController.IndustrialEthernetMap.ToSensor();
        }

        /// <summary>
        ///     invoked when the reset button is clicked
        /// </summary>
        private void OnReset()
        {
            // Reset asks for confirmation first. Only an OK, which returns a true bool, clears the
            // local change flags and then calls the controller's ResetIndustrialEthernetMap.
            AlertWindowViewModel awvm = new AlertWindowViewModel(false);
            awvm.Buttons.Clear();
            awvm.Buttons.Add(TextKey.OK_Button, true);
            awvm.Buttons.Add(TextKey.Cancel_Button);
            awvm.Body.Add(TextKey.Dictionary_Load_Map_From_Sensor_Warning);
            awvm.HeaderText = TextKey.Information_LIS_Button;

            var result = AlertWindowViewModel.Show(awvm);
            if (result is bool && ((bool)result == true))
            {
                _sensorController.IndustrialEthernetMap.IsMapChanged = false;
                _sensorController.IndustrialEthernetMapDataValue.truePending = false;
                _sensorController.ResetIndustrialEthernetMap();
            }
        }

        /// <summary>
        ///     do open file dialog for saving sensor information file
        /// </summary>
        private void OnSave()
        {
            // Saving writes a binary .ipm file through OnSaveAsBinary and the export dialog.
            OnSaveAsBinary();
        }

        /// <summary>
        ///     save as PDF file with prompt user information about unsaved map
        /// </summary>
        private void OnSavePdf()
        {
            SaveFileDialog saveFileDialog;
            object result;

            // With unapplied edits, the user must pick Continue, which returns true. A null result
            // or Cancel, which returns false, ends the export before the file dialog opens.
            if (this.IsMapChanged == true) // show the prompt if there're changes
            {
                AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                awvm.Buttons.Clear();
                awvm.Buttons.Add(TextKey.ChangesNotAppliedContinueButton, true);
                awvm.Buttons.Add(TextKey.Cancel_Button, false);
                awvm.Body.Add(TextKey.fixedMapLargeImageContinue);
                awvm.HeaderText = TextKey.Information_LIS_Button;

                result = AlertWindowViewModel.Show(awvm);
                if ((result == null) || ((result is bool) && ((bool)result == false)))
                {
                    return;
                }
            }

            // The file save dialog box.
            saveFileDialog = new SaveFileDialog();
            // The name, extension and filter set the dialog's defaults; the starting folder is the
            // remembered maps path, whether or not it exists.
            saveFileDialog.FileName = "IndustrialEthernetMap"; // Default fileName
            saveFileDialog.DefaultExt = ".pdf"; // Default file extension
            saveFileDialog.Filter = "Adobe Acrobat Files (*.pdf)|*.pdf|All files (*.*)|*.*"; // Filter files by extension
            saveFileDialog.InitialDirectory = SensorPaths.ProtocalsMapsPath;

            // Show save file dialog box.
            bool? dialogResult = saveFileDialog.ShowDialog();

            // Process save file dialog box results.
            if (dialogResult == true)
            {
                // Save document.
                string path = saveFileDialog.FileName;

                // printPDF builds the pages, converts them and shows its own success or failure
                // dialog.
                printPDF(path);

                // the folder of the saved file is remembered for the next dialog
                string newdir = saveFileDialog.FileName.Replace(saveFileDialog.SafeFileName, "");

                // For example, FileName "C:\maps\IndustrialEthernetMap.pdf" with SafeFileName
                // "IndustrialEthernetMap.pdf" leaves "C:\maps\", which becomes the remembered
                // folder.
                if (SensorPaths.ProtocalsMapsPath != newdir)
                {
                    SensorPaths.ProtocalsMapsPath = newdir;
                }
            }
        }

        /// <summary>
        ///     Pauses until the dispatcher processes all the jobs already postes
        /// </summary>
        protected void AllowUIToUpdate()
        {
            // A synchronous Invoke of an empty action at ContextIdle priority returns only after
            // the dispatcher has run the queued work of higher priority, such as layout and
            // binding. It is skipped when there is no Application.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => { }), DispatcherPriority.ContextIdle, null);
            }
        }

        
        /// <summary>
        /// Same wait as AllowUIToUpdate, but without the check for a missing Application.
        /// </summary>
        private void AllowUIToUpdate2()
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => { }), DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        ///     Generatate list of pages containing pdf content
        /// </summary>
        private List<FrameworkElement> GetPrintPages()
        {
            // Builds the page elements in print order: the sensor info page, then the flex map
            // pages, then the coil map page. Each page is wrapped in a banner that shows "n /
            // total".
            var pages = new List<FrameworkElement>();

            // Each flex map page shows 32 map rows.
            uint flexmaprowcount = 32; // number of rows per page

            int flexcount = _sensorController.IndustrialEthernetMap.FlexMapEntries.Count();
            // This is a ceiling division. For example, 70 entries give 70 / 32 = 2 with remainder
            // 6, so 3 pages; 64 entries give exactly 2; 0 entries give no flex pages.
            uint flexpagecount = (uint)(flexcount / flexmaprowcount);
            if (flexcount % flexmaprowcount > 0) flexpagecount++;// add another page if there are remaining rows

            // Flex pages plus one info page and one coil page. With 3 flex pages the total is 5:
            // info is page 1, flex pages are 2 to 4, and coil is page 5.
            uint totalpagecount = flexpagecount + 2; // sensor info page, non-flex coil map page(and possible multple pages)

            // ********************add sensor info page - no paging *****************************
            SystemSettings.View.IESensorInfoFixedMapPrintView si = new SystemSettings.View.IESensorInfoFixedMapPrintView();
            // The info page's view model receives the total page count along with the controller.
            IESensorInfoFixedMapPrintViewModel siVM = new IESensorInfoFixedMapPrintViewModel(_sensorController, totalpagecount);
            si.DataContext = siVM;
            SystemSettings.View.BannerPrintView si_banner = new SystemSettings.View.BannerPrintView();
            si_banner.MainDock.Children.Add(si);
            si_banner.PageNumberText.Text = "1 / " + totalpagecount.ToString();

            // Lets pending bindings and layout for the new page run before the page is collected.
            AllowUIToUpdate2();
            pages.Add(si_banner);

            // ********************add flex map page(S)*******************************
            for (uint i = 0; i < flexpagecount; i++)
            {
                SystemSettings.View.BannerPrintView fm_banner = new SystemSettings.View.BannerPrintView();
                // Flex pages are numbered from 2 because page 1 is the info page.
                uint pagenumber = i + 2;
                fm_banner.PageNumberText.Text = pagenumber.ToString() + " / " + totalpagecount.ToString();

                SystemSettings.View.IEFlexMapPagePrintView fm = new SystemSettings.View.IEFlexMapPagePrintView();

                // Each flex page view model gets its page index, the page count and the rows per
                // page, so it can select its own slice of the map.
                IEFlexMapPagePrintViewModel fmVM =
                    new IEFlexMapPagePrintViewModel(_sensorController, i, flexpagecount, flexmaprowcount);

                fm.DataContext = fmVM;
                fm_banner.MainDock.Children.Add(fm);

                AllowUIToUpdate2();
                pages.Add(fm_banner);
            }

            // ******************** add non-flex coil map page *******************************
            SystemSettings.View.IECoilMapPrintView cm = new SystemSettings.View.IECoilMapPrintView();
            IECoilMapPrintViewModel cmVM = new IECoilMapPrintViewModel(_sensorController);
            cm.DataContext = cmVM;
            SystemSettings.View.BannerPrintView cm_banner = new SystemSettings.View.BannerPrintView();
            cm_banner.MainDock.Children.Add(cm);
            // The coil map page is always last, so its number equals the total.
            cm_banner.PageNumberText.Text = totalpagecount.ToString() + " / " + totalpagecount.ToString();

            AllowUIToUpdate2();
            pages.Add(cm_banner);

            return pages;
        }

        /// <summary>
        ///     combines the print pages in an xps package and converts it to a PDF file
        /// </summary>
        private void printPDF(string filename)
        {
            // get list of data for printing
            List<FrameworkElement> pages = new List<FrameworkElement>();
            pages.AddRange(GetPrintPages());

            // *****************************Build document for printing*********************************
            /// encapsulate content in blockContainer and add it to flow document
            /// page size is assumed to be 8.5X11 inch
            Size size = new Size(816, 1056);

            // 816 × 1056 is 8.5 × 11 inches at WPF's 96 units per inch. The column width equals
            // the page width, so each page container fills a single column.
            FlowDocument document1 = new FlowDocument();
            document1.PageWidth = size.Width;
            document1.PageHeight = size.Height;
            document1.PagePadding = new Thickness(0);
            document1.ColumnWidth = size.Width;
            document1.ColumnGap = 2;

            /// set font family and size
            document1.FontFamily = new FontFamily("Arial");
            document1.FontSize = 11;

            // The document language follows the two-letter code of the current thread's UI
            // culture, for example "de".
            XmlLanguage language1 = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            document1.Language = language1;

            foreach (var page in pages)
            {
            AllowUIToUpdate2();
            // Each page is measured and arranged at full page size, so it has a complete layout
            // before it is hosted in the flow document.
            page.Measure(size);
            page.Arrange(new Rect(size));
            page.UpdateLayout();

            BlockUIContainer pageContainer = new BlockUIContainer();
            // Every page after the first starts on a new printed page; IndexOf finds each element
            // because every page is a distinct instance.
            if (pages.IndexOf(page) > 0)
            {
                pageContainer.BreakPageBefore = true;
            }
            pageContainer.Child = page;
            pageContainer.Margin = new Thickness(0);

            document1.Blocks.Add(pageContainer);

            AllowUIToUpdate2();              
            }

            // The paginator splits the flow document into fixed pages for the XPS writer.
            DocumentPaginator paginator1 = ((IDocumentPaginatorSource)document1).DocumentPaginator;

            // ***************************** Add document to xps package *********************************

            MemoryStream m = new MemoryStream();

            // The XPS package is built in a memory stream, so no intermediate file is written.
            Package package1 = Package.Open(m, FileMode.Create);

            System.Windows.Xps.Packaging.XpsDocument xpsd1 = new System.Windows.Xps.Packaging.XpsDocument(package1);
            System.Windows.Xps.XpsDocumentWriter xw1 = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsd1);
            xw1.Write(paginator1);

            // The XPS document and the package are closed before the stream is read back, so the
            // stream holds a complete package.
            xpsd1.Close();
            package1.Close();

            // ***************************** Convert xps to pdf **********************************************
            try
            {
                m.Position = 0; // back to the original pos from write
                // PdfSharp.Xps converts the in-memory XPS to the chosen file. Only an IOException
                // is caught, and it is reported with the file name; other exceptions propagate to
                // the caller.
                XpsConverter.Convert(PdfSharp.Xps.XpsModel.XpsDocument.Open(m), filename, 0);


            }
            catch (IOException e)
            {
                AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                awvm.Buttons.Clear();
                awvm.Buttons.Add(TextKey.Close_Button);
                awvm.Body.Add(TextKey.Save_PDF_Failed_With_IO_Error);
                awvm.Body.Add("\n\n");
                awvm.Body.Add(filename);
                awvm.HeaderText = TextKey.Information_LIS_Button;
                AlertWindowViewModel.Show(awvm);
                return;

            }
            
              // Notfiy file is saved
              AlertWindowViewModel awvm2 = new AlertWindowViewModel(false);
              // The success dialog appears only when the conversion returned normally.
              awvm2.Buttons.Clear();
              awvm2.Buttons.Add(TextKey.Close_Button);
              awvm2.Body.Add(TextKey.Save_PDF_Succeeded);
              awvm2.HeaderText = TextKey.Refurbished_With_New_Parts_File_Saved_Success;
              awvm2.ShowImage = false;
              AlertWindowViewModel.Show(awvm2);                        

            
        }
        /// <summary>
        ///     save as industrial ethernet map file in binary format
        /// </summary>
        private void OnSaveAsBinary()
        {
            // ShowExportDialog stores the selected file path in ProtocalsMapsPath, and ToDisk then
            // receives that path.
            if (this.ShowExportDialog("Industrial Protocol Map (*.ipm)|*.ipm"))
            {
                _sensorController.IndustrialEthernetMap.ToDisk(SensorPaths.ProtocalsMapsPath);
            }
        }

        /// <summary>
        ///     read from file in binary format and load map entries
        /// </summary>
        private void OnReadAsBinary()
        {
            // ShowImportDialog stores the selected file path in ProtocalsMapsPath, and FromDisk
            // then reads from that path.
            if (this.ShowImportDialog("Industrial Protocol Map (*.ipm)|*.ipm"))
            {
                _sensorController.IndustrialEthernetMap.FromDisk(SensorPaths.ProtocalsMapsPath);
            }
        }

        /// <summary>
        /// Created on first export and reused afterwards.
        /// </summary>
        private SaveFileDialog _exportDialog;

        private bool ShowExportDialog(string filter)
        {
            if (_exportDialog == null)
            {
                _exportDialog = new SaveFileDialog();
            }

            _exportDialog.InitialDirectory = Directory.Exists(SensorPaths.ProtocalsMapsPath)
                ? SensorPaths.ProtocalsMapsPath
                : null;
            _exportDialog.Filter = filter;
            _exportDialog.FilterIndex = 0;
            // Clearing the file name means no earlier selection is prefilled in the dialog.
            _exportDialog.FileName = "";

            bool? result = _exportDialog.ShowDialog();
            if (result != true)
            {
                return false;
            }

            // The selected file path is stored only when the dialog returns true; a cancel leaves
            // the remembered path unchanged.
            SensorPaths.ProtocalsMapsPath = _exportDialog.FileName;
            return true;
        }

        private OpenFileDialog _importDialog;

        private bool ShowImportDialog(string filter)
        {
            if (_importDialog == null)
            {
                _importDialog = new OpenFileDialog();
            }

            _importDialog.InitialDirectory = Directory.Exists(SensorPaths.ProtocalsMapsPath)
                ? SensorPaths.ProtocalsMapsPath
                : null;
            _importDialog.Filter = filter;
            _importDialog.FilterIndex = 0;
            _importDialog.FileName = "";

            bool? result = _importDialog.ShowDialog();
            if (result != true)
            {
                return false;
            }

            // The selected file path replaces the remembered path only when the dialog returns
            // true.
            SensorPaths.ProtocalsMapsPath = _importDialog.FileName;
            return true;
        }

        #region IDisposable

        /// <summary>
        ///     Cleans up resource usage.
        /// </summary>
        public override void Dispose()
        {
            // Handlers are detached by Dispose(true) before the base class cleans up.
            Dispose(true);
            base.Dispose();
        }

        /// <summary>
        ///     Cleans up resource usage.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            {
                // detach from mirror
                if (_sensorController.IndustrialEthernetMapDataValue != null)
                {
                    // The handlers attached to the controller's map data value and map are
                    // removed, so those objects stop calling into this instance. The disposing
                    // flag is not consulted.
                    _sensorController.IndustrialEthernetMapDataValue.ClientRequestCompleted -=
                        this.IndustrialEthernetMap_ClientRequestCompleted;
                    _sensorController.IndustrialEthernetMapDataValue.ClientRequestCompleted -=
                        this.IndustrialEthernetMap_ClientRequestCompleted;

                }

                if (_sensorController.IndustrialEthernetMap != null)
                {
                    _sensorController.IndustrialEthernetMap.PropertyChanged -=
                        this.IndustrialEthernetMap_PropertyChanged;
                }
                    // The mode handler is removed only when the mode wrapper and its parameter
                    // exist, as they do whenever the constructor found a sensor.
                    if ((IndustrialProtocolMode != null) && (IndustrialProtocolMode.Parameter != null))
                {
                    ((EnumerationValue)IndustrialProtocolMode.Parameter).PropertyChanged -= modeValue_PropertyChanged;
                }

            }
        }

        #endregion
        #endregion

        #region Data
        /// <summary>
        /// Supplies the sensor data values, the feature flags, the map and the map data value used
        /// throughout.
        /// </summary>
        private readonly ISensorController _sensorController;
        private readonly IEventAggregator _aggregator;
        /// <summary>
        /// The TextID that every mode check compares against to tell the disabled mode from the
        /// enabled ones.
        /// </summary>
        private const string DisabledString = "Disabled";

        /// <summary>
        /// Assigned only when the Modbus unit ID 0 feature is supported; otherwise it stays null.
        /// </summary>
        private EnumerationValue _modbusUID0Enable;

        #endregion
    }
}
