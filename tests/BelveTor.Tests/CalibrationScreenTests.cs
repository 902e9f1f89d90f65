using System.IO;
using System.Linq;
using BelveTor.Model.Common;
using BelveTor.Tests.Shared;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// What the units and calibration screen (CalibrationViewModel, which names WPF types and so
    /// can't be loaded by Mono) takes from the session, against the sensor stand-in.
    /// </summary>
    [Collection("Sensor session")]
    public class CalibrationScreenTests : System.IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public CalibrationScreenTests()
        {
            _StandIn.StartSession();
        }

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        [Fact]
        public void ScreenOffersTheSensorsModeAndScaledUnits_AndAppliedScaledUnitsReachTheSensor()
        {
            // The modes CalibrationViewModel lists (it shows those of its ModeList: none, scaled and
            // the point calibrations); the sensor's own mode must be one, or the screen has none.
            var offered = _StandIn.Session.AvailableCalibrationModes;
            Assert.Contains(_StandIn.Session.CalibrationSettings.TransformMode, offered);
            Assert.Contains(TransformModeType.Scaled, offered);

            var settings = new TransformSettings();
            settings.CopyFrom(_StandIn.Session.CalibrationSettings);
            settings.SetScaledUnitsMode(200, 50, UnitsType.INCHES);
            _StandIn.Session.CalibrationSettings = settings;

            var onSensor = new TransformSettings();
            StandInSession.WaitFor(() =>
            {
                string block;
                if (!_StandIn.State.TryGet("Sensor.System.Calibration", out block) || block.Length != 2 * onSensor.RequiredStreamSizeBytes)
                    return false;
                byte[] bytes = Enumerable.Range(0, block.Length / 2).Select(i => System.Convert.ToByte(block.Substring(2 * i, 2), 16)).ToArray();
                onSensor.FromStream(new BinaryReader(new MemoryStream(bytes)), bytes.Length);
                return onSensor.TransformMode == TransformModeType.ScaledUnits;
            }, "the scaled units on the stand-in");
            Assert.Equal(UnitsType.INCHES, onSensor.UnitsSpatial);
            Assert.Equal(0.25f, onSensor.ScaledModeMultiplier);
        }
    }
}
