/*
 * Exposes a directory of inspection files as a live list that stays in step with a sensor's active
 * inspection. Files on disk flow through a chain of collections: all files, then only ".idb"
 * files, then one view model per file, then only valid view models; that last list is what the UI
 * sees. Choosing a file uploads it to the sensor on a background task. Changes to the sensor's
 * inspection are batched by a delayer and saved back to the file mapped to that slot. The
 * slot-to-file map is shared by the save, switch and add paths, so each path must set it before it
 * calls SaveInspection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows;
using BelveTor.ViewModel;
using BelveTor.InspectionManagement.ViewModel;
using BelveTor.Services;
using BelveTor.Helpers;
using BelveTor.Common;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model.Constants;
using BelveTor.Model.Values;

using BelveTor.Model.ErrorHandling;
using log4net;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.CloseInterrupt;

namespace BelveTor.Emulator.ViewModel
{
    public class InspectionDirectoryViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly SensorContext                  _sensorContext;
        private readonly DirectoryInfo                  _DirectoryInfo;
        private readonly DirectoryFileCollection        _DirectoryFiles;
        private readonly DispatchedBulkObservableCollection<FileInfo>                         _FilesAll;
        private readonly FilteredBulkObservableCollection<FileInfo>                           _FilesFiltered;
        private readonly TransformedBulkObservableCollection<FileInfo, InspectionFileViewModel> _FilesTransformed;
        private readonly FilteredBulkObservableCollection<InspectionFileViewModel>            _Files;
        private readonly InspectionManagementViewModel  _ManageVM;
        /// <summary>
        /// Maps sensor slot numbers to the PC file that SaveInspection writes for that slot. The
        /// constructor, SwitchToInspection and AddInspectionCommand fill it before saving;
        /// SaveInspection only reads it.
        /// </summary>
        private readonly Dictionary<int, FileInfo>      _slotFileMap = new Dictionary<int, FileInfo>();

        /// <summary>
        /// Holds the latest rename reported by the directory watcher. The SelectedFile setter reads
        /// it to tell a rename apart from a deletion.
        /// </summary>
        private RenamedEventArgs                        _lastRename  = null;

        /// <summary>
        /// Collects ActiveInspectionCRCChanged notifications and raises DelayedEvent later. Its
        /// pending Count also decides whether closing shows a warning about unsaved changes.
        /// </summary>
        private readonly EventDelayer<EventArgs>        _InspectionChangedEventQueue 
            = new EventDelayer<EventArgs>(TimeSpan.FromSeconds(1.0), TimeSpan.Zero, LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName + ".Events"));

        public InspectionDirectoryViewModel(SensorContext sensorContext, DirectoryInfo directory)
        {
            this._sensorContext = sensorContext;
            this._DirectoryInfo = directory;


            // Each stage below wraps the one before it, so the last one, _Files, is what Files
            // returns and what the UI binds to.
            this._DirectoryFiles = new DirectoryFileCollection(this._DirectoryInfo);
            this._DirectoryFiles.FileRenamed += (s, e) => this._lastRename = e;
            this._DirectoryFiles.FileContentsChanged += DirectoryFiles_FileContentsChanged;
            this._FilesAll = this._DirectoryFiles.GetFilesDispatchedCopy();
            // The extension check uses ordinal string equality, so a file named "a.IDB" is left
            // out. As the method name says, it is evaluated once per file.
            this._FilesFiltered = this._FilesAll.CreateFilteredCopyEvalOnce(fi => fi.Extension == ".idb");
            // Wraps each ".idb" FileInfo in a view model. DirectoryFiles_FileContentsChanged
            // refreshes this stage, so files that are not yet valid are refreshed too.
            this._FilesTransformed = this._FilesFiltered.CreateTransform(fi => new InspectionFileViewModel(fi));
            this._Files = this._FilesTransformed.CreateFilteredCopyOnPropertyChanged(vm => vm.IsValid); //IsValid depends on everywhere, thus want all the log messages for the CanRefreshExplanation. Slots are known by the time IsValid would have changed anyway

            // Picks the most recently modified valid file. For example, with files modified at
            // 09:00 and 10:00, the 10:00 file is chosen; with no valid files, init is null.
            var init = this._Files.OrderByDescending(vm => vm.LastModified).FirstOrDefault();
            this._Files.CollectionChangedBulk += Files_CollectionChanged_Log;
            if (init == null)
            {
                Log.DebugFormat("No files in initial directory. begin save of default");
                // Fires once: it unsubscribes itself when the first file view model appears, which
                // here is the default file written by the save below.
                this._Files.CollectionChangedBulk += Files_CollectionChanged_SetSelectedEqualToCurrent;
                try
                {
                    // The active slot needs a mapped file before saving, because SaveInspection
                    // looks up its target file in _slotFileMap.
                    _slotFileMap[DeviceStatus.ActiveInspectionSlotNumber] = NextAvailableFileName();
                    SaveCurrentInspection();
                    Log.DebugFormat("No files in initial directory. save complete");
                }
                catch (TimeoutException ex)
                {
                    // SelectedFile stays null, and the one-shot handler stays subscribed, so the
                    // first valid file that appears later still becomes selected.
                    Log.ErrorFormat("No files in initial directory. could not save default");
                }
            }
            else
            {
                {
                    SelectedFile = init;
                }
            }

            // Each change of the active inspection is only queued;
            // InspectionChangedEventQueue_DelayedEvent saves later, so several quick changes can
            // share one save.
            DeviceStatus.ActiveInspectionCRCChanged += _InspectionChangedEventQueue.Enqueue;
            _InspectionChangedEventQueue.DelayedEvent += InspectionChangedEventQueue_DelayedEvent;

            this._ManageVM = new InspectionManagementViewModel(this);

            // get rid of open inspection changes that go out the door
            CloseInterruptManager.ConnectionInstance.CloseRequestedWeakSubscribe(this, (t,s,e)=> t.CloseInterruptManager_CloseRequested(s, e));

        }
        /// <summary>
        /// Implement Close interrupt 
        /// if we're in the middle of a delay event, give the user the option to abort the close
        /// or save and close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseInterruptManager_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            // A non-empty queue means sensor changes that have not yet been saved to disk.
            if ( _InspectionChangedEventQueue.Count > 0 )
            {
                e.Warnings.Add(new CloseWarning(TextKeys.CloseWarning_PendingChangesToInspection, true, null));
            }
        }

        /// <summary>
        /// Looked up through the sensor context on every access, so the subscribe and unsubscribe
        /// of ActiveInspectionCRCChanged act on whatever status object is current at that moment.
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            get
            {
                return this._sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus;
            }
        }

        private void DirectoryFiles_FileContentsChanged(object sender, FileSystemEventArgs e)
        {
            // The view models are searched inside BeginInvoke, and only RefreshInfo is pushed to
            // the thread pool. A view model may turn valid after a refresh and then join Files.
            BeginInvoke(() => {
                foreach (var file in this._FilesTransformed.Where(f => f.FileInfo.FullName == e.FullPath ))
                {
                    Task.Run(() => file.RefreshInfo() );
                }
            });
        }

        private void Files_CollectionChanged_SetSelectedEqualToCurrent(object sender, NotifyCollectionChangedEventArgs e)
        {
            Log.InfoFormat("Files_CollectionChanged_SetSelectedEqualToCurrent");


            if (e.NewItems != null)
            {
                // Only the first added view model is used; batches that add no view models leave
                // the handler subscribed.
                var start = e.NewItems.OfType<InspectionFileViewModel>().FirstOrDefault();
                if (start != null)
                {
                    Log.InfoFormat("Setting initial inspection to {0}", start.FileInfo.Name);
                    this._Files.CollectionChangedBulk -= Files_CollectionChanged_SetSelectedEqualToCurrent;
                    SelectedFile = start;
                }
            }
        }

        private void Files_CollectionChanged_Log(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<InspectionFileViewModel>())
                {
                    Log.DebugFormat("File.Add.{0}", item.FileInfo.Name);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<InspectionFileViewModel>())
                {
                    Log.DebugFormat("File.Delete.{0}", item.FileInfo.Name);
                }
            }
        }
        protected override void OnDispose()
        {
            base.OnDispose();
            // Undoes the constructor's subscription so that device status changes stop queueing
            // saves for a disposed view model.
            DeviceStatus.ActiveInspectionCRCChanged -= _InspectionChangedEventQueue.Enqueue;

            // Disposed from source to final stage, the same order in which the constructor built
            // the chain.
            this._FilesAll.Dispose();
            this._FilesFiltered.Dispose();
            this._FilesTransformed.Dispose();
            this._Files.Dispose();
        }

        public DirectoryInfo DirectoryInfo 
        {
            get { return this._DirectoryInfo; }
        }
        public InspectionManagementViewModel ManageVM
        {
            get { return this._ManageVM; }
        }

        private void InspectionChangedEventQueue_DelayedEvent(object sender, EventDelayer<EventArgs>.DelayedEventArgs e)
        {
            Log.DebugFormat("Change.Dequeue.({0})", e.Count());
            Task.Run(() => 
            {
                // The lock keeps two delayed batches from saving at the same time. A
                // TimeoutException drops that save quietly; the next CRC change queues another.
                lock (_InspectionChangedEventQueue)
                {
                    try
                    {
                        SaveCurrentInspection();
                    }
                    catch (TimeoutException ex)
                    {
                    }
                }
            });

        }


        public SensorContext SensorContext
        {
            get
            {
                return this._sensorContext;
            }
        }

        private static string RandomString(int length)
        {
            // A new Random is built on each call. For example, a length of 4 gives four
            // characters, each drawn from the 36 letters and digits.
            var random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        private InspectionFileViewModel _SelectedFile;
        public IBulkObservableCollection<InspectionFileViewModel> Files
        {
            get { return this._Files; }
        }


        public InspectionFileViewModel SelectedFile
        {
            get
            {
                return this._SelectedFile;
            }
            set
            {
                var old = this._SelectedFile;
                // This case matches a rename of the selected file. The watcher removes the old
                // view model, so the collection sets the selection to null; the file with the new
                // name is picked instead of clearing the selection.
                if (value == null && this._lastRename != null && old != null && this._lastRename.OldName == old.FileInfo.Name)
                {
                    var file = this.Files.FirstOrDefault(f => f.FileInfo.Name == this._lastRename.Name);
                    this._SelectedFile = file;
                    NotifyPropertyChanged(() => SelectedFile);
                    // for some reason, this doesn't appear in the UI. experiment with task and firing it again
                    Task.Delay(1)
                        .ContinueWith(t => NotifyPropertyChanged(() => SelectedFile))
                        .ContinueWith(t => 
                    {
                        // Renames the slot marked active in the sensor's inspection directory, or
                        // slot 1 when none is active. The chain runs this only after the second
                        // notification.
                        var targetSlot = _sensorContext.SensorController.InspectionDirectory.GetActualValueStaticCopy()
                        .Where(ix => ix.IsActive)
                        .Select(ix => (int?)ix.SlotNumber)
                        .FirstOrDefault() ?? 1;

                        _sensorContext.SensorController.RenameInspection((ushort)targetSlot, _lastRename.Name, (cve) =>
                        {
                            
                        });

                    });
                    // Returns here so that a rename never uploads the file to the sensor again.
                    return;
                }



                // Set returns false when the value is unchanged, so selecting the current file
                // again does not upload it again.
                if (Set(() => SelectedFile, ref this._SelectedFile, value))
                {
                    if (value == null)
                    {
                        return;
                    }
                    Log.InfoFormat("SelectedFile.Start({0})", value.Name);
                    // The upload runs off the UI thread. Errors are shown to the user rather than
                    // thrown, and Snap runs whether or not the switch succeeded.
                    Task.Run(() => 
                    {
                        try
                        {
                            SwitchToInspection(value);
                        }
                        catch (CommandValueException cve)
                        {
                            CommandValueExceptionViewModel.Show(cve);
                        }
                        catch (Exception ex)
                        {
                            AlertWindowViewModel.Show(new AlertWindowViewModel(false) { Body = { ex.Message } });
                        }
                        Log.InfoFormat("SelectedFile.End({0})", value.Name);

                        _sensorContext.SensorController.Snap();
                    });
                }
            }
        }

        public FileInfo SaveInspection(int sensorSlotNumber)
        {
            


            FileInfo saveFile = null;
            // A slot that has no mapping leaves saveFile null. The later lines use saveFile
            // without checking, so callers map the slot first.
            if (this._slotFileMap.ContainsKey(sensorSlotNumber))
            {
                saveFile = this._slotFileMap[sensorSlotNumber];
            }


            int pcFileSlot = 0;
            // Reads Files on the UI thread. If the file is already listed, its own SlotNumber is
            // passed to TransferToPC; otherwise the sensor slot number is used.
            ViewModelBase.Invoke(() => 
            {
                var file = this.Files.Where(f => f.FileInfo.FullName == saveFile.FullName).FirstOrDefault();
                pcFileSlot = file != null ? file.SlotNumber : sensorSlotNumber;
            });
            Log.InfoFormat("SaveCurrentInspection.Start({0},{1})", sensorSlotNumber, saveFile.Name);


            InspectionManagementViewModel.TransferToPC(this._sensorContext, sensorSlotNumber, saveFile, pcFileSlot);

            Log.InfoFormat("SaveCurrentInspection.End");


            return saveFile;
        }
        public FileInfo SaveCurrentInspection()
        {
            // Saves whichever slot the live device status reports as active, using the file mapped
            // to that slot.
            var sensorSlotNumber = (int)DeviceStatus.ActiveInspectionSlotNumber;
            return SaveInspection(sensorSlotNumber);
        }

        protected void SwitchToInspection(InspectionFileViewModel inspection)
        {
            try
            {
                // Inspections are always uploaded to slot 1, whatever slot the file itself
                // records.
                ushort activeSlotNumber = 1;

                Log.InfoFormat("SwitchToInspection.Start({0},{1}) target:{2}", inspection.SlotNumber, inspection.Name, activeSlotNumber);


                activeSlotNumber = 1;
                byte[] data = null;
                try
                {
                    data = inspection.GetInspectionBuffer();
                    if (data == null)
                    {
                        throw new Exception("GetInspectionBuffer returned null");
                    }
                }
                catch (Exception ex)
                {
                    // If RuntimeError.HandleFileIOException handles the read failure, the switch
                    // stops quietly. A null buffer is turned into an exception first so that it
                    // goes through the same handling.
                    if (!RuntimeError.HandleFileIOException(ex))
                    {
                        throw;
                    }
                    return;
                }
                FileInfo previousFile;
                bool hadPreviousFile = this._slotFileMap.TryGetValue(activeSlotNumber, out previousFile);
                try
                {
                    // Recorded before the upload so later saves of this slot write back to the
                    // selected file; the previous mapping returns if the upload fails.
                    this._slotFileMap[activeSlotNumber] = inspection.FileInfo;

                    // A false return code and a thrown exception both put the map back as it was,
                    // so a failed upload never sends later saves to the wrong file.
                    if (!InspectionManagementViewModel.UploadInspectionHandleReturnCode(SensorContext.SensorController.UploadInspection(activeSlotNumber, data)))
                    {
                        RestoreSlotFile(activeSlotNumber, hadPreviousFile, previousFile);
                        return;
                    }

                }
                catch (Exception ex)
                {
                    RestoreSlotFile(activeSlotNumber, hadPreviousFile, previousFile);
                    throw new Exception("Could not upload inspection", ex);
                }
                Log.DebugFormat("uploaded {0} to slot {1}", inspection.FileInfo.Name, activeSlotNumber);



                var name = inspection.Name;

                try
                {
                    using (var done = new Callback())
                    {
                        SensorContext.SensorController.RenameInspection(activeSlotNumber, name, done.Complete);

                        done.WaitOrThrow();
                    }
                }
                catch (CommandValueException cve)
                {
                    // Only a CommandValueException whose message starts with "10150" is ignored;
                    // every other rename failure is passed on to the SelectedFile setter.
                    if (!(cve.Message.StartsWith("10150")))
                    {
                        throw;
                    }
                }




                // if the UI is in a state where the activation of this inspection does not alter the UI, then the device status won't be refreshed
                // so this should stay to prompt the refresh
                SensorContext.SensorController.ProductChange(activeSlotNumber);
            }
            finally
            {
                // Runs on every exit, including the early returns after a handled read error or a
                // rejected upload.
                Log.InfoFormat("SwitchToInspection.End({0},{1})", inspection.SlotNumber, inspection.Name);
            }
        }

        /// <summary>
        /// Puts the slot entry back to its state before the upload: the old file if there was one,
        /// otherwise no entry at all.
        /// </summary>
        private void RestoreSlotFile(int slot, bool hadPreviousFile, FileInfo previousFile)
        {
            if (hadPreviousFile)
            {
                this._slotFileMap[slot] = previousFile;
            }
            else
            {
                this._slotFileMap.Remove(slot);
            }
        }

        public FileInfo NextAvailableFileName()
        {
            // Asks InspectionManagementViewModel for a file in this directory based on the name
            // "New Inspection".
            return InspectionManagementViewModel.GetPCFileName(this._DirectoryInfo, "New Inspection");
        }

        private DelegateCommand _AddInspectionCommand;
        public DelegateCommand AddInspectionCommand
        {
            get
            {
                if (this._AddInspectionCommand == null)
                {
                    // The command is built once on first access and reused after that.
                    this._AddInspectionCommand = new DelegateCommand(async (args) =>
                    {
                        var newFile = NextAvailableFileName();
                        var fileName = InspectionFileViewModel.NameOnSensorCalculation(newFile);


                        // With no active inspection, FirstOrDefault gives 0, so the target slot
                        // stays 2.
                        var activeSlot = SensorContext.SensorController.InspectionDirectory.GetActualValueStaticCopy()
                        .Where(iv => iv.IsActive)
                        .Select(iv => (ushort)iv.SlotNumber)
                        .FirstOrDefault();

                        // Picks a slot other than the active one: 2 normally, or 3 when slot 2 is
                        // active. The active inspection is therefore never overwritten.
                        ushort targetSlot = 2;
                        if (activeSlot == targetSlot)
                        {
                            targetSlot++;
                        }


                        try
                        {
                            using (var done = new Callback())
                            {


                                // Mapped before AddNewInspection so that SaveInspection can find
                                // the file. A rejected add leaves this mapping in place.
                                this._slotFileMap[targetSlot] = newFile;

                                _sensorContext.SensorController.AddNewInspection(targetSlot, fileName, done.Complete);
                                done.WaitOrThrow();
                            }
                        }
                        catch (CommandValueException cve)
                        {
                            CommandValueExceptionViewModel.Show(cve);
                            return;
                        }


                        FileInfo newInspectionFile = null;
                        try
                        {
                            // Writes the new slot to disk. The file watcher then adds it to Files,
                            // which the loop below waits for.
                            newInspectionFile = SaveInspection(targetSlot);
                        }
                        catch (TimeoutException tax)
                        {
                            return;
                        }


                        // Polls up to 40 times at 50 ms, which is about 2 seconds, for the new
                        // file's view model to pass the IsValid filter.
                        for (int i = 0; i < 40; ++i)
                        {
                            await Task.Delay(50);

                            InspectionFileViewModel newFileViewModel = null;

                            {
                                newFileViewModel = this._Files.FirstOrDefault(f => f.FileInfo.FullName == newInspectionFile.FullName);
                            }

                            if (newFileViewModel != null)
                            {
                                // Sets the backing field directly so that the SelectedFile setter
                                // does not call SwitchToInspection and upload the file to slot 1.
                                this._SelectedFile = newFileViewModel;
                                NotifyPropertyChanged(() => SelectedFile);

                                try
                                {
                                    // Saves again now that the file is listed, so TransferToPC
                                    // gets the file's own SlotNumber instead of the sensor slot.
                                    SaveInspection(targetSlot);
                                }
                                catch (TimeoutException tax)
                                {
                                    return;
                                }
                                break;
                            }
                        }

                        // Reached even when the file never appeared within the wait; a timeout in
                        // either save returns earlier and skips it.
                        _sensorContext.SensorController.Snap();
                    });
                }
                return this._AddInspectionCommand;
            }
        }




    }

}
