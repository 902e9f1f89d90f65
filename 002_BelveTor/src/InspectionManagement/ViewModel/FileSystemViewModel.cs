/*
 * Lists the top-level "*.idb" files in the inspections folder of the current sensor family and
 * re-announces that list whenever the folder path or its contents change. Path changes, whether
 * from the folder browser or from SensorPaths.PathChanged, run through SensorPaths_PathChanged,
 * which clears the selection, points the shared watcher at the new folder and raises change
 * notifications. Watcher events only re-raise DirectoryContents, which is rebuilt and re-sorted on
 * each enumeration. SortCommand drives the sort column and direction. Setting SelectedItem
 * recomputes the two read-only flags through converters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.ViewModel;
using BelveTor.InspectionManagement.View;
using Ookii.Dialogs.Wpf;

namespace BelveTor.InspectionManagement.ViewModel
{
    /// <summary>
    /// Model holding the files in the current directory
    /// </summary>
    public class FileSystemViewModel : ViewModelBase
    {
        #region Private Data

        /// <summary>
        /// Sort column key; "CRC" and "Model" pick converter-based keys, and null or any other
        /// value sorts by file name.
        /// </summary>
        private string _DirectoryContentsSort;
        private bool _DirectoryContentsSortDesc;
        private DelegateCommand<string> _SortCommand;
        private FileSystemInfo _SelectedItem;
        private bool _SelectedItemIsInspection;
        private bool _SelectedItemIsCompatible;

        /// <summary>
        /// The sensor Context
        /// </summary>
        private SensorContext _sensorContext;

        /// <summary>
        /// Created once and reused for the object's lifetime; only its Path and EnableRaisingEvents
        /// change afterwards.
        /// </summary>
        private FileSystemWatcher _watcher;

        #endregion

        #region Constructors

        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        /// <param name="sensorContext">Associated SensorContext</param>
        public FileSystemViewModel(SensorContext sensorContext)
        {
            _sensorContext = sensorContext;

            // All four watcher events go to one handler, so any create, delete, rename or change
            // in the folder re-raises DirectoryContents.
            _watcher = new FileSystemWatcher();
            _watcher.Changed += watcher_Changed;
            _watcher.Created += watcher_Changed;
            _watcher.Deleted += watcher_Changed;
            _watcher.Renamed += watcher_Changed;

            SensorPaths.PathChanged += new Action(SensorPaths_PathChanged);

            // Runs the path-change logic once so the watcher is pointed at the initial folder and
            // the view gets its first listing.
            SensorPaths_PathChanged();
        }

        void SensorPaths_PathChanged()
        {
            // Clearing the selection goes through the SelectedItem setter, so the inspection and
            // compatibility flags are recomputed for null when the selection actually changes.
            SelectedItem = null;

            try
            {
                // If assigning the path fails and the handler accepts the exception, the early
                // return skips both notifications and the view keeps the old listing.
                _watcher.Path = CurrentDirectory;
                _watcher.EnableRaisingEvents = true;
            }
            catch (System.Exception e)
            {
                if (RuntimeError.HandleFileIOException(e))
                    return;
                else
                    throw;
            }

            NotifyPropertyChanged(() => CurrentDirectory);
            NotifyPropertyChanged(() => DirectoryContents);
        }

        void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            NotifyPropertyChanged(() => DirectoryContents);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the directory of the current directory.
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                // Resolved on every read from the controller's current Family, so the folder
                // follows the connected sensor family.
                return SensorPaths.GetPath(_sensorContext.SensorController.Family, SensorPaths.Inspections);
            }
            set
            {
                SensorPaths.SetPath(_sensorContext.SensorController.Family, SensorPaths.Inspections, value);
            }
        }

       
        // Browse Folder
        public DelegateCommand BrowseDirectoryCommand
        {
            get
            {
                // A new command instance is built on every get, unlike SortCommand, which is
                // cached.
                return new DelegateCommand(a =>
                {
                    VistaFolderBrowserDialog vfbd = new VistaFolderBrowserDialog();
                    vfbd.SelectedPath = CurrentDirectory;
                    bool? result = vfbd.ShowDialog();
                    // ShowDialog returns a nullable bool; only an explicit true applies the chosen
                    // folder.
                    if (result.HasValue && result.Value)
                    {
                        CurrentDirectory = vfbd.SelectedPath;
                    }
                });
            }
        }

        // Open File Explorer
        public DelegateCommand OpenFileExplorerCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    // UseShellExecute lets the shell open the folder path instead of trying to run
                    // it as a program.
                    Process.Start(new ProcessStartInfo() { FileName = CurrentDirectory, UseShellExecute = true, Verb = "open" });
                });
            }
        }

        /// <summary>
        /// Collection of inspections within visioniq subdirectory
        /// </summary>
        public IEnumerable<FileSystemInfo> DirectoryContents
        {
            get
            {
                // Empty default, so a failed listing that is not rethrown yields nothing.
                var directoryContents = new FileInfo[0];
                try
                {
                    directoryContents = new DirectoryInfo(CurrentDirectory).GetFiles("*.idb");
                }
                catch (System.Exception e)
                {
                    // This is an iterator, so the listing, this catch and the sort run only when
                    // the sequence is enumerated, not when the property is read.
                    if (RuntimeError.HandleFileIOException(e))
                        yield break;
                    else
                        throw;
                }

                // Each converter is called once per file and its result is paired with that file
                // before ordering. A result that is not an int becomes 0, and one that is not a
                // string becomes "". OrderBy is stable, so files with equal keys keep the order
                // GetFiles returned.
                switch (DirectoryContentsSort)
                {
                    case "CRC":
                        FileCRCConverter converter = new FileCRCConverter();
                        directoryContents =
                            directoryContents
                                .Select(fi => new { fi, crc = converter.Convert(fi, typeof(int), null, null) as int? ?? 0 })
                                .OrderBy(o => o.crc)
                                .Select(o => o.fi)
                                .ToArray();
                        break;
                    case "Model":
                        FileModelConverter modelConverter = new FileModelConverter();
                        directoryContents =
                            directoryContents
                                .Select(fi => new { fi, model = modelConverter.Convert(fi, typeof(string), null, null) as string ?? "" })
                                .OrderBy(o => o.model)
                                .Select(o => o.fi)
                                .ToArray();
                        break;
                    default:
                        directoryContents = directoryContents.OrderBy(fi => fi.Name).ToArray();
                        break;
                }
                // Descending is produced by reversing the ascending result, so ties also come out
                // in reverse.
                if (DirectoryContentsSortDesc)
                {
                    directoryContents = directoryContents.Reverse().ToArray();
                }

                foreach (FileInfo fi in directoryContents)
                {
                    yield return fi;
                }
            }
        }

        public string DirectoryContentsSort
        {
            get
            {
                return _DirectoryContentsSort;
            }
            set
            {
                // Set returns true only when the key changes. Picking a new column starts
                // ascending, while picking the same column flips direction. For example, sorting
                // on "CRC" twice gives ascending and then descending. The explicit notify covers
                // the case where Desc was already false and its setter raised nothing.
                if (Set(() => DirectoryContentsSort, ref _DirectoryContentsSort, value))
                {
                    DirectoryContentsSortDesc = false;
                    NotifyPropertyChanged(() => DirectoryContents);
                }
                else
                {
                    DirectoryContentsSortDesc = !DirectoryContentsSortDesc;
                }
            }
        }

        public bool DirectoryContentsSortDesc
        {
            get
            {
                return _DirectoryContentsSortDesc;
            }
            set
            {
                // Only an actual change of direction re-raises the list.
                if (Set(() => DirectoryContentsSortDesc, ref _DirectoryContentsSortDesc, value))
                {
                    NotifyPropertyChanged(() => DirectoryContents);
                }
            }
        }

        public DelegateCommand<string> SortCommand
        {
            get
            {
                // Created lazily on the first get and reused afterwards; the command parameter is
                // the sort key.
                if (_SortCommand == null)
                    _SortCommand = new DelegateCommand<string>(sortProperty =>
                        {
                            DirectoryContentsSort = sortProperty;
                        }
                    );

                return _SortCommand;
            }
        }

        public FileSystemInfo SelectedItem
        {
            get
            {
                return _SelectedItem;
            }
            set
            {
                // The flags are recomputed only on a real selection change; any converter result
                // that is not a bool counts as false.
                if (Set(() => SelectedItem, ref _SelectedItem, value))
                {
                    FileIsInspectionConverter fic = new FileIsInspectionConverter();
                    object result_valid = fic.Convert(value, typeof(bool), null, null);
                    SelectedItemIsInspection = result_valid is bool ? (bool)result_valid : false;

                    InspFileIsCompatibleConverter ifc = new InspFileIsCompatibleConverter();
                    object result_compatible = ifc.Convert(value, typeof(bool), null, null);
                    SelectedItemIsCompatible = result_compatible is bool ? (bool)result_compatible : false;
                }
            }
        }

        public bool SelectedItemIsInspection
        {
            get
            {
                return _SelectedItemIsInspection;
            }
            // Private so the flag can only be derived from SelectedItem.
            private set
            {
                Set(() => SelectedItemIsInspection, ref _SelectedItemIsInspection, value);
            }
        }

        public bool SelectedItemIsCompatible
        {
            get
            {
                return _SelectedItemIsCompatible;
            }
            private set
            {
                Set(() => SelectedItemIsCompatible, ref _SelectedItemIsCompatible, value);
            }
        }

        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();
            // Delegates compare by target and method, so removing a fresh Action for the same
            // handler detaches the one added in the constructor.
            SensorPaths.PathChanged -= new Action(SensorPaths_PathChanged);
        }
    }
}
