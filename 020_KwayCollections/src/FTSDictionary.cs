using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace KwayCollections
{
    /// <summary>
    /// 保留加入順序的字典(先加入的先列舉)，可選擇執行緒安全。
    /// 以索引子覆寫既有的鍵時位置不變；先 Remove 再 Add 則移到最後。
    /// Keys、Values 與列舉都是當下的複本，列舉時修改字典不會出錯
    /// </summary>
    public class FTSDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _index;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _order = new LinkedList<KeyValuePair<TKey, TValue>>();
        private readonly bool _threadSafe;
        private readonly object _sync = new object();

        /// <param name="capacity">初始容量</param>
        /// <param name="threadSafe">true 時每個操作都在內部鎖內執行</param>
        public FTSDictionary(int capacity, bool threadSafe)
        {
            _index = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(capacity);
            _threadSafe = threadSafe;
        }

        /// <summary>
        /// 取值時鍵不存在會丟出 KeyNotFoundException；設值時鍵不存在就加到最後，存在就原位覆寫
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                bool taken = false;
                try
                {
                    Enter(ref taken);
                    return _index[key].Value.Value;
                }
                finally { Exit(taken); }
            }
            set
            {
                bool taken = false;
                try
                {
                    Enter(ref taken);
                    if (_index.TryGetValue(key, out var node))
                        node.Value = new KeyValuePair<TKey, TValue>(key, value);
                    else
                        _index.Add(key, _order.AddLast(new KeyValuePair<TKey, TValue>(key, value)));
                }
                finally { Exit(taken); }
            }
        }

        /// <summary>
        /// 依加入順序的鍵(複本)
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                bool taken = false;
                try
                {
                    Enter(ref taken);
                    var keys = new List<TKey>(_order.Count);
                    foreach (var kv in _order)
                        keys.Add(kv.Key);
                    return keys;
                }
                finally { Exit(taken); }
            }
        }

        /// <summary>
        /// 依加入順序的值(複本)
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                bool taken = false;
                try
                {
                    Enter(ref taken);
                    var values = new List<TValue>(_order.Count);
                    foreach (var kv in _order)
                        values.Add(kv.Value);
                    return values;
                }
                finally { Exit(taken); }
            }
        }

        /// <summary>
        /// 加到最後；鍵已存在時丟出 ArgumentException
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            bool taken = false;
            try
            {
                Enter(ref taken);
                if (_index.ContainsKey(key))
                    throw new ArgumentException("An item with the same key has already been added.", nameof(key));
                _index.Add(key, _order.AddLast(new KeyValuePair<TKey, TValue>(key, value)));
            }
            finally { Exit(taken); }
        }

        public bool ContainsKey(TKey key)
        {
            bool taken = false;
            try
            {
                Enter(ref taken);
                return _index.ContainsKey(key);
            }
            finally { Exit(taken); }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            bool taken = false;
            try
            {
                Enter(ref taken);
                if (_index.TryGetValue(key, out var node))
                {
                    value = node.Value.Value;
                    return true;
                }
                value = default(TValue);
                return false;
            }
            finally { Exit(taken); }
        }

        /// <summary>
        /// 移除指定的鍵，鍵不存在時回傳 false
        /// </summary>
        public bool Remove(TKey key)
        {
            bool taken = false;
            try
            {
                Enter(ref taken);
                if (!_index.TryGetValue(key, out var node))
                    return false;
                _index.Remove(key);
                _order.Remove(node);
                return true;
            }
            finally { Exit(taken); }
        }

        public void Clear()
        {
            bool taken = false;
            try
            {
                Enter(ref taken);
                _index.Clear();
                _order.Clear();
            }
            finally { Exit(taken); }
        }

        /// <summary>
        /// 依加入順序列舉當下內容的複本
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            KeyValuePair<TKey, TValue>[] items;
            bool taken = false;
            try
            {
                Enter(ref taken);
                items = new KeyValuePair<TKey, TValue>[_order.Count];
                _order.CopyTo(items, 0);
            }
            finally { Exit(taken); }
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Enter(ref bool taken)
        {
            if (_threadSafe)
                Monitor.Enter(_sync, ref taken);
        }

        private void Exit(bool taken)
        {
            if (taken)
                Monitor.Exit(_sync);
        }
    }
}
