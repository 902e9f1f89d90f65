/*
 * Exercises the flex map model and the dictionary parser directly, with no sensor. The map tests
 * place entries by start offset and read the stored map block back with MapEntry.ReadAll. The
 * dictionary test parses two tab-separated lines and checks the numeric ids and aggregate members
 * it yields.
 */
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;
using Xunit;
using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTor.Tests
{
    /// <summary>
    /// The flex map editor's model: placing result values in the industrial protocol map, and the
    /// numeric ids and aggregate members the dictionary gives the values it offers.
    /// </summary>
    public class FlexMapTests
    {
        /// <summary>
        /// Only the data type, the start and the object id vary. The entry's size is the one
        /// ChannelTypeHelper gives for the type, and the remaining arguments, the blob name "Blob1"
        /// among them, are fixed.
        /// </summary>
        private static MapEntry Entry(ChannelDataType type, uint start, uint objectID)
        {
            return new MapEntry(type, start, 1, "Blob1", 1, objectID, 1, 0, 0, 0, (uint)ChannelTypeHelper.GetRelevantTypeSize(type));
        }

        [Fact]
        public void AnEntryReplacesTheOneAtItsStartAndIsKeptInTheMapBlock()
        {
            var map = new IndustrialEthernetMap(new byte[0], null);
            map.UpdateEntry(Entry(ChannelDataType.int16_t, 0, 10));
            map.UpdateEntry(Entry(ChannelDataType.float_t, 4, 20));

            // The int32 entry has the same start as the int16 one. A non-null result is expected,
            // meaning it was accepted as a replacement.
            Assert.NotNull(map.UpdateEntry(Entry(ChannelDataType.int32_t, 0, 30)));

            // The block read back keeps the replacement in the first slot, giving ids 30 then 20.
            var entries = MapEntry.ReadAll(map.MapData);
            Assert.Equal(new uint[] { 30, 20 }, entries.Select(e => e.ObjectID));
            Assert.Equal(ChannelDataType.int32_t, entries[0].DataType);
            Assert.True(map.IsMapChanged);
        }

        [Fact]
        public void AnEntryOverlappingTheNextIsRefused()
        {
            var map = new IndustrialEthernetMap(new byte[0], null);
            map.UpdateEntry(Entry(ChannelDataType.int16_t, 0, 10));
            map.UpdateEntry(Entry(ChannelDataType.int16_t, 2, 20));

            // With entries starting at 0 and 2, a float at 0 is expected to reach into the second
            // entry. Both the fit check and UpdateEntry refuse it, and UpdateEntry returns null.
            Assert.False(map.WillThisFit(0, 0, ChannelDataType.float_t));
            Assert.Null(map.UpdateEntry(Entry(ChannelDataType.float_t, 0, 30)));
            // The refused entry leaves the original object id 10 in place.
            Assert.Equal(10u, map.FlexMapEntries[0].ObjectID);
        }

        [Fact]
        public void TheDictionaryGivesValuesTheirNumericIDAndAggregatesTheirMembers()
        {
            // The last field is the numeric id: 7 for the boolean, 40 for the aggregate. The
            // aggregate's member field lists members as id=type:name, and its tool field, Barcode,
            // is expected to place it among that tool's results.
            var parser = DeviceDictionaryParser.Parse(
                "Sensor.Inspection.Results.Pass\tBoolean\t1\t\t\t\t7\n" +
                "Sensor.Inspection.Tools.Barcode.Results.Symbols\tAggregate\tA,1;B,0\t10=String:Data,11=Boolean:Decoded\t1\tBarcode\t40\n");

            Assert.Equal(7, parser.Values.Single().NumericID);
            var symbols = (AggregateDataValue)parser.Inspection.Tools.Single().Results.Single();
            Assert.Equal(40, symbols.NumericID);
            Assert.True(symbols.IsList);
            // Member ids become the typedef keys, each type the value and each name the secondary
            // key. The value field "A,1;B,0" is expected to give two items.
            Assert.Equal(new ushort[] { 10, 11 }, symbols.DictionaryObject.TypeDefs.Keys);
            Assert.Equal("Data", symbols.DictionaryObject.TypeDefs.SecondaryKey(10));
            Assert.Equal("Boolean", symbols.DictionaryObject.TypeDefs[11]);
            Assert.Equal(2, symbols.ActualValue.Count);
        }
    }
}
