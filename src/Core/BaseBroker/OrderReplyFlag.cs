namespace Core.BaseBroker
{
    /// <summary>
    /// 委託回報種類 (BaseBroker.OnOrderReply).
    /// </summary>
    public enum OrderReplyFlag
    {
        /// <summary> 委託要求已送出 </summary>
        NewOrder,
        /// <summary> 委託成功 </summary>
        OrderOk,
        /// <summary> 委託被拒絕 </summary>
        OrderReject,
        /// <summary> 刪單成功 (含交易所取消 IOC 剩餘口數) </summary>
        CancelOrderOk,
        CancelOrderReject,
        CancelModifyOrderReject,
        /// <summary> Broker 未連線, 委託未送出 </summary>
        SendFail,
        OrderPartiallyFilled,
        OrderFullyFilled
    }
}
