using System;
using System.Collections.Specialized;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// The items of a source collection that pass a filter, in the source's order. Items are
    /// tested when they arrive; ReapplyFilter tests them all again.
    /// </summary>
    public class FilteredBulkObservableCollection<T> : BulkObservableCollection<T>, IDisposable
    {
        private readonly BulkObservableCollection<T> _source;
        private Predicate<T> _filter;

        public FilteredBulkObservableCollection(BulkObservableCollection<T> source, Predicate<T> filter)
        {
            _source = source;
            _filter = filter;
            AddRange(_source.Where(item => _filter(item)));
            _source.CollectionChanged += Source_CollectionChanged;
        }

        public Predicate<T> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                ReapplyFilter();
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items added at the source's end keep their order when appended here; any other change
            // rebuilds the copy.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex + e.NewItems.Count == _source.Count)
            {
                foreach (T item in e.NewItems)
                {
                    if (_filter(item))
                    {
                        Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (T item in e.OldItems)
                {
                    Remove(item);
                }
            }
            else
            {
                ReapplyFilter();
            }
        }

        public void ReapplyFilter()
        {
            ClearItems();
            AddRange(_source.Where(item => _filter(item)));
        }

        public void Dispose()
        {
            _source.CollectionChanged -= Source_CollectionChanged;
        }
    }
}
