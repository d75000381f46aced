/*
 * Keeps one Setting per trade module and finds the module whose order group handles an order.
 * CreateSetting builds the stock or futures BaseSetting, wraps it and stores it under its module.
 * GetOrderSetting walks the stored settings until one yields an order setting. Dispose disposes
 * every setting and then empties the map.
 */
using System;
using System.Collections.Generic;
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.OrderGroupList;

namespace Core.PELRATOR.SettingList
{
    /// <summary>
    /// 各交易模組的設定 (模組 -> Setting)
    /// </summary>
    public class SettingList : Dictionary<ETradeModule, Setting>, IDisposable
    {
        /// <summary>
        /// 建立並加入模組的設定: 證券為 StockSetting, 期貨為 FutureSetting (設定存於 regPath 機碼下)
        /// </summary>
        public Setting CreateSetting(ETradeModule module, MCKind kind, string caption, string regPath, string defaultLogPath)
        {
            BaseSetting baseSetting;
            // Only STOCK gets a StockSetting; every other module value gets a FutureSetting.
            if (module == ETradeModule.STOCK)
            {
                baseSetting = new StockSetting(kind, regPath, caption, defaultLogPath);
            }
            else
            {
                baseSetting = new FutureSetting(kind, regPath, caption, defaultLogPath);
            }
            var setting = new Setting(module, baseSetting);
            // The indexer replaces any earlier entry for the same module, where Add would throw.
            this[module] = setting;
            return setting;
        }

        /// <summary>
        /// 依委託模組名稱與商品取得委託設定及其所屬的模組設定; 委託模組沒有此商品而設為使用預設時,
        /// 以商品本身的預設委託設定下單. 找不到時回傳 null
        /// </summary>
        public OrderSetting GetOrderSetting(ref string orderGroupName, string masterSymbol, out Setting setting)
        {
            foreach (var item in Values)
            {
                // A null group name is looked up as the empty name. Settings without this group
                // are skipped, so the first setting in dictionary order that has the group decides
                // the result.
                OrderGroup group = item.Base.OrderGroup(orderGroupName ?? "");
                if (group == null)
                {
                    continue;
                }
                OrderSetting orderSetting;
                if (!group.TryGetValue(masterSymbol, out orderSetting) && group.UseDefault)
                {
                    // The fallback uses the master symbol itself, not a modified one. Its market
                    // comes from the setting type: stock settings give the stock market, and all
                    // others give TW futures.
                    orderSetting = new OrderSetting() { MasterSymbol = masterSymbol, SymbolMod = new SymbolMod(masterSymbol, false), Market = item.Base.Type == SettingType.Stock ? MarketType.Stock : MarketType.TWFuture };
                }
                // When a group lacks the symbol and UseDefault is off, orderSetting is still null
                // from the failed TryGetValue, and the search moves on to the next setting.
                if (orderSetting != null)
                {
                    setting = item;
                    return orderSetting;
                }
            }
            setting = null;
            return null;
        }

        public void Dispose()
        {
            foreach (var setting in Values)
            {
                setting.Dispose();
            }
            Clear();
        }
    }
}
