using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using BelveTor.Model.Common;
using BelveTor.Model.Values;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// The inspection loaded on the sensor, as its tools in execution order, and its own values
    /// (the sensor's "Sensor.Inspection." values that belong to no tool): name, lock, status of
    /// the last run, frame number, totals and the calibration its results are given in.
    /// </summary>
    public class Inspection : INotifyPropertyChanged
    {
        public const string INSPECTION_NAME = "Sensor.Inspection.Inputs.Name";
        public const string INSPECTION_LOCKED = "Sensor.Inspection.Inputs.Locked";
        public const string INSPECTION_STATUS = "Sensor.Inspection.Results.Status";
        public const string FRAME_NUMBER = "Sensor.Inspection.Results.FrameNumber";
        public const string AUTO_EXPOSING = "Sensor.Inspection.Results.AutoExposing";
        public const string RESULTS_CALIBRATION = "Sensor.Inspection.Results.Calibration";
        public const string INPUTS_CALIBRATION = "Sensor.Inspection.Inputs.Calibration";
        public const string HISTORY_TOTAL_PASSED = "Sensor.Inspection.History.Totals.Passed";
        public const string HISTORY_TOTAL_FAILED = "Sensor.Inspection.History.Totals.Failed";
        public const string HISTORY_TOTAL_MISSED_TRIGGERS = "Sensor.Inspection.History.Totals.MissedTriggers";
        public const string INSPECTION_CRC = "Sensor.Inspection.CRC";

        private readonly ObservableCollection<Tool> _Tools = new ObservableCollection<Tool>();
        private readonly List<DataValue> _Values = new List<DataValue>();

        public event PropertyChangedEventHandler PropertyChanged;

        public Inspection()
        {
            _Tools.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (Tool tool in e.NewItems)
                        tool.Inspection = this;
                }
            };
        }

        /// <summary>
        /// Takes the sensor's values: the inspection's own, and the sensor's that its results name
        /// (sensor name, IP address, firmware, global CRC, exported file name, input string).
        /// </summary>
        public void SetValues(IEnumerable<DataValue> sensorValues)
        {
            _Values.AddRange(sensorValues);
            BooleanValue autoExposing = GetDataValue(AUTO_EXPOSING) as BooleanValue;
            if (autoExposing != null)
            {
                autoExposing.PropertyChanged += (sender, e) => FirePropertyChanged("IsAutoExposing");
            }
        }

        public DataValue GetDataValue(string textID)
        {
            return _Values.FirstOrDefault(v => v.TextID == textID);
        }

        public string InspectionName
        {
            get
            {
                StringValue name = GetDataValue(INSPECTION_NAME) as StringValue;
                return name == null ? "" : name.ActualValue;
            }
        }

        public bool IsLocked
        {
            get
            {
                BooleanValue locked = GetDataValue(INSPECTION_LOCKED) as BooleanValue;
                return locked != null && locked.ActualValue;
            }
        }

        public bool IsAutoExposing
        {
            get
            {
                BooleanValue autoExposing = GetDataValue(AUTO_EXPOSING) as BooleanValue;
                return autoExposing != null && autoExposing.ActualValue;
            }
        }

        /// <summary>
        /// The outcome of the last run ("Idle", "Pass", "Fail").
        /// </summary>
        public EnumerationValue InspectionStatusValue
        {
            get { return GetDataValue(INSPECTION_STATUS) as EnumerationValue; }
        }

        public EnumerationValue StatusValue
        {
            get { return InspectionStatusValue; }
        }

        public Integer32Value FrameNumberValue
        {
            get { return GetDataValue(FRAME_NUMBER) as Integer32Value; }
        }

        /// <summary>The inspection's checksum; null on a sensor without it.</summary>
        public Uint32Value InspectionCRCValue
        {
            get { return GetDataValue(INSPECTION_CRC) as Uint32Value; }
        }

        /// <summary>The inspection's checksum; 0 when the sensor sent none.</summary>
        public uint CRC
        {
            get { return InspectionCRCValue == null ? 0 : InspectionCRCValue.ActualValue; }
        }

        /// <summary>The inspection's number on the sensor; 0 when the sensor sent none.</summary>
        public ushort InspectionNumber
        {
            get { return InspectionNumberValue == null ? (ushort)0 : (ushort)InspectionNumberValue.ActualValue; }
        }

        public StringValue IpAddressValue
        {
            get { return GetDataValue("Sensor.Communications.Ethernet.IPAddress") as StringValue; }
        }

        public StringValue FirmwareVersionValue
        {
            get { return GetDataValue("Sensor.Info.FirmwareVersion") as StringValue; }
        }

        public Integer32Value HourCountValue
        {
            get { return GetDataValue("Sensor.Info.HourCount") as Integer32Value; }
        }

        public Integer32Value BootNumberValue
        {
            get { return GetDataValue("Sensor.Info.BootCount") as Integer32Value; }
        }

        /// <summary>When the last inspected image was taken; null on a sensor without it.</summary>
        public TimeStampValue CaptureTimeValue
        {
            get { return GetDataValue("Sensor.Inspection.Results.CaptureTime") as TimeStampValue; }
        }

        /// <summary>
        /// Raised to pick out part of a tool's pixel annotation on the image.
        /// </summary>
        public event EventHandler<SinglePixelAnnotationEventArgs> SinglePixelAnnotationUpdated;

        public void UpdateSinglePixelAnnotationImage(Tool tool, int start, int count, Brush brush, int width)
        {
            var handler = SinglePixelAnnotationUpdated;
            if (handler != null)
                handler(this, new SinglePixelAnnotationEventArgs(tool, start, count, brush, width));
        }

        /// <summary>The inspection's name as a result value.</summary>
        public StringValue InspectionResultNameValue
        {
            get { return GetDataValue(INSPECTION_NAME) as StringValue; }
        }

        public StringValue SensorNameValue
        {
            get { return GetDataValue("Sensor.Info.Name") as StringValue; }
        }

        public Integer32Value InspectionNumberValue
        {
            get { return GetDataValue("Sensor.Inspection.Inputs.Number") as Integer32Value; }
        }

        /// <summary>Whether the last inspection passed.</summary>
        public BooleanValue InspectionPass
        {
            get { return GetDataValue("Sensor.Inspection.Results.Pass") as BooleanValue; }
        }

        public FloatValue ExecutionTimeValue
        {
            get { return GetDataValue("Sensor.Inspection.Results.ExecutionTime") as FloatValue; }
        }

        /// <summary>The name the last exported image was given; null on a sensor without it.</summary>
        public StringValue ImageExportExportFilename
        {
            get { return GetDataValue("Sensor.Communications.Channels.ImageExport.ExportFilename") as StringValue; }
        }

        public Uint32Value GlobalCRCValue
        {
            get { return GetDataValue("Sensor.Info.GlobalCRC") as Uint32Value; }
        }

        /// <summary>The last string received on the input string channel.</summary>
        public StringValue InputStringValue
        {
            get { return GetDataValue("Sensor.Communications.Channels.InputString.Value") as StringValue; }
        }

        public Integer32Value HistoryTotalPassedValue
        {
            get { return GetDataValue(HISTORY_TOTAL_PASSED) as Integer32Value; }
        }

        public Integer32Value HistoryTotalFailedValue
        {
            get { return GetDataValue(HISTORY_TOTAL_FAILED) as Integer32Value; }
        }

        public Integer32Value HistoryTotalMissedTriggersValue
        {
            get { return GetDataValue(HISTORY_TOTAL_MISSED_TRIGGERS) as Integer32Value; }
        }

        /// <summary>
        /// The calibration the inspection's results are given in; uncalibrated (pixels) when the
        /// sensor sent none.
        /// </summary>
        public TransformSettings TransforSettingsForResults
        {
            get { return ReadTransformSettings(RESULTS_CALIBRATION); }
        }

        /// <summary>
        /// The calibration the inspection's inputs are set in; uncalibrated (pixels) when the
        /// sensor sent none.
        /// </summary>
        public TransformSettings TransformSettingsForInputs
        {
            get { return ReadTransformSettings(INPUTS_CALIBRATION); }
        }

        private TransformSettings ReadTransformSettings(string textID)
        {
            TransformSettings settings = new TransformSettings();
            ByteArrayValue value = GetDataValue(textID) as ByteArrayValue;
            if (value != null && value.ActualValue != null && value.ActualValue.Count == settings.RequiredStreamSizeBytes)
            {
                settings.FromStream(new BinaryReader(new MemoryStream(value.ActualValue.ToArray())), value.ActualValue.Count);
            }
            return settings;
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<Tool> Tools
        {
            get { return _Tools; }
        }

        /// <summary>
        /// The images of the last captured inspection as the screens show them, the live image
        /// first; made when first asked for, by the screens that show images.
        /// </summary>
        public ObservableCollection<BelveTor.Model.Image.DisplayImage> DisplayableImages
        {
            get { return _DisplayableImages ?? (_DisplayableImages = new ObservableCollection<BelveTor.Model.Image.DisplayImage>()); }
        }

        private ObservableCollection<BelveTor.Model.Image.DisplayImage> _DisplayableImages;

        /// <summary>The output a logic tool drives, as references to the discrete outputs' values.</summary>
        private static GenericReferenceListValue LogicOutputIOList(Tool tool)
        {
            return tool.Values.OfType<GenericReferenceListValue>().FirstOrDefault(v => v.TextID.EndsWith(".OutputIOList"));
        }

        /// <summary>
        /// The names of the logic tools that drive the output whose value has that numeric ID,
        /// separated by ", "; empty when none does.
        /// </summary>
        public string LogicToolsUsingIO(int numericID)
        {
            return string.Join(", ", _Tools.Where(t =>
            {
                GenericReferenceListValue output = LogicOutputIOList(t);
                return output != null && output.ActualValue.Any(n => n.OperandNumericId == numericID);
            }).Select(t => t.ToolNameValue.ActualValue));
        }

        /// <summary>
        /// Marks each logic tool's output as duplicated when another logic tool drives the same
        /// output, and clears the mark when none does.
        /// </summary>
        public void UpdateLogicToolWarnings()
        {
            List<GenericReferenceListValue> outputs = _Tools.Select(LogicOutputIOList).Where(o => o != null && o.ActualValue != null).ToList();
            foreach (GenericReferenceListValue output in outputs)
            {
                output.Duplicated = outputs.Any(other => other != output &&
                    other.ActualValue.Any(n => output.ActualValue.Any(m => m.OperandNumericId == n.OperandNumericId)));
            }
        }
    }
}
