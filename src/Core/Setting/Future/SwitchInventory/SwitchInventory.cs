using System.Collections.Generic;

namespace Core.Setting.Future.SwitchInventory
{
    /// <summary>
    /// 轉倉設定 of an account's positions in one product (Symbol is the product ID, "TXF"):
    /// the month model that says when and into which month, the mode and the market.
    /// Saved as "Account=,Symbol=,Market=,SwitchMode=,MonthModel=".
    /// </summary>
    public class SwitchInventory
    {
        public string Account { get; set; } = "";
        public string Symbol { get; set; } = "";
        public SiMarket Market { get; set; }
        public SiSwitchMode SwitchMode { get; set; }
        public string MonthModel { get; set; } = "";

        public SwitchInventory() { }

        public SwitchInventory(string txt)
        {
            Dictionary<string, string> p = SettingText.Pairs(txt);
            string v;
            int i;
            if (p.TryGetValue("Account", out v)) Account = v;
            if (p.TryGetValue("Symbol", out v)) Symbol = v;
            if (p.TryGetValue("Market", out v) && int.TryParse(v, out i)) Market = (SiMarket)i;
            if (p.TryGetValue("SwitchMode", out v) && int.TryParse(v, out i)) SwitchMode = (SiSwitchMode)i;
            if (p.TryGetValue("MonthModel", out v)) MonthModel = v;
        }

        public override string ToString()
        {
            return string.Format("Account={0},Symbol={1},Market={2},SwitchMode={3},MonthModel={4}", Account, Symbol, (int)Market, (int)SwitchMode, MonthModel);
        }
    }
}
