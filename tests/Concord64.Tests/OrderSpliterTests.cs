/*
 * Checks OrderSpliter.SplitOrder with a broker instance that is initialised and disposed inside
 * the test. A Hong Kong limit order of 12 is split into lots of 5, 5 and 2. A Taiwan futures order
 * stays whole unless a cap is passed, and a zero quantity gives no orders.
 */
using System.Linq;
using Core.BaseBroker;
using Core.BusinessLogic.OrderSplit;
using Xunit;
using Broker = ConcordBroker.ConcordBroker;

namespace Concord64.Tests
{
    public class OrderSpliterTests
    {
        [Fact]
        public void CapsOnlyHongKongLimitOrdersAndKeepsTheSide()
        {
            var broker = new Broker();
            broker.Init("康和期貨");
            var acc = AccRec.FetchAccRec(AccMarket.FrStk, "F020000", "9000001", "", "王小明");
            var param = new OrderParam { AccRec = acc, Price = 300, Ptype = OrderPType.Limit, Etype = OrderEType.New, Tif = TimeInForce.Rod };

            param.Symbol = new Symbol("00700", "HKEX", MarketType.HK, CommodityCategory.None);
            // A negative quantity is a sell; each child order carries the Sell side and a positive
            // quantity of its own.
            param.Quantity = -12;
            var hk = OrderSpliter.SplitOrder(broker, param);
            Assert.Equal(new[] { 5, 5, 2 }, hk.Select(o => o.O_Quantity));
            Assert.All(hk, o => Assert.Equal(OrderSide.Sell, o.O_Side1));
            Assert.All(hk, o => Assert.Same(broker, o.Broker));

            param.Symbol = new Symbol("TXF.202612", "TAIFEX", MarketType.TWFuture, CommodityCategory.TX);
            param.Quantity = 12;
            Assert.Equal(new[] { 12 }, OrderSpliter.SplitOrder(broker, param).Select(o => o.O_Quantity));
            // An explicit cap of 5 splits the futures order the same way: 5, 5, then the remainder
            // 2.
            Assert.Equal(new[] { 5, 5, 2 }, OrderSpliter.SplitOrder(broker, param, 5).Select(o => o.O_Quantity));

            param.Quantity = 0;
            // A zero quantity yields an empty list, not a zero-lot order.
            Assert.Empty(OrderSpliter.SplitOrder(broker, param));
            broker.Dispose();
        }
    }
}
