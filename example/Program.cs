using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterface;
using Concord.API.Future.Client;
using Core.BaseImplMCTP;
using Core.BaseImplMCTP.OEM;
using DalteZa;
using DataFeedStub;
using MCTP.Concord;
using Microsoft.Win32;

namespace Example
{
    /// <summary>
    /// The host's part of the start (there is no host here): sets up the stand-ins as their servers
    /// would be, creates the plug-in as the host does, hands it the host's callback, connects, sends
    /// orders, a modify and a cancel, asks for positions, accounts and orders, and closes. The
    /// permission check refuses, so the broker is never connected and the orders are refused.
    /// </summary>
    internal static class Program
    {
        /// <summary> the trade host that the login saves; here the key of the in-process broker stand-in </summary>
        private const string TradeHost = "tradeapi.broker.example";
        private const string LoginID = "A123456789", Password = "pwd";
        private const string Account = "F020000-1234567-", Exchange = "TAIFEX", Symbol = "TXF1", Commodity = "TXF.202612";

        /// <summary> The host's callback: prints what comes back, and notes the permission check's refusal </summary>
        private class HostCallback : IMTPA_BrokerCallback
        {
            public volatile bool Refused;

            public void OnConnectionState(bool connected, string message)
            {
                Print($"connection {(connected ? "up" : "down")}: {message}");
                Refused |= message.StartsWith("下單機驗證失敗");
            }

            public void OnAccounts(string[] accounts) { Print("accounts: " + string.Join(", ", accounts)); }
            public void OnOrderStatus(int orderID, MTPA_OrdrsStatus status, double price, double stopPrice, string message) { Print($"order {orderID} {status} price={price} stop={stopPrice} {message}"); }
            public void OnOrderFilled(int orderID, double price, int quantity) { Print($"order {orderID} filled {quantity} at {price}"); }
            public void OnPosition(string account, string symbol, int quantity) { Print($"position {account} {symbol} {quantity}"); }
        }

        [STAThread]
        private static void Main()
        {
            // the broker's trading server: the login, its account and a price
            FutureServer broker = FutureServer.Open(TradeHost);
            broker.AddLogin(LoginID, Password, new AccountInfo("F020000", "1234567", "王小明"));
            CertStore.Add(LoginID, DateTime.Today.AddYears(1));
            broker.SetPrice(Commodity, 17000);

            // the host's datafeed: its quote pipe, sending a tick every half second
            string pipe = "ZENTEDEXQuote_" + Guid.NewGuid().ToString("N");
            var feed = new QuotePipeServer(pipe);
            feed.Start();
            new Thread(() => { for (int i = 0; ; i++) { feed.PublishTick(Exchange, Symbol, DateTime.Now, 17000 + i % 5, 16999, 17001); Thread.Sleep(500); } }) { IsBackground = true }.Start();

            // what the host login saves after a passed login (its DRM check refuses here)
            var login = new ConcordBrokerLogin();
            login.SaveFutureBrokerConnectParam(LoginID, Password, TradeHost);
            login.SetFutureParts(true);
            login.SaveLoginInfoForDF(new OEMLoginInfo { BrokerAcct = LoginID, BrokerPwd = Password });

            // the user's own settings: the log folder, a trading mode for the symbol, the datafeed's pipe
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ImplMCTP.CommonRegKey))
            {
                key.SetValue("LogPath", Path.Combine(Path.GetTempPath(), "Concord64Example"));
                key.SetValue(BaseImplMCTP.DATAFEED_PIPE_VALUE_NAME, pipe);
                key.CreateSubKey("Futures").SetValue("OrderGroup", $"預設[|MasterSymbol={Symbol},SymbolMod={Commodity},StopOrder=1,WashStartTime=0,WashEndTime=2359]");
            }

            // the host: it creates the plug-in on its UI thread, whose message loop runs below
            Print("creating ImplMCTP");
            var plugin = new ImplMCTP();
            Print("connecting");
            var callback = new HostCallback();
            plugin.Connect(callback);
            Pump(60000, () => callback.Refused);

            var limit = new MTPA_SOrder3 { Action = MTPA_OrdrActn.eMTPA_OA_Buy, Type = MTPA_OrdrType.eMTPA_OT_Entry, Category = MTPA_OrdrCtgry.eMTPA_OC_Limit, Quantity = 1, LimitPrice = 16990 };
            var stop = new MTPA_SOrder3 { Action = MTPA_OrdrActn.eMTPA_OA_Sell, Type = MTPA_OrdrType.eMTPA_OT_Entry, Category = MTPA_OrdrCtgry.eMTPA_OC_Stop, Quantity = 1, StopPrice = 16950 };
            Print("placing a limit buy and a stop sell");
            int limitId = plugin.PlaceOrder(Account, Exchange, Symbol, limit);
            int stopId = plugin.PlaceOrder(Account, Exchange, Symbol, stop);
            Pump(2000);
            limit.ReplacedOrderID = limitId;
            limit.LimitPrice = 16995;
            Print($"modifying {limitId}: {plugin.ModifyOrder(limit, MTPA_ModifiableOrderFields.eMTPA_MOF_Price)}");
            Print($"cancelling {stopId}");
            plugin.CancelOrder(stopId);
            Pump(2000);
            Print("asking for positions, accounts and orders");
            plugin.RequestUpdate(MTPA_UpdatableItems.eMTPA_UI_Positions | MTPA_UpdatableItems.eMTPA_UI_Accounts | MTPA_UpdatableItems.eMTPA_UI_Orders);
            Pump(2000);
            Print("closing");
            plugin.Disconnect();
            Pump(2000);
            plugin.Dispose();
            feed.Dispose();
            Print("closed");
            Environment.Exit(0);
        }

        /// <summary> The host's UI thread runs its message loop for a while, or until done </summary>
        private static void Pump(int ms, Func<bool> done = null)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until && !(done?.Invoke() ?? false))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static void Print(string text)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} host: {text}");
        }
    }
}
