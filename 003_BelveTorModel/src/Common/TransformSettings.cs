using System;
using System.ComponentModel;
using System.IO;

namespace BelveTor.Model.Common
{
    public enum TransformModeType
    {
        LINEARITY,
        PERSPECTIVE,
        Disabled,
        RWC,
        ScaledUnits,
        // The calibrations that map a tool's results through calibration points (an inspection
        // picks one of the sensor's stored calibrations).
        Threepoint,
        Linear,
        Linkpoint,
        TwoAxis,
        // The calibrations the calibration screen edits: the sensor maps pixels to real-world
        // units through the points of one of its stored calibrations.
        OnePointOffset,
        TwoPointLinear,
        FourPointLinear,
        NinePointLinear,
        None = Disabled,
        PixelMode = Disabled,
        ScaledMode = ScaledUnits,
        CalibratedMode = RWC,
        Scaled = ScaledUnits,
    }

    /// <summary>
    /// How the image points of a calibration being edited are found: Manual, the user places
    /// them.
    /// </summary>
    public enum ImagePointsModeType
    {
        Manual,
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
        Angle,
        Current,
        Graph,
        InverseLength,
        Length,
        Magnetic,
        Ratio,
        Time,
        pixels,
        mils,
        kilometers,
        Yards,
        Nanometer,
        None,
        Percent,
        inches = INCHES,
        microns = MICRONS,
        millimeters = MILLIMETERS,
        centimeters = CENTIMETERS,
        meters = METERS,
        feet = FEET,
        Millimeters = MILLIMETERS,
        Inches = INCHES,
        Feet = FEET,
        Meters = METERS,
        Centimeters = CENTIMETERS,
        Micrometers = MICRONS,
        Mile = MILES,
        Pixels = pixels,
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
        private float _ScaledModeValuePixels = 1;
        private float _ScaledModeValueUser = 1;
        private float _ScaledModeMultiplier = 1;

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
        /// Scaled units mode: ScaledModeValuePixels pixels measure ScaledModeValueUser units, so
        /// one pixel is ScaledModeMultiplier units.
        /// </summary>
        public float ScaledModeValuePixels
        {
            get { return _ScaledModeValuePixels; }
            set { _ScaledModeValuePixels = value; FirePropertyChanged("ScaledModeValuePixels"); }
        }

        public float ScaledModeValueUser
        {
            get { return _ScaledModeValueUser; }
            set { _ScaledModeValueUser = value; FirePropertyChanged("ScaledModeValueUser"); }
        }

        public float ScaledModeMultiplier
        {
            get { return _ScaledModeMultiplier; }
            set { _ScaledModeMultiplier = value; FirePropertyChanged("ScaledModeMultiplier"); }
        }

        /// <summary>
        /// The calibration slot the settings were taken from; 0 when none was set.
        /// </summary>
        public uint CalibrationID { get; set; }

        /// <summary>
        /// Set while the sensor holds a calibration whose feedback it has computed, so a
        /// calibration mode can be used; the sensor reports it apart from the settings' bytes.
        /// </summary>
        public bool Calibration_Feedback_Computed { get; set; }

        public void CopyFrom(TransformSettings other)
        {
            TransformMode = other.TransformMode;
            UnitsSpatial = other.UnitsSpatial;
            PrecisionDecimalDigits = other.PrecisionDecimalDigits;
            ScaledModeValuePixels = other.ScaledModeValuePixels;
            ScaledModeValueUser = other.ScaledModeValueUser;
            ScaledModeMultiplier = other.ScaledModeMultiplier;
            CalibrationID = other.CalibrationID;
            Calibration_Feedback_Computed = other.Calibration_Feedback_Computed;
        }

        /// <summary>
        /// The real-world position of a pixel position. Only the scaled units mode carries its
        /// transform in these settings (a multiplier); in the other modes the position stays.
        /// </summary>
        public XYPoint ForwardTransformRWCPosition(XYPoint pixelPosition)
        {
            if (TransformMode != TransformModeType.ScaledUnits)
            {
                return new XYPoint(pixelPosition.X, pixelPosition.Y);
            }
            return new XYPoint(pixelPosition.X * ScaledModeMultiplier, pixelPosition.Y * ScaledModeMultiplier);
        }

        public void SetDisabled()
        {
            TransformMode = TransformModeType.Disabled;
        }

        /// <summary>
        /// A calibration mode: the transform comes from one of the sensor's stored calibrations.
        /// </summary>
        public void ResetToCalilbrationMode(TransformModeType mode)
        {
            TransformMode = mode;
        }

        /// <summary>
        /// Pixels and user value are both non-zero: the multiplier is user units per pixel.
        /// </summary>
        public void SetScaledUnitsMode(float valuePixels, float valueUser, UnitsType units)
        {
            TransformMode = TransformModeType.ScaledUnits;
            UnitsSpatial = units;
            ScaledModeValuePixels = valuePixels;
            ScaledModeValueUser = valueUser;
            ScaledModeMultiplier = valueUser / valuePixels;
        }

        /// <summary>
        /// Mode, units and decimal digits, each as a 16-bit number, then the scaled mode's pixels,
        /// user value and multiplier, each as a 32-bit float.
        /// </summary>
        public int RequiredStreamSizeBytes
        {
            get { return 3 * sizeof(UInt16) + 3 * sizeof(float); }
        }

        public void ToStream(BinaryWriter writer, int sizeBytes)
        {
            CheckSize(sizeBytes);
            writer.Write((UInt16)_TransformMode);
            writer.Write((UInt16)_UnitsSpatial);
            writer.Write(_PrecisionDecimalDigits);
            writer.Write(_ScaledModeValuePixels);
            writer.Write(_ScaledModeValueUser);
            writer.Write(_ScaledModeMultiplier);
            writer.Flush();
        }

        public void FromStream(BinaryReader reader, int sizeBytes)
        {
            CheckSize(sizeBytes);
            TransformMode = (TransformModeType)reader.ReadUInt16();
            UnitsSpatial = (UnitsType)reader.ReadUInt16();
            PrecisionDecimalDigits = reader.ReadUInt16();
            ScaledModeValuePixels = reader.ReadSingle();
            ScaledModeValueUser = reader.ReadSingle();
            ScaledModeMultiplier = reader.ReadSingle();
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
