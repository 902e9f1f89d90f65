/*
 * Converts a barcode tool's symbols between the sensor's text and BCRResultArrayType. Format
 * writes one ';'-separated slot per item, and Parse rebuilds the items from those slots.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A barcode tool's symbols, separated by ';', each "type,scan grade,data in hex"; an empty
    /// slot stands for a symbol not read.
    /// </summary>
    public class BCRResultArrayValue : DataValue<BCRResultArrayType>
    {
        public BCRResultArrayValue(string textID) : base(textID)
        {
        }

        protected override string Format(BCRResultArrayType value)
        {
            // The "R" format gives the scan grade enough digits that Parse reads back the same
            // float.
            return value == null ? "" : string.Join(";", value.Items.Select(i => i == null ? "" :
                string.Format(CultureInfo.InvariantCulture, "{0},{1:R},{2}", i.Type, i.ScanGrade, ValueText.ToHex(i.Data))));
        }

        protected override BCRResultArrayType Parse(string text)
        {
            string[] slots = text.Split(';');
            // Slots past MaxArraySize are dropped: twelve slots give ten items.
            var result = new BCRResultArrayType { Items = new BCRResultArrayType.BCRResult[Math.Min(slots.Length, BCRResultArrayType.MaxArraySize)] };
            for (int i = 0; i < result.Items.Length; i++)
            {
                // An empty slot leaves its item null, as Format writes a null item: "3,90,41;"
                // gives the items [symbol, null].
                if (slots[i].Length == 0)
                    continue;
                string[] f = slots[i].Split(',');
                result.Items[i] = new BCRResultArrayType.BCRResult
                {
                    Type = int.Parse(f[0], CultureInfo.InvariantCulture),
                    ScanGrade = float.Parse(f[1], CultureInfo.InvariantCulture),
                    Data = ValueText.FromHex(f[2]),
                };
            }
            return result;
        }
    }
}
