/*
 * Holds the view models for the inspection viewer's slots: an empty placeholder, and a
 * per-inspection model that wraps one VCITypeInspectionInfo together with the ISensorController
 * that owns it. Name and slot number edits are validated locally, then sent through
 * RenameInspection or MoveInspection. The wrapped info changes only when the controller accepts.
 * Changes on the info and on the startup inspection number are re-raised as this model's own
 * properties. Commands mark the startup inspection or queue an inspection for deletion.
 */
using System;
using System.ComponentModel;
using System.Linq;

using BelveTor.Common.WeakEvents;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.InspectionManagement.ViewModel
{
    /// <summary>
    /// representation of an empty slot in the inspection viewer horizontal list
    /// </summary>
    ///
    public class EmptySlotViewModel : ViewModelBase
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public EmptySlotViewModel()
        { }      
    }

    public class SensorInspectionViewModel : ViewModelBase
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string _name;
        /// <summary>
        /// Name and SlotNumber are read live from this object, and this view model writes them only
        /// after the controller confirms a rename or move.
        /// </summary>
        private readonly BelveTor.Model.Values.InspectionInfoListValue.VCITypeInspectionInfo _inspectionInfo;
        private readonly BelveTor.Services.ISensorController _SensorController;
        private readonly Integer32Value _StartupInspectionNumber;
        private bool _InspectionNameIsEditing;
        private TextKey? _inspectionNameValidationMessage;
        /// <summary>
        /// Edit buffer for the name box; it differs from the stored name until an edit is committed
        /// or reverted.
        /// </summary>
        private string _inspectionNameText;
        private bool _IsQueuedForDeletion;

        public Model.Values.InspectionInfoListValue.VCITypeInspectionInfo InspectionInfo
        {
            get { return _inspectionInfo; }
        }

        public Services.ISensorController SensorController
        {
            get { return _SensorController; }
        }

        public Integer32Value StartupInspectionNumber
        {
            get { return _StartupInspectionNumber; }
        }

        /// <summary>
        /// Compares with PendingValue, the field SetStartupInspectionCommand writes, rather than
        /// any confirmed value.
        /// </summary>
        public bool IsStartupInspection
        {
            get { return _StartupInspectionNumber.PendingValue == SlotNumber; }
        }

        public bool InspectionNameIsEditing
        {
            get { return _InspectionNameIsEditing; }
            set
            {
                // The name is committed when Set reports a change and the new value is false, that
                // is, when editing ends.
                if (this.Set(() => InspectionNameIsEditing, ref _InspectionNameIsEditing, value) && !value)
                {
                    SetInspectionNameValue();
                }
            }
        }

        public bool InspectionNameEditingIsEnabled
        {
            get
            {
                return SlotNumber >= 1;
            }
        }

        public String InspectionNameText
        {
            get { return _inspectionNameText; }
            set
            {
                if (_inspectionNameText == value) return;

                // Newlines and tabs are stripped before validation, so pasted multi-line text
                // becomes one line; a tab between A and B is removed, giving AB.
                value = value.Replace(Environment.NewLine, "").Replace("\t", "");
                // A name equal to the current one apart from case skips validation: with Name
                // "Vial", typing "vial" clears the message, and SetInspectionNameValue still sends
                // the rename because its own comparison is case-sensitive.
                if (value != null && !value.Equals(Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Validate value
                    var inspectionNames = _SensorController.InspectionDirectory.GetActualValueStaticCopy().Select((insp) => insp.Name).ToList();
                    // Removes the inspection's own name, first match only, so it is not reported
                    // as a duplicate of itself.
                    inspectionNames.Remove(Name);
                    InspectionNameValidationMessage = Helpers.StringLimitsValidator.ValidateStringLimits(null, value, StringValue.StringType.InspectionName, inspectionNames);
                }
                else
                {
                    InspectionNameValidationMessage = null;
                }

                // Stored even when invalid so the box keeps what the user typed; the message alone
                // blocks the commit.
                _inspectionNameText = value;
                this.NotifyPropertyChanged(() =>
                    InspectionNameText);
            }
        }

        public TextKey? InspectionNameValidationMessage
        {
            get { return _inspectionNameValidationMessage; }
            set
            {
                if (_inspectionNameValidationMessage == value) return;

                _inspectionNameValidationMessage = value;
                this.NotifyPropertyChanged(() =>
                    InspectionNameValidationMessage);
            }
        }
        
        /// <summary>
        /// Simple check to display the IE/DE warning, will display both if both IE and DE are active
        /// </summary>
        private void CheckDisplayIEInspectionChangeWarning(int SlotNum)
        {
            // Each warning needs its map to exist, its feature to be switched on and the slot to
            // appear in that map.
            if (_SensorController.IndustrialEthernetMap != null && _SensorController.IndustrialProtocolsMode.ActualValue.TextID != "Disabled" && _SensorController.IndustrialEthernetMap.IsInspectionFoundInMap((UInt16)SlotNum))
            {
                AlertWindowViewModel alert = new AlertWindowViewModel(false);
                alert.Buttons.Clear();
                alert.Body.Add(TextKey.ErrorDetails_IETurboOutputMayHaveChanged);
                alert.HeaderText = TextKey.Window_Header_IndustrialEthernetOutputTurbo;
                alert.Buttons.Add(TextKey.ButtonOK, null);
                AlertWindowViewModel.Show(alert);
            }

            if (_SensorController.DataExportMap != null && _SensorController.DataExportMap.IsDataExportEnabled() && _SensorController.DataExportMap.IsInspectionFoundInMap((UInt16)SlotNum))
            {
                AlertWindowViewModel alert = new AlertWindowViewModel(false);
                alert.Buttons.Clear();
                alert.Body.Add(TextKey.ErrorDetails_DEOutputMayHaveChanged);
                alert.HeaderText = TextKey.Window_Header_DataExportOutputChange;
                alert.Buttons.Add(TextKey.ButtonOK, null);
                AlertWindowViewModel.Show(alert);
            }
        }

        public int SlotNumber
        {
            get { return _inspectionInfo.SlotNumber; }
            // Unchanged values return at once. A taken slot shows an alert, and values outside 1
            // to 999 are refused silently. Next the warning is shown for the old slot, and only
            // then is the controller asked to move. Each refusal raises SlotNumberText so the
            // binding redraws the old number: slot 5 typed as 12 while 12 exists shows the alert
            // and the box returns to 5.
            set
            {
                if (value == SlotNumber) return;

                if (_SensorController.InspectionDirectory.GetActualValueStaticCopy().Any(o => o.SlotNumber == value))
                {
                    AlertWindowViewModel.Show(TextKey.Window_Message_SlotNumberAlreadyExists, TextKey.Window_Title_InvalidEntry);
                    this.NotifyPropertyChanged(() => 
                        SlotNumberText);
                    return;
                }

                if (value < 1 || value > 999)
                {
                    this.NotifyPropertyChanged(() =>
                        SlotNumberText);
                    return;
                }

                // Checked against the current slot, the number under which the maps can find this
                // inspection before it moves.
                CheckDisplayIEInspectionChangeWarning(_inspectionInfo.SlotNumber);

                // The new number is at most 999 here, so the UInt16 cast keeps it intact; the
                // local number changes only if the controller reports success.
                if (_SensorController.MoveInspection((UInt16)_inspectionInfo.SlotNumber, (UInt16)value))
                    _inspectionInfo.SlotNumber = value;
                else
                {
                    AlertWindowViewModel.Show(TextKey.Window_Message_CannotMoveInspection, TextKey.Window_Title_InvalidEntry);
                    this.NotifyPropertyChanged(() => 
                        SlotNumberText);
                }
            }
        }

        public string SlotNumberText
        {
            get { return SlotNumber.ToString(); }
            set
            {
                if (value == SlotNumberText) return;

                int number;
                // Non-numeric text such as "abc" shows an alert and reverts the box; parsed
                // numbers go through SlotNumber's checks.
                if (int.TryParse(value, out number))
                    this.SlotNumber = number;
                else
                {
                    AlertWindowViewModel.Show(TextKey.Window_Message_InvalidSlotNumber, TextKey.Window_Title_InvalidEntry);
                    this.NotifyPropertyChanged(() =>
                        SlotNumberText);
                }
            }
        }

        public bool IsQueuedForDeletion
        {
            get { return _IsQueuedForDeletion; }
            protected set
            {
                if (this.Set(() => IsQueuedForDeletion, ref _IsQueuedForDeletion, value))
                {
                    Log.DebugFormat("Slot:{0} IsQueuedForDeletion={1}", this.SlotNumber, value);
                }
            }
        }

        #region IInspectionLookupItem

        public string Name
        {
            get { return _inspectionInfo.Name; }
        }
        #endregion

        #region Constructors

        public SensorInspectionViewModel
            (Model.Values.InspectionInfoListValue.VCITypeInspectionInfo inspectionInfo,
            BelveTor.Services.ISensorController sensorController)
        {
            _inspectionInfo = inspectionInfo;
            // The subscriptions below call back through their t argument rather than capturing
            // this, so the handlers reach this view model only via the weak subscription.
            _SensorController = sensorController;
            (InspectionInfo).PropertyChangedWeakSubscribe(this, (t, s, e) => t.InspectionInfo_PropertyChanged(s, e));

            _StartupInspectionNumber = sensorController.StartupInspectionNumber;
            _StartupInspectionNumber.PropertyChangedWeakSubscribe(this, (t, s, e) => t.StartupInspectionNumber_PropertyChanged(s, e));

            this.InspectionNameText = _inspectionInfo.Name;
        }

        void StartupInspectionNumber_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(() => IsStartupInspection);
        }

        void InspectionInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new name, whether from the sensor or a confirmed rename, overwrites the edit
            // buffer through the field, skipping the setter's validation.
            if (e.PropertyName == "Name")
            {
                this.NotifyPropertyChanged(() => Name);
                _inspectionNameText = Name;
                this.NotifyPropertyChanged(() => InspectionNameText);
            }
            this.NotifyPropertyChanged(() => SlotNumber);
            this.NotifyPropertyChanged(() => SlotNumberText);

            // An inspection that becomes active or startup loses its deletion mark, matching the
            // condition under which QueueForDeletionCommand is disabled.
            if (InspectionInfo.IsActive || IsStartupInspection)
            {
                IsQueuedForDeletion = false;
            }
        }
                
        #endregion

        #region Commands
        /// <summary>
        /// A new command is built on every get; its can-execute test refuses the active inspection
        /// and the startup inspection, and the output-change warning is shown before the slot is
        /// marked.
        /// </summary>
        public DelegateCommand QueueForDeletionCommand
        {
            get
            {
                return new DelegateCommand((a) =>
                {
                    CheckDisplayIEInspectionChangeWarning(_inspectionInfo.SlotNumber);
                    IsQueuedForDeletion = true;
                }, (a) =>
                {
                    return !this.InspectionInfo.IsActive && !this.IsStartupInspection;
                });
            }
        }

        public DelegateCommand UnQueueForDeletionCommand
        {
            get
            {
                return new DelegateCommand((a) =>
                {
                    IsQueuedForDeletion = false;
                });
            }
        }

        public DelegateCommand SetStartupInspectionCommand
        {
            get
            {
                return new DelegateCommand((a) =>
                {
                    // Writes and pushes only when the pending value differs, so choosing the
                    // current startup inspection sends nothing.
                    if (StartupInspectionNumber.PendingValue != SlotNumber)
                    {                        
                        StartupInspectionNumber.PendingValue = SlotNumber;
                        StartupInspectionNumber.PushValueToServer();
                    }
                });
            }
        }

        private void SetInspectionNameValue()
        {
            if (InspectionNameText == _inspectionInfo.Name) return;

            if (!this.InspectionNameValidationMessage.HasValue)
            {
                // The stored name changes only in the callback and only when no exception came
                // back; a failure shows the exception and leaves the edited text in the box.
                _SensorController.RenameInspection((UInt16)_inspectionInfo.SlotNumber, this.InspectionNameText, (exception) =>
                {
                    if (exception != null)
                    {
                        BelveTor.ViewModel.CommandValueExceptionViewModel.Show(exception);
                        return;
                    }
                    _inspectionInfo.Name = InspectionNameText;
                });
            }
            else
            {
                // Invalid text is reverted; assigning the stored name back through the setter also
                // clears the validation message, since it matches Name.
                InspectionNameText = _inspectionInfo.Name;
            }
        }

        #endregion

    }
}
