/*
 * Reflection helpers for IDiffSnapshotable types: one folds the text of every public instance
 * property into an int hash, the other compares two objects property by property. Both read the
 * properties of the compile-time type T, not the runtime type.
 */
using System;
using System.Reflection;
using System.Text;

namespace DiffSnapshotLib
{
    /// <summary>
    /// IDiffSnapshotable 接口的擴展方法類
    /// </summary>
    public static class DiffSnapshotableExtensions
    {
        /// <summary>
        /// 使用反射生成對象的自定義雜湊碼（通常是生成拼湊字串）。
        /// </summary>
        /// <typeparam name="T">實作 IDiffSnapshotable 的類型</typeparam>
        /// <typeparam name="TKey">主鍵類型</typeparam>
        /// <param name="obj">要計算雜湊碼的對象</param>
        /// <returns>對象的雜湊碼</returns>
        /// <exception cref="ArgumentNullException">當對象為null時拋出</exception>
        public static int GenerateSnapshotHashCode<T, TKey>(this T obj) where T : IDiffSnapshotable<TKey>
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = prop.GetValue(obj);
                // A null property adds the literal text "null", so properties 5 and null build
                // "5null".
                sb.Append(value?.ToString() ?? "null");
            }

            return sb.ToString().GetHashCode();
        }

        /// <summary>
        /// 使用反射比較兩個對象的所有屬性是否相同。
        /// </summary>
        /// <typeparam name="T">實作 IDiffSnapshotable 的類型</typeparam>
        /// <typeparam name="TKey">主鍵類型</typeparam>
        /// <param name="obj1">第一個對象</param>
        /// <param name="obj2">第二個對象</param>
        /// <returns>如果所有屬性都相同則返回 true，否則返回 false</returns>
        public static bool ArePropertiesEqual<T, TKey>(this T obj1, T obj2) where T : IDiffSnapshotable<TKey>
        {
            // Two nulls count as equal, one null as different.
            if (obj1 == null && obj2 == null)
                return true;
            if (obj1 == null || obj2 == null)
                return false;

            foreach (PropertyInfo prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object val1 = prop.GetValue(obj1);
                object val2 = prop.GetValue(obj2);
                if (val1 == null && val2 == null)
                    continue;
                if (val1 == null || val2 == null)
                    return false;
                // Uses each value's own Equals, so boxed numbers compare by value, while reference
                // types without an Equals override compare by reference.
                if (!val1.Equals(val2))
                    return false;
            }

            // Reached only when every property matched; a type with no public properties is always
            // equal.
            return true;
        }
    }
}
