/*
 * Keeps the rollover settings as a list and turns it to and from one '|'-joined text, each piece
 * read by the SwitchInventory text constructor and written by its ToString.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.Setting.Future.SwitchInventory
{
    /// <summary>
    /// 轉倉設定清單, saved as SwitchInventory texts joined by '|'.
    /// </summary>
    public class SwitchInventoryGroup : List<SwitchInventory>, ISettingItemSerializable
    {
        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Clear();
            // Empty pieces, such as those of an empty text or a trailing '|', are skipped, and a
            // repeated account and symbol gives two entries.
            AddRange(str.Split('|').Where(o => o.Length > 0).Select(o => new SwitchInventory(o)));
        }

        public string ToSerialize()
        {
            return string.Join("|", this.Select(o => o.ToString()));
        }
    }
}
