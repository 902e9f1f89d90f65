/*
 * Holds a pair of integer bounds and converts it to and from "lower,upper" text in the invariant
 * culture.
 */
using System.Globalization;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Nothing here checks Lower against Upper; the two bounds are set independently.
    /// </summary>
    public class Integer32Range
    {
        public int Lower { get; set; }

        public int Upper { get; set; }
    }

    /// <summary>
    /// A range of whole numbers sent as "lower,upper", bounds included.
    /// </summary>
    public class Integer32RangeValue : DataValue<Integer32Range>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.INTEGER32_RANGE; }
        }

        public Integer32RangeValue(string textID) : base(textID)
        {
        }

        protected override string Format(Integer32Range value)
        {
            return value == null ? "" : value.Lower.ToString(CultureInfo.InvariantCulture) + "," + value.Upper.ToString(CultureInfo.InvariantCulture);
        }

        protected override Integer32Range Parse(string text)
        {
            // Only the first two fields are read: "5,20" gives Lower 5 and Upper 20, a third field
            // is ignored, and fewer than two fields make the indexing throw.
            string[] fields = text.Split(',');
            return new Integer32Range { Lower = int.Parse(fields[0], CultureInfo.InvariantCulture), Upper = int.Parse(fields[1], CultureInfo.InvariantCulture) };
        }
    }
}
