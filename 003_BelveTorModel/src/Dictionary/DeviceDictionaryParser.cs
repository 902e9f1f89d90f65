/*
 * Turns the dictionary text into value objects in three passes. The line loop sorts each value
 * into a command argument, a tool's list or the top-level list, and records the enumeration sets.
 * Arguments are then attached to the command named by their prefix. Finally, tools are built in
 * index order, given a numeric type from the tool-type enumeration, and added to the inspection.
 * Values and inspection tools accumulate on the instance, and Parse uses a new parser for each
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// Reads the device dictionary the sensor sends: one line per value, with the tab separated
    /// (escaped) fields name, type, value (empty for commands, and for a value the sensor has
    /// none of, unless empty text is a value of its type), enumeration entries ("1=Area,2=Blob"), tool index,
    /// tool type, numeric object id and, for a tool's value, the tool's lifetime id (entries of an "Aggregate" are its members, "1=Float:Length"); a line of type "EnumerationSet" names a set of entries instead of a value. A tool index above zero puts the value into that tool of the inspection; a name
    /// holding ".Arguments." is an argument of the command named by the part before it.
    /// </summary>
    public class DeviceDictionaryParser
    {
        /// <summary>The enumeration that numbers the tool types.</summary>
        public const string TOOL_TYPE = "Sensor.Inspection.AddTool.Arguments.ToolType";

        /// <summary>
        /// Top-level values only; tool values go into their tools and argument values into their
        /// commands.
        /// </summary>
        private readonly List<DataValue> _Values = new List<DataValue>();
        private readonly Inspection _Inspection = new Inspection();
        /// <summary>
        /// Null until ParseDictionary completes.
        /// </summary>
        private DeviceDictionary _Dictionary;

        public List<DataValue> Values
        {
            get { return _Values; }
        }

        public Inspection Inspection
        {
            get { return _Inspection; }
        }

        /// <summary>
        /// The dictionary's text and its named enumeration sets (lines of type "EnumerationSet").
        /// </summary>
        public DeviceDictionary Dictionary
        {
            get { return _Dictionary; }
        }

        public static DeviceDictionaryParser Parse(string dictionaryText)
        {
            DeviceDictionaryParser parser = new DeviceDictionaryParser();
            parser.ParseDictionary(dictionaryText);
            return parser;
        }

        /// <summary>
        /// Reads the dictionary text as the given number of UTF-8 bytes.
        /// </summary>
        public DeviceDictionary ParseDictionary(BinaryReader reader, int length)
        {
            // Reads length bytes, or fewer if the stream ends first, and decodes them as UTF-8
            // before parsing.
            return ParseDictionary(System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length)));
        }

        /// <summary>
        /// Fills this parser's values, inspection and dictionary from the text; returns the dictionary.
        /// </summary>
        public DeviceDictionary ParseDictionary(string dictionaryText)
        {
            List<KeyValuePair<string, DataValue>> arguments = new List<KeyValuePair<string, DataValue>>();
            Dictionary<uint, List<DataValue>> toolValues = new Dictionary<uint, List<DataValue>>();
            Dictionary<uint, string> toolTypes = new Dictionary<uint, string>();
            Dictionary<uint, ushort> toolLifeTimeIDs = new Dictionary<uint, ushort>();
            Dictionary<string, EnumerationSet> enumerationSets = new Dictionary<string, EnumerationSet>();

            // Splitting on LF and dropping empty entries skips blank lines; the CR of a CRLF
            // ending is trimmed below.
            foreach (string line in dictionaryText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Fields are unescaped only after splitting on tabs, so decoding cannot move field
                // boundaries.
                string[] fields = line.TrimEnd('\r').Split('\t').Select(ValueText.Unescape).ToArray();
                string textID = fields[0];
                // A set line defines no value; a later set with the same name replaces an earlier
                // one.
                if (fields[1] == "EnumerationSet")
                {
                    enumerationSets[textID] = new EnumerationSet(ParseEntries(fields.Length > 3 ? fields[3] : ""));
                    continue;
                }
                DataValue value = CreateValue(textID, fields[1], fields.Length > 3 ? fields[3] : "");
                // Empty value text counts as a value only for types where empty text is valid
                // content, such as strings, byte arrays and the result lists. A line with fewer
                // than three fields never has a value.
                bool hasValue = fields.Length > 2 && (fields[2].Length > 0 || value is StringValue || value is ByteArrayValue ||
                                                      value is EnumListValue || value is InspectionInfoListValue || IsRecordList(value));
                // Commands take neither a value nor the omitted mark, whatever the third field
                // holds.
                if (hasValue && !(value is CommandValue))
                {
                    value.SetValueFromServer(fields[2]);
                }
                else if (!(value is CommandValue))
                {
                    // For example, a Float line with an empty value field ends up here.
                    value.IsResultOmitted = true;
                }

                // A missing or empty field gives 0. Non-numeric text throws a FormatException that
                // ends the whole parse.
                value.NumericID = fields.Length > 6 && fields[6].Length > 0 ? int.Parse(fields[6], CultureInfo.InvariantCulture) : 0;
                uint toolIndex = fields.Length > 4 && fields[4].Length > 0 ? uint.Parse(fields[4], CultureInfo.InvariantCulture) : 0;
                // Requiring a position above 0 keeps the command name before the marker non-empty.
                int argumentsAt = textID.IndexOf(".Arguments.", StringComparison.Ordinal);
                if (argumentsAt > 0)
                {
                    // Arguments wait until all lines are read, because their command may come
                    // later in the text. An argument with a tool index does not go into the tool.
                    arguments.Add(new KeyValuePair<string, DataValue>(textID.Substring(0, argumentsAt), value));
                }
                else if (toolIndex > 0)
                {
                    // The first value seen for a tool fixes its type and lifetime id; the same
                    // fields on later lines are ignored.
                    if (!toolValues.ContainsKey(toolIndex))
                    {
                        toolValues[toolIndex] = new List<DataValue>();
                        toolTypes[toolIndex] = fields.Length > 5 ? fields[5] : "";
                        // Without a lifetime id, the tool index is used; for example, tool 3 gets
                        // lifetime id 3.
                        toolLifeTimeIDs[toolIndex] = fields.Length > 7 && fields[7].Length > 0 ? ushort.Parse(fields[7], CultureInfo.InvariantCulture) : (ushort)toolIndex;
                    }
                    toolValues[toolIndex].Add(value);
                }
                else
                {
                    _Values.Add(value);
                }
            }

            // Commands are looked up among both top-level and tool values, so a tool's command can
            // also receive arguments.
            List<DataValue> allValues = _Values.Concat(toolValues.Values.SelectMany(v => v)).ToList();
            foreach (KeyValuePair<string, DataValue> argument in arguments)
            {
                // An argument whose command is absent is dropped; if several commands share the
                // name, the first one wins.
                CommandValue command = allValues.OfType<CommandValue>().FirstOrDefault(c => c.TextID == argument.Key);
                if (command != null)
                {
                    command.AddArgument(argument.Value);
                }
            }
            // Arguments are searched first, because a name holding ".Arguments." lands among the
            // arguments, not among allValues.
            EnumerationValue toolTypeValue = arguments.Select(a => a.Value).Concat(allValues).OfType<EnumerationValue>()
                .FirstOrDefault(v => v.TextID == TOOL_TYPE);
            // Sorted, so tools follow their index order whatever order their lines came in.
            foreach (uint toolIndex in toolValues.Keys.OrderBy(i => i))
            {
                Tool tool = new Tool(toolIndex, toolTypes[toolIndex], toolValues[toolIndex]);
                EnumerationEntry toolType = toolTypeValue == null ? null : toolTypeValue.PossibleEntries.FirstOrDefault(e => e.TextID == tool.ToolTypeString);
                // A type name missing from the enumeration, or a missing enumeration, gives 0.
                tool.ToolTypeInt = toolType == null ? 0 : toolType.NumericID;
                tool.InstanceLifeTimeID = toolLifeTimeIDs[toolIndex];
                _Inspection.Tools.Add(tool);
            }
            // Only top-level values are passed, because tool values are already held by their
            // tools.
            _Inspection.SetValues(_Values);
            // The ID is hashed from the full text as received, CR characters included.
            _Dictionary = new DeviceDictionary(dictionaryText, enumerationSets);
            return _Dictionary;
        }

        private static DataValue CreateValue(string textID, string typeName, string entriesText)
        {
            switch (typeName)
            {
                case "Boolean": return new BooleanValue(textID);
                case "Integer16": return new Integer16Value(textID);
                case "Integer32": return new Integer32Value(textID);
                case "Uint16": return new Uint16Value(textID);
                case "Uint32": return new Uint32Value(textID);
                case "String": return new StringValue(textID);
                case "TimeStamp": return new TimeStampValue(textID);
                case "ByteArray": return new ByteArrayValue(textID);
                case "DIO_Definition": return new DIO_DefinitionValue(textID);
                case "InspectionInfoList": return new InspectionInfoListValue(textID);
                case "Command": return new CommandValue(textID);
                case "Enumeration": return new EnumerationValue(textID, ParseEntries(entriesText));
                case "EnumList": return new EnumListValue(textID, ParseEntries(entriesText));
                case "Float": return new FloatValue(textID);
                case "FloatRange": return new FloatRangeValue(textID);
                case "Integer32Range": return new Integer32RangeValue(textID);
                case "Transrot": return new TransrotValue(textID);
                case "EdgeList": return new EdgeListValue(textID);
                case "ObjectList": return new ObjectListValue(textID);
                case "MatchPointList": return new MatchPointListValue(textID);
                case "FloatList": return new FloatListValue(textID);
                case "Integer32List": return new Integer32ListValue(textID);
                case "FloatStatistics": return new FloatStatisticsValue(textID);
                case "AreaResult": return new AreaResultValue(textID);
                case "AnchorPoint": return new AnchorPointValue(textID);
                case "MeasureResult": return new MeasureResultValue(textID);
                case "BCRResultArray": return new BCRResultArrayValue(textID);
                case "GenericReference": return new GenericReferenceValue(textID);
                case "GenericReferenceList": return new GenericReferenceListValue(textID);
                case "ROI2D": return new ROI2DValue(textID);
                case "ROI2DList": return new ROI2DListValue(textID);
                case "PathROI": return new PathROIValue(textID);
                case "BeadROI": return new BeadROIValue(textID);
                case "OperandList": return new OperandListValue(textID);
                case "MeasureOperand": return new MeasureOperandValue(textID);
                case "Int32Statistics": return new Int32StatisticsValue(textID);
                case "XYStatusList": return new XYStatusListValue(textID);
                case "Aggregate": return new AggregateDataValue(textID, new TypeDefs(ParseEntries(entriesText)));
                // An unknown type name aborts the whole parse instead of skipping the line.
                default: throw new FormatException("Unknown value type " + typeName + " for " + textID);
            }
        }

        /// <summary>
        /// Result lists: empty text is an empty list.
        /// </summary>
        private static bool IsRecordList(DataValue value)
        {
            return value is FloatListValue || value is Integer32ListValue || value is FloatStatisticsValue || value is EdgeListValue || value is ObjectListValue ||
                   value is MatchPointListValue || value is AreaResultValue || value is AggregateDataValue || value is GenericReferenceListValue ||
                   value is ROI2DListValue || value is OperandListValue || value is Int32StatisticsValue || value is XYStatusListValue;
        }

        private static IEnumerable<EnumerationEntry> ParseEntries(string entriesText)
        {
            // Empty text gives no entries, and empty items from doubled commas are skipped.
            foreach (string entry in entriesText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting at the first '=' only lets the name contain '=': "2=a=b" gives 2 and
                // "a=b", and an entry without '=' gets an empty name.
                string[] parts = entry.Split(new[] { '=' }, 2);
                // Enumeration is lazy, so a non-numeric number throws only when the entries are
                // read.
                yield return new EnumerationEntry(int.Parse(parts[0], CultureInfo.InvariantCulture), parts.Length > 1 ? parts[1] : "");
            }
        }
    }
}
