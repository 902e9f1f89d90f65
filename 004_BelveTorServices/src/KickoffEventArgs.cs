/*
 * Carries the KickoffReasonType, set once by the constructor, telling why the sensor ended the
 * connection.
 */
using System;

namespace BelveTor.Services
{
    public class KickoffEventArgs : EventArgs
    {
        public KickoffEventArgs(KickoffReasonType kickoffReason)
        {
            KickoffReason = kickoffReason;
        }

        public KickoffReasonType KickoffReason { get; private set; }
    }
}
