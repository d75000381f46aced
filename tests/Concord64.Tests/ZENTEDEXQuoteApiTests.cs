/*
 * Runs the quote client against an in-process named-pipe quote server. Each test uses its own pipe
 * name so no two tests share a server. Handlers are attached before FunInitalQuot and Connect, so
 * that state changes raised while connecting reach them. Each test then steps through connect,
 * subscribe, publish and read, and waits with TestWait.Until or timed blocking takes instead of
 * fixed sleeps where it can. The tests cover a served tick, the server closing the pipe,
 * reconnecting after that, and Disconnect while an untimed Connect still waits.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DataFeedStub;
using libZENTEDEXQuoteApi;
using Xunit;

namespace Concord64.Tests
{
    public class ZENTEDEXQuoteApiTests
    {
        /// <summary>
        /// The same key is passed to every client these tests create.
        /// </summary>
        private const string AllowKey = "827A47D3-F6E8-4D77-A60A-08B022723A6A";

        [Fact]
        public void ReportsAServedTickOfASubscribedSymbol()
        {
            string pipeName = "ZENTEDEX_" + Guid.NewGuid().ToString("N");
            using (var server = new QuotePipeServer(pipeName))
            {
                server.Start();
                var api = new ZENTEDEXQuoteApi(AllowKey);
                var connected = new ManualResetEventSlim();
                // The tick handler may run on another thread, so the collection hands each tick to
                // the test thread, which takes it with a timeout.
                var ticks = new BlockingCollection<(string exch, string comm, int date, int time, double price)>();
                api.OnConnectState += (state, msg) => { if (state == 1) connected.Set(); };
                api.OnReceive += (exch, comm, date, time, price) => { ticks.Add((exch, comm, date, time, price)); return true; };

                api.FunInitalQuot(0, pipeName);
                api.Connect(5000);
                Assert.True(connected.Wait(10000));
                Assert.Equal(0, api.FunSubscribeCommodity("TAIFEX", "TXF", true, true));
                // A zero return only shows the request was sent, so the test waits until the
                // server reports the subscription before it publishes.
                Assert.True(TestWait.Until(() => server.IsSubscribed("TAIFEX", "TXF")));

                Assert.True(server.PublishTick("TAIFEX", "TXF", new DateTime(2026, 12, 14, 9, 0, 5), 17001, 17000, 17002));

                Assert.True(ticks.TryTake(out var tick, 10000));
                // The time is reported as a yyyyMMdd int and an HHmmss int, so 9:00:05 becomes
                // 90005 with no leading zero. The price is the first of the three numbers
                // published.
                Assert.Equal(("TAIFEX", "TXF", 20261214, 90005, 17001.0), tick);
                // The same tick is also kept as the last price that FunGetQuote reads.
                Assert.True(api.FunGetQuote("TAIFEX", "TXF", out double last));
                Assert.Equal(17001, last);
                api.Disconnect();
            }
        }

        [Fact]
        public void ReportsThatTheServerClosedThePipeAndStopsReading()
        {
            string pipeName = "ZENTEDEX_" + Guid.NewGuid().ToString("N");
            var api = new ZENTEDEXQuoteApi(AllowKey);
            var states = new BlockingCollection<string>();
            var errors = new BlockingCollection<string>();
            api.OnConnectState += (state, msg) => states.Add(state + " " + msg);
            api.OnErrorLog += msg => errors.Add(msg);
            api.FunInitalQuot(0, pipeName);
            using (var server = new QuotePipeServer(pipeName))
            {
                server.Start();
                api.Connect(5000);
                Assert.True(TestWait.Until(() => api.ConnectState));
                // a served tick shows that the client reads the pipe before the server closes it
                Assert.Equal(0, api.FunSubscribeCommodity("TAIFEX", "TXF", true, true));
                Assert.True(TestWait.Until(() => server.IsSubscribed("TAIFEX", "TXF")));
                Assert.True(server.PublishTick("TAIFEX", "TXF", new DateTime(2026, 12, 14, 9, 0, 5), 17001, 17000, 17002));
                Assert.True(TestWait.Until(() => api.FunGetQuote("TAIFEX", "TXF", out double last) && last == 17001));
                // This gives the client a moment on the open pipe before the using block disposes
                // the server and closes it.
                Thread.Sleep(100);
            }

            // A closed pipe is reported as state 0 with this message, and the Assert.Empty below
            // checks that no error log was written for it.
            Assert.True(TestWait.Until(() => states.Contains("0 Pipe連線中斷")));
            // The pause leaves time for any error raised after the state change to arrive before
            // errors is checked.
            Thread.Sleep(200);
            Assert.Empty(errors);
            api.Disconnect();
        }

        [Fact]
        public void ConnectsAgainAfterTheServerClosedThePipe()
        {
            string pipeName = "ZENTEDEX_" + Guid.NewGuid().ToString("N");
            var api = new ZENTEDEXQuoteApi(AllowKey);
            api.FunInitalQuot(0, pipeName);
            using (var server = new QuotePipeServer(pipeName))
            {
                server.Start();
                api.Connect(5000);
                Assert.True(TestWait.Until(() => api.ConnectState));
                // a subscribe that the server reads shows that it took the connection before it closes
                Assert.Equal(0, api.FunSubscribeCommodity("TAIFEX", "TXF", true, true));
                Assert.True(TestWait.Until(() => server.IsSubscribed("TAIFEX", "TXF")));
            }
            // The subscribe written to the closed pipe finds it broken.
            Assert.Equal(0, api.FunSubscribeCommodity("TAIFEX", "MXF", true, true));
            // ConnectState turns false only once the write fails, so the test polls for it.
            Assert.True(TestWait.Until(() => !api.ConnectState));

            // Disconnect runs before the second server starts, so the next Connect begins fresh on
            // the same pipe name.
            api.Disconnect();
            using (var server = new QuotePipeServer(pipeName))
            {
                server.Start();
                api.Connect(5000);
                Assert.True(TestWait.Until(() => api.ConnectState));
                api.Disconnect();
            }
        }

        [Fact]
        public void DisconnectReturnsWhileAConnectWithoutTimeoutWaitsForTheServer()
        {
            var api = new ZENTEDEXQuoteApi(AllowKey);
            api.FunInitalQuot(0, "ZENTEDEX_" + Guid.NewGuid().ToString("N"));
            // A timeout of 0 means no timeout, and no server ever opens this pipe, so the connect
            // keeps waiting. The sleep lets it get under way.
            api.Connect(0);
            Thread.Sleep(500);

            // Disconnect runs on a background thread so that a hang fails the ten-second Join
            // instead of blocking the test run.
            var disconnect = new Thread(api.Disconnect) { IsBackground = true };
            disconnect.Start();
            Assert.True(disconnect.Join(10000));
        }
    }
}
