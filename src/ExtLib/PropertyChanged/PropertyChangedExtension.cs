/*
 * Raises a property's change notification, then those of every property that depends on it through
 * [ChangeDependOn] marks, directly or through other dependents. For each type, the marks are read
 * once by reflection into a map from a depended-on name to its dependents. The maps are cached in
 * one concurrent dictionary shared by all calls, and InvokeExt walks them breadth-first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace ExtLib.PropertyChanged
{
    /// <summary>
    /// PropertyChangedEventHandler 的擴充方法
    /// </summary>
    public static class PropertyChangedExtension
    {
        /// <summary>
        /// 每個型別: 被相依的屬性名稱 -> 直接相依於它的屬性名稱 (由 [ChangeDependOn] 建立, 只建一次)
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, List<string>>> _dependents =
            new ConcurrentDictionary<Type, Dictionary<string, List<string>>>();

        /// <summary>
        /// 發出 e 的變更通知, 接著對 sender 型別上所有 [ChangeDependOn(e.PropertyName)] 的屬性發出通知,
        /// 並依序往下(相依於相依屬性者)展開; 每個名稱只發一次, 所以循環的標記不會無限遞迴.
        /// </summary>
        public static void InvokeExt(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            handler(sender, e);

            // 空名稱代表全部屬性都已變更, 不需展開
            if (string.IsNullOrEmpty(e.PropertyName)) return;

            // Under a race GetOrAdd may run BuildDependents twice, but both maps are equal, so
            // either result serves.
            var map = _dependents.GetOrAdd(sender.GetType(), BuildDependents);
            // The starting name is marked as raised up front, so a loop of marks (A on B, B on A)
            // never raises it again.
            var raised = new HashSet<string> { e.PropertyName };
            var pending = new Queue<string>();
            pending.Enqueue(e.PropertyName);
            while (pending.Count > 0)
            {
                List<string> names;
                if (!map.TryGetValue(pending.Dequeue(), out names)) continue;
                foreach (var name in names)
                {
                    // Order is breadth-first: with C on B and B on A, a change to A raises A, then
                    // B, then C.
                    if (!raised.Add(name)) continue;
                    handler(sender, new PropertyChangedEventArgs(name));
                    pending.Enqueue(name);
                }
            }
        }

        private static Dictionary<string, List<string>> BuildDependents(Type type)
        {
            var map = new Dictionary<string, List<string>>();
            // Non-public instance properties are scanned as well.
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                foreach (ChangeDependOnAttribute attr in prop.GetCustomAttributes(typeof(ChangeDependOnAttribute), true))
                {
                    List<string> list;
                    if (!map.TryGetValue(attr.PropertyName, out list))
                    {
                        list = new List<string>();
                        map.Add(attr.PropertyName, list);
                    }
                    // A repeated mark of the same name on one property adds it only once.
                    if (!list.Contains(prop.Name)) list.Add(prop.Name);
                }
            }
            return map;
        }
    }
}
