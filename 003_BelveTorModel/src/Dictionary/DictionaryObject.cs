using BelveTor.Model.Values;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// How the device dictionary describes a value: its names, kind and, for an aggregate, its members.
    /// </summary>
    public class DictionaryObject
    {
        private readonly DataValue _Value;

        public DictionaryObject(DataValue value, TypeDefs typeDefs)
        {
            _Value = value;
            TypeDefs = typeDefs;
        }

        public string TextID
        {
            get { return _Value.TextID; }
        }

        public int NumericID
        {
            get { return _Value.NumericID; }
        }

        public ObjectType ObjectType
        {
            get { return _Value.ObjectType; }
        }

        /// <summary>The members of an aggregate; null for any other value.</summary>
        public TypeDefs TypeDefs { get; private set; }
    }
}
