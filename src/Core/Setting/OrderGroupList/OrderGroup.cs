/*
 * Holds one order group: the per-symbol order settings keyed by master symbol, plus the auto
 * market options. In the text, the first '|' piece carries the group options as key=value pairs,
 * and each later piece is one OrderSetting.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 委託模組: master symbol → OrderSetting, with the group's auto market setting. Saved as
    /// "AutoMarketOrderMode=,AutoMarketSeconds=,UseDefault=" then "|" and each OrderSetting.
    /// </summary>
    public class OrderGroup : Dictionary<string, OrderSetting>, ISettingItemSerializable
    {
        public EAutoMarketOrderMode AutoMarketOrderMode { get; set; }
        /// <summary> 自動市價秒數 </summary>
        public int AutoMarketSeconds { get; set; } = 3;
        /// <summary> 模組中未列出的商品以預設委託設定交易 </summary>
        public bool UseDefault { get; set; }

        public bool UseAutoMarket
        {
            // True in both enabled modes.
            get { return AutoMarketOrderMode != EAutoMarketOrderMode.Disable; }
        }

        public OrderGroup() { }
        public OrderGroup(string txt) { FromString(txt); }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Clear();
            string[] items = str.Split('|');
            // Split always returns at least one piece, so items[0] exists even for an empty text.
            Dictionary<string, string> p = SettingText.Pairs(items[0]);
            string v;
            int i;
            if (p.TryGetValue("AutoMarketOrderMode", out v) && int.TryParse(v, out i)) AutoMarketOrderMode = (EAutoMarketOrderMode)i;
            // Stays at 3 when the key is missing or is not a number.
            if (p.TryGetValue("AutoMarketSeconds", out v) && int.TryParse(v, out i)) AutoMarketSeconds = i;
            // Unlike the other options, UseDefault is reset to false when the key is absent. Only
            // the exact text True, as written by bool formatting, turns it on.
            UseDefault = p.TryGetValue("UseDefault", out v) && v == "True";
            foreach (var item in items.Skip(1).Where(o => o.Length > 0))
            {
                var setting = new OrderSetting(item);
                // Settings are keyed by the MasterSymbol parsed from their text, so when two share
                // a master symbol the later one is kept.
                this[setting.MasterSymbol] = setting;
            }
        }

        public string ToSerialize()
        {
            // Each setting is prefixed with '|', so an empty group gives just the option text and
            // FromString finds no setting pieces.
            return string.Format("AutoMarketOrderMode={0},AutoMarketSeconds={1},UseDefault={2}", (int)AutoMarketOrderMode, AutoMarketSeconds, UseDefault)
                + string.Concat(Values.Select(o => "|" + o.ToSerialize()));
        }
    }
}
