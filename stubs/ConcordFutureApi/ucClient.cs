// Stand-in for Concord.API.Future.Client.ucClient, the broker's futures trading API, which cannot
// be had. The members are the ones the plug-in calls: logon and the account list, new orders and
// cancels, the position and order queries (answered through the events, from the trading
// server's thread, see FutureServer), and the CA calls GetSignature and GetCertStatus on the
// machine's certificates (see CertStore).
using System;
using System.Globalization;
using System.Threading;

namespace Concord.API.Future.Client
{
    public class ucClient
    {
        /// <summary> 成功代碼 of the trading replies </summary>
        public const string OK = "0000";

        public delegate void LogonReplyHandler(string code, string msg);
        public delegate void AccountReplyHandler(AccountInfo[] accounts);
        public delegate void OrderReplyHandler(OrderInfo order);
        public delegate void DealReportHandler(DealInfo deal);
        public delegate void PositionReplyHandler(string branchNo, string accNo, PositionInfo[] positions);
        public delegate void OrderQueryReplyHandler(string branchNo, string accNo, OrderInfo[] orders);

        public event LogonReplyHandler OnLogonReply;
        public event AccountReplyHandler OnAccountReply;
        /// <summary> 新單回覆: OrderNo and Status "W", or Status "R" with the error Code and Message </summary>
        public event OrderReplyHandler OnNewOrderReply;
        /// <summary> 刪單回覆: Status "C" and CanceledQty, or the error Code and Message </summary>
        public event OrderReplyHandler OnCancelOrderReply;
        /// <summary> 委託回報 that no request of the client asked for: the rest of an IOC or market order cancelled </summary>
        public event OrderReplyHandler OnOrderReport;
        public event DealReportHandler OnDealReport;
        public event PositionReplyHandler OnPositionReply;
        public event OrderQueryReplyHandler OnOrderQueryReply;

        private FutureServer _server;
        private string _loginId;

        private FutureServer Server
        {
            get
            {
                if (_server == null) throw new InvalidOperationException("未登入");
                return _server;
            }
        }

        /// <summary> 登入: answered by OnLogonReply with OK, or an error code for an unknown host or a wrong password </summary>
        public void Logon(string host, string id, string pwd)
        {
            FutureServer server = FutureServer.Find(host);
            if (server == null)
                ThreadPool.QueueUserWorkItem(o => OnLogonReply?.Invoke("E000", "無法連線主機 " + host));
            else
                server.Post(() => server.Logon(this, id, pwd));
        }

        internal void LogonDone(FutureServer server, string id, string code, string msg)
        {
            _server = server;
            _loginId = id;
            OnLogonReply?.Invoke(code, msg);
        }

        public void Logout()
        {
            _server = null;
            _loginId = null;
        }

        public void QueryAccounts()
        {
            FutureServer server = Server;
            string id = _loginId;
            server.Post(() => OnAccountReply?.Invoke(server.Accounts(id)));
        }

        /// <summary>
        /// 新單. signature is the login's signature of signText (GetSignature).
        /// </summary>
        public void SendOrder(OrderInfo order, string signText, string signature)
        {
            FutureServer server = Server;
            string id = _loginId;
            order = order.Copy();
            server.Post(() =>
            {
                OrderInfo reply = server.NewOrder(this, id, order, signText, signature);
                OnNewOrderReply?.Invoke(reply.Copy());
                if (reply.Code == OK) server.Match(reply, this);
            });
        }

        public void CancelOrder(string branchNo, string accNo, string orderNo, string signText, string signature)
        {
            FutureServer server = Server;
            string id = _loginId;
            server.Post(() => OnCancelOrderReply?.Invoke(server.Cancel(id, branchNo, accNo, orderNo, signText, signature)));
        }

        public void QueryPositions(string branchNo, string accNo)
        {
            FutureServer server = Server;
            string id = _loginId;
            server.Post(() => OnPositionReply?.Invoke(branchNo, accNo, server.Positions(id, branchNo, accNo)));
        }

        public void QueryOrders(string branchNo, string accNo)
        {
            FutureServer server = Server;
            string id = _loginId;
            server.Post(() => OnOrderQueryReply?.Invoke(branchNo, accNo, server.Orders(id, branchNo, accNo)));
        }

        internal void Report(OrderInfo order)
        {
            OnOrderReport?.Invoke(order);
        }

        internal void Deal(DealInfo deal)
        {
            OnDealReport?.Invoke(deal);
        }

        /// <summary>
        /// 以 certId 的憑證簽署 plainText: "120" with the Base64 signature and the certificate's
        /// serial number, or "999" when the machine has no certificate for certId.
        /// </summary>
        public string GetSignature(string certId, string plainText, out string signature, out string certSerial, out string msg)
        {
            var found = CertStore.Find(certId);
            signature = certSerial = null;
            if (found == null)
            {
                msg = "查無憑證: " + certId;
                return "999";
            }
            signature = CertStore.Sign(found.Item2, plainText);
            certSerial = found.Item1.SerialNumber;
            msg = "簽章成功";
            return "120";
        }

        /// <summary>
        /// 憑證狀態: "000" with the issuer and the expiry date (yyyy/MM/dd), or "999" when the machine
        /// has no certificate for id.
        /// </summary>
        public string GetCertStatus(string id, out string domain, out string expDate, out string statusMsg)
        {
            var found = CertStore.Find(id);
            domain = expDate = null;
            if (found == null)
            {
                statusMsg = "查無憑證";
                return "999";
            }
            domain = found.Item1.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, true);
            expDate = found.Item1.NotAfter.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            statusMsg = (found.Item1.NotAfter < DateTime.Now) ? "憑證已逾期" : "憑證有效";
            return "000";
        }
    }
}
