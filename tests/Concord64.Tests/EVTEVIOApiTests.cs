/*
 * Tests EVTEVIOApi's price watch. Requests go in through FunSubscribeWM and a worker reports them
 * on OnSubscribeWMState. Ticks go in through FunTickInsert, and an order the tick crosses is
 * reported on OnSubscribeWM. The tests check that only ticks crossing a live order fire it, that a
 * side's full queue refuses requests while the other side still takes them, and that a wrong key
 * is refused at construction.
 */
using System.Collections.Concurrent;
using System.Linq;
using libEVTEVIOApi;
using Xunit;

namespace Concord64.Tests
{
    public class EVTEVIOApiTests
    {
        /// <summary>
        /// This key is passed to every constructor; a wrong key throws ArgumentException.
        /// </summary>
        private const string AllowKey = "<ALLOW_KEY>";

        [Fact]
        public void OrdersFireOnlyOnTicksThatCrossTheirPrice()
        {
            using (var api = new EVTEVIOApi(AllowKey))
            {
                var fired = new ConcurrentQueue<(int id, double price, EnLimitStop type)>();
                var applied = new ConcurrentQueue<(int id, int adm)>();
                api.OnSubscribeWM += (id, symbol, price, type) => fired.Enqueue((id, price, type));
                // Only state 1 counts as an applied request, and the test waits for these counts
                // before it sends ticks.
                api.OnSubscribeWMState += (id, symbol, adm, state) => { if (state == 1) applied.Enqueue((id, adm)); };

                Assert.Equal(0, api.FunSubscribeWM(1, "TAIFEX", "TXF", EnLimitStop.LimitBuy, 100, 0, 0, -1, -1));
                Assert.Equal(0, api.FunSubscribeWM(2, "TAIFEX", "TXF", EnLimitStop.LimitSell, 110, 0, 0, -1, -1));
                Assert.Equal(0, api.FunSubscribeWM(3, "TAIFEX", "TXF", EnLimitStop.LimitBuy, 105, 0, 0, -1, -1));
                Assert.True(TestWait.Until(() => applied.Count == 3));
                // Id 3 is sent again with 1 in the seventh argument, which the tick comment below
                // reads as removing that order.
                Assert.Equal(0, api.FunSubscribeWM(3, "TAIFEX", "TXF", EnLimitStop.LimitBuy, 105, 0, 1, -1, -1));
                Assert.True(TestWait.Until(() => applied.Count == 4));

                // 104 would reach the deleted buy at 105 but neither live order.
                Assert.True(api.FunTickInsert("TAIFEX", "TXF", 20261214, 90000, 104));
                // 99 is at or below buy 1's price of 100, so it fires buy 1.
                Assert.True(api.FunTickInsert("TAIFEX", "TXF", 20261214, 90001, 99));
                // 111 is above sell 2's price of 110, so it fires sell 2.
                Assert.True(api.FunTickInsert("TAIFEX", "TXF", 20261214, 90002, 111));
                Assert.True(TestWait.Until(() => fired.Count == 2));
                // The extra wait gives any wrong firing time to show up before the exact list is
                // compared.
                System.Threading.Thread.Sleep(200);

                // Each firing carries the tick's price, not the order's.
                Assert.Equal(new[] { (1, 99.0, EnLimitStop.LimitBuy), (2, 111.0, EnLimitStop.LimitSell) }, fired.ToArray());
            }
        }

        [Fact]
        public void RefusesARequestWhileItsSideQueueIsFull()
        {
            using (var api = new EVTEVIOApi(AllowKey))
            {
                var busy = new System.Threading.ManualResetEventSlim();
                var release = new System.Threading.ManualResetEventSlim();
                // The handler holds the worker inside the first report until the test releases it.
                api.OnSubscribeWMState += (id, symbol, adm, state) => { busy.Set(); release.Wait(); };

                Assert.Equal(0, api.FunSubscribeWM(0, "TAIFEX", "TXF", EnLimitStop.LimitBuy, 100, 0, 0, -1, -1));
                Assert.True(busy.Wait(10000));
                // The worker is held in the first request's report: 5000 more fill the buy side.
                for (int id = 1; id <= 5000; id++)
                    Assert.Equal(0, api.FunSubscribeWM(id, "TAIFEX", "TXF", EnLimitStop.LimitBuy, 100, 0, 0, -1, -1));
                // The 5001st waiting buy is refused with a non-zero return.
                Assert.NotEqual(0, api.FunSubscribeWM(5001, "TAIFEX", "TXF", EnLimitStop.LimitBuy, 100, 0, 0, -1, -1));
                // A sell still goes in, because each side has its own queue.
                Assert.Equal(0, api.FunSubscribeWM(5002, "TAIFEX", "TXF", EnLimitStop.LimitSell, 110, 0, 0, -1, -1));
                // Lets the held handler return before the api is disposed.
                release.Set();
            }
        }

        [Fact]
        public void RefusesAWrongAllowKey()
        {
            Assert.Throws<System.ArgumentException>(() => new EVTEVIOApi("wrong"));
        }
    }
}
