using System;

namespace Core.BaseBroker
{
    /// <summary>
    /// 商品. The M_ fields are the chart (MultiCharts) side, the O_ fields the broker side that the
    /// symbol converter fills in. A code "TXF.202406" gives SymbolID "TXF" and YYYYMM 202406; a code
    /// without '.' (a stock such as "2330") is the SymbolID itself with YYYYMM 0. A symbol whose Side2
    /// is set has a second leg, SymbolID2 in month YYYYMM2 (跨月價差).
    /// </summary>
    public class Symbol
    {
        public Symbol(string code, string exchange, MarketType market, CommodityCategory cate)
        {
            M_Code = code;
            M_Exchange = exchange;
            Market = market;
            Cate = cate;

            string[] tokens = code.Split('.');
            SymbolID = tokens[0];
            int yyyymm;
            if (tokens.Length > 1 && tokens[1].Length >= 6 && int.TryParse(tokens[1].Substring(0, 6), out yyyymm))
                YYYYMM = yyyymm;
        }

        public Symbol(Symbol symbol)
        {
            M_Code = symbol.M_Code;
            M_Exchange = symbol.M_Exchange;
            Market = symbol.Market;
            Cate = symbol.Cate;
            SymbolID = symbol.SymbolID;
            YYYYMM = symbol.YYYYMM;
            SymbolID2 = symbol.SymbolID2;
            YYYYMM2 = symbol.YYYYMM2;
            Side2 = symbol.Side2;
            O_Code = symbol.O_Code;
            O_Exchange = symbol.O_Exchange;
        }

        public string M_Code { get; private set; }
        public string M_Exchange { get; private set; }
        public MarketType Market { get; set; }
        public CommodityCategory Cate { get; private set; }
        /// <summary> 第二腳的類別: the only second leg is another month of the same product </summary>
        public CommodityCategory Cate2
        {
            get { return Cate; }
        }

        /// <summary> 商品代號 (不含月份) </summary>
        public string SymbolID { get; private set; }
        /// <summary> 契約年月, 0 for a symbol without a month </summary>
        public int YYYYMM { get; private set; }

        public BrokerSymbolSide2 Side2 { get; set; }
        public string SymbolID2 { get; set; }
        public int YYYYMM2 { get; set; }

        /// <summary> 第二腳的代碼, in the form of M_Code </summary>
        public string M_Code2
        {
            get { return SymbolID2 + "." + YYYYMM2; }
        }

        /// <summary>
        /// 商品識別碼: M_Code, and for a two-legged symbol both legs, "TXF.202406|TXF.202407".
        /// </summary>
        public string SymbolCode
        {
            get { return (Side2 == BrokerSymbolSide2.None) ? M_Code : M_Code + "|" + M_Code2; }
        }

        /// <summary> Broker 端的商品代碼 </summary>
        public string O_Code { get; set; }
        /// <summary> Broker 端的交易所 </summary>
        public string O_Exchange { get; set; }

        /// <summary>
        /// 台股代號以數字開頭 ("2330", "00878"); futures and options IDs start with a letter.
        /// </summary>
        public static bool IsTWStock(string symbolID)
        {
            return !string.IsNullOrEmpty(symbolID) && Char.IsDigit(symbolID[0]);
        }
    }
}
