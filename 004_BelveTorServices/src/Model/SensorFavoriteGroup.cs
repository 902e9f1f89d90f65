/*
 * Holds a renamable group of sensor descriptors for data binding. Setting Name raises
 * PropertyChanged for "Name" on every set, even when the value is unchanged. The constructor
 * creates the Sensors collection empty, and that collection reports its own additions and
 * removals.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BelveTor.Model
{
    /// <summary>
    /// A named group of favorite sensors.
    /// </summary>
    public class SensorFavoriteGroup : INotifyPropertyChanged
    {
        private string _Name;

        public SensorFavoriteGroup(string name)
        {
            _Name = name;
            Sensors = new ObservableCollection<SensorDescriptor>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public ObservableCollection<SensorDescriptor> Sensors { get; private set; }
    }
}
