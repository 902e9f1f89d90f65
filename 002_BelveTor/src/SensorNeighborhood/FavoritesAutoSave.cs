/*
 * Keeps the favorites file in step with a live collection of favorite groups. The constructor
 * hooks every group already present and the collection itself. Added groups get hooked and removed
 * ones unhooked, and a change to a group's properties or its sensor list ends in Save. Save
 * rebuilds the whole list from the collection and rewrites the file before raising
 * FavoritesChanged, so listeners find the file already written.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using BelveTor.Common.Collections;
using BelveTor.Model;

namespace BelveTor.SensorNeighborhood
{
    /// <summary>
    /// Writes the favorites to their file whenever a group is added, removed or renamed, or a
    /// group's sensors change, then raises FavoritesChanged; until it is disposed.
    /// </summary>
    public class FavoritesAutoSave
    {
        private readonly BulkObservableCollection<SensorFavoriteGroup> _Groups;
        private readonly string _FileName;

        public FavoritesAutoSave(BulkObservableCollection<SensorFavoriteGroup> groups, string fileName)
        {
            _Groups = groups;
            _FileName = fileName;
            // Groups present before construction raise no Add, so they are hooked here or their
            // edits would never be saved.
            foreach (SensorFavoriteGroup group in _Groups)
            {
                Watch(group);
            }
            _Groups.CollectionChanged += Groups_CollectionChanged;
        }

        public event EventHandler FavoritesChanged;

        private void Watch(SensorFavoriteGroup group)
        {
            group.PropertyChanged += Group_Changed;
            group.Sensors.CollectionChanged += Group_Changed;
        }

        private void Groups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed groups are unhooked so that edits made to them after removal no longer
            // rewrite the file.
            if (e.OldItems != null)
            {
                foreach (SensorFavoriteGroup group in e.OldItems)
                {
                    group.PropertyChanged -= Group_Changed;
                    group.Sensors.CollectionChanged -= Group_Changed;
                }
            }
            if (e.NewItems != null)
            {
                foreach (SensorFavoriteGroup group in e.NewItems)
                {
                    Watch(group);
                }
            }
            // The save runs for every collection change, including ones that carry no old or new
            // items.
            Save();
        }

        private void Group_Changed(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>Stops watching the groups, so nothing more is written.</summary>
        public void Dispose()
        {
            _Groups.CollectionChanged -= Groups_CollectionChanged;
            foreach (SensorFavoriteGroup group in _Groups)
            {
                group.PropertyChanged -= Group_Changed;
                group.Sensors.CollectionChanged -= Group_Changed;
            }
        }

        private void Save()
        {
            // The whole list is written each time, not only the change; if writing throws,
            // FavoritesChanged is not raised.
            new SerializedFavoritesList(_Groups).Save(_FileName);
            var handler = FavoritesChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
