using System.Collections.Concurrent;

namespace KwayCollections
{
    /// <summary>
    /// 執行緒安全的字典
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// 供呼叫端做多步驟操作(例如先取值再移除、複製全部值)時共用的鎖定物件。
        /// 單一的讀寫本身已是執行緒安全，不需要鎖它
        /// </summary>
        public object Lock { get; } = new object();

        /// <summary>
        /// 移除指定的鍵，鍵不存在時回傳 false
        /// </summary>
        public bool Remove(TKey key)
        {
            return TryRemove(key, out _);
        }
    }
}
