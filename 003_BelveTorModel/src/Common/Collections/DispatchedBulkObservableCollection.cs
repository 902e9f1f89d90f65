using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// A copy of a source collection that is changed from any thread: the copy follows the source
    /// on the dispatcher of the thread that made it, so views can bind to it.
    /// </summary>
    public class DispatchedBulkObservableCollection<T> : BulkObservableCollection<T>, IDisposable
    {
        private readonly BulkObservableCollection<T> _source;
        private readonly object _syncRoot;
        private readonly Dispatcher _dispatcher;

        public DispatchedBulkObservableCollection(BulkObservableCollection<T> source, object syncRoot)
        {
            _source = source;
            _syncRoot = syncRoot;
            _dispatcher = Dispatcher.CurrentDispatcher;
            lock (_syncRoot)
            {
                AddRange(_source);
                _source.CollectionChangedBulk += Source_CollectionChanged;
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raised under the source's lock: take what changed now, apply it on the dispatcher.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var added = e.NewItems.Cast<T>().ToList();
                _dispatcher.BeginInvoke(new Action(() => AddRange(added)));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var removed = e.OldItems.Cast<T>().ToList();
                _dispatcher.BeginInvoke(new Action(() => removed.ForEach(item => Remove(item))));
            }
            else
            {
                var all = _source.ToList();
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    ClearItems();
                    AddRange(all);
                }));
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _source.CollectionChangedBulk -= Source_CollectionChanged;
            }
        }
    }
}
