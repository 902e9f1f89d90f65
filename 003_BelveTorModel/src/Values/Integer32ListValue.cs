/*
 * Turns a list of whole numbers into comma-separated invariant-culture text and back, for
 * DataValue to send and receive.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A list of whole numbers, sent comma separated.
    /// </summary>
    public class Integer32ListValue : DataValue<List<int>>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Integer32List; }
        }

        public Integer32ListValue(string textID) : base(textID)
        {
        }

        protected override string Format(List<int> value)
        {
            return value == null ? "" : string.Join(",", value.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Empty entries are dropped, so "" gives an empty list and "4,,9" gives [4, 9]; a field
        /// that is not a whole number makes int.Parse throw.
        /// </summary>
        protected override List<int> Parse(string text)
        {
            return text.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToList();
        }
    }
}
