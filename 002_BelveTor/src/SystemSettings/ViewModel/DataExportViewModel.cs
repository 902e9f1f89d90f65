/*
 * A view model for a sensor's data export settings. It wraps the sensor's channel state, export
 * filter and port number values, sets visibility flags when they change, and checks a port number
 * the user types. A typed port is checked against the session service and against the image export
 * and input string ports. The same check runs in the PortNumber setter, in RevertPortNumberChanged
 * and when the sensor's port value changes. HoldReady switches the frame transmit control, sends
 * the new value at once, and warns when the image export channel's frame transmit control no
 * longer matches. A debug TestType picker runs test actions on the export map.
 */
namespace BelveTor.SystemSettings.ViewModel
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Languages;
    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.PubSubEvents;
    using Common.WeakEvents;
    using Model.Dictionary;
    using Model.Layouts;
    using Model.Values;
    using Services;
    using BelveTor.ViewModel;
    using BelveTor.ViewModel.Parameters;
    using BelveTor.ControlLibrary.UserControls.ViewModel;
    using BelveTor.UserControls.ViewModel;

    #endregion

    /// <summary>
    /// Base class ViewModelBase supplies the Set and NotifyPropertyChanged calls that every bound
    /// property here relies on.
    /// </summary>
    public class DataExportViewModel : ViewModelBase
    {
        #region  Fields 

        /// <summary>
        /// Gives access to the sensor and its feature flags; set once in the constructor, which
        /// throws rather than leave it null.
        /// </summary>
        private readonly ISensorController _sensorController;

        private bool _isMissingDataSupportFeature;

        /// <summary>
        /// These raw values come from 'as' casts, so each is null when the sensor lacks that path
        /// or it holds another value type.
        /// </summary>
        private EnumerationValue _imageExportFilter;
        private EnumerationValue _frameTransmitControl;

        private EnumerationValue _ImageExportframeTransmitControl;

        /// <summary>
        /// The other channels' port values, used only so the data export port cannot reuse one of
        /// them; the input string one is loaded only when that feature is supported.
        /// </summary>
        private Integer32Value _ImageExportPortNumberValue;
        private Integer32Value _InputStringPortNumberValue;

        #endregion

        #region  Properties 

        #region  Public Properties 

        /// <summary>
        /// These stay null when the sensor is null or data export is unsupported, so the bindings
        /// must tolerate missing objects.
        /// </summary>
        public EnumerationValueViewModel Channel { get; private set; }
        public EnumerationValueViewModel Filter { get; private set; }
        public Integer32ValueViewModel PortNumberVM { get; private set; }
        public BannerMissingDataExportViewModel DataExportMissingDataVM { get; private set; }
        public BannerLayoutPageViewModel DataExportFormatterVM { get; private set; }
        public bool SupportsFeatureDataExport { get; private set; }
        /// <summary>
        /// Goes through Set so a change notification is raised; it is filled from the input string
        /// feature flag.
        /// </summary>
        public bool SupportsFeatureInputStringAndMissingData
        {
            get { return _isMissingDataSupportFeature; }
            set { 
                Set(() => SupportsFeatureInputStringAndMissingData, ref _isMissingDataSupportFeature, value); 
            }
        }

        public bool AllowUnitTest { get { return false; } }

        public DataExportMapViewModel DataExportMapVm { get; private set; }

        #endregion

        #region  Private Properties 

        private UserControls.ViewModel.BannerBinaryStreamViewerControlViewModel _BinaryStreamViewerVM = null;
        /// <summary>
        /// Holds the port as last typed, which may differ from PortNumberVM.ParameterValue while
        /// the typed value is invalid.
        /// </summary>
        private uint _PortNumber = 0;
        private bool _IsPortNumberInvalid = false;
        /// <summary>
        /// Starts at NO_TEST, whose switch case does nothing.
        /// </summary>
        private TestType _SelectedTestType = TestType.NO_TEST;

        #endregion

        #region [METHODS] PortNumber and Filter 

        /// <summary>
        /// Translates the current key each time it is read; validation raises a change for this
        /// property whenever the key is not None.
        /// </summary>
        public string PortNumberToolTipText
        {
            get
            {
                return Converters.LanguageConverter.ConvertTextKey(PortNumberToolTipTextKey);
            }
        }

        #endregion

        #region [Metho] From Binding Items 

        /// <summary>
        /// Both start collapsed and change only when a Channel or Filter change event arrives.
        /// </summary>
        private Visibility _ExportVisibility = Visibility.Collapsed;
        private Visibility _EthernetVisibility = Visibility.Collapsed;

        #endregion

        #region[Message][Id] And Priority 

        /// <summary>
        /// A public field so it can be passed as an out argument; each validation run overwrites
        /// it, first from the session service and then from the collision checks.
        /// </summary>
        public TextKey PortNumberToolTipTextKey = TextKey.Err_PortCollision;

        #endregion

        #endregion

        #region  Constructors 

        public DataExportViewModel(SensorContext sensorContext, IEventAggregator aggregator)
        {
            if (sensorContext == null)
            {
                throw new ArgumentNullException("sensorContext");
            }

            _sensorController = sensorContext.SensorController;

            if (_sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }

            // With no sensor, every feature flag stays false and only TestTypeList is filled.
            var sensor = _sensorController.Sensor;
            if (sensor != null)
            {
                SupportsFeatureDataExport = _sensorController.FeatureFlags.SupportsFeatureDataExport;
                SupportsFeatureInputStringAndMissingData = _sensorController.FeatureFlags.SupportsFeatureInputString;

                if (SupportsFeatureDataExport)
                {
                    Channel = new EnumerationValueViewModel(
                        sensor.GetDataValue("Sensor.Communications.Channels.DataExport.State"));

                    Filter = new EnumerationValueViewModel(
                        sensor.GetDataValue("Sensor.Communications.Channels.DataExport.ExportFilter"));

                    PortNumberVM = new Integer32ValueViewModel(
                        sensor.GetDataValue("Sensor.Communications.Channels.DataExport.PortNumber"));


                    // These values are read only for cross-checks and the HoldReady alert, not
                    // shown directly.
                    _imageExportFilter =
                        sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ImageFilter") as
                            EnumerationValue;

                    _frameTransmitControl =
                        sensor.GetDataValue("Sensor.Communications.Channels.DataExport.FrameTransmitControl") as
                            EnumerationValue;

                    _ImageExportframeTransmitControl =
                        sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FrameTransmitControl") as EnumerationValue;

                    _ImageExportPortNumberValue =
                        sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.PortNumber") as Integer32Value;

                    if (_sensorController.FeatureFlags.SupportsFeatureInputString)
                    {
                        _InputStringPortNumberValue =
                            sensor.GetDataValue("Sensor.Communications.Channels.InputString.PortNumber") as Integer32Value;

                    }

                    // The lambda gets the subscriber as t and calls the handler on it, so the
                    // handlers run on this instance.
                    Channel.PropertyChangedWeakSubscribe(this,
                        (t, s, e) => t.Channel_PropertyChanged(s, e));

                    Filter.PropertyChangedWeakSubscribe(this,
                        (t, s, e) => t.Filter_PropertyChanged(s, e));

                    _frameTransmitControl.PropertyChangedWeakSubscribe(this,
                        (t, s, e) => t.FrameTransmitControl_PropertyChanged(s, e));

                    _ImageExportframeTransmitControl.PropertyChangedWeakSubscribe(this,
                        (t, s, e) => t.ImageExportframeTransmitControl_PropertyChanged(s, e));


                    _BinaryStreamViewerVM = new BannerBinaryStreamViewerControlViewModel(sensorContext);
                    // Takes the first page of the "DataExport" layout set; an empty page list
                    // would throw here.
                    var layoutPage = sensor.LayoutDictionary.LookupLayoutSet("DataExport").Pages[0];
                    DataExportFormatterVM = new BannerLayoutPageViewModel(layoutPage, sensor);
                    DataExportMissingDataVM = new BannerMissingDataExportViewModel(sensorContext);

                    DataExportMapVm = new DataExportMapViewModel(_sensorController, aggregator);
                }
            }

            // Lists every TestType value in declaration order for the debug picker.
            TestTypeList = Enum.GetValues(typeof(TestType)).Cast<TestType>().ToList();

            if (PortNumberVM != null)
            {
                PortNumberVM.PropertyChangedWeakSubscribe(this, 
                    (t, s, e) => t.PortNumberVM_PropertyChanged(s, e));
            }

            // Clears the invalid flag and raises its notification before the first check runs.
            IsPortNumberInvalid = false;
            // The port number box starts from the sensor's port.
            if (PortNumberVM != null)
            {
                RevertPortNumberChanged();
            }


        } 
        #endregion

        /// <summary>
        /// Example: typing 5000 when the image export port is already 5000 sets the key to
        /// UnavailablePortNumber and marks the port invalid. The box keeps 5000, but the sensor
        /// value is not changed.
        /// </summary>
        public uint PortNumber
        {
            get
            {
                return _PortNumber;
            }

            set
            {
                // Re-entering the same number does nothing, so no check runs and no notification
                // is raised.
                if (_PortNumber != value)
                {
                    // The session service decides first and also fills the tooltip key through the
                    // out argument.
                    bool portNumberIsOk = ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(value, out PortNumberToolTipTextKey);
                    if (_ImageExportPortNumberValue != null)
                    {
                        if (value == _ImageExportPortNumberValue.ActualValue)
                        {
                            PortNumberToolTipTextKey = TextKey.UnavailablePortNumber;
                            portNumberIsOk = false;
                        }
                    }

                    // This check runs after the image export check, so when both ports match, the
                    // key ends as Err_BinaryStreamViewerPortIsUsed.
                    if (_sensorController.FeatureFlags.SupportsFeatureInputString)
                    {
                        if (_InputStringPortNumberValue != null)
                        {
                            if (value == _InputStringPortNumberValue.ActualValue)
                            {
                                PortNumberToolTipTextKey = TextKey.Err_BinaryStreamViewerPortIsUsed;
                                portNumberIsOk = false;
                            }
                        }
                    }

                    // Stored even when invalid, so the box keeps what the user typed.
                    _PortNumber = value;
                    if (portNumberIsOk)
                    {
                        // Only a number that passes every check reaches the sensor value. This
                        // raises PortNumberVM's ParameterValue change, which runs the check again
                        // in PortNumberVM_PropertyChanged.
                        PortNumberVM.ParameterValue = (int)_PortNumber;
                    }

                    IsPortNumberInvalid = !portNumberIsOk;
                    

                    // Show the tooltip.
                    if (PortNumberToolTipTextKey != TextKey.None)
                    {
                        NotifyPropertyChanged("PortNumberToolTipText");
                    }
                }
            }
        }

        /// <summary>
        /// The setter raises a notification on every assignment, even when the value is the same.
        /// </summary>
        public bool IsPortNumberInvalid
        {
            get
            {
                return _IsPortNumberInvalid;
            }
            private set
            {
                _IsPortNumberInvalid = value;
                NotifyPropertyChanged("IsPortNumberInvalid");
            }
        }

        /// <summary>
        /// Throws away any typed value and reloads the port from PortNumberVM, then runs the same
        /// checks as the setter. It needs PortNumberVM to be non-null, which the constructor checks
        /// before calling it.
        /// </summary>
        public void RevertPortNumberChanged()
        {
            // Writes the backing field directly, so the setter's check and push do not run.
            _PortNumber = (uint)PortNumberVM.ParameterValue; 
            IsPortNumberInvalid = !ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(_PortNumber, out PortNumberToolTipTextKey);

            if (_ImageExportPortNumberValue != null)
            {
                if (_PortNumber == _ImageExportPortNumberValue.ActualValue)
                {
                    PortNumberToolTipTextKey = TextKey.UnavailablePortNumber;
                    IsPortNumberInvalid = true;
                }
            }

            if (_sensorController.FeatureFlags.SupportsFeatureInputString)
            {
                if (_InputStringPortNumberValue != null)
                {
                    if (_PortNumber == _InputStringPortNumberValue.ActualValue)
                    {
                        PortNumberToolTipTextKey = TextKey.Err_BinaryStreamViewerPortIsUsed;
                        IsPortNumberInvalid = true;
                    }
                }
            }

            // Needed because _PortNumber was assigned without the setter, so nothing else would
            // refresh the bound box.
            NotifyPropertyChanged("PortNumber");

            // Show the tooltip.
            if (PortNumberToolTipTextKey != TextKey.None)
            {
                NotifyPropertyChanged("PortNumberToolTipText");
            }
        }

            /// <summary>
            /// handles a change that comes from the sensor.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void PortNumberVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Reacts only to ParameterValue changes, whether they come from the sensor or from
                // the PortNumber setter's own push.
                if (e.PropertyName == "ParameterValue")
                {
                    // Uses the backing field so the new value is not pushed back to PortNumberVM.
                    _PortNumber = (uint)PortNumberVM.ParameterValue;
                    IsPortNumberInvalid = 
                        !ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(_PortNumber, out PortNumberToolTipTextKey);

                    if (_ImageExportPortNumberValue != null)
                    {
                        if (_PortNumber == _ImageExportPortNumberValue.ActualValue)
                        {
                            PortNumberToolTipTextKey = TextKey.UnavailablePortNumber;
                            IsPortNumberInvalid = true;
                        }
                    }

                    if (_sensorController.FeatureFlags.SupportsFeatureInputString)
                    {
                        if (_InputStringPortNumberValue != null)
                        {
                            if (_PortNumber == _InputStringPortNumberValue.ActualValue)
                            {
                                PortNumberToolTipTextKey = TextKey.Err_BinaryStreamViewerPortIsUsed;
                                IsPortNumberInvalid = true;
                            }
                        }
                    }

                    // Raised here because the field was written directly; the tooltip refresh
                    // follows only when a key is set.
                    NotifyPropertyChanged("PortNumber");


                    // Show the tooltip.
                    if (PortNumberToolTipTextKey != TextKey.None)
                    {
                        NotifyPropertyChanged("PortNumberToolTipText");
                    }
                }
            }

            private void ImageExportframeTransmitControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // This doesn't need to do anything when it gets updated.
            }

        /// <summary>
        /// Shows the Ethernet section only when the selected entry's TextID is exactly "Ethernet";
        /// a null selection hides it.
        /// </summary>
        private void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var channel = sender as EnumerationValueViewModel;
            if (channel != null)
            {
                EthernetVisibility = (channel.ParameterValue == null || channel.ParameterValue.TextID != "Ethernet")
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides export settings when nothing is selected or the entry is "Disabled"; any other
        /// entry shows them.
        /// </summary>
        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var filter = sender as EnumerationValueViewModel;
            if (filter != null)
            {
                ExportVisibility = (filter.ParameterValue == null || filter.ParameterValue.TextID == "Disabled")
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        /// <summary>
        /// A frame transmit control change can change HoldReady, so its binding is refreshed.
        /// </summary>
        private void FrameTransmitControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(() => HoldReady);
        }

        public Visibility EthernetVisibility
        {
            get { return _EthernetVisibility; }
            private set
            {
                _EthernetVisibility = value;
                NotifyPropertyChanged("EthernetVisibility");
            }
        }
        public Visibility ExportVisibility
        {
            get { return _ExportVisibility; }
            private set
            {
                _ExportVisibility = value;
                NotifyPropertyChanged("ExportVisibility");
            }
        }


        /// <summary>
        /// True when the pending, not the actual, frame transmit value is the "HoldReady" entry.
        /// </summary>
        public bool HoldReady
        {
            get { return _frameTransmitControl.PendingValue.TextID.Equals("HoldReady"); }
            set
            {
                // Setting the current value does nothing: no push and no alert.
                if (value != HoldReady)
                {
                    if (value)
                    {
                        // First throws if PossibleEntries has no "HoldReady" entry.
                        _frameTransmitControl.PendingValue = _frameTransmitControl.PossibleEntries.First(pv => pv.TextID.Equals("HoldReady"));
                    }
                    else
                    {
                        // Turning it off picks the first entry that is not "HoldReady", whatever
                        // that entry is.
                        _frameTransmitControl.PendingValue = _frameTransmitControl.PossibleEntries.First(pv => pv.TextID.Equals("HoldReady") ==false);
                    }

                    // The warning applies only when the image export filter's pending value is not
                    // "Disabled" and the two channels' frame transmit values, compared by their
                    // strings, now differ.
                    if (_imageExportFilter.PendingValue.ToString() != "Disabled")
                    {
                        if (_frameTransmitControl.PendingValue.ToString()   != _ImageExportframeTransmitControl.ActualValue.ToString())
                        {
                            // The alert shows the message and title keys with a single OK button;
                            // the other buttons are cleared first.
                            var alert = new AlertWindowViewModel(false);

                            alert.Buttons.Clear();
                            alert.Body.Add(TextKey.FrameTransmitControl_PopUp_Message);

                            alert.HeaderText = TextKey.FrameTransmitControl_PopUp_Title;
                            alert.Buttons.Add(TextKey.OK, null);

                            AlertWindowViewModel.Show(alert);
                        }
                    }
                    // This needs to be set to immediate
                    _frameTransmitControl.PushValueToServer();
                }
            }
        }
        /// <summary>
        /// Null when data export is unsupported, because it is created only in that branch of the
        /// constructor.
        /// </summary>
        public UserControls.ViewModel.BannerBinaryStreamViewerControlViewModel BinaryStreamViewerVM {  
            get 
            { 
                return _BinaryStreamViewerVM; 
            } 
        }

        #region [Debug]
    
        public List<TestType> TestTypeList { get; set; }

        /// <summary>
        /// Every assignment runs the chosen test, even when the same value is chosen again.
        /// DataExportMapVm must exist, since it is null when data export is unsupported.
        /// </summary>
        public TestType SelectedTestType
        {
            get
            {
                return this._SelectedTestType;
            }
            set
            {
                this._SelectedTestType = value;
                switch (this._SelectedTestType)
                {
                    case TestType.EMPTY_MAP:
                        DataExportMapVm.TestEmptyMap();
                        break;
                    case TestType.RESET_MAP:
                        DataExportMapVm.TestReset();
                        break;
                    case TestType.ADD_1000_ENTRIES:
                        DataExportMapVm.TestAdd1000Entries();
                        break;
                    case TestType.ADD_BLOB_TOOL_ENTRIES:
                        DataExportMapVm.TestAddBlobToolEntries();
                        break;
                    case TestType.ADD_ALL_POSSIBLE_ENTRIES:
                        DataExportMapVm.TestAddAllPossibleEntries();
                        break;
                    case TestType.ADD_INSPECTION_ENTRIES:
                        DataExportMapVm.TestAddInspectionEntries();
                        break;
                    case TestType.NO_TEST:
                        break;
                    default:
                        // Reached only by a value outside the declared members, for example an
                        // integer cast to TestType.
                        Debugger.Break();
                        break;
                }

            }
        }

        /// <summary>
        /// FOr Debug
        /// </summary>
        public enum TestType {
            /// <summary>
            /// NO_TEST is the default and runs nothing; each other member maps to one
            /// DataExportMapVm test method in SelectedTestType.
            /// </summary>
            NO_TEST,
            EMPTY_MAP,
            RESET_MAP,
            ADD_1000_ENTRIES,
            ADD_BLOB_TOOL_ENTRIES,
            ADD_ALL_POSSIBLE_ENTRIES,
            ADD_INSPECTION_ENTRIES
        }
        #endregion
    }

}
