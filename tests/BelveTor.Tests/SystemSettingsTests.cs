/*
 * Covers system settings models. A UserProfile is parsed from a ByteArrayValue and saved back to
 * it. UserProfilesViewModel.ProfileName checks names for duplicates and a trailing space.
 * TransformSettings in scaled-units mode is written to a stream and read back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;
using BelveTor.SystemSettings.ViewModel;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The system settings: user profiles, and units and precision.
    /// </summary>
    public class SystemSettingsTests
    {
        /// <summary>
        /// Records the type of each request enqueued for a value and does nothing else, so a test
        /// can see what saving asked for without anything being sent.
        /// </summary>
        private class RecordingRequestHandler : IDataValueRequestHandler
        {
            public readonly List<DataValueRequestType> Requests = new List<DataValueRequestType>();

            public void EnqueueRequest(DataValue value, DataValueRequestType requestType)
            {
                Requests.Add(requestType);
            }
        }

        [Fact]
        public void UserProfile_EditedFeatureMakesItDirty_AndSavingSendsTheEditedBlock()
        {
            var handler = new RecordingRequestHandler();
            var value = new ByteArrayValue("Sensor.System.UserProfile") { RequestHandler = handler };
            string block = "Class=Full\nClass=High\nClass=Medium\nClass=Low\nClass=Monitor\nUser=Admin|pw|1\nFeature=Display|FullScreenModeOnly|1|0|0|0|1\n";
            // The block travels as hex of its UTF-8 text. The feature line's last five fields are
            // the states of Full, High, Medium, Low and Monitor, so Monitor reads as enabled.
            value.SetValueFromServer(ValueText.ToHex(Encoding.UTF8.GetBytes(block)));
            var profile = new UserProfile(value);

            Assert.Equal(new[] { "Full", "High", "Medium", "Low", "Monitor" }, profile.UserClassNames);
            Assert.True(profile.Users.Single().IsFullUser);
            Assert.Equal(USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED, profile.Profiles.Single().MonitorState);
            Assert.False(profile.IsUserDataDirty);

            profile.Profiles[0].HighState = USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED;
            Assert.True(profile.IsUserDataDirty);
            profile.SaveUserProfile();

            Assert.False(profile.IsUserDataDirty);
            Assert.Equal(DataValueRequestType.Push, Assert.Single(handler.Requests));
            // The pushed block matches the one read except for High's field, which is now 1.
            Assert.Equal(block.Replace("FullScreenModeOnly|1|0|", "FullScreenModeOnly|1|1|"), Encoding.UTF8.GetString(value.PendingValue.ToArray()));
        }

        [Fact]
        public void ProfileName_IsCheckedForDuplicatesAndATrailingSpace()
        {
            var names = new ObservableCollection<string> { "Full", "High" };
            var name = new UserProfilesViewModel.ProfileName(names, 1);

            name.ProfileNameText = "Full";
            Assert.Equal(TextKey.PROFILE_NAME_DUPLICATE, name.ProfileNameValidationMessage);
            // A trailing space is reported even though the name is otherwise new; without the
            // space the message clears to null.
            name.ProfileNameText = "Expert ";
            Assert.Equal(TextKey.PROFILE_NAME_SPACE, name.ProfileNameValidationMessage);
            name.ProfileNameText = "Expert";
            Assert.Null(name.ProfileNameValidationMessage);
        }

        [Fact]
        public void ScaledUnits_GiveTheMultiplier_AndTravelInTheCalibrationBlock()
        {
            var settings = new TransformSettings();
            // 200 pixels for 50 millimetres gives a multiplier of 50 / 200 = 0.25.
            settings.SetScaledUnitsMode(200, 50, UnitsType.MILLIMETERS);
            var stream = new MemoryStream();
            // ToStream and FromStream are both given the size RequiredStreamSizeBytes reports, and
            // the stream is rewound before reading.
            settings.ToStream(new BinaryWriter(stream), settings.RequiredStreamSizeBytes);
            stream.Position = 0;
            var copy = new TransformSettings();
            copy.FromStream(new BinaryReader(stream), settings.RequiredStreamSizeBytes);

            Assert.Equal(TransformModeType.ScaledUnits, copy.TransformMode);
            Assert.Equal(UnitsType.MILLIMETERS, copy.UnitsSpatial);
            Assert.Equal(0.25f, copy.ScaledModeMultiplier);
            Assert.Equal(200f, copy.ScaledModeValuePixels);
            Assert.Equal(50f, copy.ScaledModeValueUser);
        }
    }
}
