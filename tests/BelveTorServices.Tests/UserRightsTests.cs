/*
 * Drives UserProfileEnabledOn through a StandInSession, whose Dispose stops the session and then
 * its servers. With no profile on the sensor every right holds. A second test uses a profile that
 * defines five classes, one user and two features. It reads the rights before and after the
 * descriptor's LoginName is set to that user.
 */
using System;
using System.Text;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.Tests.Shared;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// What the user of the connected sensor may do (UserProfileEnabledOn), as the sensor's user
    /// profile says.
    /// </summary>
    public class UserRightsTests : IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        [Fact]
        public void ASensorWithoutAUserProfile_GivesEveryRight()
        {
            _StandIn.StartSession();

            Assert.Null(_StandIn.Session.UserProfile);
            Assert.False(UserProfileEnabledOn.Current.FullScreenModeOnly);
            Assert.True(UserProfileEnabledOn.ModifyInspections && UserProfileEnabledOn.TransferInspectionsIn && UserProfileEnabledOn.TransferInspectionsOut
                        && UserProfileEnabledOn.LoadLogsFromDevice && UserProfileEnabledOn.DeleteLogsOnDevice);
        }

        [Fact]
        public void TheLoggedInUsersClass_DecidesEachRight()
        {
            // Registers the password with the command handler, matching the operator|pw entry in
            // the profile's User line.
            _StandIn.Sensor.Users["operator"] = "pw";
            // The profile text is stored hex-encoded through ValueText.ToHex and set before
            // StartSession is called.
            _StandIn.State.Set("Sensor.System.UserProfile", ValueText.ToHex(Encoding.UTF8.GetBytes("Class=Full\nClass=High\nClass=Medium\nClass=Low\nClass=Monitor\n"
                + "User=operator|pw|0|3\nFeature=Inspections|ModifyInspections|1|1|1|0|0\nFeature=Logs|LoadLogsFromDevice|1|1|1|1|0\n")));
            _StandIn.StartSession();
            Assert.True(UserProfileEnabledOn.Current.FullScreenModeOnly);
            Assert.False(UserProfileEnabledOn.LoadLogsFromDevice);

            // Only the login name changes here; the checks that follow show the rights track it
            // without restarting the session.
            _StandIn.Descriptor.LoginName = "operator";

            Assert.False(UserProfileEnabledOn.Current.FullScreenModeOnly);
            Assert.False(UserProfileEnabledOn.ModifyInspections);
            Assert.True(UserProfileEnabledOn.LoadLogsFromDevice);
        }
    }
}
