using System;

namespace BelveTor.ControlLibrary.UserControls
{
    public class ROIElementEventArgs : EventArgs
    {
        public ROIElementEventArgs(ROIElementEventType eventType)
        {
            EventType = eventType;
        }

        public ROIElementEventType EventType { get; private set; }
    }
}
