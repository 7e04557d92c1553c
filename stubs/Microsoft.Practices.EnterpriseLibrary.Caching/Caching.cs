// Stand-in for Enterprise Library Caching (Microsoft.Practices.EnterpriseLibrary.Caching, not
// served by any package registry here): the members IsolatedCacheManager calls. Each cache
// manager keeps its entries in memory and in a file in the user's isolated storage, one file
// per manager name, rewritten on every Add, Remove and Flush, so entries outlive the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    public enum CacheItemPriority
    {
        Normal = 3,
    }

    public interface ICacheItemRefreshAction
    {
    }

    public interface ICacheItemExpiration
    {
    }

    public interface ICacheManager
    {
        object this[string key] { get; }

        void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction,
            params ICacheItemExpiration[] expirations);

        bool Contains(string key);

        void Remove(string key);

        void Flush();
    }

    public static class CacheFactory
    {
        private static readonly Dictionary<string, ICacheManager> managers = new Dictionary<string, ICacheManager>();

        /// <summary>The same manager is returned for the same name for the life of the process.</summary>
        public static ICacheManager GetCacheManager(string cacheManagerName)
        {
            lock (managers)
            {
                ICacheManager manager;
                if (!managers.TryGetValue(cacheManagerName, out manager))
                {
                    manager = new IsolatedStorageCacheManager(cacheManagerName);
                    managers.Add(cacheManagerName, manager);
                }
                return manager;
            }
        }
    }

    /// <summary>
    /// One stored entry. The value is kept serialized too, so that saving the file does not
    /// serialize every value again; a value that cannot be serialized stays in memory only.
    /// </summary>
    [Serializable]
    internal class CacheEntry
    {
        public byte[] Data;
        public TimeSpan? Sliding;
        public DateTime LastUsed;

        [NonSerialized]
        public object Value;
    }

    internal class IsolatedStorageCacheManager : ICacheManager
    {
        private readonly string fileName;
        private Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry>();

        public IsolatedStorageCacheManager(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            fileName = name + ".cache";
            Load();
        }

        public object this[string key]
        {
            get
            {
                lock (entries)
                {
                    CacheEntry entry = Find(key);
                    if (entry == null)
                    {
                        return null;
                    }
                    entry.LastUsed = DateTime.Now;
                    if (entry.Value == null && entry.Data != null)
                    {
                        entry.Value = Deserialize(entry.Data);
                    }
                    return entry.Value;
                }
            }
        }

        /// <summary>Replaces any entry under the key. A SlidingTime expiration makes the entry expire when unread for its time.</summary>
        public void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction,
            params ICacheItemExpiration[] expirations)
        {
            var entry = new CacheEntry { Value = value, LastUsed = DateTime.Now, Data = Serialize(value) };
            foreach (ICacheItemExpiration expiration in expirations ?? new ICacheItemExpiration[0])
            {
                var sliding = expiration as SlidingTime;
                if (sliding != null)
                {
                    entry.Sliding = sliding.ItemSlidingExpiration;
                }
            }
            lock (entries)
            {
                entries[key] = entry;
                Save();
            }
        }

        public bool Contains(string key)
        {
            lock (entries)
            {
                return Find(key) != null;
            }
        }

        public void Remove(string key)
        {
            lock (entries)
            {
                entries.Remove(key);
                Save();
            }
        }

        public void Flush()
        {
            lock (entries)
            {
                entries.Clear();
                Save();
            }
        }

        /// <summary>The live entry under the key; an expired one is dropped.</summary>
        private CacheEntry Find(string key)
        {
            CacheEntry entry;
            if (key == null || !entries.TryGetValue(key, out entry))
            {
                return null;
            }
            if (entry.Sliding.HasValue && DateTime.Now - entry.LastUsed > entry.Sliding.Value)
            {
                entries.Remove(key);
                return null;
            }
            return entry;
        }

        private static IsolatedStorageFile Store()
        {
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }

        private void Load()
        {
            try
            {
                using (IsolatedStorageFile store = Store())
                {
                    if (!store.FileExists(fileName))
                    {
                        return;
                    }
                    using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, store))
                    {
                        entries = (Dictionary<string, CacheEntry>)new BinaryFormatter().Deserialize(stream);
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable file (e.g. saved by an older build) starts an empty cache.
                entries = new Dictionary<string, CacheEntry>();
            }
        }

        private void Save()
        {
            var saved = new Dictionary<string, CacheEntry>();
            foreach (KeyValuePair<string, CacheEntry> pair in entries)
            {
                if (pair.Value.Data != null)
                {
                    saved.Add(pair.Key, pair.Value);
                }
            }
            try
            {
                using (IsolatedStorageFile store = Store())
                using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, store))
                {
                    new BinaryFormatter().Serialize(stream, saved);
                }
            }
            catch (IOException)
            {
                // Without a writable store the cache still works for this run.
            }
            catch (IsolatedStorageException)
            {
            }
        }

        private static byte[] Serialize(object value)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    return stream.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static object Deserialize(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Expirations
{
    /// <summary>The entry stays until removed or flushed.</summary>
    public class NeverExpired : ICacheItemExpiration
    {
    }

    /// <summary>The entry expires when it has not been read for the given time.</summary>
    public class SlidingTime : ICacheItemExpiration
    {
        public SlidingTime(TimeSpan slidingExpiration)
        {
            ItemSlidingExpiration = slidingExpiration;
        }

        internal TimeSpan ItemSlidingExpiration { get; private set; }
    }
}
