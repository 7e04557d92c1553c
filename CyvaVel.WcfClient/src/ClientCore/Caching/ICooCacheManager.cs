/*
 * Declares a string-keyed cache contract with generic reads, timed and untimed writes, a
 * load-delegate read, key checks, removal, flushing and clearing.
 */
namespace CyvaVel.WcfClient.ClientCore.Caching
{
    public interface ICooCacheManager
    {
        T Get<T>(string key);
        void Set(string key, object data, int cacheTime);
        void SetP(string key, object data);
        T GetP<T>(string key, System.Func<T> load);
        void Flush();
        bool IsSet(string key);
        void Remove(string key);
        void Clear();
    }
}
