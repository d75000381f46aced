/*
 * Read-only inputs for one order request: broker, account, symbol, price, quantity, price and
 * execution types, time in force and a log text, which OrderSpliter turns into broker orders.
 */
using AccRec = Core.BaseBroker.AccRec;
using Broker = Core.BaseBroker.BaseBroker;
using OrderEType = Core.BaseBroker.OrderEType;
using OrderPType = Core.BaseBroker.OrderPType;
using Symbol = Core.BaseBroker.Symbol;
using TimeInForce = Core.BaseBroker.TimeInForce;

namespace Core.BusinessLogic.OrderSplit
{
    public interface IOrderParam
    {
        Broker Broker { get; }
        AccRec AccRec { get; }
        Symbol Symbol { get; }
        double Price { get; }
        /// <summary>
        /// May be negative; OrderSpliter keeps this sign on every piece and splits only the
        /// absolute value.
        /// </summary>
        int Quantity { get; }
        OrderPType Ptype { get; }
        OrderEType Etype { get; }
        TimeInForce Tif { get; }
        string Log { get; }
    }
}
