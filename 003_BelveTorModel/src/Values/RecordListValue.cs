using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A list of result records, each a fixed set of numbers: the records are sent separated by
    /// ';', the numbers of a record by ','.
    /// </summary>
    public abstract class RecordListValue<T> : DataValue<List<T>>
    {
        protected RecordListValue(string textID) : base(textID)
        {
        }

        protected abstract float[] ToFields(T record);

        protected abstract T FromFields(float[] fields);

        protected override string Format(List<T> value)
        {
            return value == null ? "" : string.Join(";", value.Select(r => FormatFields(ToFields(r))));
        }

        protected override List<T> Parse(string text)
        {
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => FromFields(ParseFields(r))).ToList();
        }

        internal static string FormatFields(params float[] fields)
        {
            return string.Join(",", fields.Select(f => f.ToString("R", CultureInfo.InvariantCulture)));
        }

        internal static float[] ParseFields(string text)
        {
            return text.Split(',').Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
