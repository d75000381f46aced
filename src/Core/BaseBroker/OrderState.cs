namespace Core.BaseBroker
{
    /// <summary>
    /// 子單 (Order) 狀態. A new order is PendingSend until the broker answers its request.
    /// </summary>
    public enum OrderState
    {
        PendingSend,
        /// <summary> 委託成功, 掛單中 </summary>
        OrderOk,
        OrderPartFilled,
        FullFilled,
        OrderCanceled,
        NewRejected,
        WaitResult,
        Wait4Dealing,
        ManualReporting,
        NewReported,
        CancelReported
    }
}
