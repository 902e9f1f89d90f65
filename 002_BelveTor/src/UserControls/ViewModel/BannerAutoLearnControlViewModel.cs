/*
 * Drives a banner control that starts a barcode auto-learn on the sensor, shows its progress text
 * and reports the result. The constructor picks the "AutoLearnStatus" and "StartAutoLearn" values
 * out of the layout aggregate and subscribes to their changes and to the tool view model. When
 * StartAutoLearn turns true the banner marks a run as active and locks the start command. Each
 * later status change rewrites AutoLearnStatusText and, while a run is active, may open an alert
 * window. Success and failure alerts list the learned settings. Any of the four final states
 * re-enables the command.
 */
using System;
using System.ComponentModel;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// View model for the auto-learn banner. IsAutoLearnAvailable gates the start command, and
    /// IsAutoLearnActive records that a run started by StartAutoLearn has not yet reached a final
    /// status.
    /// </summary>
    public class BannerAutoLearnControlViewModel : LayoutDataViewModel, IDisposable
    {
        /// <summary>
        /// Wraps the aggregate's "AutoLearnStatus" value. Its ParameterValue.TextID string selects
        /// both the displayed text and the end-of-run handling. It stays null when the aggregate
        /// has no such entry.
        /// </summary>
        private EnumerationValueViewModel _autoLearnStatus;
        /// <summary>
        /// Read-only for bindings. It is changed only by writing the backing field and raising the
        /// change by hand, in the command handler and in UpdateAutoLearnText.
        /// </summary>
        public string AutoLearnStatusText { get { return _autoLearnStatusText; } }
        public EnumerationValueViewModel AutoLearnStatus
        {
            get { return _autoLearnStatus; }
            set
            {
                if (this._autoLearnStatus != value)
                {
                    this._autoLearnStatus = value;
                    this.NotifyPropertyChanged("AutoLearnStatus");
                }
            }
        }

        private Integer32ValueViewModel _autoLearnProgress;
        public Integer32ValueViewModel AutoLearnProgress
        {
            get { return _autoLearnProgress; }
            set
            {
                if (this._autoLearnProgress != value)
                {
                    this._autoLearnProgress = value;
                    this.NotifyPropertyChanged("AutoLearnProgress");
                }
            }
        }

        private ToolViewModel _toolVM;

        private bool _statusInError;
        public bool StatusInError
        {
            get { return _statusInError; }
            set
            {
                if (this._statusInError != value)
                {
                    this._statusInError = value;
                    this.NotifyPropertyChanged("StatusInError");
                }
            }
        }

        private bool _showLabel;
        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                if (this._showLabel != value)
                {
                    this._showLabel = value;
                    NotifyPropertyChanged(() => ShowLabel);
                }
            }
        }

        private bool _isCollapsible;
        public bool IsCollapsible
        {
            get { return _isCollapsible; }
            set
            {
                if (this._isCollapsible != value)
                {
                    this._isCollapsible = value;
                    NotifyPropertyChanged(() => IsCollapsible);
                }
            }
        }

        private LayoutDataAggregateValue _aggregateValue;
        private string _labelText;
        public string LabelText
        {
            get { return _labelText; }
            set
            {
                if (this._labelText != value)
                {
                    this._labelText = value;
                    NotifyPropertyChanged(() => LabelText);
                }
            }
        }


        /// <summary>
        /// Starts true, so the command works before any tool-selection or status event has arrived.
        /// </summary>
        private bool _IsAutoLearnAvailable = true;
        public bool IsAutoLearnAvailable
        {
            get { return _IsAutoLearnAvailable; }
            set { Set(() => IsAutoLearnAvailable, ref _IsAutoLearnAvailable, value); }
        }

        /// <summary>
        /// Set true only when StartAutoLearn reports true. ProcessAutoLearnStatus reads it and
        /// clears it once a final status arrives.
        /// </summary>
        private bool _IsAutoLearnActive;
        public bool IsAutoLearnActive
        {
            get { return _IsAutoLearnActive; }
            set { Set(() => IsAutoLearnActive, ref _IsAutoLearnActive, value); }
        }

        /// <summary>
        /// Wraps the aggregate's "StartAutoLearn" boolean. A true value marks the start of a run,
        /// whether the run came from this banner or from somewhere else.
        /// </summary>
        private BooleanValueViewModel _startAutoLearn;
        public BooleanValueViewModel StartAutoLearn
        {
            get { return _startAutoLearn; }
            set
            {
                if (this._startAutoLearn != value)
                {
                    this._startAutoLearn = value;
                    this.NotifyPropertyChanged("StartAutoLearn");
                }
            }
        }
        /// <summary>
        /// Assigned once in the constructor. Its delegate ignores the command parameter and passes
        /// the instance index of the constructing tool.
        /// </summary>
        public DelegateCommand BarcodeAutoLearnCommand { get; private set; }
        /// <summary>
        /// Does nothing while IsAutoLearnAvailable is false. Clearing that flag after the call
        /// blocks repeated starts until a final status or a tool event sets it again.
        /// </summary>
        private void OnBarcodeAutoLearnCommand(uint ToolIndex)
        {
            if (this.IsAutoLearnAvailable)
            {
                Services.ApplicationService.Instance.VESensorSessionService.BarcodeAutoLearn(ToolIndex);

                // Shows "running" at once, before any status from the sensor comes back.
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Running);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                IsAutoLearnAvailable = false;
            }
        }

        /// <summary>
        /// Backing field for AutoLearnStatusText. It is written directly, so every write needs its
        /// own change notification.
        /// </summary>
        private string _autoLearnStatusText;
        

        public DelegateCommand AbortAutoLearnCommand
        {
            get
            {
                return new DelegateCommand((param) =>
                {

                });
            }
        }

        /// <summary>
        /// The getter builds a new command on each read. Its only effect is to clear StatusInError,
        /// which the next status change may set again.
        /// </summary>
        public DelegateCommand HideErrorMessageCommand
        {
            get { return new DelegateCommand((param) => { StatusInError = false; }); }
        }

        /// <summary>
        /// The tool view model supplies the command's tool index and the events that drive
        /// availability. The aggregate must not be null.
        /// </summary>
        public BannerAutoLearnControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
            if (layoutDataAggregate == null)
            {
                throw new ArgumentNullException("layoutDataAggregate");
            }

            // Copies the tool's transform settings onto this view model.
            this.transformSettings = toolVM.transformSettings;

            this.BarcodeAutoLearnCommand = new DelegateCommand((param) => { OnBarcodeAutoLearnCommand(toolVM.Tool.InstanceIndex); });

            // Scans the aggregate's values by ValueType and looks each match up through the
            // aggregate's string indexer. The loop stops early once both wrappers exist. Any value
            // that is missing leaves its property null and its handler unsubscribed.
            foreach (LayoutDataAggregateValue val in layoutDataAggregate.DataValues)
            {
                if (val.ValueType == "AutoLearnStatus")
                {
                    this._autoLearnStatus = new EnumerationValueViewModel(layoutDataAggregate["AutoLearnStatus"]);
                }
                if (val.ValueType == "StartAutoLearn")
                {
                    this._startAutoLearn = new BooleanValueViewModel(layoutDataAggregate["StartAutoLearn"]);
                }

                // Checked after every value, so with both entries near the front the rest of the
                // list is never visited.
                if (this._autoLearnStatus != null
                    && this._startAutoLearn != null)
                {
                    break;
                }
            }

            // The event is subscribed on the field value set above. Assigning the property later
            // would not move this subscription to the new wrapper.
            if (AutoLearnStatus != null)
            {
                AutoLearnStatus.PropertyChanged += OnAutoLearnStatusPropertyChanged;
            }

            if (StartAutoLearn != null)
            {
                StartAutoLearn.PropertyChanged += OnStartAutoLearnPropertyChanged;
            }

            // Listens for tool selection and initialization changes, which decide whether the
            // start command is available.
            this.ToolVM.PropertyChanged += ToolVM_PropertyChanged;

            // The label comes from the layout item's text key, with the item's fallback text used
            // by the converter.
            this.LabelText = Converters.LanguageConverter.ConvertTextKey(LayoutData.LayoutItem.TextKeyName, LayoutData.LayoutItem.TextFallbackValue);
        }

        /// <summary>
        /// Recomputes IsAutoLearnAvailable on tool events. The change is also raised explicitly
        /// after each assignment.
        /// </summary>
        private void ToolVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a selection event counts here; a deselection leaves availability as it was.
            if (e.PropertyName == "IsToolSelected" && ToolVM.IsToolSelected == true)
            {
                // Availability is withheld only when both the view model and the tool's status
                // value report uninitialized. If either one is initialized, the command is
                // enabled.
                if (ToolVM.IsUnInitialized
                    && ToolVM.Tool.ToolStatusValue.DataValueState == BelveTor.Model.Values.DataValueState.Uninitialized)
                {
                    IsAutoLearnAvailable = false;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");
                }
                else
                {
                    IsAutoLearnAvailable = true;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");
                }
            }
            else if (e.PropertyName == "IsUnInitialized"
                && ToolVM.Tool.ToolStatusValue.DataValueState != Model.Values.DataValueState.Uninitialized)
            {
                // This path re-enables the command once the tool status leaves the uninitialized
                // state. It does not check whether the tool is selected.
                if (!IsAutoLearnAvailable)
                {
                    IsAutoLearnAvailable = true;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");
                }
            }
        }

        /// <summary>
        /// Reacts only to ParameterValue changes, so changes to the wrapper's other properties are
        /// ignored.
        /// </summary>
        private void OnAutoLearnStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                // Only "FailedAlreadyRunning" sets the error flag. Any other status clears it,
                // including one that came before the user hid the message.
                StatusInError = AutoLearnStatus.ParameterValue.TextID.Equals("FailedAlreadyRunning");
                // The text is updated before ProcessAutoLearnStatus, so the banner shows the final
                // status before any alert is built and before the active flag is cleared.
                UpdateAutoLearnText();
                ProcessAutoLearnStatus();
            }
        }

        /// <summary>
        /// A true value means a run has begun. A later false value, seen while the run is active,
        /// is handled like a status change.
        /// </summary>
        private void OnStartAutoLearnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                // Example: StartAutoLearn goes from false to true, which leaves the run active,
                // the command locked, and the text "running".
                if (StartAutoLearn.ParameterValue == true)
                {
                    this.IsAutoLearnActive = true;
                    this.IsAutoLearnAvailable = false;
                    UpdateAutoLearnText(true);
                }
                else if (IsAutoLearnActive)
                {
                    // Handles the start flag dropping. Without this the run would be closed only
                    // by a status change.
                    UpdateAutoLearnText();
                    ProcessAutoLearnStatus();
                }
            }
        }

        /// <summary>
        /// Maps the current status TextID to localized banner text. The checks run in order and the
        /// first match wins. A TextID that matches none of them gets the "ready" text.
        /// </summary>
        private void UpdateAutoLearnText(bool startRunning = false)
        {
            // Clears the field without raising a change. In the active "Idle" case below nothing
            // is raised, so a bound view keeps the text it last received while the field stays
            // empty.
            _autoLearnStatusText = "";

            // Raises "starting" and then "running" one after the other, so bindings end on
            // "running".
            if (startRunning == true)
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Starting);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Running);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }
            
            // Reads AutoLearnStatus without a null check, so a caller must only reach this when
            // the status wrapper exists. Both event handlers are subscribed only in that case.
            if(AutoLearnStatus.ParameterValue.TextID.Equals("FailedBarcodeNotFound"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Failed);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }

            if (AutoLearnStatus.ParameterValue.TextID.Equals("FailedAlreadyRunning"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_AlreadyRuning);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }

            if (AutoLearnStatus.ParameterValue.TextID.Equals("GUI_Aborted"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Aborted);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }

            if (AutoLearnStatus.ParameterValue.TextID.Equals("Success"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Success);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }

            if (AutoLearnStatus.ParameterValue.TextID.Equals("Running"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Running);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }

            // An idle status shows "ready" only when no run is active. During a run, an idle
            // report leaves the last text on screen.
            if (AutoLearnStatus.ParameterValue.TextID.Equals("Idle"))
            {
                if (IsAutoLearnActive == false)
                {
                    _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Ready);
                    NotifyPropertyChanged(() => AutoLearnStatusText);

                    return;
                }

                return;
            }
            else if (AutoLearnStatus.ParameterValue.TextID.Equals("Processing"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Running);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }
            else if (AutoLearnStatus.ParameterValue.TextID.Equals("Starting"))
            {
                _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Starting);
                NotifyPropertyChanged(() => AutoLearnStatusText);

                return;
            }

            // Fallback for every TextID not listed above.
            _autoLearnStatusText = Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Learn_Ready);
            NotifyPropertyChanged(() => AutoLearnStatusText);
        }

        /// <summary>
        /// Acts only while a run is active. Success and FailedBarcodeNotFound each open an alert.
        /// Aborted and Unknown only reset the flags. Every other status leaves the run active.
        /// </summary>
        private void ProcessAutoLearnStatus()
        {
            if (IsAutoLearnActive)
            {
                if (AutoLearnStatus.ParameterValue.TextID.Equals("Success"))
                {
                    // The alert is built with no indicator. The Body list below gets both text
                    // keys and strings that are already translated.
                    var alertWindowViewModel = new AlertWindowViewModel(showIndicator: false);
                    // The configured maximum barcode count is added to the message right after the
                    // completion text.
                    var maxBarcodes = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.MaxBarcodeToFind") as Integer32Value;

                    // Default buttons are removed, so the window ends up with only the OK button
                    // added below.
                    alertWindowViewModel.Buttons.Clear();
                    alertWindowViewModel.Body.Add(Languages.TextKey.Barcode_CompletionMessage);
                    alertWindowViewModel.Body.Add(maxBarcodes.ActualValue);
                    alertWindowViewModel.Body.Add("\n\n");
                    alertWindowViewModel.Body.Add(Languages.TextKey.BarcodeMessageLead);

                    // Reads each symbology's enable flag from the tool by its full data path. The
                    // order of the checks below sets the order of the list.
                    var code128 = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.Code128") as BooleanValue;
                    var code39 = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.Code39") as BooleanValue;
                    var code93 = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.Code93") as BooleanValue;
                    var codebar = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.CODABAR") as BooleanValue;
                    var ean8 = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.EAN_8") as BooleanValue;
                    var ean13 = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.EAN_13") as BooleanValue;
                    var ean13ex = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.EAN_13_EX") as BooleanValue;
                    var interleaved2of5 = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.Interleaved2of5") as BooleanValue;
                    var upce = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.UPCE") as BooleanValue;
                    var upceex = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.UPCE_EX") as BooleanValue;
                    var gs1databar = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.DataBar") as BooleanValue;
                    var gs1databarLimit = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.DataBarLimited") as BooleanValue;
                    var gs1databarEx = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.DataBarExpanded") as BooleanValue;
                    var pharma = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.Linear.Pharmacode") as BooleanValue;

                    var fifteen = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.1D.PDF417.Enabled") as BooleanValue;

                    var datamatrix = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.2D.DataMatrix.Enabled") as BooleanValue;
                    var qr = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.2D.QRCode.Enabled") as BooleanValue;

                    var postNet = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.PostalCode.Postnet") as BooleanValue;
                    var imb = ToolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Barcode.Inputs.PostalCode.IMB") as BooleanValue;

                    // Each enabled symbology adds one indented "- name" line. Example: with only
                    // Code128 and QRCode enabled, the body ends with those two lines in that
                    // order.
                    if (code128.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_Code128Name));
                    }

                    if (code39.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_Code39Name));
                    }

                    if(code93.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_Code93Name));
                    }

                    if(codebar.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_CodeBarName));
                    }

                    if (ean8.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_EAN8));
                    }

                    if (ean13.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_EAN13));
                    }

                    if (ean13ex.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_EAN13Z));
                    }

                    if (interleaved2of5.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_Interleaved2of5Name));
                    }

                    if (upce.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_UPCEName));
                    }

                    if (upceex.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_UPCEXName));
                    }

                    if (gs1databar.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_GS1DataBar));
                    }

                    if(gs1databarLimit.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_GS1DataBarLimited));
                    }

                    if (gs1databarEx.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_GS1DataBarEx));
                    }

                    if (pharma.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_Pharmacode));
                    }

                    if (fifteen.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_PDF417));
                    }

                    if (datamatrix.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_DataMatrix));
                    }

                    if (qr.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_QRCode));
                    }

                    if (postNet.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_PostNet));
                    }

                    if (imb.ActualValue)
                    {
                        alertWindowViewModel.Body.Add("\n  - ");
                        alertWindowViewModel.Body.Add(Converters.LanguageConverter.ConvertTextKey(Languages.TextKey.Barcode_IMB));
                    }

                    // The header, the single OK button with no action, and the image-free layout
                    // are set only after the body is complete.
                    alertWindowViewModel.HeaderText = Languages.TextKey.MessageWindow_MessageBanner_HeaderText;
                    alertWindowViewModel.Buttons.Add(Languages.TextKey.OK, null);
                    alertWindowViewModel.ShowImage = false;

                    // Flags are reset after the call returns, so the banner stays locked until
                    // Show hands control back.
                    AlertWindowViewModel.Show(alertWindowViewModel);

                    // Ends the run and unlocks the command. Later status changes then skip all
                    // alert handling until StartAutoLearn turns true again.
                    this.IsAutoLearnActive = false;
                    this.IsAutoLearnAvailable = true;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");
                }
                else if (AutoLearnStatus.ParameterValue.TextID.Equals("FailedBarcodeNotFound"))
                {
                    // The failure alert has a fixed text made of localized paragraphs separated by
                    // blank lines and line breaks. Unlike the success alert, it keeps the image
                    // setting unchanged.
                    var alertWindowViewModel = new AlertWindowViewModel(showIndicator: false);
                    alertWindowViewModel.Buttons.Clear();
                    alertWindowViewModel.Body.Add(Languages.TextKey.Learn_FailedNotFoundMessageLead);
                    alertWindowViewModel.Body.Add("\n\n");
                    alertWindowViewModel.Body.Add(Languages.TextKey.Learn_FailedNotFoundMessage1);
                    alertWindowViewModel.Body.Add("\n\n");
                    alertWindowViewModel.Body.Add(Languages.TextKey.Learn_FailedNotFoundMessage2Lead);
                    alertWindowViewModel.Body.Add("\n");
                    alertWindowViewModel.Body.Add(Languages.TextKey.Learn_FailedNotFoundMessage3);
                    alertWindowViewModel.Body.Add("\n");
                    alertWindowViewModel.Body.Add(Languages.TextKey.Learn_FailedNotFoundMessage4);
                    alertWindowViewModel.HeaderText = Languages.TextKey.MessageWindow_MessageBanner_HeaderText;
                    alertWindowViewModel.Buttons.Add(Languages.TextKey.OK, null);

                    AlertWindowViewModel.Show(alertWindowViewModel);

                    this.IsAutoLearnActive = false;
                    this.IsAutoLearnAvailable = true;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");

                }
                else if (AutoLearnStatus.ParameterValue.TextID.Equals("Aborted"))
                {
                    // Aborted and Unknown end the run without an alert.
                    this.IsAutoLearnActive = false;
                    this.IsAutoLearnAvailable = true;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");
                }
                else if (AutoLearnStatus.ParameterValue.TextID.Equals("Unknown"))
                {
                    this.IsAutoLearnActive = false;
                    this.IsAutoLearnAvailable = true;
                    this.NotifyPropertyChanged("IsAutoLearnAvailable");
                }
            }
        }

        #region IDisposable

        /// <summary>
        /// Removes this class's subscriptions before the base class runs its own disposal.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            base.Dispose();
        }

        /// <summary>
        /// Only the explicit path (disposing true) touches other objects. A false argument does
        /// nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null checks match the constructor, which subscribed only to the wrappers
                // that exist.
                if (this.AutoLearnStatus != null)
                {
                    this.AutoLearnStatus.PropertyChanged -= OnAutoLearnStatusPropertyChanged;
                }
                if (this.StartAutoLearn != null)
                {
                    this.StartAutoLearn.PropertyChanged -= OnStartAutoLearnPropertyChanged;
                }
            }
        }

        #endregion
    }
}
