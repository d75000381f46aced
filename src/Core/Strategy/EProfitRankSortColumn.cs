using System.ComponentModel;

namespace Core.Strategy
{
    /// <summary>
    /// 績效排行的排序欄位, in the order of the ranking grid's columns.
    /// </summary>
    public enum EProfitRankSortColumn
    {
        [Description("策略商品")]
        Name,
        [Description("淨利")]
        NetProfit,
        [Description("獲利因子")]
        ProfitFactor,
        [Description("勝率")]
        Win,
        [Description("交易次數")]
        TotalTrades,
        [Description("平均交易")]
        AvgTrade,
        [Description("DD")]
        DD,
        [Description("MDD")]
        MDD
    }
}
