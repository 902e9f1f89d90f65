/*
 * Keeps a list of transformed items in step with a source bulk collection by listening to its
 * CollectionChangedBulk event. A private list mirrors the source items at the same indices, so
 * each change can be mapped to a position here. Appends and inserts are applied in place, removals
 * are located by index, and any other change rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// One item made by the transform for each item of a source collection, in the source's order,
    /// following the source's changes.
    /// </summary>
    public class TransformedBulkObservableCollection<TSource, T> : BulkObservableCollection<T>, IDisposable
    {
        private readonly IBulkObservableCollection<TSource> _source;
        private readonly Func<TSource, T> _transform;
        /// <summary>
        /// Mirrors the source at matching indices; removals look items up here because a
        /// transformed value cannot be mapped back to its source item.
        /// </summary>
        private readonly List<TSource> _sourceItems = new List<TSource>();

        public TransformedBulkObservableCollection(IBulkObservableCollection<TSource> source, Func<TSource, T> transform)
        {
            _source = source;
            _transform = transform;
            // Rebuild runs before subscribing, so the copy starts with every current source item
            // already transformed.
            Rebuild();
            _source.CollectionChangedBulk += Source_CollectionChangedBulk;
        }

        private void Rebuild()
        {
            ClearItems();
            _sourceItems.Clear();
            _sourceItems.AddRange(_source);
            AddRange(_sourceItems.Select(_transform).ToList());
        }

        private void Source_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An index of -1, or one equal to the mirrored count, means the items go at the end,
            // so they are appended with one bulk notification.
            if (e.Action == NotifyCollectionChangedAction.Add && (e.NewStartingIndex < 0 || e.NewStartingIndex == _sourceItems.Count))
            {
                var added = e.NewItems.Cast<TSource>().ToList();
                _sourceItems.AddRange(added);
                AddRange(added.Select(_transform).ToList());
            }
            else if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex < _sourceItems.Count)
            {
                // Each item goes in at a rising index so a block keeps its order: two items
                // inserted at index 2 land at 2 and 3.
                int index = e.NewStartingIndex;
                foreach (TSource item in e.NewItems)
                {
                    _sourceItems.Insert(index, item);
                    Insert(index++, _transform(item));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var removed = new List<T>();
                foreach (TSource item in e.OldItems)
                {
                    // IndexOf finds the first equal item, so with duplicates the first match is
                    // removed; items not in the mirror are skipped.
                    int index = _sourceItems.IndexOf(item);
                    if (index >= 0)
                    {
                        _sourceItems.RemoveAt(index);
                        removed.Add(this[index]);
                        RemoveAt(index);
                    }
                }
            }
            else
            {
                // Reset, Replace, Move and adds past the mirrored end all rebuild from the source.
                Rebuild();
            }
        }

        /// <summary>
        /// Until this runs, the source's event holds a reference to this copy.
        /// </summary>
        public void Dispose()
        {
            _source.CollectionChangedBulk -= Source_CollectionChangedBulk;
        }
    }
}
