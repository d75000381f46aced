/*
 * Holds the close order type and the update mode used in a rollover. It turns them to and from
 * "key=value" text, with the enums written as numbers and read through SettingText.Pairs.
 */
using System.Collections.Generic;
using Core.BaseBroker;

namespace Core.Setting.Inventory
{
    /// <summary>
    /// 庫存共同設定: the order condition of the rollover's closing orders and the update mode.
    /// </summary>
    public class InventoryCommonSetting : ISettingItemSerializable
    {
        public OrderEType ExitType { get; set; } = OrderEType.Cover;
        public InventoryUpdate UpdateMode { get; set; }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Dictionary<string, string> p = SettingText.Pairs(str);
            string v;
            int i;
            // A missing key or a non-numeric value leaves the current value, so a partial text
            // keeps the defaults. The number is cast to the enum as it is.
            if (p.TryGetValue("ExitType", out v) && int.TryParse(v, out i)) ExitType = (OrderEType)i;
            if (p.TryGetValue("UpdateMode", out v) && int.TryParse(v, out i)) UpdateMode = (InventoryUpdate)i;
        }

        public string ToSerialize()
        {
            return string.Format("ExitType={0},UpdateMode={1}", (int)ExitType, (int)UpdateMode);
        }
    }
}
