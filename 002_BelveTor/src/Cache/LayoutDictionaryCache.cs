/*
 * Singleton cache for LayoutDictionary items under the Layout directory name. An item is stored as
 * the UTF-8 bytes of its SourceXml, keyed by UniqueID, and rebuilt by decoding that text and
 * passing it to LayoutDictionary.Create.
 */
using BelveTor.Model.Layouts;
using System.IO;

namespace BelveTor.Cache
{
    public class LayoutDictionaryCache : CacheBase<LayoutDictionary>
    {
        private static LayoutDictionaryCache _instance = new LayoutDictionaryCache();

        public static LayoutDictionaryCache Instance
        {
            get { return _instance; }
        }

        protected override string DirectoryName
        {
            get { return "Layout"; }
        }

        public override LayoutDictionary FromSource(byte[] source)
        {
            using (MemoryStream stream = new MemoryStream(source))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    // Reading the stream's full length returns the entire buffer, so the whole
                    // stored XML is decoded.
                    byte[] bytes = binaryReader.ReadBytes((int)stream.Length);
                    string compatXML = System.Text.Encoding.UTF8.GetString(bytes);

                    // GetSource writes SourceXml as UTF-8, so decoding with UTF-8 here gives back
                    // the same XML text.
                    LayoutDictionary layout = LayoutDictionary.Create(compatXML);

                    return layout;
                }
            }
        }

        public override byte[] GetSource(LayoutDictionary item)
        {
            return System.Text.Encoding.UTF8.GetBytes(item.SourceXml);
        }
        
        public override string GetKey(LayoutDictionary item)
        {
            return item.UniqueID;
        }
    }
}
