/*
 * Insertion-ordered dictionary. A Dictionary maps each key to its node in a LinkedList, so
 * lookups, overwrites and removals take constant time while the list keeps the order. Every member
 * takes the Sync lock, which is shared only when threadSafe is true. Members that return many
 * items first copy the list under that lock, so callers iterate the copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace KwayCollections
{
    /// <summary>
    /// 保留加入順序的字典(先加入的先列舉)，可選擇執行緒安全。
    /// 以索引子覆寫既有的鍵時位置不變；先 Remove 再 Add 則移到最後。
    /// Keys、Values 與列舉都是當下的複本，列舉時修改字典不會出錯
    /// </summary>
    public class FTSDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Each entry lives in both structures. Add, Remove and Clear update both inside one lock
        /// so they stay in step.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _index;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _order = new LinkedList<KeyValuePair<TKey, TValue>>();
        private readonly bool _threadSafe;
        private readonly object _sync = new object();

        /// <param name="capacity">初始容量</param>
        /// <param name="threadSafe">true 時每個操作都在內部鎖內執行</param>
        public FTSDictionary(int capacity, bool threadSafe)
        {
            // The inner Dictionary uses the default comparer for TKey and rejects null keys with
            // ArgumentNullException.
            _index = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(capacity);
            _threadSafe = threadSafe;
        }

        /// <summary>
        /// 執行緒安全時為共用的鎖；否則每次給新的物件，鎖定不會互相等待
        /// </summary>
        private object Sync => _threadSafe ? _sync : new object();

        /// <summary>
        /// 取值時鍵不存在會丟出 KeyNotFoundException；設值時鍵不存在就加到最後，存在就原位覆寫
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (Sync)
                    return _index[key].Value.Value;
            }
            set
            {
                lock (Sync)
                {
                    // The node's whole KeyValuePair is replaced because KeyValuePair cannot be
                    // changed in place.
                    if (_index.TryGetValue(key, out var node))
                        node.Value = new KeyValuePair<TKey, TValue>(key, value);
                    else
                        _index.Add(key, _order.AddLast(new KeyValuePair<TKey, TValue>(key, value)));
                }
            }
        }

        /// <summary>
        /// 依加入順序的鍵(複本)
        /// </summary>
        public ICollection<TKey> Keys => Snapshot().ConvertAll(kv => kv.Key);

        /// <summary>
        /// 依加入順序的值(複本)
        /// </summary>
        public ICollection<TValue> Values => Snapshot().ConvertAll(kv => kv.Value);

        /// <summary>
        /// 加到最後；鍵已存在時丟出 ArgumentException
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            lock (Sync)
            {
                // The duplicate check runs before AddLast, so a rejected key leaves no stray node
                // in the order list.
                if (_index.ContainsKey(key))
                    throw new ArgumentException("An item with the same key has already been added.", nameof(key));
                _index.Add(key, _order.AddLast(new KeyValuePair<TKey, TValue>(key, value)));
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (Sync)
                return _index.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (Sync)
            {
                bool found = _index.TryGetValue(key, out var node);
                value = found ? node.Value.Value : default(TValue);
                return found;
            }
        }

        /// <summary>
        /// 移除指定的鍵，鍵不存在時回傳 false
        /// </summary>
        public bool Remove(TKey key)
        {
            lock (Sync)
            {
                // The index lookup supplies the node, so removing it from the linked list needs no
                // search.
                if (!_index.TryGetValue(key, out var node))
                    return false;
                _index.Remove(key);
                _order.Remove(node);
                return true;
            }
        }

        public void Clear()
        {
            lock (Sync)
            {
                _index.Clear();
                _order.Clear();
            }
        }

        /// <summary>
        /// 依加入順序列舉當下內容的複本
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Snapshot().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private List<KeyValuePair<TKey, TValue>> Snapshot()
        {
            // Copies the list into a new List under the lock. Enumeration, Keys and Values then
            // read that copy without holding the lock, and later changes do not show in it.
            lock (Sync)
                return new List<KeyValuePair<TKey, TValue>>(_order);
        }
    }
}
