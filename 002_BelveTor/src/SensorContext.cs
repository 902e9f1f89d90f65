using System;
using System.Linq;
using System.Threading;
using BelveTor.Events;
using BelveTor.Model.Inspections;
using BelveTor.Services;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor
{
    public class SensorContext
    {
        private SynchronizationContext _screensThread;
        private string _loadedCRC;

        /// <summary>
        /// Required, and checked in the constructor. It also decides whether the sensor can be
        /// controlled.
        /// </summary>
        public IInspectionNotifier InspectionNotifier { get; private set; }

        public IEventAggregator EventAggregator { get; private set; }

        public SensorContext(IInspectionNotifier inspectionNotifier)
        {
            if (inspectionNotifier == null)
                throw new ArgumentNullException("inspectionNotifier");

            InspectionNotifier = inspectionNotifier;
            // Each context gets its own aggregator, so events published here reach only
            // subscribers of this context.
            EventAggregator = new EventAggregator();
        }

        public ISensorController SensorController
        {
            // Control is available only when the notifier also implements ISensorController.
            // Otherwise the context is read-only, so IsLocked and IsWritable are always opposites.
            get { return InspectionNotifier as ISensorController; }
        }

        /// <summary>
        /// The session behind the context, when the notifier is one; null otherwise.
        /// </summary>
        public SessionService SensorSessionService
        {
            get { return InspectionNotifier as SessionService; }
        }

        /// <summary>
        /// Tells the context's screens that the sensor's inspection is loaded (InspectionLoadedEvent),
        /// now and, for a sensor that can be controlled, each time the sensor loads another
        /// inspection or changes the one it has (its CRC changes); called on the screens' thread
        /// once they are built, and later loads are published on that thread too.
        /// </summary>
        public void PublishInspectionLoads()
        {
            _screensThread = SynchronizationContext.Current;
            _loadedCRC = InspectionNotifier.Sensor.Inspection.CRC.ToString(System.Globalization.CultureInfo.InvariantCulture);
            PublishInspectionLoaded(null);
            if (SensorController != null)
                SensorController.NewInspectionDefinitionReceived += SensorController_NewInspectionDefinitionReceived;
        }

        private void SensorController_NewInspectionDefinitionReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            string crc = e.ChangeSet.ChangedValues.FirstOrDefault(v => v.Key == Inspection.INSPECTION_CRC).Value;
            if (crc == null || crc == _loadedCRC)
                return;
            _loadedCRC = crc;
            if (_screensThread == null)
                PublishInspectionLoaded(null);
            else
                _screensThread.Post(PublishInspectionLoaded, null);
        }

        private void PublishInspectionLoaded(object state)
        {
            EventAggregator.GetEvent<InspectionLoadedEvent>().Publish(InspectionNotifier);
        }

        /// <summary>Stops following the sensor's inspection loads, for screens being closed.</summary>
        public void StopPublishingInspectionLoads()
        {
            if (SensorController != null)
                SensorController.NewInspectionDefinitionReceived -= SensorController_NewInspectionDefinitionReceived;
        }

        public bool IsLocked { get { return SensorController == null; } }
        public bool IsWritable { get { return SensorController != null; } }
    }
}
