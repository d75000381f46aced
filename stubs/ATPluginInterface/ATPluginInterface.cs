// Stand-in for the interfaces of the charting host's plug-in type library (ATPluginInterface),
// which cannot be had. Its enums and structs are in src/ATPluginInterface (BrokerAPInterface.cs);
// this file holds only the two interfaces that Core.BaseImplMCTP.BaseImplMCTP implements and
// calls: the trading plug-in that the host drives, and the callback the host hands in to receive
// the plug-in's reports. Each member hands on to one PELRATOR call or event (noted at each).
// Since they name those types, src/Concord64.csproj compiles this file (a link) and Stubs.csproj
// leaves it out.
namespace ATPluginInterface
{
    /// <summary>
    /// 主程式呼叫的下單外掛 (BaseImplMCTP 實作)
    /// </summary>
    public interface IMTPA_BrokerPlugin
    {
        /// <summary> 設定視窗的 CLSID, 主程式以此開啟設定視窗 </summary>
        string PropertyWindowCLSID { get; }

        /// <summary> 連線; 之後的回報都經 callback. → PELRATOR.Start </summary>
        void Connect(IMTPA_BrokerCallback callback);

        /// <summary> 斷線. → PELRATOR.Close </summary>
        void Disconnect();

        /// <summary>
        /// 下單, 回傳委託編號 (回報以此編號). → PELRATOR.GetMCOrderID 給編號, PELRATOR.PlaceOrder 下單
        /// </summary>
        int PlaceOrder(string account, string exchange, string symbol, MTPA_SOrder3 order);

        /// <summary>
        /// 改單: order.ReplacedOrderID 為被改的委託, fields 為改的欄位 (價格、數量).
        /// 回傳委託編號, 負數為拒絕. → PELRATOR.ModifyOrder
        /// </summary>
        int ModifyOrder(MTPA_SOrder3 order, MTPA_ModifiableOrderFields fields);

        /// <summary> 刪單. → PELRATOR.CancelOrder </summary>
        void CancelOrder(int orderID);

        /// <summary>
        /// 要求更新: 持倉 → PELRATOR.QueryInventory (回報 OnPosition), 帳號 → PELRATOR.GetAccountList
        /// (回報 OnAccounts), 委託 → PELRATOR.GetNowAllMasterOrderDatasForDisplay (各母單回報 OnOrderStatus)
        /// </summary>
        void RequestUpdate(MTPA_UpdatableItems items);
    }

    /// <summary>
    /// 主程式交給外掛的回報介面 (BaseImplMCTP 呼叫)
    /// </summary>
    public interface IMTPA_BrokerCallback
    {
        /// <summary> 連線狀態. ← PELRATOR.OnBrokerState (StateFlag.Connected 為已連線) </summary>
        void OnConnectionState(bool connected, string message);

        /// <summary> 可用帳號. ← PELRATOR.OnAccountList </summary>
        void OnAccounts(string[] accounts);

        /// <summary> 委託狀態與委託價、觸發價. ← PELRATOR.OnOrderReply (MasterOrderState 對應 MTPA_OrdrsStatus) </summary>
        void OnOrderStatus(int orderID, MTPA_OrdrsStatus status, double price, double stopPrice, string message);

        /// <summary> 成交. ← PELRATOR.OnDealReply (其後 OnOrderStatus 報成交後的母單狀態) </summary>
        void OnOrderFilled(int orderID, double price, int quantity);

        /// <summary>
        /// 持倉口數 (買正賣負). ← PELRATOR.OnQueryInventoryReply. 其 RpInventory 只有帳號、商品、買賣與口數,
        /// 沒有 MTPA_PositionAttribites 的均價、損益與保證金, 故只報口數
        /// </summary>
        void OnPosition(string account, string symbol, int quantity);
    }
}
