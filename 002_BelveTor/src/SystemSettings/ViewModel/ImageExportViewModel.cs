/*
 * Presents a sensor's image-export channel settings to the UI. The constructor looks up sensor
 * data values by path, wraps them in value view models and subscribes weakly to their change
 * events. When the image filter, channel type or text-on-image choice changes, derived flags such
 * as ImageExportEnabled, StandardExportEnabled, FTPExportEnabled and FileNamePaneVisible are
 * raised again. FTP file-name options, industrial-protocol mode and delimiter settings are created
 * only when the sensor's feature flags allow them, so those properties can stay null. The port
 * number lives in a local field and is checked against the session service and the data-export and
 * input-string ports; only accepted values are written to the sensor view model.
 */
using System;
using System.Linq;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using System.ComponentModel;
using BelveTor.Converters;
using System.Linq.Expressions;
using BelveTor.ControlLibrary.UserControls.ViewModel;
using BelveTor.Common.WeakEvents;
using BelveTor.Model;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// Dispose releases the FTP server settings view model; the subscriptions to sensor values are
    /// all made through weak handlers.
    /// </summary>
    public class ImageExportViewModel : ViewModelBase
    {
        #region Fields
        private readonly ISensorController _sensorController;
        private readonly LiveDeviceStatusService _liveDeviceStatusService;
        /// <summary>
        /// Tooltip key for the port box. It is overwritten by the out parameter of
        /// IsPortNumberOkToUse and then by Info_398 or Info_401 when a port conflict is found.
        /// </summary>
        TextKey _portNumberToolTipTextKey = TextKey.Info_185;
        private Integer32ValueViewModel _portNumberVM;
        /// <summary>
        /// Port shown in the edit box. It can hold a rejected value that was never written to
        /// _portNumberVM, so it may differ from the sensor until RevertPortNumberChanged or a
        /// sensor-side change reloads it.
        /// </summary>
        private uint _PortNumber;
        private EnumerationValue _frameTransmitControl;
        private EnumerationValue _dataExportframeTransmitControl;
        private Integer32Value _dataExportPortNumberValue;
        private StringValue _GUICustomStringValue;
        /// <summary>
        /// Reused for each IndustrialProtocolCustomString update, so it is cleared before every
        /// rebuild.
        /// </summary>
        private StringBuilder _IECustomStringBuilder = new StringBuilder();
        /// <summary>
        /// Looked up only when the input-string feature is supported; otherwise it stays null and
        /// the input-string port conflict check is skipped.
        /// </summary>
        private Integer32Value _InputStringPortNumberValue;
        #endregion

        #region Constructors
        public ImageExportViewModel(SensorContext sensorContext)
        {
            // Both the context and its controller are required, because the flags and the live
            // status service are read from the controller.
            if (sensorContext == null)
            {
                throw new ArgumentNullException("sensorContext");
            }
            var sensorController = sensorContext.SensorController;
            if (sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }
            _sensorController = sensorController;
            _liveDeviceStatusService = sensorContext.SensorController.LiveDeviceStatusService;
            // Only the IndustrialProtocolCustomString property is listened to; each update
            // rebuilds FTPIECustomString from the raw bytes.
            _liveDeviceStatusService.RawDeviceStatus.AddWeakPropertyChangedEventHandler("IndustrialProtocolCustomString", LiveDeviceStatusServicePropertyChanged);
            var sensor = sensorController.Sensor;
            // When the controller has no sensor, none of the value view models or their
            // subscriptions are created.
            if (sensor != null)
            {
                ImageFilter = new EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ImageFilter"));
                ImageTypes = new EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ImageType"));
                _portNumberVM = new Integer32ValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.PortNumber"));
               // The "as" casts give null when a value is not of the expected type; the
               // data-export values are null-checked before use.
               _frameTransmitControl = sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FrameTransmitControl") as EnumerationValue;
               _dataExportframeTransmitControl = sensor.GetDataValue("Sensor.Communications.Channels.DataExport.FrameTransmitControl") as EnumerationValue;
               _dataExportPortNumberValue = sensor.GetDataValue("Sensor.Communications.Channels.DataExport.PortNumber") as Integer32Value;
               if (_sensorController.FeatureFlags.SupportsFeatureInputString)
               {
                   _InputStringPortNumberValue = sensor.GetDataValue("Sensor.Communications.Channels.InputString.PortNumber") as Integer32Value;
               }

               // The image filter feeds every derived enable flag, so each change to its selected
               // value raises all seven again.
               ImageFilter.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
               {
                   if (e.PropertyName != "ParameterValue")
                   {
                       return;
                   }
                   NotifyPropertyChanged(() => ImageExportEnabled);
                   NotifyPropertyChanged(() => StandardExportEnabled);
                   NotifyPropertyChanged(() => FTPExportEnabled);
                   NotifyPropertyChanged(() => AllowChannelSelection);
                   NotifyPropertyChanged(() => AllowImageTypeSelection);
                   NotifyPropertyChanged(() => TextTagOnImageEnabled);
                   NotifyPropertyChanged(() => FileNamePaneVisible);
               });
               ImageTypes.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
               {
                   NotifyPropertyChanged(() => ImageTypes);
               }); 

               // Any property change on this enumeration raises HoldReady, because HoldReady is
               // computed from its PendingValue.
               _frameTransmitControl.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                {
                        NotifyPropertyChanged(() => HoldReady); 
                });
               if (_dataExportframeTransmitControl != null)
                 {
                     _dataExportframeTransmitControl.AddWeakPropertyChangedEventHandler(
                         ImageExportFrameTransmitControl_PropertyChanged);
                 }
               // A port change coming from the sensor side reloads and re-validates the local port
               // in PortNumberVM_PropertyChanged.
               _portNumberVM.AddWeakPropertyChangedEventHandler("ParameterValue", PortNumberVM_PropertyChanged);
               // The port number box starts from the sensor's port.
               RevertPortNumberChanged();
                // The FTP file-name options, channel type and industrial-protocol mode exist only
                // for FTP-capable sensors; without FTP support these properties stay null.
                if (_sensorController.FeatureFlags.SupportsFeatureFTP)
                {
                    ImageExportViewerVM = new BannerImageExportViewerControlViewModel(sensorContext);
                    FTPServerSettings = new FTPServerSettingsViewModel(sensorContext);
                    ChannelTypes = new EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ChannelType"));
                    UseFrameNumber = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_FrameNumber"));
                    UseSlotNumber = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_SlotNumber"));
                    UseDeviceName = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_DeviceName"));
                    UseInspectionName = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_InspName"));
                    UsePassFail = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_PassFail"));
                    UseGUICustomString = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_GUI_CustomString"));
                    UseIECustomString = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_IE_CustomString"));
                    _GUICustomStringValue = sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_GUI_CustomString") as StringValue;
                    GUICustomString = new StringValueViewModel(_GUICustomStringValue);
                    IndustrialProtocolMode = new EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.Mode"));

                    UseFrameNumber.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UseFrameNumber);
                    });
                    UseSlotNumber.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UseSlotNumber);
                    });
                    UseDeviceName.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UseDeviceName);
                    });
                    UseInspectionName.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UseInspectionName);
                    });
                    UsePassFail.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UsePassFail);
                    });
                    UseIECustomString.AddWeakPropertyChangedEventHandler(delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UseIECustomString);
                    });
                    ChannelTypes.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName != "ParameterValue")
                        {
                            return;
                        }
                        NotifyPropertyChanged(() => ChannelTypes);
                        NotifyPropertyChanged(() => StandardExportEnabled);
                        NotifyPropertyChanged(() => FTPExportEnabled);
                        NotifyPropertyChanged(() => FileNamePaneVisible);
                    });
                    UseGUICustomString.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                    {
                        NotifyPropertyChanged(() => UseGUICustomString);
                    });
                    GUICustomString.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName != "ParameterValue") 
                        {
                            return;
                        }
                        // The maximum length is recomputed from the string value's limits on each
                        // change and is null when the value has no limits.
                        GUICustomStringMaxLength = _GUICustomStringValue.HasLimits ? (uint?)_GUICustomStringValue.Limits.MaxCharacterCount : null;
                        NotifyPropertyChanged(() => GUICustomString);
                        NotifyPropertyChanged(() => GUICustomStringMaxLength);
                    });
                    IndustrialProtocolMode.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName != "ParameterValue")
                        {
                            return;
                        }

                        // A null selection or an entry with NumericID 0 counts as disabled; an
                        // entry with any other NumericID counts as enabled.
                        IndustrialProtocolEnabled = (IndustrialProtocolMode.ParameterValue != null && IndustrialProtocolMode.ParameterValue.Entry.NumericID != 0);
                        NotifyPropertyChanged(() => IndustrialProtocolEnabled);
                    });
                    

                    // The delimiter and text-on-image options are added only when the sensor
                    // supports text on exported images, so they stay null otherwise.
                    if (_sensorController.FeatureFlags.SupportsTextOnExportImage)
                    {
                        UseDelimiter = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_Delimiter"));
                        UseDelimiter.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                        {
                            NotifyPropertyChanged(() => UseDelimiter);
                        });
                        Delimiter = new EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Delimiter"));
                        Delimiter.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                        {
                            NotifyPropertyChanged(() => Delimiter);
                        });
                        TextOnImage = new BooleanValueViewModel(sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.TextOnImage"));
                        TextOnImage.AddWeakPropertyChangedEventHandler("ParameterValue", delegate(object s, PropertyChangedEventArgs e)
                        {
                            if (e.PropertyName != "ParameterValue")
                            {
                                return;
                            }
                            NotifyPropertyChanged(() => FileNamePaneVisible);
                        });
                    }
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Channel selection is offered only while export is enabled and the sensor supports FTP;
        /// with the filter off it is false whatever the flags say.
        /// </summary>
        public bool AllowChannelSelection
        {
            get { return ImageExportEnabled && _sensorController != null && _sensorController.FeatureFlags.SupportsFeatureFTP; }
        }
        public bool AllowImageTypeSelection
        {
            get { return ImageExportEnabled && _sensorController != null && _sensorController.FeatureFlags.SupportsFeatureImageExportImageType; }
        }

        public Integer32ValueViewModel PortNumberVM
        {
            get { return _portNumberVM; }
        }
        public FTPServerSettingsViewModel FTPServerSettings { get; private set; }

        public EnumerationValueViewModel ImageFilter { get; private set; }
        public EnumerationValueViewModel ImageTypes { get; private set; }
        public EnumerationValueViewModel ChannelTypes { get; private set; }
        public BooleanValueViewModel UseFrameNumber { get; private set; }
        public BooleanValueViewModel UseSlotNumber { get; private set; }
        public BooleanValueViewModel UseDeviceName { get; private set; }
        public BooleanValueViewModel UseInspectionName { get; private set; }
        public BooleanValueViewModel UsePassFail { get; private set; }
        public BooleanValueViewModel UseIECustomString { get; private set; }
        public StringValueViewModel GUICustomString { get; private set; }
        public BooleanValueViewModel UseGUICustomString { get; private set; }
        public BooleanValueViewModel UseDelimiter { get; private set; }
        public EnumerationValueViewModel Delimiter { get; private set; }
        public BooleanValueViewModel TextOnImage { get; private set; }
        public uint? GUICustomStringMaxLength { get; private set; }

        public EnumerationValueViewModel IndustrialProtocolMode { get; private set; }
        public bool IndustrialProtocolEnabled { get; private set; }
        
        public BannerImageExportViewerControlViewModel ImageExportViewerVM { get; private set; }
        public string FTPIECustomString { get; private set; }

        public bool ImageExportEnabled
        {
            get
            {
                // Export counts as on when the selected filter entry has a nonzero NumericID; no
                // selection counts as off.
                return ImageFilter.ParameterValue != null && ImageFilter.ParameterValue.Entry.NumericID != 0;
            }
        }
        public bool StandardExportEnabled
        {
            get
            {
                // Without FTP support there is no channel choice, so any enabled export is
                // standard. With FTP support, the channel entry's TextID must be "Standard".
                if (!_sensorController.FeatureFlags.SupportsFeatureFTP && ImageExportEnabled)
                {
                    return true;
                }
                
                return ChannelTypes != null
                       && ChannelTypes.ParameterValue != null
                       && ImageExportEnabled
                       && ChannelTypes.ParameterValue.Entry.TextID == "Standard";
            }
        }
        public bool FTPExportEnabled
        {
            get
            {
                // FTP export needs the feature flag, an enabled filter and a channel entry whose
                // TextID is "FTP".
                if (!_sensorController.FeatureFlags.SupportsFeatureFTP)
                {
                    return false;
                }
                
                return ChannelTypes.ParameterValue != null
                && ImageExportEnabled
                && ChannelTypes.ParameterValue.Entry.TextID == "FTP";
            }
        }
        public bool TextTagOnImageEnabled
        {
            get
            {
                return _sensorController.FeatureFlags.SupportsTextOnExportImage && ImageExportEnabled;
            }
        }
        public bool FileNamePaneVisible
        {
            get
            {
                // With text-on-image support, the pane shows for the FTP channel or, on any other
                // channel, when TextOnImage is set. Example: filter on, channel "Standard" and
                // TextOnImage true gives true. Without that support the pane simply follows
                // FTPExportEnabled.
                if (_sensorController.FeatureFlags.SupportsTextOnExportImage)
                {
                    if (ImageExportEnabled)
                    {
                        if (ChannelTypes != null && ChannelTypes.ParameterValue != null && ChannelTypes.ParameterValue.Entry.TextID == "FTP")
                        {
                            return true;
                        }
                        return TextOnImage != null && TextOnImage.ParameterValue;
                    }
                    return false;

                }
                return FTPExportEnabled;
            }
        }
        public string PortNumberToolTipText
        {
            get
            {
                // The text is looked up from the key on every read, so raising
                // PortNumberToolTipText after the key changes updates the shown text.
                return LanguageConverter.ConvertTextKey(_portNumberToolTipTextKey);
            }
        }
        public uint PortNumber
        {
            get { return _PortNumber; }
            set
            {
                // Setting the same value again does nothing: no re-validation and no notification.
                if (_PortNumber != value)
                {
                    // The session service gives the first verdict and tooltip key. The next two
                    // checks override both when the port equals the data-export port or the
                    // input-string port. The input-string check runs last, so its key wins when
                    // both match. Example: with value 5000 and a data-export ActualValue of 5000,
                    // isPortNumOk becomes false and the key becomes Info_398.
                    bool isPortNumOk = ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(value, out _portNumberToolTipTextKey);
                    if (_dataExportPortNumberValue != null && value == _dataExportPortNumberValue.ActualValue)
                    {
                        _portNumberToolTipTextKey = TextKey.Info_398;
                        isPortNumOk = false;
                    }
                    if (_sensorController.FeatureFlags.SupportsFeatureInputString && _InputStringPortNumberValue != null && value == _InputStringPortNumberValue.ActualValue)
                    {
                        _portNumberToolTipTextKey = TextKey.Info_401;
                        isPortNumOk = false;
                    }
                    // The typed value is kept even when rejected, so the box keeps showing it;
                    // only accepted values reach the sensor view model.
                    _PortNumber = value;
                    if (isPortNumOk)
                    {
                        _portNumberVM.ParameterValue = (int)_PortNumber;
                    }
                    // This always raises IsPortNumberInvalid, even when the flag is unchanged.
                    IsPortNumberInvalid = !isPortNumOk;
                    // The tooltip is raised again only when a non-empty key is set.
                    if (_portNumberToolTipTextKey != TextKey.Empty)
                    {
                        NotifyPropertyChanged("PortNumberToolTipText");
                    }
                }
            }
        }

        private bool _IsPortNumberInvalid;
        /// <summary>
        /// The private setter raises the change on every assignment without comparing values.
        /// </summary>
        public bool IsPortNumberInvalid
        {
            get { return _IsPortNumberInvalid; }
            private set
            {
                _IsPortNumberInvalid = value;
                NotifyPropertyChanged("IsPortNumberInvalid");
            }
        }

        public bool HoldReady
        {
            get 
            {
                // Reads the pending entry, not the actual one, so a choice not yet sent to the
                // sensor already shows in the UI.
                return _frameTransmitControl.PendingValue.TextID.Equals("HoldReady");
            }
            set
            {
                if (value != HoldReady)
                {
                    // It is important that you do not leave the value as null
                    // If you use the stock 'Ready' then set it to it.
                    if (value)
                    {
                        // First throws InvalidOperationException if PossibleEntries has no entry
                        // with this TextID.
                        _frameTransmitControl.PendingValue = _frameTransmitControl.PossibleEntries.First(pv => pv.TextID.Equals("HoldReady"));
                    }
                    else
                    {
                        // Turning the option off picks the first entry, in PossibleEntries order,
                        // whose TextID is not "HoldReady".
                        _frameTransmitControl.PendingValue = _frameTransmitControl.PossibleEntries.First(pv => !pv.TextID.Equals("HoldReady"));
                    }                      
                   // if ImageExport FrameTransmitToEthernet with DataExport isn't also set to the same - issue warning.
                    if (_dataExportframeTransmitControl != null && 
                        _frameTransmitControl.PendingValue.ToString() != _dataExportframeTransmitControl.ActualValue.ToString())
                    {
                        // The default buttons are cleared so the alert offers the single button
                        // added below.
                        AlertWindowViewModel vm = new AlertWindowViewModel(false);
                        vm.Buttons.Clear();
                        vm.Body.Add(TextKey.Alert_29); // ImageExport FrameTransmitToEthernet value does not match Data Export.  This may cause PC buffering or timeouts.
                        vm.HeaderText = TextKey.Info_24;
                        vm.Buttons.Add(TextKey.UI_97); // OK
                        AlertWindowViewModel.Show(vm);
                    }

                    // The new pending value is pushed whether or not the warning was shown.
                    _frameTransmitControl.PushValueToServer();
                }
            }
        }

        public string InvalidFileNameCharacters
        {
            get
            {
                // Pattern for a valid name. The first character may not be a space or any of \ / :
                // ? " < > |, and later characters may not be those symbols but may be spaces. At
                // least one character is needed. Example: "img 1" matches, while " img" and "a/b"
                // do not.
                return "^[^ \\\\\\/:?\"<>|][^\\\\\\/:?\"<>|]*$";
            }
        }
        #endregion
        
        #region Private Methods
        /// <summary>
        /// Rebuilds FTPIECustomString from the raw status bytes. Each byte becomes one character,
        /// and reading stops at the first zero byte or the end of the array. Example: bytes 65, 66,
        /// 0, 67 give "AB".
        /// </summary>
        private void LiveDeviceStatusServicePropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IndustrialProtocolCustomString")
            {
                return;
            }
            _IECustomStringBuilder.Clear();
            for (int i = 0; i < _liveDeviceStatusService.RawDeviceStatus.IndustrialProtocolCustomString.Length; i++)
            {
                if (_liveDeviceStatusService.RawDeviceStatus.IndustrialProtocolCustomString[i] == 0)
                {
                    break;
                }
                _IECustomStringBuilder.Append(Convert.ToChar(_liveDeviceStatusService.RawDeviceStatus.IndustrialProtocolCustomString[i]));
            }
            FTPIECustomString = _IECustomStringBuilder.ToString();
            NotifyPropertyChanged(() => FTPIECustomString);
        }

        /// <summary>
        /// Drops any local edit and reloads the port from the sensor view model, then runs the same
        /// checks as the PortNumber setter. The constructor calls it to set the first state.
        /// </summary>
        public void RevertPortNumberChanged()
        {
            _PortNumber = (uint)_portNumberVM.ParameterValue;
            IsPortNumberInvalid = !ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(_PortNumber, out _portNumberToolTipTextKey);
            if (_dataExportPortNumberValue != null && _PortNumber == _dataExportPortNumberValue.ActualValue) 
            {
                _portNumberToolTipTextKey = TextKey.Info_398;
                IsPortNumberInvalid = true;
            }

            if (_sensorController.FeatureFlags.SupportsFeatureInputString && _InputStringPortNumberValue != null && _PortNumber == _InputStringPortNumberValue.ActualValue)
            {
                _portNumberToolTipTextKey = TextKey.Info_401;
                IsPortNumberInvalid = true;
            }
            // PortNumber is raised by hand because _PortNumber was written directly, bypassing the
            // setter.
            NotifyPropertyChanged("PortNumber");
            if (_portNumberToolTipTextKey != TextKey.Empty)
            {
                NotifyPropertyChanged("PortNumberToolTipText");
            }
        }

        /// <summary>
        /// Runs the same validation as RevertPortNumberChanged, but only for ParameterValue changes
        /// that come from the sensor view model.
        /// </summary>
        private void PortNumberVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                _PortNumber = (uint)PortNumberVM.ParameterValue;
                IsPortNumberInvalid = !ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(_PortNumber, out _portNumberToolTipTextKey);
                if (_dataExportPortNumberValue != null && _PortNumber == _dataExportPortNumberValue.ActualValue)
                {
                    _portNumberToolTipTextKey = TextKey.Info_398;
                    IsPortNumberInvalid = true;
                }
                if (_sensorController.FeatureFlags.SupportsFeatureInputString && _InputStringPortNumberValue != null && _PortNumber == _InputStringPortNumberValue.ActualValue)
                {
                    _portNumberToolTipTextKey = TextKey.Info_401;
                    IsPortNumberInvalid = true;
                }
                NotifyPropertyChanged("PortNumber");
                if (_portNumberToolTipTextKey != TextKey.Empty)
                {
                    NotifyPropertyChanged("PortNumberToolTipText");
                }
            }
        }

        private void FrameTransmitControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raises HoldReady again so bindings re-read the pending frame-transmit entry.
            NotifyPropertyChanged(() => HoldReady);
        }

        /// <summary>
        /// The constructor attaches this to the data-export frame-transmit control. The body is
        /// empty, so those changes raise nothing here.
        /// </summary>
        private void ImageExportFrameTransmitControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion

        public override void Dispose()
        {
            // The derived cleanup runs first, then the base class cleanup.
            Dispose(true);
            base.Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (FTPServerSettings != null)
                {
                    // The reference is set to null after disposing, so a second Dispose call skips
                    // it.
                    FTPServerSettings.Dispose();
                    FTPServerSettings = null;
                }
            }
        }
    }
}
