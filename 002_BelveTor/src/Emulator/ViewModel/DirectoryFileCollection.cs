using System;
using System.IO;
using System.Linq;
using BelveTor.Common.Collections;

namespace BelveTor.Emulator.ViewModel {
    /// <summary>
    /// Provides a thread-safe collection of files that raises change events when a change to 
    /// its collection of files occurs
    /// </summary>
    /// <remarks>
    /// The entire collection is locked when searching for or removing files from the collection.
    /// So move or removal operations on this type of collection are O(n) in normal operation, and may 
    /// lock for a long time if the Directory has a lot of files in it.
    /// </remarks>
    public class DirectoryFileCollection {
        private readonly DirectoryInfo _Directory;
        private readonly BulkObservableCollection<FileInfo> _Files;
        private readonly FileSystemWatcher _Watcher;

        private readonly object _FilesLock = new object();

        public event EventHandler<RenamedEventArgs> FileRenamed;

        public DirectoryFileCollection(DirectoryInfo directory)
        {
            _Directory = directory;
            _Files = new BulkObservableCollection<FileInfo>(_Directory.GetFiles());

            _Watcher = new FileSystemWatcher(_Directory.FullName);
            _Watcher.Created += Watcher_Created;
            _Watcher.Deleted += Watcher_Deleted;
            _Watcher.Changed += Watcher_Changed;
            _Watcher.Renamed += Watcher_Renamed;


            // Events start only after all four handlers are attached.
            _Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Gets the <see cref="DirectoryInfo"/> of the Directory containing the wrapped file collection.
        /// </summary>
        public DirectoryInfo Directory { get { return _Directory; } }

        public event EventHandler<FileSystemEventArgs> FileContentsChanged;


        /// <summary>
        /// Returns a <see cref="DispatchedBulkObservableCollection{FileInfo}"/> copy of all of the Files in the 
        /// wrapped collection.
        /// </summary>
        public DispatchedBulkObservableCollection<FileInfo> GetFilesDispatchedCopy()
        {
            lock (_FilesLock) {
                // The copy is given the same lock object, so it and this collection share one lock
                // for their changes.
                return _Files.CreateDispatchedCopy(_FilesLock);
            }
        }


        private bool Contains(FileInfo file)
        {
            lock (_FilesLock) {
                // Entries match by full path, which keeps one entry per file.
                return _Files.Any(fi => fi.FullName == file.FullName);
            }
        }

        private FileInfo GetFileInfo(string fullName)
        {
            lock (_FilesLock) {
                // Return the instance already in the list, so Remove below finds it by reference.
                // A path not in the list gets a new FileInfo, which Contains then reports as
                // absent.
                return _Files.FirstOrDefault(fi => fi.FullName == fullName) ?? new FileInfo(fullName);
            }
        }

        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Copy the delegate first, so a listener unsubscribing between the null check and the
            // call cannot cause a null call.
            var foo = FileRenamed;
            if (foo != null)
                foo(this, e);

            // Monitor locks are re-entrant, so GetFileInfo and Contains can take the lock again
            // while it is held here.
            lock (_FilesLock) {
                var newFile = GetFileInfo(e.FullPath);
                // The new name is added before the old one is removed. A rename where either side
                // is not listed still leaves one entry per path.
                if (!Contains(newFile))
                    _Files.Add(newFile);

                var oldFile = GetFileInfo(e.OldFullPath);
                if (Contains(oldFile))
                    _Files.Remove(oldFile);
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            lock (_FilesLock) {
                // Listeners run while the lock is held, so list updates wait until they return.
                var foo = FileContentsChanged;
                if (foo != null)
                    foo(this, new FileSystemEventArgs(WatcherChangeTypes.Changed,
                                                      Path.GetDirectoryName(e.FullPath),
                                                      Path.GetFileName(e.FullPath)));
            }
        }

        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            lock (_FilesLock) {
                var deletedItem = GetFileInfo(e.FullPath);
                // Only remove the item from the collection if it is still there.
                if (Contains(deletedItem))
                    _Files.Remove(deletedItem);
            }
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            lock (_FilesLock) {
                var newitem = GetFileInfo(e.FullPath);
                if (!Contains(newitem))
                    _Files.Add(newitem);
            }
        }
    }
}
