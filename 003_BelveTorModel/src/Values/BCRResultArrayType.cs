using System.Text;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The symbols a barcode tool read in one inspection, one slot per symbol it can find.
    /// </summary>
    public class BCRResultArrayType
    {
        public const int MaxArraySize = 10;

        /// <summary>One symbol read: its barcode type, scan grade (-1 for none) and data bytes.</summary>
        public class BCRResult
        {
            public int Type;
            public float ScanGrade;
            public byte[] Data = new byte[0];

            public int Length
            {
                get { return Data.Length; }
            }

            public override string ToString()
            {
                return Encoding.UTF8.GetString(Data);
            }
        }

        public BCRResult[] Items = new BCRResult[0];
    }
}
