using System;

namespace BelveTor.Model
{
    /// <summary>
    /// Immutable: the event type is set once in the constructor and only read afterwards.
    /// </summary>
    public class PortStateEventArgs : EventArgs
    {
        // Private Data Members

        public PortStateEventArgs(PortEventType eventType)
        {
            _EventType = eventType;
        }

        private readonly PortEventType _EventType;

        // Public Properties
        public PortEventType EventType
        {
            get { return _EventType; }
        }

    } // END class
} // END namespace
