/*
 * Keeps one shared instance that holds the latest price per exchange and symbol and declares
 * events for subscribe and unsubscribe requests; InsertQuote writes the prices.
 */
using System.Collections.Concurrent;

namespace KwayMockExchange
{
    /// <summary>
    /// 模擬交易所的行情 (單例): 保存各商品最新成交價, 供模擬委託撮合;
    /// 商品被訂閱/取消訂閱時以事件通知外部, 讓外部去訂閱/取消真實行情。
    /// </summary>
    public class MockQuote
    {
        public delegate void SymbolEventHandler(string symbol, string exch);

        /// <summary>
        /// 某商品開始需要行情
        /// </summary>
        public event SymbolEventHandler OnSubscribe;

        /// <summary>
        /// 某商品不再需要行情
        /// </summary>
        public event SymbolEventHandler OnUnsubscribeSymbol;

        /// <summary>
        /// The private constructor makes this the only instance, which GetInstance returns.
        /// </summary>
        private static readonly MockQuote _instance = new MockQuote();

        /// <summary>
        /// key: "交易所|商品"
        /// </summary>
        private readonly ConcurrentDictionary<string, decimal> _lastPrices = new ConcurrentDictionary<string, decimal>();

        private MockQuote()
        {
        }

        public static MockQuote GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// 更新商品最新成交價
        /// </summary>
        public void InsertQuote(string symbol, string exch, decimal price)
        {
            // Exch "A" with symbol "B" gives key "A|B"; a later price for that pair replaces the
            // earlier one.
            _lastPrices[exch + "|" + symbol] = price;
        }
    }
}
