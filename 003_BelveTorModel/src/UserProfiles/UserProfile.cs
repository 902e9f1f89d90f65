using System.Collections.Generic;
using BelveTor.Model.Values;

namespace BelveTor.Model.UserProfiles
{
    /// <summary>
    /// The sensor's user profile block (users and what each may do), kept in step with the
    /// sensor's user profile value.
    /// </summary>
    public class UserProfile
    {
        private ByteArrayValue _ProfileValue;

        public UserProfile(ByteArrayValue profileValue)
        {
            _ProfileValue = profileValue;
            Load();
        }

        /// <summary>
        /// The profile block as the sensor last reported it.
        /// </summary>
        public byte[] ProfileData { get; private set; }

        /// <summary>
        /// Set while a reset of the profile's features has been sent to the sensor.
        /// </summary>
        public bool IsResetRequested { get; set; }

        /// <summary>
        /// Takes the sensor's current block; the reset it answers is then done.
        /// </summary>
        public void Load()
        {
            List<byte> actual = _ProfileValue == null ? null : _ProfileValue.ActualValue;
            ProfileData = actual == null ? new byte[0] : actual.ToArray();
            IsResetRequested = false;
        }

        /// <summary>
        /// Drops the edits not yet sent: the pending block goes back to the sensor's.
        /// </summary>
        public void ClearValuePending()
        {
            if (_ProfileValue != null)
            {
                _ProfileValue.PendingValue = _ProfileValue.ActualValue;
                _ProfileValue.truePending = false;
            }
        }

        /// <summary>
        /// Lets go of the sensor's value when the session ends.
        /// </summary>
        public void Cleanup()
        {
            _ProfileValue = null;
        }
    }
}
