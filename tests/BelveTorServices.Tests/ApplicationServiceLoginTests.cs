/*
 * Checks ApplicationService's login against a SessionCommandHandler served by a CommandPortServer.
 * StartService raises LoginRequired when the sensor has users and LoginSuccess when it has none,
 * and AttemptLogin returns a result code and a token. ApplicationService.Instance and
 * ServicePortAssignments.MaintenanceChannel are shared static state, so the assembly attribute
 * turns off parallel tests. Each test points the maintenance channel at its own new server before
 * starting, and Dispose stops both the service and the server.
 */
using System;
using System.Net;
using System.Threading;
using BelveTor.Communications.Networking;
using BelveTor.Networking;
using BelveTor.Services;
using SensorStandIn;
using Xunit;

// The tests share ApplicationService's single instance and ServicePortAssignments' port numbers.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelveTorServices.Tests
{
    /// <summary>
    /// The login before a session: ApplicationService reaches the stand-in on its maintenance
    /// port, learns whether a login is needed, and logs a user in.
    /// </summary>
    public class ApplicationServiceLoginTests : IDisposable
    {
        private readonly SessionCommandHandler _Sensor = new SessionCommandHandler(new SensorState());
        private readonly CommandPortServer _Maintenance;
        private readonly ApplicationService _Service = ApplicationService.Instance;
        private readonly BaseSensorDescriptor _Descriptor = new BaseSensorDescriptor
        {
            IPAddress = new IPv4Address(BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0)),
        };

        public ApplicationServiceLoginTests()
        {
            _Maintenance = new CommandPortServer(0, _Sensor);
            _Maintenance.Start();
            // The service connects to the port set here, so it has to be set before Start.
            ServicePortAssignments.MaintenanceChannel = _Maintenance.Port;
        }

        public void Dispose()
        {
            _Service.StopMaintenanceService();
            _Maintenance.Stop();
        }

        /// <summary>
        /// Starts on the stand-in and returns the event that followed: LoginRequired or LoginSuccess.
        /// </summary>
        private string Start()
        {
            string raised = null;
            EventHandler<BaseSensorDescriptor> required = (s, d) => raised = "LoginRequired";
            EventHandler<BaseSensorDescriptor> success = (s, d) => raised = "LoginSuccess";
            _Service.LoginRequired += required;
            _Service.LoginSuccess += success;
            try
            {
                _Service.StartService(_Descriptor);
                // The event can arrive on another thread, so the test polls up to 15 seconds. Both
                // handlers are removed in finally, so a later test's Start is not affected.
                Assert.True(SpinWait.SpinUntil(() => raised != null, 15000), "No login event");
                return raised;
            }
            finally
            {
                _Service.LoginRequired -= required;
                _Service.LoginSuccess -= success;
            }
        }

        [Fact]
        public void ASensorWithUsers_AsksForALoginAndTakesOnlyTheRightPassword()
        {
            // Adding a user makes the sensor ask for a login.
            _Sensor.Users["admin"] = "secret";
            uint token;

            Assert.Equal("LoginRequired", Start());

            // A wrong password and an unknown user give different UartResult codes. The right pair
            // gives ACCESS_ALLOWED and a nonzero token.
            Assert.Equal((uint)UartResult.CMD_LOGIN_INVALID_PASSWORD, _Service.AttemptLogin("admin", "guess", 3, out token));
            Assert.Equal((uint)UartResult.CMD_LOGIN_GUESTID_NOT_FOUND, _Service.AttemptLogin("guest", "secret", 3, out token));
            Assert.Equal((uint)LoginResponses.ACCESS_ALLOWED, _Service.AttemptLogin("admin", "secret", 3, out token));
            Assert.NotEqual(0u, token);
        }

        [Fact]
        public void ASensorWithoutUsers_LetsTheClientInWithoutALogin()
        {
            Assert.Equal("LoginSuccess", Start());
        }
    }
}
