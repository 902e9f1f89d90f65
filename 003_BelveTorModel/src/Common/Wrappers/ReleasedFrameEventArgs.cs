using System;

namespace BelveTor.Common.Wrappers
{
    /// <summary>
    /// Tells that the release of a captured frame has been sent to the sensor.
    /// </summary>
    public class ReleasedFrameEventArgs : EventArgs
    {
        public ReleasedFrameEventArgs(uint releasedFrameNumber)
        {
            ReleasedFrameNumber = releasedFrameNumber;
        }

        public uint ReleasedFrameNumber { get; private set; }
    }
}
