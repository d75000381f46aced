using System.ComponentModel;

namespace Core.MCOrderInterface
{
    /// <summary>
    /// 母單狀態. The texts are what the order window and the app show (GetEnumDescription).
    /// </summary>
    public enum MasterOrderState
    {
        /// <summary> 已由券商確認的新委託 </summary>
        [Description("委託確認")]
        MasterNew,
        [Description("全部成交")]
        MasterFilled,
        [Description("母單錯誤")]
        MasterRejected,
        /// <summary> 改單後剩餘數量轉為追價單 </summary>
        [Description("正常追價退守")]
        MasterReplaced,
        /// <summary> 未成交即被取消或退單 </summary>
        [Description("市場休市")]
        MasterCanceled
    }
}
