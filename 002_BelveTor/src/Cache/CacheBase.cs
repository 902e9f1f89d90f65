using System.Collections.Generic;
using System.IO;

namespace BelveTor.Cache
{
    /// <summary>
    /// Items kept by key in memory and, as their source bytes, in a file per key under the
    /// user's data folder, so a later run finds them again.
    /// </summary>
    public abstract class CacheBase<T> where T : class
    {
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>();

        /// <summary>
        /// Name of the folder, under the user's data folder, that holds this cache's files.
        /// </summary>
        protected abstract string DirectoryName { get; }

        public abstract T FromSource(byte[] source);

        public abstract byte[] GetSource(T item);

        public abstract string GetKey(T item);

        /// <summary>
        /// The item of the key, read from its file when it is not in memory yet; null when the
        /// cache has none.
        /// </summary>
        public T this[string key]
        {
            get
            {
                lock (_items)
                {
                    T item;
                    if (_items.TryGetValue(key, out item))
                        return item;
                    string fileName = FileName(key);
                    if (!File.Exists(fileName))
                        return null;
                    item = FromSource(File.ReadAllBytes(fileName));
                    _items[key] = item;
                    return item;
                }
            }
        }

        public void AddItem(T item)
        {
            string key = GetKey(item);
            lock (_items)
            {
                _items[key] = item;
                string fileName = FileName(key);
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllBytes(fileName, GetSource(item));
            }
        }

        private string FileName(string key)
        {
            return Path.Combine(ApplicationPaths.ApplicationData, DirectoryName, key);
        }
    }
}
