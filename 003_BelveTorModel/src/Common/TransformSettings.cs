using System;
using System.ComponentModel;
using System.IO;

namespace BelveTor.Model.Common
{
    public enum TransformModeType
    {
        LINEARITY,
        PERSPECTIVE,
    }

    public enum UnitsType
    {
        METERS,
        MILLIMETERS,
        CENTIMETERS,
        MICRONS,
        DECIMILS,
        MILES,
        INCHES,
        FEET,
    }

    /// <summary>
    /// The sensor's calibration settings: how pixel positions transform to real-world units and
    /// how many decimals are shown. They travel as a byte block of RequiredStreamSizeBytes bytes.
    /// </summary>
    public class TransformSettings : INotifyPropertyChanged
    {
        private TransformModeType _TransformMode = TransformModeType.LINEARITY;
        private UnitsType _UnitsSpatial = UnitsType.MILLIMETERS;
        private UInt16 _PrecisionDecimalDigits;

        public event PropertyChangedEventHandler PropertyChanged;

        public TransformModeType TransformMode
        {
            get { return _TransformMode; }
            set { _TransformMode = value; FirePropertyChanged("TransformMode"); }
        }

        public UnitsType UnitsSpatial
        {
            get { return _UnitsSpatial; }
            set { _UnitsSpatial = value; FirePropertyChanged("UnitsSpatial"); }
        }

        public UInt16 PrecisionDecimalDigits
        {
            get { return _PrecisionDecimalDigits; }
            set { _PrecisionDecimalDigits = value; FirePropertyChanged("PrecisionDecimalDigits"); }
        }

        /// <summary>
        /// Mode, units and decimal digits, each as a 16-bit number.
        /// </summary>
        public int RequiredStreamSizeBytes
        {
            get { return 3 * sizeof(UInt16); }
        }

        public void ToStream(BinaryWriter writer, int sizeBytes)
        {
            CheckSize(sizeBytes);
            writer.Write((UInt16)_TransformMode);
            writer.Write((UInt16)_UnitsSpatial);
            writer.Write(_PrecisionDecimalDigits);
            writer.Flush();
        }

        public void FromStream(BinaryReader reader, int sizeBytes)
        {
            CheckSize(sizeBytes);
            TransformMode = (TransformModeType)reader.ReadUInt16();
            UnitsSpatial = (UnitsType)reader.ReadUInt16();
            PrecisionDecimalDigits = reader.ReadUInt16();
        }

        private void CheckSize(int sizeBytes)
        {
            if (sizeBytes != RequiredStreamSizeBytes)
            {
                throw new ArgumentOutOfRangeException("sizeBytes", sizeBytes, "Calibration settings take " + RequiredStreamSizeBytes + " bytes");
            }
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
