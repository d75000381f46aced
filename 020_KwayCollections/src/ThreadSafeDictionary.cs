using System.Collections.Concurrent;

namespace KwayCollections
{
    /// <summary>
    /// 執行緒安全的字典
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
    }
}
