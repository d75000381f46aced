/*
 * Wraps one trading module's BaseSetting, passes its account-group, connection-test and disconnect
 * events on with this module's own arguments, and routes fills and inventory query replies into
 * it. The constructor chooses the concession rules from the module and subscribes to Base's
 * events, so the BaseSetting passed in must not be null. AddBrokerConnectState links a
 * BrokerWrapper in both directions: Base records the broker's connection state, and the wrapper
 * keeps this setting in its Settings. Inventory writes first go through IsModuleSymbol, so each
 * module stores only its own symbols.
 */
using System;
using System.Collections.Generic;
using Core.BaseBroker;
using Core.BusinessLogic.Concession;
using Core.Setting;
using Core.Setting.BrokerConnect;
using Core.Setting.OrderAccount;

namespace Core.PELRATOR.SettingList
{
    /// <summary>
    /// 一個交易模組的設定: 轉交 Core.Setting 的 FutureSetting 或 StockSetting (Base), 並接上使用它的 BrokerWrapper
    /// </summary>
    public class Setting : IDisposable
    {
        public delegate void AccountGroupEvent(string settingName, Dictionary<string, OrderAccountGroup> list);
        public delegate void BrokerConnectTestEvent(Setting set, BrokerConnectInformation info);
        public delegate void DisconnectBrokerEvent(string[] brokers, bool checkOrder);

        /// <summary> 帳號群組變更 </summary>
        public event AccountGroupEvent OnAccountGroup;
        /// <summary> 設定視窗要求測試連線 </summary>
        public event BrokerConnectTestEvent OnBrokerConnectTest;
        /// <summary> 設定視窗要求中斷連線 (checkOrder: 有未成交委託時先詢問) </summary>
        public event DisconnectBrokerEvent OnDisconnectBroker;

        public Setting(ETradeModule module, BaseSetting baseSetting)
        {
            Module = module;
            Base = baseSetting;
            // STOCK maps to the stock tick rules, and every other module value gets the futures
            // rules.
            ConcessionCalculator = new ConcessionCalculator(module == ETradeModule.STOCK ? Core.BusinessLogic.Concession.Module.Stock : Core.BusinessLogic.Concession.Module.Future);
            // The list is tagged with Base.Type's name so that a listener shared by several
            // settings can tell whose groups changed.
            Base.OnAccountGroup += list => OnAccountGroup?.Invoke(Base.Type.ToString(), list);
            Base.OnBrokerConnectTest += info => OnBrokerConnectTest?.Invoke(this, info);
            // Common.CheckOrderDisconnect is read when the request fires, not when the handler is
            // attached, so later changes to that option still apply.
            Base.OnDisconnectBroker += brokers => OnDisconnectBroker?.Invoke(brokers, Common.CheckOrderDisconnect);
        }

        public ETradeModule Module { get; private set; }
        public BaseSetting Base { get; private set; }
        public CommonSetting Common => Base.Common;
        public BrokerConnectInformationList BrokerConnectInformations => Base.BrokerConnectInformations;

        /// <summary> 讓價計算 (期貨或證券的跳動點規則) </summary>
        public ConcessionCalculator ConcessionCalculator { get; private set; }

        public OrderAccountInfo GetOrderAccount(string name)
        {
            return Base.OrderAccount(name);
        }

        public OrderAccountGroup GetOrderAccountGroup(string groupName)
        {
            return Base.OrderAccountGroup(groupName);
        }

        /// <summary>
        /// 此設定使用該連線: 連線狀態表登錄其 Broker, 連線的狀態與帳號回報同步至此設定
        /// </summary>
        public void AddBrokerConnectState(string brokerKey, BrokerWrapper broker)
        {
            Base.AddBrokerConnectState(brokerKey, broker.Broker);
            // This lets the wrapper reach every setting that uses its connection when it reports
            // fills or inventory.
            broker.Settings.Add(this);
        }

        /// <summary>
        /// 成交回報寫入庫存 (買為正, 賣為負); 只記本模組的商品 (台股為證券, 其餘為期貨)
        /// </summary>
        public void UpdateInventory(DealReplyFlag flag, Order order, DealReplyData deal, string message, BrokerWrapper broker)
        {
            if (IsModuleSymbol(order.Symbol))
            {
                // A 3-lot sell fill adds -3 to the held quantity and a 3-lot buy adds +3; symbols
                // from the other module are skipped.
                Base.UpdateInventory(order.AccRec, order.Symbol, InventoryKind.Futures, order.O_Side1 == OrderSide.Sell ? -deal.ThisQty : deal.ThisQty, order);
            }
        }

        /// <summary>
        /// 庫存查詢回報覆寫庫存數量 (買為正, 賣為負)
        /// </summary>
        public void LoadInventory(RpInventory[] inventories, BrokerWrapper broker)
        {
            foreach (var inventory in inventories)
            {
                if (IsModuleSymbol(inventory.Symbol))
                {
                    // For this account and symbol, the query reply replaces any changes that
                    // earlier fills made.
                    Base.SetInventory(inventory.Account, inventory.Symbol, inventory.Kind, inventory.BuySell == BuySell.Sell ? -inventory.Quantity : inventory.Quantity);
                }
            }
        }

        private bool IsModuleSymbol(Symbol symbol)
        {
            // A TW stock symbol matches only the STOCK module, and any other symbol matches only
            // non-stock modules. For example, a stock symbol in a futures Setting gives true ==
            // false, which is false.
            return Symbol.IsTWStock(symbol.SymbolID) == (Module == ETradeModule.STOCK);
        }

        /// <summary> 行情連線狀態文字 </summary>
        public void SetDataFeedConnectState(string text)
        {
            Base.SetDataFeedConnectStateChanged(text);
        }

        public void Dispose()
        {
            Base.Dispose();
        }
    }
}
