/*
 * Mirrors a sensor's input-string settings (port, header, footer, trigger source) into editable
 * properties and checks each edit before it is written back. Edits to PortNumber, Header and
 * Footer are validated first and passed on to the matching parameter view model only if they pass.
 * Rejected values stay in the local field, so the view still shows what was typed, and the result
 * is shown through an invalid flag and a tooltip text key. In the other direction, weakly
 * subscribed handlers reload the local copies whenever a parameter view model's ParameterValue
 * changes, then revalidate and re-raise notifications. The Revert methods reload the local copy
 * from the parameter view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelveTor.Common.WeakEvents;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Services;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// ViewModel for the input string settings of a sensor: port number, header, footer and trigger source.
    /// </summary>
    public class InputStringViewModel : BelveTor.ViewModel.ViewModelBase
    {
        #region Data members

        /// <summary>
        /// Parameter view models bound to the sensor's data values; they are built only when a
        /// sensor exists and the input-string feature flag is set, otherwise they stay null.
        /// </summary>
        public BelveTor.ViewModel.Parameters.Integer32ValueViewModel PortNumberVM { get; private set; }
        public BelveTor.ViewModel.Parameters.ByteArrayValueViewModel HeaderVM { get; private set; }
        public BelveTor.ViewModel.Parameters.ByteArrayValueViewModel FooterVM { get; private set; }

        public BelveTor.ViewModel.Parameters.BooleanValueViewModel ActAsTriggerSourceVM { get; private set; }
        /// <summary>
        /// Filter enumeration whose selected entry decides InputStringEnabled; a NumericID of 0
        /// means the input string is off.
        /// </summary>
        public BelveTor.ViewModel.Parameters.EnumerationValueViewModel InputString { get; private set; }

        private readonly ISensorController _sensorController;

        /// <summary>
        /// Port numbers of the image-export and data-export channels, used only to reject an
        /// input-string port that collides with them; each is null if the data value is missing or
        /// is not an Integer32Value.
        /// </summary>
        private BelveTor.Model.Values.Integer32Value _ImageExportPortNumberValue;
        private BelveTor.Model.Values.Integer32Value _DataExportPortNumberValue;

        public bool              SupportsFeatureInputString { get; private set; }
        /// <summary>
        /// Constant false.
        /// </summary>
        public bool AllowUnitTest { get { return false; } }

        #endregion Data members
        #region Input String

        /// <summary>
        /// The texts are looked up through LanguageConverter on every read, so changing a key and
        /// raising the notification is enough to refresh the tooltip.
        /// </summary>
        public string PortNumberToolTipText { get { return LanguageConverter.ConvertTextKey(PortNumberToolTipTextKey); } }
        public string HeaderToolTipText { get { return LanguageConverter.ConvertTextKey(HeaderToolTipTextKey); } }
        public string FooterToolTipText { get { return LanguageConverter.ConvertTextKey(FooterToolTipTextKey); } }
        /// <summary>
        /// These keys are public fields and are also passed as out arguments to the validators, so
        /// each validation run overwrites them.
        /// </summary>
        public TextKey PortNumberToolTipTextKey = TextKey.PORT_VALID;
        public TextKey HeaderToolTipTextKey = TextKey.HEADER_VALID;
        public TextKey FooterToolTipTextKey = TextKey.FOOTER_VALID;
        private const uint FOOTER_MINIMUM = 1; //0 is not allowed to be typed
        /// <summary>
        /// Header and footer lengths are counted in bytes, including a trailing zero byte.
        /// </summary>
        private const uint FOOTER_MAXIMUM = 25;
        private const uint HEADER_MAXIMUM = 25;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sensorContext"></param>
        /// <param name="aggregator"></param>
        public InputStringViewModel(SensorContext sensorContext, Microsoft.Practices.Prism.PubSubEvents.IEventAggregator aggregator)
        {
            // Both the context and its controller are required, and either missing one throws
            // ArgumentNullException with its name.
            if (sensorContext == null)
            {
                throw new ArgumentNullException("sensorContext");
            }

            _sensorController = sensorContext.SensorController;
            if (_sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }

            // Without a sensor, or without feature support, no parameter view models are built.
            // The setters, handlers and Revert methods use them directly, so they are usable only
            // after this branch has run.
            Sensor sensorModel = _sensorController.Sensor;
            if (sensorModel != null)
            {
                SupportsFeatureInputString = _sensorController.FeatureFlags.SupportsFeatureInputString;
                if (SupportsFeatureInputString)
                {
                    InputString = new BelveTor.ViewModel.Parameters.EnumerationValueViewModel(sensorModel.GetDataValue("Sensor.Communications.Channels.InputString.InputStringFilter"), null);
                    _ImageExportPortNumberValue = sensorModel.GetDataValue("Sensor.Communications.Channels.ImageExport.PortNumber") as BelveTor.Model.Values.Integer32Value;
                    _DataExportPortNumberValue = sensorModel.GetDataValue("Sensor.Communications.Channels.DataExport.PortNumber") as BelveTor.Model.Values.Integer32Value;

                    PortNumberVM = new BelveTor.ViewModel.Parameters.Integer32ValueViewModel(sensorModel.GetDataValue("Sensor.Communications.Channels.InputString.PortNumber"));
                    HeaderVM = new BelveTor.ViewModel.Parameters.ByteArrayValueViewModel(sensorModel.GetDataValue("Sensor.Communications.Channels.InputString.StringHeader"));
                    FooterVM = new BelveTor.ViewModel.Parameters.ByteArrayValueViewModel(sensorModel.GetDataValue("Sensor.Communications.Channels.InputString.StringFooter"));
                    ActAsTriggerSourceVM = new BelveTor.ViewModel.Parameters.BooleanValueViewModel(sensorModel.GetDataValue("Sensor.Communications.Channels.InputString.ActAsTriggerSource"));
                    // Local copies start equal to the sensor values so that the setters' change
                    // checks and the validators compare against current data.
                    _PortNumber = (uint)PortNumberVM.ParameterValue;
                    _Header = HeaderVM.ParameterValue;
                    _Footer = FooterVM.ParameterValue;
                    _ActAsTriggerSource = ActAsTriggerSourceVM.ParameterValue;
                    // Weak subscriptions pass the target as t, so the handlers do not keep this
                    // view model alive.
                    PortNumberVM.PropertyChangedWeakSubscribe(this, (t, s, e) => t.PortNumberVM_PropertyChanged(s, e));
                    HeaderVM.PropertyChangedWeakSubscribe(this, (t, s, e) => t.HeaderVM_PropertyChanged(s, e));
                    FooterVM.PropertyChangedWeakSubscribe(this, (t, s, e) => t.FooterVM_PropertyChanged(s, e));
                    ActAsTriggerSourceVM.PropertyChangedWeakSubscribe(this, (t, s, e) => t.ActAsTriggerSourceVM_PropertyChanged(s, e));

                    // Only the enabled state is re-raised when the filter changes; the invalid
                    // flags read InputStringEnabled when they are next fetched.
                    InputString.AddWeakPropertyChangedEventHandler("ParameterValue", (s, e) =>
                    {
                        if (e.PropertyName == "ParameterValue")
                        {
                            this.NotifyPropertyChanged(() => InputStringEnabled);
                        }
                    });
                }
            }
            // Runs even when no sensor is present and raises the IsPortNumberInvalid notification
            // once.
            IsPortNumberInvalid = false;

        }

        /// <summary>
        /// False when the filter view model or its value is missing. True only when the selected
        /// entry's NumericID is nonzero.
        /// </summary>
        public bool InputStringEnabled
        {
            get
            {
                if (InputString != null && InputString.ParameterValue != null)
                {
                    return InputString.ParameterValue.Entry.NumericID != 0;
                }
                return false;
            }
        }


        private uint _PortNumber;
        /// <summary>
        /// Setting a value writes it to the sensor parameter only if it is valid. An invalid value
        /// is kept in _PortNumber and marked through IsPortNumberInvalid.
        /// </summary>
        public uint PortNumber
        {
            get { return _PortNumber; }
            set
            {
                if (_PortNumber != value)
                {
                    // The session service decides general validity and supplies the first tooltip
                    // key.
                    bool valid = ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(value, out PortNumberToolTipTextKey);
                    // Special check here to avoid incorrect binding
                    if ((_ImageExportPortNumberValue != null) && (value == _ImageExportPortNumberValue.ActualValue))
                    {
                        PortNumberToolTipTextKey = TextKey.PORT_IMAGEEXPORT;
                        valid = false;

                    }
                    // The data-export check runs after the image-export check, so if both ports
                    // were equal to the value, PORT_DATAEXPORT would be the key shown.
                    if ((_DataExportPortNumberValue != null) && (value == _DataExportPortNumberValue.ActualValue))
                    {
                        PortNumberToolTipTextKey = TextKey.PORT_DATAEXPORT;
                        valid = false;
                    }

                    // Stored before the validity test so that a rejected number keeps appearing in
                    // the bound field.
                    _PortNumber = value;
                    if (valid)
                    {
                        PortNumberVM.ParameterValue = (int)_PortNumber;
                    }


                    IsPortNumberInvalid = !valid;
                    // The tooltip notification is raised only for a nonzero key.
                    if (PortNumberToolTipTextKey != 0)
                    {
                        NotifyPropertyChanged("PortNumberToolTipText");
                    }
                }
            }
        }

        private bool _IsHeaderInvalid;
        /// <summary>
        /// The invalid flag is hidden while the input string is disabled; the stored flag is kept
        /// and shows again once the filter is enabled.
        /// </summary>
        public bool IsHeaderInvalid
        {
            get
            {
                return (_IsHeaderInvalid && InputStringEnabled);
            }

            private set
            {
                _IsHeaderInvalid = value;
                NotifyPropertyChanged("IsHeaderInvalid");
            }

        }

        private bool _IsFooterInvalid;

        public bool IsFooterInvalid
        {
            get
            {
                return (_IsFooterInvalid && InputStringEnabled);
            }

            private set
            {
                _IsFooterInvalid = value;
                NotifyPropertyChanged("IsFooterInvalid");
            }

        }

        public bool IsPortNumberInvalid
        {
            get
            {
                return (_IsPortNumberInvalid && InputStringEnabled);
            }

            private set
            {
                _IsPortNumberInvalid = value;
                NotifyPropertyChanged("IsPortNumberInvalid");
            }

        }

        private bool _IsPortNumberInvalid;

        /// <summary>
        /// Reloads the port from the parameter view model and revalidates it with the same rules as
        /// the setter, so a reverted value can still be flagged, for example when it equals an
        /// export port.
        /// </summary>
        public void RevertPortNumberChanged()
        {

            _PortNumber = (uint)PortNumberVM.ParameterValue;
            IsPortNumberInvalid = !ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(_PortNumber, out PortNumberToolTipTextKey);
            // Special check here to avoid incorrect binding
            if ((_ImageExportPortNumberValue != null) && (_PortNumber == _ImageExportPortNumberValue.ActualValue))
            {
                PortNumberToolTipTextKey = TextKey.PORT_IMAGEEXPORT;
                IsPortNumberInvalid = true;
            }
            if ((_DataExportPortNumberValue != null) && (_PortNumber == _DataExportPortNumberValue.ActualValue))
            {
                PortNumberToolTipTextKey = TextKey.PORT_DATAEXPORT;
                IsPortNumberInvalid = true;
            }
            NotifyPropertyChanged("PortNumber");
            if (PortNumberToolTipTextKey != 0)
            {
                NotifyPropertyChanged("PortNumberToolTipText");
            }
        }
        /// <summary>
        /// Runs on each ParameterValue change of the port parameter, including changes written by
        /// the setter. It repeats the setter's checks and always raises PortNumber.
        /// </summary>
        private void PortNumberVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                _PortNumber = (uint)PortNumberVM.ParameterValue;
                IsPortNumberInvalid = !ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(_PortNumber, out PortNumberToolTipTextKey);
                // Special check here to avoid incorrect binding
                if ((_ImageExportPortNumberValue != null) && (_PortNumber == _ImageExportPortNumberValue.ActualValue))
                {
                    PortNumberToolTipTextKey = TextKey.PORT_IMAGEEXPORT;
                    IsPortNumberInvalid = true;

                }
                if ((_DataExportPortNumberValue != null) && (_PortNumber == _DataExportPortNumberValue.ActualValue))
                {
                    PortNumberToolTipTextKey = TextKey.PORT_DATAEXPORT;
                    IsPortNumberInvalid = true;
                }

                NotifyPropertyChanged("PortNumber");
                if (PortNumberToolTipTextKey != 0)
                {
                    NotifyPropertyChanged("PortNumberToolTipText");
                }


            }
        }

        private List<byte> _Header = new List<byte>();

        /// <summary>
        /// Changes are detected by reference: assigning a new list with the same bytes still
        /// validates and writes, while changing the current list in place does not go through this
        /// setter.
        /// </summary>
        public List<byte> Header
        {
            get { return _Header; }
            set
            {
                if (_Header != value)
                {

                    // Validation compares against the current local Footer, which may itself be an
                    // invalid, unsaved edit.
                    bool valid = IsHeaderValid(value, out HeaderToolTipTextKey);

                    _Header = value;
                    if (valid)
                    {
                        HeaderVM.ParameterValue = _Header;
                    }


                    IsHeaderInvalid = !valid;
                    if (HeaderToolTipTextKey != 0)
                    {
                        NotifyPropertyChanged("HeaderToolTipText");
                    }

                }
            }
        }

        /// <summary>
        /// Reloads the header from the parameter view model and revalidates it against the current
        /// Footer.
        /// </summary>
        private void HeaderVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                _Header = HeaderVM.ParameterValue;
                NotifyPropertyChanged("Header");
                IsHeaderInvalid = !IsHeaderValid(_Header, out HeaderToolTipTextKey);
                if (HeaderToolTipTextKey != 0)
                {
                    NotifyPropertyChanged("HeaderToolTipText");
                }

            }
        }

        /// <summary>
        /// Unlike RevertPortNumberChanged, this clears the invalid flag and sets the key to EMPTY
        /// without revalidating.
        /// </summary>
        public void RevertHeaderChanged()
        {
            _Header = HeaderVM.ParameterValue;
            NotifyPropertyChanged("Header");
            HeaderToolTipTextKey = TextKey.EMPTY;
            IsHeaderInvalid = false;
            NotifyPropertyChanged("HeaderToolTipText");
        }

        /// <summary>
        /// Checks run in order: length, then zero position, then overlap with the footer. Each
        /// failure overwrites msgKey, so the last failing check decides the message, while the
        /// result stays false. An empty header passes the length and zero checks.
        /// </summary>
        private bool IsHeaderValid(List<byte> InputString, out TextKey msgKey)
        {
            msgKey = TextKey.EMPTY;
            bool result = true;
            if (InputString.Count > HEADER_MAXIMUM)
            {
                msgKey = TextKey.HEADER_MAX_LENGTH;
                result = false;
            }

            // A zero byte is allowed only as the last byte: [0D, 00] passes, [00, 0D] fails with
            // HEADER_NULL_INDX.
            int index = InputString.FindIndex((x) => x == 0);
            if (index != -1 && index != InputString.Count - 1)
            {
                msgKey = TextKey.HEADER_NULL_INDX;
                result = false;
            }

            // Bytes become hex text with the "-00" parts removed, e.g. [0D, 0A, 00] gives "0D-0A".
            // A lone [00] stays "00" because it has no hyphen before it.
            string FooterByteString = BitConverter.ToString(Footer.ToArray()).Replace("-00", "");
            string HeaderByteString = BitConverter.ToString(InputString.ToArray()).Replace("-00", "");
            // Header and footer are rejected if either one's hex text contains the other's. For
            // example, header [0A] and footer [0D, 0A] give "0A" inside "0D-0A", so the header is
            // invalid.
            if (!string.IsNullOrEmpty(HeaderByteString) && FooterByteString.Contains(HeaderByteString))
            {
                msgKey = TextKey.HEADER_NOT_USED_IF_CONTAIN;
                result = false;
            }
            if (!string.IsNullOrEmpty(FooterByteString) && HeaderByteString.Contains(FooterByteString))
            {
                msgKey = TextKey.HEADER_NOT_USED_IF_CONTAIN;
                result = false;
            }
            return result;
        }

        private List<byte> _Footer = new List<byte>();

        /// <summary>
        /// Same flow as Header: validate, store locally, and write to FooterVM only when valid.
        /// </summary>
        public List<byte> Footer
        {
            get { return _Footer; }
            set
            {
                if (_Footer != value)
                {
                    bool valid = IsFooterValid(value, out FooterToolTipTextKey);
                    _Footer = value;
                    if (valid)
                    {
                        FooterVM.ParameterValue = _Footer;
                    }


                    IsFooterInvalid = !valid;
                    if (FooterToolTipTextKey != 0)
                    {
                        NotifyPropertyChanged("FooterToolTipText");
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the footer from the parameter view model and revalidates it against the current
        /// Header.
        /// </summary>
        private void FooterVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                _Footer = FooterVM.ParameterValue;
                NotifyPropertyChanged("Footer");
                IsFooterInvalid = !IsFooterValid(_Footer, out FooterToolTipTextKey);
                if (FooterToolTipTextKey != 0)
                {
                    NotifyPropertyChanged("FooterToolTipText");
                }

            }
        }

        /// <summary>
        /// Clears the footer's invalid state and tooltip key without revalidating the reloaded
        /// value.
        /// </summary>
        public void RevertFooterChanged()
        {
            _Footer = FooterVM.ParameterValue;
            NotifyPropertyChanged("Footer");
            FooterToolTipTextKey = TextKey.EMPTY;
            IsFooterInvalid = false;
            NotifyPropertyChanged("FooterToolTipText");
        }

        /// <summary>
        /// A footer is required, unlike the header, and each failing check overwrites msgKey, so
        /// the last failure decides the message. Example: 26 bytes with a zero in the middle fail
        /// both the length and the zero-position checks, and FOOTER_NULL_INDX is reported.
        /// </summary>
        private bool IsFooterValid(List<byte> InputString, out TextKey msgKey)
        {
            msgKey = TextKey.EMPTY;
            bool result = true;
            // No data
            if ((InputString.Count < FOOTER_MINIMUM) || (InputString.Count == 0))
            {
                msgKey = TextKey.FOOTER_REQUIRED;
                result = false;
            }

            // A footer of just [00] counts as missing and gives FOOTER_REQUIRED, the same key as
            // an empty list.
            if (InputString.Count == 1 && InputString.Contains((byte)0))
            {
                msgKey = TextKey.FOOTER_REQUIRED;
                result = false;

            }

            if (InputString.Count > FOOTER_MAXIMUM)
            {
                msgKey = TextKey.FOOTER_MAX_LENGTH;
                result = false;
            }

            // The first zero byte must be the final byte; any earlier zero gives FOOTER_NULL_INDX.
            int index = InputString.FindIndex((x) => x == 0);
            if (index != -1 && index != InputString.Count - 1)
            {
                msgKey = TextKey.FOOTER_NULL_INDX;
                result = false;
            }

            // Same hex-text form as in IsHeaderValid, with each "-00" part removed.
            string InputStringByteString = BitConverter.ToString(InputString.ToArray()).Replace("-00", "");
            string HeaderByteString = BitConverter.ToString(Header.ToArray()).Replace("-00", "");
            if (!string.IsNullOrEmpty(HeaderByteString) && InputStringByteString.Contains(HeaderByteString))
            {
                msgKey = TextKey.FOOTER_NOT_USED_IF_CONTAIN;
                result = false;
            }

            // No empty check is needed on this side because an empty footer has already failed
            // above. The check also rejects a footer whose text appears inside the header's, e.g.
            // footer [0A] with header [0D, 0A].
            if (HeaderByteString.Contains(InputStringByteString))
            {
                msgKey = TextKey.FOOTER_NOT_USED_IF_CONTAIN;
                result = false;
            }
            return result;
        }

        private bool _ActAsTriggerSource;

        /// <summary>
        /// No validation: any change is written straight to the parameter view model.
        /// </summary>
        public bool ActAsTriggerSource
        {
            get { return _ActAsTriggerSource; }
            set
            {
                if (_ActAsTriggerSource != value)
                {
                    _ActAsTriggerSource = value;
                    ActAsTriggerSourceVM.ParameterValue = _ActAsTriggerSource;
                }
            }
        }

        /// <summary>
        /// Reloads the flag from the parameter view model and raises its notification, so changes
        /// from the parameter side reach the view.
        /// </summary>
        private void ActAsTriggerSourceVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                _ActAsTriggerSource = ActAsTriggerSourceVM.ParameterValue;
                NotifyPropertyChanged("ActAsTriggerSource");
            }
        }
        #endregion
    }


}
