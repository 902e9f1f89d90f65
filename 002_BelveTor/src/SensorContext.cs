using System;
using BelveTor.Services;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor
{
    public class SensorContext
    {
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

        public bool IsLocked { get { return SensorController == null; } }
        public bool IsWritable { get { return SensorController != null; } }
    }
}
