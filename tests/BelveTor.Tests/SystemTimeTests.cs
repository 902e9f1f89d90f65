/*
 * Checks the text of SystemTimeViewModel: up time shows as days padded to three digits and then
 * hh:mm:ss, and setting it notifies both UpTime and UpTimeString. When the constructor flag is
 * true, zero values give empty strings.
 */
using System;
using System.Collections.Generic;
using BelveTor.SystemDebugLog;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The system time shown in the system debug log: the sensor's up time and hour count.
    /// </summary>
    public class SystemTimeTests
    {
        [Fact]
        public void UpTime_ShowsPaddedDaysAndTime_AndNotifiesItsText()
        {
            var systemTime = new SystemTimeViewModel(false);
            var changed = new List<string>();
            systemTime.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // 1 day, 2:03:04 gives the days padded to 001.
            systemTime.UpTime = new TimeSpan(1, 2, 3, 4);

            Assert.Equal("001 02:03:04", systemTime.UpTimeString);
            Assert.Equal(new[] { "UpTime", "UpTimeString" }, changed);
        }

        [Fact]
        public void ZeroValues_ShowAsBlank()
        {
            var systemTime = new SystemTimeViewModel(true);

            Assert.Equal(string.Empty, systemTime.UpTimeString);
            Assert.Equal(string.Empty, systemTime.HourCountString);
        }
    }
}
