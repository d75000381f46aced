/*
 * Reuses the futures broker-connection form unchanged, passing a stock setting and the offered
 * broker types.
 */
using System.Collections.Generic;
using Core.BaseBroker;

namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// The stock setting's BrokerConnectForm.
    /// </summary>
    public class BrokerConnectForm : Future.Forms.BrokerConnectForm
    {
        public BrokerConnectForm(StockSetting setting, IEnumerable<BrokerManager.BrokerTypeInfo> types) : base(setting, types) { }
    }
}
