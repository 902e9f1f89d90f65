/*
 * Backs the inspection management screen for one connected sensor: it mirrors the sensor's
 * inspection directory as a sortable list of SensorInspectionViewModel items and runs the commands
 * that add, copy, delete, download and upload inspections. The directory value drives the rest:
 * setting InspectionDirectory rebuilds SensorInspections, and that collection's bulk change events
 * re-raise notifications for the sorted and filtered views. An upload reads a PC file packed as a
 * TOC data set, checks platform compatibility and name limits, asks the user for a target slot,
 * then uploads and renames on the sensor. A download packs the sensor's inspection with its CRC,
 * slot number, sensor info and PC info into such a file. Deletions can be queued and applied in
 * one batch, and close requests get warnings while that batch or a download is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelveTor.Common;
using BelveTor.Common.Collections;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;
using TOCHeader = BelveTor.Model.MemoryCore.Payloads.TOCHeader;

namespace BelveTor.InspectionManagement.ViewModel
{
    /// <summary>
    /// View model for the inspection list of the sensor held by a SensorContext; it subscribes to
    /// sensor controller events in its constructor and releases the service state subscription in
    /// OnDispose.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling"), SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "OnDispose() does it")]
    public class InspectionManagementViewModel : ViewModelBase
    {
        private readonly SensorContext _SensorContext;
        private readonly FileSystemViewModel _FileSystem;
        private TextKey? _inspectionNameValidationMessage;

        public InspectionManagementViewModel(SensorContext sensorContext)
        {
            // The context is stored before any subscription so the handlers below can reach the
            // sensor controller through it.
            _SensorContext = sensorContext;
            // On a Disconnecting state the handler clears the directory, name and IP address, so
            // the list empties when the sensor goes away.
            _SensorContext.SensorController.ServiceStateUpdated += OnServiceStateUpdated;
            _FileSystem = new FileSystemViewModel(sensorContext);
            // Assigning through the property setter rather than the field builds SensorInspections
            // straight away.
            InspectionDirectory = SensorContext.SensorController.InspectionDirectory;
            //Wire up sensor status events
            SensorName = SensorContext.SensorController.NameValue.ActualValue;
            SensorIPAddress = SensorContext.SensorController.IPAddressValue.ActualValue;
            if (_SensorContext.SensorController.NameValue != null)
                _SensorContext.SensorController.NameValue.PropertyChanged += SensorNameValue_PropertyChanged;
            // The handler receives the subscriber as t instead of capturing this, so the lambda
            // holds no direct reference to this instance.
            CloseInterruptManager.ConnectionInstance.CloseRequestedWeakSubscribe(this, (t, s, e) => t.CloseInterruptManager_CloseRequested(s, e)); 
        }

        private void SensorNameValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of ActualValue carries a new name; other property notifications are
            // ignored.
            if (e.PropertyName == "ActualValue")
            {
                SensorName = SensorContext.SensorController.NameValue.ActualValue;
            }
        }

        private void OnServiceStateUpdated(object sender, SensorSessionServiceEventArgs e)
        {
            // Other service states leave the current values in place.
            if (e.ServiceState == ServiceStateType.Disconnecting)
            {
                // Setting null here also sets SensorInspections to null and detaches its bulk
                // change handler through the two setters.
                InspectionDirectory = null;
                SensorName = "";
                SensorIPAddress = "";
            }
        }

        public bool IsEmulator
        {
            get
            {
                return SensorContext.SensorController.IsEmulator;
            }
        }

        public SensorContext SensorContext
        {
            get { return _SensorContext; }
        }

        public FileSystemViewModel FileSystem
        {
            get { return _FileSystem; }
        }

        private string CALIBRATION_INSPECTION_SLOT_STR = "999";

        /// <summary>
        /// Shared sentinel for the "new slot" choice; it is always the last entry of
        /// SensorInspectionOptions and is what SelectedInspectionOption returns when nothing is
        /// selected.
        /// </summary>
        private readonly EmptySlotViewModel _EmptySlotViewModel = new EmptySlotViewModel();

        private string _SensorName;
        public string SensorName
        {
            get
            {
                return _SensorName;
            }
            set
            {
                // Set raises the property change only when the value differs, and reports whether
                // it did.
                Set(() => SensorName, ref _SensorName, value);
            }
        }

        private string _SensorIPAddress;
        public string SensorIPAddress
        {
            get
            {
                return _SensorIPAddress;
            }
            set
            {
                Set(() => SensorIPAddress, ref _SensorIPAddress, value);
            }
        }

        InspectionInfoListValue _InspectionDirectory;
        public InspectionInfoListValue InspectionDirectory
        {
            get
            {
                return _InspectionDirectory;
            }
            protected set
            {
                // The collection is rebuilt only when a different directory value is assigned;
                // assigning the same instance again does nothing.
                if (Set(() => InspectionDirectory, ref _InspectionDirectory, value))
                {
                    if (InspectionDirectory != null)
                    {
                        // Wraps each InspectionInfo of the dispatched copy in a
                        // SensorInspectionViewModel; CreateTransform yields the bulk observable
                        // collection that SensorInspections listens to.
                        SensorInspections = InspectionDirectory.GetActualValueDispatchedCopy().CreateTransform(o => new SensorInspectionViewModel(o, _SensorContext.SensorController));
                    }
                    else
                    {
                        SensorInspections = null;
                    }
                }
            }
        }

        private IBulkObservableCollection<SensorInspectionViewModel> _SensorInspections;
        public IBulkObservableCollection<SensorInspectionViewModel> SensorInspections
        {
            get { return _SensorInspections; }
            protected set
            {
                // The old collection must be captured before Set, because Set overwrites the field
                // and the old handler could then no longer be removed.
                var oldCollection = _SensorInspections;
                if (Set(() => SensorInspections, ref _SensorInspections, value))
                {
                    // Moving the handler from the old collection to the new one means only the
                    // current collection can raise list notifications on this view model.
                    if (oldCollection != null)
                    {
                        oldCollection.CollectionChangedBulk -= SensorInspections_CollectionChangedBulk;
                    }

                    if (value != null)
                    {
                        value.CollectionChangedBulk += SensorInspections_CollectionChangedBulk;
                    }
                }
            }
        }
        /// <summary>
        /// Set when an added inspection becomes the selection, so a listener can bring the new row
        /// into view.
        /// </summary>
        public bool WaitingToScroll = false;
        /// <summary>
        /// The sorted, filtered and selected views are computed on every read, so any bulk change
        /// has to notify them again for bindings to re-read.
        /// </summary>
        void SensorInspections_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(() => SensorInspectionsSorted);
            NotifyPropertyChanged(() => SensorInspectionOptions);
            NotifyPropertyChanged(() => SensorInspectionsManage);
            NotifyPropertyChanged(() => SelectedInspectionOption);
            // On an add, the first new item becomes the selection; with several added items, the
            // rest are not selected.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {                
                SelectedInspection = (SensorInspectionViewModel)e.NewItems[0];
                WaitingToScroll = true;
            }
        }


        private string _SensorInspectionsSort;
        private bool _SensorInspectionsSortDesc;

        /// <summary>
        /// Re-sorts the current collection on each enumeration; yields nothing while
        /// SensorInspections is null.
        /// </summary>
        public IEnumerable<SensorInspectionViewModel> SensorInspectionsSorted
        {
            get
            {
                if (SensorInspections == null)
                    yield break;

                List<SensorInspectionViewModel> sortedList;
                // "Name" and "CRC" pick those keys; any other value, including null before the
                // first sort, orders by slot number.
                switch (SensorInspectionsSort)
                {
                    case "Name":
                        sortedList = SensorInspections.OrderBy(vm => vm.Name).ToList();
                        break;
                    case "CRC":
                        sortedList = SensorInspections.OrderBy(vm => vm.InspectionInfo.CRC).ToList();
                        break;
                    default:
                        sortedList = SensorInspections.OrderBy(vm => vm.InspectionInfo.SlotNumber).ToList();
                        break;
                }

                // Descending order is made by reversing the ascending list, so items with equal
                // keys also swap their relative order.
                if (SensorInspectionsSortDesc)
                {
                    sortedList.Reverse();
                }

                if (sortedList != null)
                    foreach (var sortedVm in sortedList)
                    {
                        yield return sortedVm;
                    }
            }
        }

        /// <summary>
        /// SensorInspectionOptions is formulated in such a way that there are 
        /// options to choose from AND visual alignment is preserved among the 
        /// "Select from Sensor" Comboboxes in the transfer widget tab. 
        /// In this method we filter all calibration inspections 
        /// and add an empty slot option for the all inspections to pcc transfer 
        /// we don't want calibration inspections to be visible
        /// Filtering calibration inspections here covers the case to remove the inspection if user wants to
        /// overwrite the calibration inspection.
        /// Though,SensorInspectionOptions does not contain calibration inspections, we donot touch the
        /// FileSystem Files as it is application wide. Does not get reset when one change sensor(without closing the application)
        /// </summary>
        public IEnumerable<ViewModelBase> SensorInspectionOptions
        {
            // Lists only slots below the session service's calibration minimum, in the current
            // sort order, and then always appends the empty slot sentinel; with no inspections the
            // result is just that sentinel.
            get
            {
                foreach (var si in SensorInspectionsSorted)
                {
                    if (si.SlotNumber < ApplicationService.Instance.VESensorSessionService.CALIBRATION_INSPECTION_SLOT_MIN)
                    {                        
                        yield return si;
                    }
                }

                
                yield return _EmptySlotViewModel;
                    
            }
        }
        /// <summary>
        /// Same filter as SensorInspectionOptions, but without the empty slot entry, for the list
        /// that manages existing inspections.
        /// </summary>
        public IEnumerable<ViewModelBase> SensorInspectionsManage
        {
            get
            {
                foreach (var si in SensorInspectionsSorted)
                {
                    if (si.SlotNumber < ApplicationService.Instance.VESensorSessionService.CALIBRATION_INSPECTION_SLOT_MIN)
                    {
                        yield return si;
                    }
                }
            }
        }


        /// <summary>
        /// Choosing a new sort key sorts ascending; choosing the same key again flips the
        /// direction. Example: Name gives ascending, Name again gives descending, then CRC gives
        /// ascending again.
        /// </summary>
        public string SensorInspectionsSort
        {
            get
            {
                return _SensorInspectionsSort;
            }
            set
            {
                if (Set(() => SensorInspectionsSort, ref _SensorInspectionsSort, value))
                {
                    // Raised here as well as by SensorInspectionsSortDesc, because resetting the
                    // direction to false raises nothing when it was already false.
                    NotifyPropertyChanged(() => SensorInspectionsSorted);
                    NotifyPropertyChanged(() => SensorInspectionOptions);
                    NotifyPropertyChanged(() => SensorInspectionsManage);
                    SensorInspectionsSortDesc = false;
                }
                else
                {
                    // Set returned false, so the same key was chosen again.
                    SensorInspectionsSortDesc = !SensorInspectionsSortDesc;
                }
            }
        }
        public bool SensorInspectionsSortDesc
        {
            get
            {
                return _SensorInspectionsSortDesc;
            }
            set
            {
                if (Set(() => SensorInspectionsSortDesc, ref _SensorInspectionsSortDesc, value))
                {
                    NotifyPropertyChanged(() => SensorInspectionsSorted);
                    NotifyPropertyChanged(() => SensorInspectionOptions);
                    NotifyPropertyChanged(() => SensorInspectionsManage);
                }
            }
        }

        DelegateCommand<string> _SortCommand = null;
        public DelegateCommand<string> SortCommand
        {
            get
            {
                if (_SortCommand == null)
                {
                    // The command parameter is the sort key, and it goes through the
                    // SensorInspectionsSort setter so the toggle rule applies.
                    _SortCommand = new DelegateCommand<string>(sortProperty =>
                    {
                        SensorInspectionsSort = sortProperty;
                    });
                }
                return _SortCommand;
            }
        }

        /// <summary>
        /// Backing field shared by SelectedInspectionOption and SelectedInspection; it can hold the
        /// empty slot sentinel or a sensor inspection.
        /// </summary>
        private ViewModelBase _SelectedInspectionOption;
        public ViewModelBase SelectedInspectionOption
        {
            // Never returns null: an unset selection reads as the empty slot sentinel.
            get { return _SelectedInspectionOption ?? _EmptySlotViewModel; }
            set
            {
                if (Set(() => SelectedInspectionOption, ref _SelectedInspectionOption, value))
                {
                    // SelectedInspection is derived from the same field, so it has to be notified
                    // too.
                    NotifyPropertyChanged(() => SelectedInspection);
                }
            }
        }

        /// <summary>
        /// The selection as a sensor inspection, or null when the empty slot sentinel is selected.
        /// </summary>
        public SensorInspectionViewModel SelectedInspection
        {
            get { return SelectedInspectionOption as SensorInspectionViewModel; }
            set
            {
                // Writes the shared field but names SelectedInspectionOption, so Set notifies that
                // property and this setter notifies itself.
                if (Set(() => SelectedInspectionOption, ref _SelectedInspectionOption, value))
                {
                    NotifyPropertyChanged(() => SelectedInspection);
                }
            }
        }

        /// <summary>
        /// Snapshot of the sensor's identity and network settings for the SensorInfo entry of a PC
        /// file. Platform id and version are written as 0 when the sensor's feature flags do not
        /// support them; the upload path reads these two values for its compatibility check.
        /// </summary>
        public static SensorInfo SensorInfoCreate(ISensorController sensorController)
        {
            return new SensorInfo(
                     sensorController.NameValue.ActualValue,
                     sensorController.ModelNumberValue.ActualValue,
                     sensorController.SerialNumberValue.ActualValue,
                     sensorController.FirmwareVersionValue.ActualValue,
                     sensorController.MACAddressValue.ActualValue,
                     sensorController.IPAddressValue.ActualValue,
                     sensorController.SubnetMaskValue.ActualValue,
                     sensorController.GatewayValue.ActualValue,
                     sensorController.SeriesIDValue.ActualValue,
                     sensorController.FamilyIDValue.ActualValue,
                     sensorController.FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo ? sensorController.PlatformNumericIdValue.ActualValue : 0,
                     sensorController.FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo ? sensorController.PlatformVersionValue.ActualValue : 0);
        }

        public DelegateCommand AddInspectionCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new DelegateCommand(
                    state =>
                    {
                        try
                        {
                            Log.DebugFormat("AddInspectionCommand.Start");
                            // The add runs on the sensor and reports through the callback; errors
                            // passed to it are shown there, while synchronous exceptions go to the
                            // catch below.
                            _SensorContext.SensorController.AddInspection(exception =>
                            {
                                Log.DebugFormat("AddInspectionCommand.Complete");
                                if (exception != null)
                                {
                                    CommandValueExceptionViewModel.Show(exception);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            var alert = new AlertWindowViewModel(false);
                            alert.Body.Add(ex.Message);
                            AlertWindowViewModel.Show(alert);
                        }
                    },
                    me => (_SensorContext.SensorController.InspectionDirectory != null && _SensorContext.SensorController.InspectionDirectory.SlotsAvailable));
            }
        }

        /// <summary>
        /// Null means the last checked inspection name is within limits; otherwise it holds the
        /// text key of the problem.
        /// </summary>
        public TextKey? InspectionNameValidationMessage
        {
            get { return _inspectionNameValidationMessage; }
            set
            {
                // Notifies only on an actual change.
                if (_inspectionNameValidationMessage == value) return;
                _inspectionNameValidationMessage = value;
                NotifyPropertyChanged(() => InspectionNameValidationMessage);
            }
        }


        /// <summary>
        /// Shows a warning for each map that references the slot: one when industrial protocols are
        /// not "Disabled" and the industrial Ethernet map contains it, and another when data export
        /// is enabled and its map contains it. Both checks are independent, so both alerts can
        /// appear.
        /// </summary>
        private void CheckDisplayIEInspectionChangeWarning(int SlotNum)
        {
            if (_SensorContext.SensorController.IndustrialEthernetMap != null && _SensorContext.SensorController.IndustrialProtocolsMode.ActualValue.TextID != "Disabled" && _SensorContext.SensorController.IndustrialEthernetMap.IsInspectionFoundInMap((ushort)SlotNum))
            {
                var alert = new AlertWindowViewModel(false);
                alert.Buttons.Clear();
                alert.Body.Add(TextKey.GENERIC_WARNING_FOUND_UPDATE_EXT_COMM_IP_MAP);
                alert.HeaderText = TextKey.GENERIC_WARNING_HEADER_EXTERNAL_COMMUNICATION;
                alert.Buttons.Add(TextKey.VCREG_OK_BUTTON, null);
                AlertWindowViewModel.Show(alert);
            }

            if (_SensorContext.SensorController.DataExportMap != null &&
                _SensorContext.SensorController.DataExportMap.IsDataExportEnabled() &&
                _SensorContext.SensorController.DataExportMap.IsInspectionFoundInMap((ushort)SlotNum))
            {
                var alert = new AlertWindowViewModel(false);
                alert.Buttons.Clear();
                alert.Body.Add(TextKey.GENERIC_WARNING_FOUND_UPDATE_DATA_EXPORT_IP_MAP);
                alert.HeaderText = TextKey.GENERIC_WARNING_HEADER_DATA_EXPORT;
                alert.Buttons.Add(TextKey.VCREG_OK_BUTTON, null);
                AlertWindowViewModel.Show(alert);
            }

        }


        public DelegateCommand TransferToSensorCommand
        {
            get
            {
                return new DelegateCommand(arg =>
                {
                    // Only a file selection counts; anything else, or nothing selected, makes the
                    // command do nothing.
                    var pcFileInfo = FileSystem.SelectedItem as FileInfo;
                    if (pcFileInfo == null)
                        return;
                    try
                    {
                        string inspectionName;
                        if (!pcFileInfo.Exists)
                            throw new ArgumentException("File does not exist");

                        // Stays true when the file has no readable TOC or the platform data is not
                        // ready, so the check below only blocks files that are positively
                        // unsupported.
                        bool isSessionSupported = true;
                        byte[] inspectionBuffer;
                        try
                        {
                            // Check SensorInfo aginst System Compatibility Matrix, domain rule.
                            using (FileStream readStream = pcFileInfo.OpenRead())
                            using (BinaryReader tocReader = new BinaryReader(readStream))
                            {
                                // ReadPayload needs the start position of the file to locate
                                // entries whose offsets are relative to it.
                                long fileStart = tocReader.BaseStream.Position;
                                TOCHeader header;
                                TOCEntry[] entries;
                                if(TOCUtils.Read(tocReader, out header, out entries))
                                {
                                    SensorInfo sensorInfo;
                                    TOCUtils.ReadPayload<SensorInfo>(tocReader, fileStart, entries, PayloadType.SensorInfo, out sensorInfo);
                                    // Compares the platform id and version stored in the file's
                                    // SensorInfo against the compatibility data; the check is
                                    // skipped while that data is missing or not ready.
                                    if(ApplicationService.Instance.VESensorSessionService.CompatiblePlatformInfo != null &&
                                        ApplicationService.Instance.VESensorSessionService.CompatiblePlatformInfo.IsReady &&
                                        !ApplicationService.Instance.VESensorSessionService.CompatiblePlatformInfo.IsPlatformSupportedRaw(sensorInfo.PlatformNumericId, sensorInfo.PlatformVersion))
                                    {
                                        isSessionSupported = false;
                                    }
                                }
                            }

                            // The file is opened a second time to read the whole data set, since
                            // the first reader was used only for the TOC and closed.
                            using (var fileStream = pcFileInfo.OpenRead())
                            using (var reader = new BinaryReader(fileStream))
                            {
                                TOCDataSet pccFile = TOCDataSet.Read(reader);
                                // Only files whose overall payload type is PCC are accepted;
                                // others raise ArgumentException, which goes to the catch below.
                                if (pccFile.Header.OverallPayloadType != PayloadType.PCC)
                                    throw new ArgumentException();

                                inspectionBuffer = pccFile[PayloadType.Inspection];
                                // The inspection takes its name from the file name; for example
                                // "Part.idb" gives "Part".
                                inspectionName = Path.GetFileNameWithoutExtension(pcFileInfo.Name);
                                // The result is kept in InspectionNameValidationMessage and
                                // checked after the compatibility result below.
                                InspectionNameValidationMessage = StringLimitsValidator.ValidateStringLimits(null, inspectionName, StringValue.StringType.InspectionName);
                            }
                        }
                        catch (Exception fileException)
                        {
                            // File IO errors that the handler accepts end the command quietly;
                            // anything else is rethrown to the outer catch, which shows an error
                            // alert.
                            if (!RuntimeError.HandleFileIOException(fileException))
                            {
                                throw;
                            }
                            return;
                        }

                        // An inspection with the same name (exact, case-sensitive match) decides
                        // whether the user is offered to overwrite it instead of using the chosen
                        // slot.
                        var existing = SensorInspections.FirstOrDefault(si => si.InspectionInfo.Name == inspectionName);
                        int? existingSlotNumber = (existing != null) ? existing.InspectionInfo.SlotNumber : (int?)null;

                        int? targetSlot;
                        // With the empty slot sentinel selected the target is the lowest free slot
                        // number from 1 to 1000; if all of them are taken, First throws and the
                        // outer catch handles it.
                        if (SelectedInspectionOption is EmptySlotViewModel)
                        {
                            targetSlot = Enumerable.Range(1, 1000).First(i => !SensorInspections.Any(si => si.InspectionInfo.SlotNumber == i));
                        }
                        else
                        {
                            targetSlot = SelectedInspection.InspectionInfo.SlotNumber;
                        }

                        var targetIsEmptySlot = SelectedInspectionOption is EmptySlotViewModel;
                        AlertWindowViewModel alert = new AlertWindowViewModel(false);
                        alert.Buttons.Clear();
                        // The checks run in a fixed order: platform incompatibility stops first,
                        // then an invalid name, and only then is a target slot confirmed.
                        if(isSessionSupported == false)
                        {
                            alert.Body.Add(TextKey.INSP_MGR_ISP_INCOMPATIBLE_MSG);
                            alert.HeaderText = TextKey.INSP_MGR_COMPATIBILITY_ISSUE_TITLE;
                            alert.Buttons.Add(TextKey.VCREG_OK_BUTTON, null);
                            AlertWindowViewModel.Show(alert);
                            return;
                        }
                        else if (InspectionNameValidationMessage != null)
                        {
                            var message = BelveTor.Converters.LanguageConverter.ConvertTextKey(InspectionNameValidationMessage.Value);
                            alert.Body.Add(message);
                            alert.HeaderText = TextKey.INSP_MGR_COMPATIBILITY_ISSUE_TITLE;
                            alert.Buttons.Add(TextKey.VCREG_OK_BUTTON, null);
                            AlertWindowViewModel.Show(alert);
                            
                            // Cleared so that a later valid file is not blocked by the message of
                            // this one.
                            InspectionNameValidationMessage = null; 
                            return;
                        }
                        else if (targetIsEmptySlot)
                        {                            
                            // A name clash in the new-slot case offers to overwrite the inspection
                            // of the same name at its own slot.
                            if (existingSlotNumber.HasValue)
                            {
                                string confirmMessage = String.Format(BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.VCREG_REPLACE_WARNING_CONFIRM), existingSlotNumber.Value.ToString());

                                alert.Body.Add(confirmMessage);
                                alert.Buttons.Add(TextKey.VIPA_CANCEL, null);
                                alert.Buttons.Add(TextKey.VCREG_OVERWRITE_EXISTING, existingSlotNumber);
                            }
                            else
                            {
                                // No clash means no confirmation: the upload goes straight to the
                                // lowest free slot.
                                alert = null;
                            }
                        }
                        else
                        {
                            // The chosen slot is used when the name is not on the sensor or is
                            // already in that slot; the user is warned about communication maps
                            // and asked to confirm.
                            if (!existingSlotNumber.HasValue || existingSlotNumber.Value == targetSlot)
                            {
                                CheckDisplayIEInspectionChangeWarning(targetSlot.Value);
                                alert.Body.Add(TextKey.GENERIC_MESSAGE_CREATE_INSPECTION_IN_SLOT);
                                alert.Body.Add(targetSlot.Value.ToString());
                                alert.Buttons.Add(TextKey.VIPA_CANCEL, null);
                                alert.Buttons.Add(TextKey.VCREG_OVERWRITE_EXISTING, targetSlot);
                            }
                            else
                            {
                                // The name exists in another slot, so the offer is to overwrite
                                // that slot rather than the chosen one.
                                string confirmMessage = String.Format(BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.VCREG_REPLACE_WARNING_CONFIRM), existingSlotNumber.Value.ToString());
                                alert.Body.Add(confirmMessage);
                                alert.Buttons.Add(TextKey.VIPA_CANCEL, null);
                                alert.Buttons.Add(TextKey.VCREG_OVERWRITE_EXISTING, existingSlotNumber);
                            }
                        }

                        if (alert != null)
                        {
                            // Show returns the value attached to the pressed button: null for
                            // Cancel, which skips the upload, or the slot number for Overwrite.
                            targetSlot = (int?)AlertWindowViewModel.Show(alert);
                        }

                        if (targetSlot != null)
                        {
                            // Selects the target row when it already exists, so the list shows
                            // where the upload is going.
                            var targetSlotOption = SensorInspections.FirstOrDefault(seo => seo.SlotNumber == targetSlot.Value);
                            if (targetSlotOption != null)
                            {
                                SelectedInspectionOption = targetSlotOption;
                            }

                            // Upload
                            if (UploadInspectionHandleReturnCode(_SensorContext.SensorController.UploadInspection((ushort)targetSlot.Value, inspectionBuffer)) != true)
                                return;

                            // Rename
                            _SensorContext.SensorController.RenameInspection((ushort)targetSlot.Value, inspectionName, (exception =>
                            {
                                if (exception != null)
                                {
                                    CommandValueExceptionViewModel.Show(exception);
                                }
                            }));
                        }

                        // Refreshes the directory from the sensor after every path that reaches
                        // this point, including a cancelled confirmation.
                        _InspectionDirectory.PullValueFromServer();
                    }
                    catch (Exception ex)
                    {
                        AlertWindowViewModel alert = new AlertWindowViewModel(false);
                        alert.BodyTextString = ex.Message;
                        AlertWindowViewModel.Show(TextKey.VIPA_ERROR_ENCOUNTERED, TextKey.GENERIC_MESSAGE_ERROR, null);
                    }
                }, TransferToSensorCanExecute);
            }
        }

        /// <summary>
        /// Needs a selected PC file that is an inspection, compatible, and a user profile that
        /// allows transfers into the sensor.
        /// </summary>
        public bool TransferToSensorCanExecute(object a)
        {
            return FileSystem.SelectedItem != null
                && FileSystem.SelectedItemIsInspection
                && FileSystem.SelectedItemIsCompatible
                && UserProfileEnabledOn.TransferInspectionsIn;
                
        }

        public DelegateCommand DeleteOnSensorCommand
        {
            get
            {
                return new DelegateCommand(arg =>
                {
                    // The slot is read from the current selection before the asynchronous removal
                    // starts.
                    int? targetSlot = SelectedInspection.InspectionInfo.SlotNumber;
                    try
                    {
                        // Removal runs on the sensor; errors from the callback are shown there,
                        // while a synchronous exception shows the generic delete failure alert
                        // below.
                        SensorContext.SensorController.RemoveInspection((ushort)targetSlot,
                            exception =>
                            {
                                if (exception != null)
                                {
                                    CommandValueExceptionViewModel.Show(exception);
                                }
                            });
                    }
                    catch (Exception)
                    {
                        AlertWindowViewModel.Show(TextKey.VIPA_DELETE_SELECTED_INSPTION_MSG, TextKey.GENERIC_MESSAGE_ERROR, null);
                    }
                }, DeleteOnSensorCommandCanExecute);
            }
        }
        /// <summary>
        /// Only a real inspection can be deleted; the empty slot sentinel leaves SelectedInspection
        /// null.
        /// </summary>
        public bool DeleteOnSensorCommandCanExecute(object arg)
        {
            return (SelectedInspection != null);
        }

        public DelegateCommand TransferToPCCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    try
                    {
                        // While this preventer exists, a close request gets the warning added by
                        // the handler below; disposing it at the end of the block ends that.
                        using (new BelveTor.Model.CloseInterrupt.ClosePreventer(CloseInterruptManager_CloseRequested_DuringFileTransfer))
                        {
                            FileInfo pcFileInfo;
                            // Picks a file in the current PC folder named after the inspection,
                            // numbered if that name is already taken.
                            pcFileInfo = GetPCFileName(new DirectoryInfo(FileSystem.CurrentDirectory), SelectedInspection.InspectionInfo.Name);

                            int slotNumber = SelectedInspection.InspectionInfo.SlotNumber;
                            TransferToPC(_SensorContext, slotNumber, pcFileInfo);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Only file IO exceptions that the handler accepts are swallowed; all
                        // others propagate.
                        if (!RuntimeError.HandleFileIOException(ex))
                        {
                            throw;
                        }
                    }
                }, TransferToPCCommandCanExecute);
            }
        }

        /// <summary>
        /// Stores the sensor slot as the PC slot number.
        /// </summary>
        public static void TransferToPC(SensorContext context, int slotNumber, FileInfo fileInfo)
        {
            TransferToPC(context, slotNumber, fileInfo, slotNumber);
        }

        /// <summary>
        /// Downloads one inspection and writes it as a PCC data set; pcSlotNumber is stored in the
        /// file and may differ from the slot it was read from.
        /// </summary>
        public static void TransferToPC(SensorContext context, int sensorSlotNumber, FileInfo fileInfo, int pcSlotNumber)
        {
            // The CRC comes from the directory entry of the slot; FirstOrDefault gives 0 when no
            // entry has that slot.
            int crc = context.SensorController.InspectionDirectory.GetActualValueStaticCopy().Where(ix => ix.SlotNumber == sensorSlotNumber).Select(ix => ix.CRC).FirstOrDefault();
            byte[] inspectionBuffer = context.SensorController.DownloadInspection((ushort)sensorSlotNumber);
            // A null download writes no file; it is only logged and the caller gets no error.
            if (inspectionBuffer == null)
            {
                Log.ErrorFormat("Failed to obtain inspection buffer for inspection slot:{0}", sensorSlotNumber);
                return;
            }
            // Without a sensor, both dictionary id entries are written as empty byte arrays.
            Sensor sensor = context.InspectionNotifier.Sensor;
            TOCDataSet tocFile = new TOCDataSet(PayloadType.PCC, 1u);
            tocFile.AddEntry(PayloadType.CRC, version: 1u, componentIndex: 0u, payload: crc);
            tocFile.AddEntry(PayloadType.PCCSlotNumber, version: 1u, componentIndex: 0u, payload: pcSlotNumber);
            tocFile.AddEntry(PayloadType.SensorInfo, version: 1u, componentIndex: 0u, payload: SensorInfoCreate(context.SensorController));
            tocFile.AddEntry(PayloadType.PCInfo, version: 1u, componentIndex: 0u, payload: PCInfo.CreateCurrent());
            tocFile.AddEntry(PayloadType.SensorDictionaryUniqueId, version: 1u, componentIndex: 0u, payload: System.Text.Encoding.UTF8.GetBytes(sensor != null ? sensor.Dictionary.UniqueID : String.Empty));
            tocFile.AddEntry(PayloadType.SensorLayoutDictionaryUniqueId, version: 1u, componentIndex: 0u, payload: System.Text.Encoding.UTF8.GetBytes(sensor != null ? sensor.LayoutDictionary.UniqueID : String.Empty));
            tocFile.AddEntry(PayloadType.Inspection, version: 1u, componentIndex: 0u, payload: inspectionBuffer);
            // FileMode.Create replaces an existing file; the stream is obtained through
            // WaitForFile rather than opened directly.
            using (FileStream fileStream = IOUtil.WaitForFile(fileInfo, FileMode.Create, FileAccess.Write, FileShare.None, null, null))
            using (BinaryWriter writer = new BinaryWriter(fileStream))
            {
                tocFile.Write(writer);
            }
        }

        /// <summary>
        /// Set while a copy is waiting for the sensor; the can-execute check reads it so only one
        /// copy runs at a time.
        /// </summary>
        private bool _CopyOnSensorInProgress;

        public DelegateCommand<SensorInspectionViewModel> CopyOnSensorCommand
        {
            get
            {
                return new DelegateCommand<SensorInspectionViewModel>(arg =>
                {
                    string newName;
                    int? newNameIndex = null;
                    Log.DebugFormat("CopyOnSensorCommand.Invoked");
                    if (_CopyOnSensorInProgress)
                    {
                        Log.Warn("CopyOnSensorCommand.ReturnEarly (shouldn't have run)");
                        return;
                    }
                    _CopyOnSensorInProgress = true;
                    // Asks WPF to re-query can-execute now so the copy command shows as disabled
                    // during the copy.
                    CommandManager.InvalidateRequerySuggested();
                    // Waits up to two seconds for a pending directory request so the slot and name
                    // checks below use a current copy; after the timeout it goes on regardless.
                    System.Threading.SpinWait.SpinUntil(() => !_InspectionDirectory.IsRequestPending, TimeSpan.FromSeconds(2.0));

                    ushort sourceSlot = (ushort)arg.SlotNumber;
                    // Targets the lowest slot from 1 to 1000 not used in the directory copy.
                    ushort targetSlot = (ushort)Enumerable.Range(1, 1000).First(i => !_InspectionDirectory.GetActualValueStaticCopy().Any(si => si.SlotNumber == i));

                    // Turns the name into a format with a numbered placeholder and starts at its
                    // current number, or at 2. Example: "Part" tries "Part(2)", "Part(3)", and so
                    // on; "Part(4)" starts at "Part(4)".
                    var baseName = FindFileNameFormatString(arg.Name, out newNameIndex);
                    if (!newNameIndex.HasValue)
                        newNameIndex = 2;

                    do
                    {
                        newName = String.Format(baseName, newNameIndex++);
                    } while (_InspectionDirectory.GetActualValueStaticCopy().Any(si => String.Compare(si.Name, newName, true) == 0));

                    Log.DebugFormat("CopyOnSensorCommand.StartExecute {0} to {1} ", sourceSlot, targetSlot);

                    _SensorContext.SensorController.CopyInspection(sourceSlot, targetSlot, newName, (exception =>
                    {
                        Log.DebugFormat("CopyOnSensorCommand.Complete {0} to {1} ", sourceSlot, targetSlot);
                        // Cleared in the completion callback, whether or not the copy failed, so
                        // the command becomes available again.
                        _CopyOnSensorInProgress = false;
                        CommandManager.InvalidateRequerySuggested();

                        if (exception != null)
                        {
                            CommandValueExceptionViewModel.Show(exception);
                            Log.WarnFormat("CopyOnSensorCommand.Error \"{0}\"", exception.Message);
                        }
                    }));
                },
                a => (!_CopyOnSensorInProgress) && (InspectionDirectory != null && InspectionDirectory.SlotsAvailable))
                    ;
            }
        }

        /// <summary>
        /// Returns "&lt;preferredName&gt;.idb" in the folder when no such file exists; otherwise
        /// tries numbered names until one is free. Example: with "Part.idb" and "Part(2).idb"
        /// present it returns "Part(3).idb"; for "Part(3)" it starts the search at "Part(3)".
        /// </summary>
        public static FileInfo GetPCFileName(DirectoryInfo directory, string preferredName)
        {
            // The path is built from the DirectoryInfo's string form, a backslash, the name and
            // the .idb extension.
            Func<string, FileInfo> getCandidate = fn => new FileInfo(directory + "\\" + fn + ".idb");

            var prefFileInfo = getCandidate(preferredName);
            if (!prefFileInfo.Exists)
            {
                return prefFileInfo;
            }

            int? onParenIndex;
            var onParenFormat = FindFileNameFormatString(preferredName, out onParenIndex);
            if (!onParenIndex.HasValue)
                onParenIndex = 2;

            do
            {
                prefFileInfo = getCandidate(String.Format(onParenFormat, onParenIndex++));
            } while (prefFileInfo.Exists);

            return prefFileInfo;
        }

        /// <summary>
        /// Builds a String.Format pattern with a number slot in parentheses, and returns through
        /// existingNumber the number already in the name, or null if there is none. Example:
        /// "Part(3)" gives "Part({0})" and 3; "Part" gives "Part({0})" and null.
        /// </summary>
        public static string FindFileNameFormatString(string fileName, out int? existingNumber)
        {
            // Room is kept for the three extra characters of "(n)": a name longer than 77
            // characters is cut to its first 77.
            if(fileName.Length + 3 > 80)
            {
                fileName = fileName.Remove(77);
            }

            int openParen = fileName.LastIndexOf('(');
            int closeParen = fileName.LastIndexOf(')');
            int index;
            // Only the last pair of parentheses counts, with a parsable integer between them;
            // openParen must be above 0, so a name that begins with "(" is treated as unnumbered.
            if (openParen > 0 && closeParen > 0 && closeParen > openParen && closeParen <= fileName.Length && Int32.TryParse(fileName.Substring(openParen + 1, closeParen - openParen - 1), out index))
            {
                existingNumber = index;

                string prefix = fileName.Substring(0, openParen + 1); // all preceeding this open parenthesis
                string parenth = "{0}";
                // The suffix starts at the closing parenthesis, so the ")" and whatever follows it
                // are kept after the placeholder.
                string suffix = fileName.Substring(closeParen); // all following the closed parenthesis 
                return prefix + parenth + suffix;
            }
            else
            {
                existingNumber = null;
                return fileName + "({0})";
            }
        }

        /// <summary>
        /// Needs a real inspection selected and a user profile that allows transfers out of the
        /// sensor.
        /// </summary>
        public bool TransferToPCCommandCanExecute(object arg)
        {
            return (SelectedInspection != null && UserProfileEnabledOn.TransferInspectionsOut);
        }

        DelegateCommand _CheckManageVisibilityCommand;
        public DelegateCommand CheckManageVisibilityCommand
        {
            get
            {
                return _CheckManageVisibilityCommand ??
                       (_CheckManageVisibilityCommand = new DelegateCommand(
                        a =>
                        {
                            // Acts only when the parameter is a UIElement that has become
                            // invisible; then queued deletions are applied as the manage view is
                            // left.
                            if (!(a is UIElement) || ((UIElement) a).IsVisible)
                                return;

                            DeleteQueuedItemsCommand.Execute(null);
                        }));
            }
        }

        /// <summary>
        /// Set while a batch removal is running on the sensor; it blocks a second batch and makes
        /// close requests warn.
        /// </summary>
        bool _DeleteQueuedItemsCommandInProcess = false;
        DelegateCommand _DeleteQueuedItemsCommand;
        public DelegateCommand DeleteQueuedItemsCommand
        {
            get
            {
                return _DeleteQueuedItemsCommand ??
                    (_DeleteQueuedItemsCommand = new DelegateCommand(arg =>
                    {
                        if (SensorInspections == null)
                            return;

                        // Lazy query: it is evaluated again on each enumeration, which is why the
                        // slot numbers are copied into an array first.
                        var queued = SensorInspections
                            .Where(si => si.IsQueuedForDeletion);

                        var slotsArray = queued
                            .Select(si => (ushort)si.SlotNumber)
                            .ToArray();

                        // Nothing queued means nothing to send, and the in-process flag stays
                        // unchanged.
                        if (slotsArray.Length == 0)
                            return;

                        if (_DeleteQueuedItemsCommandInProcess)
                            return;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("DeleteQueuedItemsCommand:{0}", String.Join(",", slotsArray));
                        }
                        _DeleteQueuedItemsCommandInProcess = true;

                        // Each queued item is unqueued before the removal is sent, while the slot
                        // list is already fixed in slotsArray.
                        foreach (var seovm in queued)
                        {
                            seovm.UnQueueForDeletionCommand.Execute(null);
                        }

                        // All queued slots go to the sensor in one call; the callback clears the
                        // in-process flag whether the removal failed or not.
                        SensorContext.SensorController.RemoveInspections(slotsArray,
                            exception =>
                            {
                                _DeleteQueuedItemsCommandInProcess = false;
                                if (exception != null)
                                {
                                    CommandValueExceptionViewModel.Show(exception);
                                }
                            });
                    }));
            
            }
        }
        /// <summary>
        /// Adds a close warning while a batch removal is running, or while any inspection is still
        /// queued for deletion.
        /// </summary>
        private void CloseInterruptManager_CloseRequested(object sender, BelveTor.Model.CloseInterrupt.CloseRequestedEventArgs e)
        {
            if (_DeleteQueuedItemsCommandInProcess)
            {
                e.Warnings.Add(new BelveTor.Model.CloseInterrupt.CloseWarning(TextKey.VIPA_APPLY_CHANGES_WARNNING, true));
                return;
            }
            if (SensorInspections != null)
            {
                if (SensorInspections.Any(si => si.IsQueuedForDeletion))
                    e.Warnings.Add(new BelveTor.Model.CloseInterrupt.CloseWarning(TextKey.VIPA_APPLY_CHANGES_WARNNING, true));
            }
        }

        /// <summary>
        /// Removes the service state subscription made in the constructor.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            _SensorContext.SensorController.ServiceStateUpdated -= OnServiceStateUpdated;
        }
        /// <summary>
        /// Maps an upload result to whether the caller should continue. Completion returns true
        /// without a message; the listed warning codes show their message and also return true; a
        /// software revision mismatch shows an error and returns false; any other code registers a
        /// runtime error and returns false.
        /// </summary>
        public static bool UploadInspectionHandleReturnCode(MaintenanceOperationEventType returnCode)
        {
            TextKey? message = null;
            switch (returnCode)
            {
                case MaintenanceOperationEventType.UploadProfileComplete:
                    return true;
                case MaintenanceOperationEventType.InspectionOverwriteWarning:
                    {
                        message = TextKey.HINT_INVALID_CSG;
                        break;
                    }
                case MaintenanceOperationEventType.SoftwareRevisionIncompatible:
                    {
                        AlertWindowViewModel.Show(TextKey.GENERIC_RESTRICTED_FEATURE_INCOMPATIBLE_INSPECTION_UPLOAD, TextKey.GENERIC_MESSAGE_ERROR, null);
                        return false;
                    }
                case MaintenanceOperationEventType.InsufficentSensorStorage:
                    {
                        message = TextKey.INSP_MGR_INSPECTION_MEMORY_DELETE_MP;
                        break;
                    }
                case MaintenanceOperationEventType.CharacterLimitationWarning:
                    {
                        message = TextKey.GENERIC_ERROR_LONG_INS_NAME;
                        break;
                    }
                case MaintenanceOperationEventType.InvalidSensorStorage:
                    {
                        message = TextKey.INSP_MGR_INVALID_INSPECTION_MEMORY_DELETE_MP;
                        break;
                    }
                case MaintenanceOperationEventType.SecondaryStorageNotAvailable:
                    {
                        message = TextKey.INSP_MGR_SECONDARY_INSPECTION_MEMORY_DELETE_MP;
                        break;
                    }
                case MaintenanceOperationEventType.UploadFileCorrupted:
                    {
                        message = TextKey.INSP_MGR_FILE_CORRUPTION_MP;
                        break;
                    }
                case MaintenanceOperationEventType.InternalIncompatibleInspectionFound:
                    {
                        message = TextKey.VIPA_FAIL_UPLOAD;
                        break;
                    }
                default:
                    {
                        RuntimeError.Register(ErrorLocationType.InspectionManagementViewModel, ErrorCodeType.GENERIC_WARNING , "Upload Failed: Inspection Features are found to be incompatible");
                        return false;
                    }
            }
            ////End of switch
            if (message != null)
            {
                AlertWindowViewModel.Show(new AlertWindowViewModel(false)
                {
                    BodyText = message.Value,
                    HeaderText = TextKey.GENERIC_MESSAGE_WARNING
                });
            }
            return true;
        }
        /// <summary>
        /// Used by the ClosePreventer during a download to PC, so closing the application then adds
        /// a power-off warning.
        /// </summary>
        private static void CloseInterruptManager_CloseRequested_DuringFileTransfer(object sender, BelveTor.Model.CloseInterrupt.CloseRequestedEventArgs e)
        {
            e.Warnings.Add(new BelveTor.Model.CloseInterrupt.CloseWarning(TextKey.VIPA_DO_NOT_PWR_OFF, true));
        }
        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
