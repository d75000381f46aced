/*
 * A dictionary of strike price modes by name whose text goes through SettingText.Groups in both
 * directions, with ToString giving the same text as ToSerialize.
 */
using System.Collections.Generic;

namespace Core.Setting.Future.StrikePrice
{
    /// <summary>
    /// 履約價模組清單, saved as "name[Step=50]name2[...]".
    /// </summary>
    public class StrikePriceModeGroup : Dictionary<string, StrikePriceMode>, ISettingItemSerializable
    {
        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Clear();
            // Clear runs first, so a reload replaces every mode, and the indexer lets a repeated
            // name keep its last text.
            foreach (var g in SettingText.Groups(str)) this[g.Key] = new StrikePriceMode(g.Value);
        }

        public string ToSerialize()
        {
            return SettingText.Groups(this);
        }
    }
}
