/*
 * Wraps one favorite sensor group for data binding and forwards its Name, Sensors and HasSensors
 * to the model group. The constructor subscribes to the group's property and collection change
 * events and re-raises them as view-model notifications; OnDispose removes those subscriptions.
 * Commands remove a sensor from this group, delete the whole group after a confirmation dialog, or
 * move a sensor into this group. The group collection passed in is shared with the other groups
 * and is what delete and move act on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.ViewModel;

namespace BelveTor.SensorNeighborhood.ViewModel
{
    public class SensorFavoriteGroupViewModel : ViewModelBase
    {
        #region Private Fields

        private SensorFavoriteGroup _Group;

        /// <summary>
        /// Collection of all groups, this one included; deleting the group removes it from here and
        /// moving a sensor scans every group in it.
        /// </summary>
        private ICollection<SensorFavoriteGroup> _GroupCollection;

        #endregion //Private Fields

        #region Public Properties

        public String Name
        {
            get { return _Group.Name; }
            set { _Group.Name = value; }
        }

        public ObservableCollection<SensorDescriptor> Sensors
        {
            // Returns the model's own collection, so adding here changes the group and raises its
            // CollectionChanged.
            get { return _Group.Sensors; }
        }

        public bool HasSensors
        {
            get { return _Group.Sensors.Count > 0; }
        }

        #endregion //Public Properties

        #region Constructors

        public SensorFavoriteGroupViewModel(SensorFavoriteGroup group, ICollection<SensorFavoriteGroup> groupCollection)
        {
            _Group = group;
            _GroupCollection = groupCollection;

            // These handlers keep the view model reachable from the model until OnDispose detaches
            // them.
            _Group.PropertyChanged += Group_PropertyChanged;
            _Group.Sensors.CollectionChanged += GroupSensors_CollectionChanged;

            DeleteFavoriteSensorCommand = new DelegateCommand(DeleteFavoriteSensor);
            DeleteFavoriteGroupCommand = new DelegateCommand(DeleteFavoriteGroup, DeleteFavoriteGroupCanExecute);
            AddSensorCommand = new DelegateCommand(AddSensor, AddSensorCanExecute);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _Group.PropertyChanged -= Group_PropertyChanged;
            _Group.Sensors.CollectionChanged -= GroupSensors_CollectionChanged;
        }

        #endregion //Constructors

        #region Event Handlers

        private void GroupSensors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raised on any add, remove or reset, so bindings re-read HasSensors; removing the
            // last sensor turns it from true to false.
            NotifyPropertyChanged(() => HasSensors);
        }

        private void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name is forwarded; changes to other model properties are ignored here.
            if (e.PropertyName == "Name")
            {
                NotifyPropertyChanged(() => Name);
            }
        }

        #endregion //Event Handlers

        #region Commands

        #region DeleteFavoriteSensor

        public DelegateCommand DeleteFavoriteSensorCommand { get; private set; }

        private void DeleteFavoriteSensor(Object arg)
        {
            SensorDescriptor sensor = arg as SensorDescriptor;
            // Null or non-descriptor arguments are ignored without error.
            if (sensor == null)
              return;

            _Group.Sensors.Remove(sensor);
        }
        #endregion //DeleteFavoriteSensor

        #region DeleteFavoriteGroup

        public DelegateCommand DeleteFavoriteGroupCommand { get; private set; }

        private void DeleteFavoriteGroup()
        {
            var title = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.ALERT_SENSORNEIGHBORHOOD_DELETE_SENSOR_CONFIRM);
            // The localized text is used as a format string with the group name as its argument.
            var bodyString = String.Format(title, _Group.Name);

            var yesNoAlert = new AlertWindowViewModel(false)
            {
                HeaderText = TextKey.CAPTION_SENSORNEIGHBORHOOD_DELETE_SENSOR_HEADER,
                Body =
                {
                    bodyString
                }
            };

            // The default buttons are replaced: OK returns true and Cancel returns null, so a null
            // result means the group is kept.
            yesNoAlert.Buttons.Clear();
            yesNoAlert.Buttons.Add(TextKey.OK, true);
            yesNoAlert.Buttons.Add(TextKey.CANCEL, null);

            var result = AlertWindowViewModel.Show(yesNoAlert);
            if (result == null)
                return;

            _GroupCollection.Remove(_Group);
        }

        private bool DeleteFavoriteGroupCanExecute()
        {
            // Keeps at least one group: with a single group in the collection the delete command
            // is disabled.
            return (_GroupCollection.Count > 1);
        }

        #endregion //DeleteFavoriteGroup

        #region AddSensor

        public DelegateCommand AddSensorCommand { get; private set; }

        private void AddSensor(Object parameter)
        {
            SensorDescriptor sensor = parameter as SensorDescriptor;
            if (sensor == null)
                return;

            // Removing the sensor from every group first keeps it in only one group; a sensor in
            // group A added to group B ends up in B alone.
            foreach (SensorFavoriteGroup group in _GroupCollection)
            {
                group.Sensors.Remove(sensor);
            }

            Sensors.Add(sensor);
        }

        private bool AddSensorCanExecute(Object parameter)
        {
            SensorDescriptor sensor = parameter as SensorDescriptor;
            if (sensor == null)
                return false;

            // Disabled when the sensor is already in this group, so it can't be added twice.
            return (!_Group.Sensors.Contains(sensor));
        }

        #endregion //AddSensor

        #endregion //Commands
    }
}
