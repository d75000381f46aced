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
        MasterCanceled,
        /// <summary> 下單機已接受, 尚未送往券商或洗價機 </summary>
        [Description("委託送出中")]
        Sending,
        /// <summary> 子單已送往券商, 等待回報 </summary>
        [Description("初始中")]
        CsSending,
        /// <summary> 洗價機等待觸價中 </summary>
        [Description("洗價中")]
        InWashPrice,
        [Description("已掛出未成交")]
        New_Sent,
        [Description("已掛出有成交")]
        PartFilled,
        [Description("取消中")]
        Cancel_Requested,
        /// <summary> 改單: 刪舊單中, 刪完後以新價量重送 </summary>
        改單中,
        /// <summary> 追價: 未成交的讓價單刪單中, 刪完後改以市價重送 </summary>
        [Description("追價退守中")]
        Trans,
        狀態預查中,
        /// <summary> 策略下架單的模擬成交 </summary>
        [Description("模擬成交")]
        OrderCreateFilled,
        /// <summary> 下單機斷線後狀態不明 </summary>
        [Description("無狀態")]
        NoneState,
        /// <summary> 重新啟動時還原的未結案委託 </summary>
        [Description("狀態異常")]
        Exception,
        [Description("刪單失敗")]
        CancelFail,
        [Description("送單失敗")]
        SendFail
    }
}
