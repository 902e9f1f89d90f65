using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// The copies any bulk collection can make of itself; each follows the collection's changes.
    /// </summary>
    public static class BulkObservableCollectionExtensions
    {
        public static TransformedBulkObservableCollection<TSource, T> CreateTransform<TSource, T>(this IBulkObservableCollection<TSource> source, Func<TSource, T> transform)
        {
            return new TransformedBulkObservableCollection<TSource, T>(source, transform);
        }

        /// <summary>
        /// The same items, in a copy that changes only with the source.
        /// </summary>
        public static IBulkObservableCollection<T> CreateReadOnly<T>(this IBulkObservableCollection<T> source)
        {
            return source.CreateTransform(item => item);
        }

        /// <summary>
        /// The items that pass the filter, tested again whenever an item raises PropertyChanged.
        /// </summary>
        public static FilteredBulkObservableCollection<T> CreateFilteredCopyOnPropertyChanged<T>(this IBulkObservableCollection<T> source, Predicate<T> filter)
            where T : INotifyPropertyChanged
        {
            var copy = new FilteredBulkObservableCollection<T>((BulkObservableCollection<T>)source, filter);
            PropertyChangedEventHandler itemChanged = (s, e) =>
            {
                T item = (T)s;
                if (filter(item) != copy.Contains(item))
                {
                    copy.ReapplyFilter();
                }
            };
            foreach (T item in source)
            {
                item.PropertyChanged += itemChanged;
            }
            source.CollectionChangedBulk += (s, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (T item in e.OldItems)
                    {
                        item.PropertyChanged -= itemChanged;
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (T item in e.NewItems)
                    {
                        item.PropertyChanged += itemChanged;
                    }
                }
            };
            return copy;
        }
    }
}
