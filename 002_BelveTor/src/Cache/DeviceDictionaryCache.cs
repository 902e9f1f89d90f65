/*
 * Singleton cache for DeviceDictionary items under the Dictionary directory name. An item is
 * stored as the UTF-8 bytes of its source text, keyed by UniqueID, and read back by handing those
 * bytes to DeviceDictionaryParser.
 */
using BelveTor.Model.Dictionary;
using BelveTor.Services;
using System.IO;
using System.Text;

namespace BelveTor.Cache
{
    public class DeviceDictionaryCache : CacheBase<DeviceDictionary>
    {
        private static DeviceDictionaryCache _instance = new DeviceDictionaryCache();

        public static DeviceDictionaryCache Instance
        {
            get { return _instance; }
        }

        protected override string DirectoryName
        {
            get { return "Dictionary"; }
        }

        public override DeviceDictionary FromSource(byte[] source)
        {
            using (MemoryStream stream = new MemoryStream(source))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    DeviceDictionaryParser parser = new DeviceDictionaryParser();
                    // The whole buffer length is passed as the length to parse, so the parser
                    // reads every stored byte.
                    DeviceDictionary dictionary = parser.ParseDictionary(binaryReader, (int)stream.Length);
                    return dictionary;
                }
            }
        }

        public override byte[] GetSource(DeviceDictionary item)
        {
            // FromSource has to accept exactly these UTF-8 bytes of DictionarySourceText for a
            // stored item to load again.
            return System.Text.Encoding.UTF8.GetBytes(item.DictionarySourceText);
        }

        public override string GetKey(DeviceDictionary item)
        {
            return item.UniqueID;
        }
    }
}
