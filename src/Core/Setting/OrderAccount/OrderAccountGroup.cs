/*
 * Maps account keys to their quantity multiple. It turns them to and from '|'-separated
 * "key=multiple" items, each written with a trailing '|'.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.Setting.OrderAccount
{
    /// <summary>
    /// 帳號群組: account key → OrderAccountInfo, saved as "key=multiple|key=multiple|".
    /// </summary>
    public class OrderAccountGroup : Dictionary<string, OrderAccountInfo>, ISettingItemSerializable
    {
        public OrderAccountGroup() { }
        public OrderAccountGroup(string txt) { FromString(txt); }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Clear();
            foreach (var item in str.Split('|'))
            {
                var kv = item.Split('=');
                int qty;
                // An item without exactly one '=' or with a non-integer multiple is skipped,
                // including the empty piece after the trailing '|'. A repeated key keeps its last
                // multiple.
                if (kv.Length == 2 && int.TryParse(kv[1], out qty)) this[kv[0]] = new OrderAccountInfo(kv[0], qty);
            }
        }

        public string ToSerialize()
        {
            return string.Concat(Values.Select(o => o.Key + "=" + o.MultipleQty + "|"));
        }
    }
}
