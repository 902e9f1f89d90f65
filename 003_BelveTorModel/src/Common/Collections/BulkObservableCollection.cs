using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// An observable collection that can take a range of items with one change notification, and
    /// make filtered and dispatched copies of itself that follow its changes.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>, IBulkObservableCollection<T>
    {
        private bool _suppressNotification;

        public BulkObservableCollection()
        {
        }

        public BulkObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Adds the items and raises a single Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            int start = Count;
            _suppressNotification = true;
            try
            {
                foreach (T item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                _suppressNotification = false;
            }
            RaiseBulk(NotifyCollectionChangedAction.Add, this.Skip(start).ToList(), start);
        }

        /// <summary>
        /// Removes the items and raises a single Reset (CollectionChangedBulk: one Remove of them
        /// all).
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            var removed = new List<T>();
            _suppressNotification = true;
            try
            {
                foreach (T item in items)
                {
                    if (Remove(item))
                    {
                        removed.Add(item);
                    }
                }
            }
            finally
            {
                _suppressNotification = false;
            }
            RaiseBulk(NotifyCollectionChangedAction.Remove, removed, -1);
        }

        /// <summary>
        /// Raised once per change, as CollectionChanged, except that a range added or removed at
        /// once comes as one Add or Remove holding all its items.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChangedBulk;

        private void RaiseBulk(NotifyCollectionChangedAction action, List<T> items, int index)
        {
            if (items.Count == 0)
            {
                return;
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            var handler = CollectionChangedBulk;
            if (handler != null)
            {
                handler(this, new NotifyCollectionChangedEventArgs(action, items, index));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
                var handler = CollectionChangedBulk;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// A copy holding the items that pass the filter; each item is tested once, when it
        /// arrives (ReapplyFilter tests them all again).
        /// </summary>
        public FilteredBulkObservableCollection<T> CreateFilteredCopyEvalOnce(Predicate<T> filter)
        {
            return new FilteredBulkObservableCollection<T>(this, filter);
        }

        /// <summary>
        /// A copy that takes this collection's changes on the dispatcher of the calling thread;
        /// changes to this collection are made under the given lock.
        /// </summary>
        public DispatchedBulkObservableCollection<T> CreateDispatchedCopy(object syncRoot)
        {
            return new DispatchedBulkObservableCollection<T>(this, syncRoot);
        }
    }
}
