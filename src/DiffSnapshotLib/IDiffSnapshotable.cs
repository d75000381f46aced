namespace DiffSnapshotLib
{
    /// <summary>
    /// 可比較的數據快照接口
    /// </summary>
    /// <typeparam name="TKey">主鍵類型</typeparam>
    public interface IDiffSnapshotable<TKey>
    {
        /// <summary>
        /// 數據項的唯一標識符
        /// </summary>
        TKey idx { get; set; }

        /// <summary>
        /// 比較當前對象與另一個對象的數據是否相同
        /// </summary>
        /// <param name="other">要比較的另一個對象</param>
        /// <returns>如果數據相同返回true，否則返回false</returns>
        bool IsDataSame(IDiffSnapshotable<TKey> other);
    }
}
