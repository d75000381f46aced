/*
 * Parses one pipe-split tick message into a value struct and reports success through IsVerified
 * instead of throwing.
 */
using System;
using System.Globalization;

namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 行情Pipe的成交資料
    /// </summary>
    public struct TickData
    {
        public bool IsVerified;
        public string Exch;
        public string Symb;
        public DateTime TickTime;
        public double LastPrice;
        public double BidPrice;
        public double AskPrice;

        /// <summary>
        /// 解析成交行情: T|交易所|商品|成交時間(yyyyMMddHHmmss)|成交價|$
        /// 或 T|交易所|商品|成交時間|成交價|買價|賣價|$；格式不符時 IsVerified 為 false
        /// </summary>
        public static TickData Parse(string[] fields)
        {
            var tick = new TickData();
            // Any other count returns the default struct with null strings and IsVerified false;
            // field 0 and the last field are never checked.
            if (fields.Length != 6 && fields.Length != 8)
                return tick;
            tick.Exch = fields[1];
            tick.Symb = fields[2];
            // Short-circuits: if the time fails to parse, LastPrice is not parsed and stays 0;
            // Exch and Symb are set either way.
            bool ok = DateTime.TryParseExact(fields[3], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out tick.TickTime)
                && double.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out tick.LastPrice);
            // Six-field messages leave BidPrice and AskPrice at 0.
            if (ok && fields.Length == 8)
                ok = double.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out tick.BidPrice)
                    && double.TryParse(fields[6], NumberStyles.Float, CultureInfo.InvariantCulture, out tick.AskPrice);
            tick.IsVerified = ok;
            return tick;
        }
    }
}
