using System.ComponentModel;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 限價單模式: sent as it is, or washed (洗價) until the market reaches its price and then sent
    /// as a market order or as an allowance (讓價) limit order.
    /// </summary>
    public enum LimitOrderType
    {
        [Description("委託")]
        Normal,
        [Description("洗價-市價")]
        Market,
        [Description("洗價-讓價")]
        Allowance
    }
}
