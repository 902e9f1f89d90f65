using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// An observable list whose changes may come in bulk (a range added at once).
    /// </summary>
    public interface IBulkObservableCollection<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        new int Count { get; }
        new T this[int index] { get; set; }

        event NotifyCollectionChangedEventHandler CollectionChangedBulk;
    }
}
