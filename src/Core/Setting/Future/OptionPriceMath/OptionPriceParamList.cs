/*
 * A name-keyed dictionary of option price parameters that turns itself into one text and back.
 * FromString replaces every entry, and SettingText.Groups does both the splitting and the joining.
 */
using System.Collections.Generic;

namespace Core.Setting.Future.OptionPriceMath
{
    /// <summary>
    /// 選擇權價格參數清單, saved as "name[param]name2[param]".
    /// </summary>
    public class OptionPriceParamList : Dictionary<string, OptionPriceParam>, ISettingItemSerializable
    {
        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Clear();
            foreach (var g in SettingText.Groups(str)) this[g.Key] = new OptionPriceParam(g.Value);
        }

        public string ToSerialize()
        {
            return SettingText.Groups(this);
        }
    }
}
