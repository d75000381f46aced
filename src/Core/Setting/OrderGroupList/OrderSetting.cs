/*
 * Holds how orders of one master symbol in an order group are handled: the symbol mapping, the
 * market, the mode for each price type, the wash window, and the allowance and split options.
 * GetOrderType turns an order's price type into wash and allowance flags from these modes.
 * FromString and ToSerialize map the properties to and from key=value text, and the GroupSymbol
 * flag is written from SymbolMod.Modes and read back as the second SymbolMod argument.
 */
using System.Collections.Generic;
using System.Globalization;
using Core.BaseBroker;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 商品委託設定 of one master symbol in an order group, saved as "key=value,..." (enums as
    /// numbers).
    /// </summary>
    public class OrderSetting : ISettingItemSerializable
    {
        public string MasterSymbol { get; set; } = "";
        public SymbolMod SymbolMod { get; set; } = new SymbolMod("", false);
        public MarketType Market { get; set; } = MarketType.TWFuture;
        public MarketOrderType MarketOrder { get; set; }
        public LimitOrderType LimitOrder { get; set; }
        public StopOrderType StopOrder { get; set; }
        public StopLimitOrderType StopLimitOrder { get; set; }
        /// <summary> 洗價時段 HHmm </summary>
        public int WashStartTime { get; set; } = 845;
        /// <summary>
        /// End of the wash window, in HHmm like WashStartTime, so 1345 is 13:45.
        /// </summary>
        public int WashEndTime { get; set; } = 1345;
        /// <summary> 讓價點數 </summary>
        public int AllowancePoint { get; set; }
        /// <summary> 提前成交 (預約委託) </summary>
        public bool PreDeal { get; set; }
        /// <summary> 自動拆單口數, 0 for none </summary>
        public int AutoSpliteOrder { get; set; }
        public bool DayTrade { get; set; }
        public double MultiplePrice { get; set; } = 1;
        public StockInOutMode StockMode { get; set; }

        public OrderSetting() { }
        public OrderSetting(string txt) { FromString(txt); }

        /// <summary>
        /// 依價格種類取得是否洗價及讓價: a market order is never washed and takes the allowance
        /// in AutoMarket; a limit, stop or stop-limit order is washed unless Normal and takes the
        /// allowance in Allowance.
        /// </summary>
        public void GetOrderType(OrderPType ptype, out bool wash, out bool allowance)
        {
            // For example, LimitOrder = Allowance gives wash = true and allowance = true, while
            // LimitOrder = Market gives wash = true and allowance = false.
            switch (ptype)
            {
                case OrderPType.Market:
                    wash = false;
                    allowance = MarketOrder == MarketOrderType.AutoMarket;
                    break;
                case OrderPType.Limit:
                    wash = LimitOrder != LimitOrderType.Normal;
                    allowance = LimitOrder == LimitOrderType.Allowance;
                    break;
                case OrderPType.Stop:
                    wash = StopOrder != StopOrderType.Normal;
                    allowance = StopOrder == StopOrderType.Allowance;
                    break;
                case OrderPType.StopLimit:
                    wash = StopLimitOrder != StopLimitOrderType.Normal;
                    allowance = StopLimitOrder == StopLimitOrderType.Allowance;
                    break;
                // Any other price type gets neither wash nor allowance. Both out parameters must
                // be set on every path.
                default:
                    wash = false;
                    allowance = false;
                    break;
            }
        }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            // Keys missing from the text keep their current value, so a new instance keeps the
            // property defaults. Enum numbers are cast as they are read.
            Dictionary<string, string> p = SettingText.Pairs(str);
            string v;
            int i;
            double d;
            if (p.TryGetValue("MasterSymbol", out v)) MasterSymbol = v;
            // GroupSymbol is read only when SymbolMod is present, and only the exact text True
            // sets it, matching the bool text that ToSerialize writes.
            if (p.TryGetValue("SymbolMod", out v)) SymbolMod = new SymbolMod(v, p.ContainsKey("GroupSymbol") && p["GroupSymbol"] == "True");
            if (p.TryGetValue("Market", out v) && int.TryParse(v, out i)) Market = (MarketType)i;
            if (p.TryGetValue("MarketOrder", out v) && int.TryParse(v, out i)) MarketOrder = (MarketOrderType)i;
            if (p.TryGetValue("LimitOrder", out v) && int.TryParse(v, out i)) LimitOrder = (LimitOrderType)i;
            if (p.TryGetValue("StopOrder", out v) && int.TryParse(v, out i)) StopOrder = (StopOrderType)i;
            if (p.TryGetValue("StopLimitOrder", out v) && int.TryParse(v, out i)) StopLimitOrder = (StopLimitOrderType)i;
            if (p.TryGetValue("WashStartTime", out v) && int.TryParse(v, out i)) WashStartTime = i;
            if (p.TryGetValue("WashEndTime", out v) && int.TryParse(v, out i)) WashEndTime = i;
            if (p.TryGetValue("AllowancePoint", out v) && int.TryParse(v, out i)) AllowancePoint = i;
            // Any value other than True, including "true" in lower case, sets false.
            if (p.TryGetValue("PreDeal", out v)) PreDeal = v == "True";
            if (p.TryGetValue("AutoSpliteOrder", out v) && int.TryParse(v, out i)) AutoSpliteOrder = i;
            if (p.TryGetValue("DayTrade", out v)) DayTrade = v == "True";
            // The invariant culture is used on both sides, so a value such as 1.5 still parses
            // under a locale whose decimal separator is a comma.
            if (p.TryGetValue("MultiplePrice", out v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) MultiplePrice = d;
            if (p.TryGetValue("StockMode", out v) && int.TryParse(v, out i)) StockMode = (StockInOutMode)i;
        }

        public string ToSerialize()
        {
            // The invariant culture fixes the number format, and bools come out as True or False,
            // which FromString compares against. Key order does not matter, because FromString
            // looks each key up by name.
            return string.Format(CultureInfo.InvariantCulture,
                "MasterSymbol={0},SymbolMod={1},GroupSymbol={2},Market={3},MarketOrder={4},LimitOrder={5},StopOrder={6},StopLimitOrder={7}," +
                "WashStartTime={8},WashEndTime={9},AllowancePoint={10},PreDeal={11},AutoSpliteOrder={12},DayTrade={13},MultiplePrice={14},StockMode={15}",
                MasterSymbol, SymbolMod.Original, SymbolMod.Modes.ContainsKey(SymbolSettingType.GroupSymbol), (int)Market,
                (int)MarketOrder, (int)LimitOrder, (int)StopOrder, (int)StopLimitOrder,
                WashStartTime, WashEndTime, AllowancePoint, PreDeal, AutoSpliteOrder, DayTrade, MultiplePrice, (int)StockMode);
        }
    }
}
