using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A list of result records whose members the dictionary names (TypeDefs): records are sent
    /// separated by ';', the members of a record by ',' in key order.
    /// </summary>
    public class AggregateDataValue : DataValue<List<string[]>>
    {
        private static readonly string[] INDUSTRIAL_PROTOCOL_TYPES = { "Boolean", "Integer16", "Integer32", "Uint16", "Uint32", "Float", "String" };
        private static readonly string[] DATA_EXPORT_TYPES = { "Boolean", "Integer32", "Float", "String" };
        private static readonly string[] MATH_TOOL_TYPES = { "Integer16", "Integer32", "Uint16", "Uint32", "Float" };

        private readonly DictionaryObject _DictionaryObject;

        public AggregateDataValue(string textID, TypeDefs typeDefs) : base(textID)
        {
            _DictionaryObject = new DictionaryObject(this, typeDefs);
        }

        public override ObjectType ObjectType
        {
            get { return ObjectType.AggregateList; }
        }

        public override DictionaryObject DictionaryObject
        {
            get { return _DictionaryObject; }
        }

        /// <summary>A member can go into an industrial protocol map when the map can carry its type.</summary>
        public bool MemberSupportedByIndustrialProtocols(int key)
        {
            return INDUSTRIAL_PROTOCOL_TYPES.Contains(_DictionaryObject.TypeDefs[key]);
        }

        /// <summary>A member can go out on the data export channel when it has a type the channel sends.</summary>
        public bool MemberSupportedByDataExport(int key)
        {
            return DATA_EXPORT_TYPES.Contains(_DictionaryObject.TypeDefs[key]);
        }

        /// <summary>A member can be an operand of the math tool when it is a number.</summary>
        public bool MemberSupportedByMathTool(int key)
        {
            return MATH_TOOL_TYPES.Contains(_DictionaryObject.TypeDefs[key]);
        }

        protected override string Format(List<string[]> value)
        {
            return value == null ? "" : string.Join(";", value.Select(r => string.Join(",", r)));
        }

        protected override List<string[]> Parse(string text)
        {
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(',')).ToList();
        }
    }
}
