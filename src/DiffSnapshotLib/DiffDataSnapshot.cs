using System;
using System.Collections.Generic;
using System.Linq;

namespace DiffSnapshotLib
{
    /// <summary>
    /// 差異快照處理類，負責比較並生成兩個數據集之間的差異變化
    /// </summary>
    /// <typeparam name="TKey">用於識別數據項的主鍵類型</typeparam>
    /// <typeparam name="TType">實作 IDiffSnapshotable 介面的數據類型</typeparam>
    public class DiffDataSnapshot<TKey, TType> where TType : IDiffSnapshotable<TKey>
    {
        /// <summary>
        /// 新增項目列表
        /// </summary>
        public TType[] Add { get; private set; }

        /// <summary>
        /// 修改項目列表
        /// </summary>
        public TType[] Mod { get; private set; }

        /// <summary>
        /// 刪除項目列表
        /// </summary>
        public TKey[] Del { get; private set; }

        /// <summary>
        /// 判斷是否有任何變更記錄
        /// </summary>
        public bool IsClear => _addList.Count <= 0 && _modList.Count <= 0 && _delList.Count <= 0;

        /// <summary>
        /// 新狀態的數據字典
        /// </summary>
        public Dictionary<TKey, TType> NewState { get; private set; } = new Dictionary<TKey, TType>();

        /// <summary>
        /// 舊狀態的數據字典
        /// </summary>
        public Dictionary<TKey, TType> OldState { get; private set; } = new Dictionary<TKey, TType>();

        /// <summary>
        /// 內部維護的新增項目列表
        /// </summary>
        private List<TType> _addList = new List<TType>();

        /// <summary>
        /// 內部維護的修改項目列表
        /// </summary>
        private List<TType> _modList = new List<TType>();

        /// <summary>
        /// 內部維護的刪除項目ID列表
        /// </summary>
        private List<TKey> _delList = new List<TKey>();

        /// <summary>
        /// 建構差異快照實例
        /// </summary>
        /// <param name="newState">新的數據集合</param>
        /// <param name="oldState">舊的數據集合</param>
        /// <exception cref="ArgumentNullException">當參數為null時拋出</exception>
        public DiffDataSnapshot(TType[] newState, TType[] oldState)
        {
            // 將陣列轉換為以 Id 為主鍵的字典以便快速查找
            NewState = newState.ToDictionary(item => item.idx);
            // ToDictionary throws ArgumentException when two items share an idx, and
            // ArgumentNullException when either array is null, so each array must hold unique
            // keys.
            OldState = oldState.ToDictionary(item => item.idx);

            // 檢查新增或被修改的項目
            foreach (var newItem in NewState)
            {
                // Keys present in both snapshots fall to the else branch, where the item's own
                // IsDataSame decides whether it counts as modified; equal data is left out of
                // every list.
                if (!OldState.ContainsKey(newItem.Key))
                {
                    // 新增項目
                    _addList.Add(newItem.Value);
                }
                else if (!OldState[newItem.Key].IsDataSame(newItem.Value))
                {
                    // 修改項目，使用實例比較方法
                    _modList.Add(newItem.Value);
                }
            }

            // 檢查被刪除的項目
            foreach (var oldItem in OldState)
            {
                // Only the old dictionary is walked here, so a key missing from the new snapshot
                // becomes a deletion and is reported by key only, never as an item.
                if (!NewState.ContainsKey(oldItem.Key))
                {
                    // 刪除項目
                    _delList.Add(oldItem.Value.idx);
                }
            }

            // 將 List 轉換為陣列設置到對應的屬性
            Add = _addList.ToArray();
            // Add and Mod hold items taken from the new snapshot, while Del holds keys taken from
            // the old one. Each array keeps its dictionary's enumeration order.
            Mod = _modList.ToArray();
            Del = _delList.ToArray();
        }
    }
}
