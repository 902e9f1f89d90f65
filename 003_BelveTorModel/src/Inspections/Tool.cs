using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// One tool of the loaded inspection with its own data values, named generically
    /// ("Sensor.Inspection.Tools.Camera.Operations.StartAutoExposure").
    /// </summary>
    public class Tool
    {
        private readonly uint _InstanceIndex;
        private readonly string _ToolTypeString;
        private readonly List<DataValue> _Values;

        public Tool(uint instanceIndex, string toolTypeString, List<DataValue> values)
        {
            _InstanceIndex = instanceIndex;
            _ToolTypeString = toolTypeString;
            _Values = values;
        }

        public uint InstanceIndex
        {
            get { return _InstanceIndex; }
        }

        public string ToolTypeString
        {
            get { return _ToolTypeString; }
        }

        /// <summary>
        /// A tool of a kind the sensor names but gives no type of its own ("Unspecified").
        /// </summary>
        public bool IsUnspecifiedTool
        {
            get { return _ToolTypeString == "Unspecified"; }
        }

        public IEnumerable<DataValue> Values
        {
            get { return _Values; }
        }

        /// <summary>
        /// The tool's input values ("Sensor.Inspection.Tools.Blob.Inputs.Threshold"), in the dictionary's order.
        /// </summary>
        public IEnumerable<DataValue> Inputs
        {
            get { return _Values.Where(v => v.TextID.Contains(".Inputs.")); }
        }

        /// <summary>
        /// Whether the tool may be moved in the inspection: every tool but the camera, which
        /// always runs first.
        /// </summary>
        public bool CanMove
        {
            get { return _ToolTypeString != "Camera"; }
        }

        /// <summary>
        /// The tool's result values ("Sensor.Inspection.Tools.Blob.Results.Count"), in the dictionary's order.
        /// </summary>
        public IEnumerable<DataValue> Results
        {
            get { return _Values.Where(v => v.TextID.Contains(".Results.")); }
        }

        /// <summary>
        /// The tool type's number, as the sensor's tool type enumeration gives it.
        /// </summary>
        public int ToolTypeInt { get; internal set; }

        /// <summary>
        /// Tells apart the tools that held one index over time; references to the tool's values
        /// (GenericReferenceListVciNode.ToolId) name it by this.
        /// </summary>
        public ushort InstanceLifeTimeID { get; internal set; }

        /// <summary>The inspection the tool is in; set when it is added to its tools.</summary>
        internal Inspection Inspection { get; set; }

        /// <summary>
        /// The tools that run before this one, whose results it may use.
        /// </summary>
        public List<Tool> UpstreamToolList
        {
            get { return Inspection == null ? new List<Tool>() : Inspection.Tools.TakeWhile(t => t != this).ToList(); }
        }

        public EnumerationEntry ToolType
        {
            get { return new EnumerationEntry(ToolTypeInt, _ToolTypeString); }
        }

        public StringValue ToolNameValue
        {
            get { return GetDataValue("Sensor.Inspection.Tools.Base.Inputs.Name") as StringValue; }
        }

        /// <summary>The tool's masks, when it has any.</summary>
        public ROI2DListValue MasksDataValue
        {
            get { return _Values.OfType<ROI2DListValue>().FirstOrDefault(); }
        }

        /// <summary>Adds a new mask (a default rectangle) to the pending masks; false when no more fit.</summary>
        public bool AddMask()
        {
            return MasksDataValue != null && MasksDataValue.AddShape(new BelveTor.Model.Common.ROIRectangle());
        }

        /// <summary>Whether the tool passed the last inspection.</summary>
        public BooleanValue PassFailValue
        {
            get { return GetDataValue("Sensor.Inspection.Tools.Base.Results.Pass") as BooleanValue; }
        }

        /// <summary>
        /// The values that sum up the tool's tests, four per test in the dictionary's order: the
        /// test's enable switch (a "Tests." value ending in ".Enabled") and the three values after
        /// it (its range, its outcome, the value tested).
        /// </summary>
        public List<DataValue> TestSummaries
        {
            get
            {
                List<DataValue> summaries = new List<DataValue>();
                for (int i = 0; i + 3 < _Values.Count; i++)
                {
                    if (_Values[i] is BooleanValue && _Values[i].TextID.Contains(".Tests.") && _Values[i].TextID.EndsWith(".Enabled"))
                    {
                        summaries.AddRange(_Values.GetRange(i, 4));
                    }
                }
                return summaries;
            }
        }

        /// <summary>
        /// The tool's status after the last inspection (pass, fail, waiting for trigger, ...).
        /// </summary>
        public EnumerationValue ToolStatusValue
        {
            get { return GetDataValue("Sensor.Inspection.Tools.Base.Results.ToolStatus") as EnumerationValue; }
        }

        /// <summary>
        /// The tool's annotation (one of its results) the user picked to be shown highlighted; -1
        /// for none.
        /// </summary>
        public int HighlightedAnnotationIndex { get; private set; } = -1;

        public void HighlightAnnotation(int index)
        {
            HighlightedAnnotationIndex = index;
        }

        /// <summary>
        /// Lets go of what the tool's values hold.
        /// </summary>
        public void Dispose()
        {
            foreach (System.IDisposable value in _Values.OfType<System.IDisposable>())
            {
                value.Dispose();
            }
        }

        public DataValue GetDataValue(string textID)
        {
            return _Values.FirstOrDefault(v => v.TextID == textID);
        }

        public CommandValue GetCommandValue(string textID)
        {
            return GetDataValue(textID) as CommandValue;
        }
    }
}
