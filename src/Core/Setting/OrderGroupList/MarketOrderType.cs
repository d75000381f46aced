using System.ComponentModel;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 市價單模式.
    /// </summary>
    public enum MarketOrderType
    {
        [Description("委託-市價")]
        Normal,
        /// <summary> sent as an allowance limit order; OrderGroup's auto market turns it into a market order </summary>
        [Description("委託-讓價")]
        AutoMarket
    }
}
