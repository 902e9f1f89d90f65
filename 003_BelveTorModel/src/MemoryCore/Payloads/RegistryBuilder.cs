namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// The payloads an inspection file (.idb) is known by.
    /// </summary>
    public static class RegistryBuilder
    {
        public class PayloadRegistration
        {
            public PayloadRegistration(PayloadType payloadType)
            {
                PayloadType = payloadType;
            }

            public PayloadType PayloadType { get; private set; }
        }

        /// <summary>The overall type of an inspection file.</summary>
        public static readonly PayloadRegistration Inspection = new PayloadRegistration(PayloadType.PCC);

        public static readonly PayloadRegistration FirmwareChecksum = new PayloadRegistration(PayloadType.CRC);

        public static readonly PayloadRegistration SensorInfo = new PayloadRegistration(PayloadType.SensorInfo);
    }
}
