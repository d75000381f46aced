using System;

namespace Core.MCOrderInterface
{
    /// <summary>
    /// 母單的共用資料. Copied property by property through reflection (MasterOrder_DataObject,
    /// OrderShowViewItem, MasterOrder.GenerateByDataObject), so every member has a setter.
    /// </summary>
    public interface IMCOrder
    {
        /// <summary> 自行管理的委託ID </summary>
        int OrderID { get; set; }
        /// <summary> 交易階段ID </summary>
        int TradeID { get; set; }
        /// <summary> 下單交易帳號名稱 </summary>
        string Account { get; set; }
        /// <summary> 交易所名稱 </summary>
        string Exchange { get; set; }
        /// <summary> 行情上的商品名稱 </summary>
        string MC_SymbolName { get; set; }
        /// <summary> 買賣別數值 (BS) </summary>
        int BS { get; set; }
        /// <summary> 原始下單價種 (SrcPriceType) </summary>
        int OriginalPriceType { get; set; }
        /// <summary> 下單方式數值 </summary>
        int OriginalEntryType { get; set; }
        /// <summary> 有效方式數值 </summary>
        int TimeInForce { get; set; }
        /// <summary> 原始下單掛牌價 </summary>
        double OrigOrderPrice { get; set; }
        /// <summary> 原始下單觸發價 </summary>
        double OrigOrderTriggerPrice { get; set; }
        /// <summary> 原始委託數量 </summary>
        double OrigQty { get; set; }
        /// <summary> 已成交數量 </summary>
        double OrigFilledQty { get; set; }
        /// <summary> 取消數量 </summary>
        double OrigCanceledQty { get; set; }
        /// <summary> 價格倍數 </summary>
        double MultiplePrice { get; set; }
        /// <summary> 母單產生時間 </summary>
        DateTime OrderGenerateTime { get; set; }
        /// <summary> 最後更新時間 </summary>
        DateTime LastUpdateTime { get; set; }
        /// <summary> 母單狀態 </summary>
        MasterOrderState State { get; set; }
        /// <summary> 是否為自動出單 </summary>
        bool IsAutoOrder { get; set; }
        /// <summary> 連結的策略名稱 </summary>
        string LinkedStrategyName { get; set; }
        /// <summary> 是否為策略下架單 </summary>
        bool IsStrategyOffShelves { get; set; }
        /// <summary> 是否需要洗價 </summary>
        bool DoWash { get; set; }
        /// <summary> 是否需要讓價 </summary>
        bool DoAllowance { get; set; }
        /// <summary> 是否為群組商品單 </summary>
        bool IsGroupSymbol { get; set; }
        /// <summary> 是否為帳號群組下單 </summary>
        bool IsAccountGroup { get; set; }
    }
}
