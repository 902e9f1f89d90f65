/*
 * Holds the number and four settings values of one discrete I/O pin; the constructor sets each
 * property, and every setter is private.
 */
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    /// <summary>
    /// The values of one discrete I/O pin, gathered from the device settings.
    /// </summary>
    public class DIO_Info
    {
        public DIO_Info(int ioNumber, DIO_DefinitionValue definition, Integer16Value pin, EnumerationValue status, EnumerationValue cableColor)
        {
            IONumber = ioNumber;
            Definition = definition;
            Pin = pin;
            Status = status;
            CableColor = cableColor;
        }

        /// <summary>
        /// Passed in separately from the values; nothing here checks it against Pin.
        /// </summary>
        public int IONumber { get; private set; }

        public DIO_DefinitionValue Definition { get; private set; }

        public Integer16Value Pin { get; private set; }

        public EnumerationValue Status { get; private set; }

        public EnumerationValue CableColor { get; private set; }
    }
}
