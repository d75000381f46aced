// Stand-in for the broker's futures trading server behind Concord.API.Future.Client.ucClient,
// which cannot be had. It runs in-process, one per host name: it logs in the logins it is set up
// with (AddLogin), lists their accounts, takes orders and cancels (each signed with the login's
// certificate, see CertStore), numbers and answers them, fills a market order at once at the last
// price and a limit order when the last price reaches it (SetPrice gives the prices), cancels what
// an IOC or market order leaves, and keeps each account's positions and orders for the queries.
// Every answer goes back asynchronously, from the server's own thread, through the client's events.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Concord.API.Future.Client
{
    public class FutureServer
    {
        private static readonly Dictionary<string, FutureServer> _servers = new Dictionary<string, FutureServer>();

        private readonly Dictionary<string, Tuple<string, AccountInfo[]>> _logins = new Dictionary<string, Tuple<string, AccountInfo[]>>();
        private readonly Dictionary<string, double> _prices = new Dictionary<string, double>();
        private readonly List<Tuple<OrderInfo, ucClient>> _orders = new List<Tuple<OrderInfo, ucClient>>();
        private readonly Dictionary<string, int> _positions = new Dictionary<string, int>();
        private readonly BlockingCollection<Action> _jobs = new BlockingCollection<Action>();
        private int _orderSeq;

        private FutureServer()
        {
            new Thread(() => { foreach (Action job in _jobs.GetConsumingEnumerable()) job(); }) { IsBackground = true }.Start();
        }

        /// <summary> 取得 (或建立) host 的交易主機 </summary>
        public static FutureServer Open(string host)
        {
            lock (_servers)
            {
                FutureServer server;
                if (!_servers.TryGetValue(host, out server)) _servers[host] = server = new FutureServer();
                return server;
            }
        }

        internal static FutureServer Find(string host)
        {
            lock (_servers)
            {
                FutureServer server;
                return _servers.TryGetValue(host ?? "", out server) ? server : null;
            }
        }

        /// <summary> 設定一個登入帳號, its password and the accounts it may trade </summary>
        public void AddLogin(string id, string pwd, params AccountInfo[] accounts)
        {
            Post(() => _logins[id] = Tuple.Create(pwd, accounts));
        }

        /// <summary> 成交價: working limit orders of the commodity that it reaches are filled at it </summary>
        public void SetPrice(string commodity, double price)
        {
            Post(() =>
            {
                _prices[commodity] = price;
                foreach (var o in _orders.Where(o => o.Item1.Status == "W" && o.Item1.Commodity == commodity).ToList())
                    TryFill(o.Item1, o.Item2);
            });
        }

        internal void Post(Action job)
        {
            _jobs.Add(job);
        }

        internal void Logon(ucClient client, string id, string pwd)
        {
            Tuple<string, AccountInfo[]> login;
            bool ok = _logins.TryGetValue(id ?? "", out login) && login.Item1 == pwd;
            client.LogonDone(ok ? this : null, ok ? id : null, ok ? ucClient.OK : "E001", ok ? "登入成功" : "帳號或密碼錯誤");
        }

        internal AccountInfo[] Accounts(string id)
        {
            return _logins[id].Item2;
        }

        private bool IsAccount(string id, string branchNo, string accNo)
        {
            return Accounts(id).Any(a => a.BranchNo == branchNo && a.AccNo == accNo);
        }

        internal OrderInfo NewOrder(ucClient client, string id, OrderInfo order, string signText, string signature)
        {
            order.Code = !IsAccount(id, order.BranchNo, order.AccNo) ? "E101" :
                !CertStore.Verify(id, signText, signature) ? "E102" :
                (order.Qty <= 0) ? "E103" : ucClient.OK;
            if (order.Code != ucClient.OK)
            {
                order.Status = "R";
                order.Message = (order.Code == "E101") ? "帳號錯誤" : (order.Code == "E102") ? "簽章驗證失敗" : "委託數量錯誤";
                return order;
            }
            order.OrderNo = "F" + (++_orderSeq).ToString("D6");
            order.Status = "W";
            order.Message = "委託成功";
            _orders.Add(Tuple.Create(order, client));
            return order;
        }

        /// <summary>
        /// Runs right after the new-order answer: fills at the last price if it reaches the order, and
        /// cancels what an IOC or market order leaves unfilled.
        /// </summary>
        internal void Match(OrderInfo order, ucClient client)
        {
            TryFill(order, client);
            if (order.Status == "W" && (order.Tif == "IOC" || order.PriceType == "MKT"))
            {
                order.CanceledQty = order.Qty - order.FilledQty;
                order.Status = "C";
                order.Message = "IOC/市價單未成交部分取消";
                client.Report(order.Copy());
            }
        }

        private void TryFill(OrderInfo order, ucClient client)
        {
            double last;
            if (!_prices.TryGetValue(order.Commodity, out last)) return;
            bool buy = order.Side == "B";
            if (order.PriceType != "MKT" && (buy ? last > order.Price : last < order.Price)) return;

            int qty = order.Qty - order.FilledQty;
            order.FilledQty += qty;
            order.Status = "F";
            string key = order.BranchNo + "-" + order.AccNo + "|" + order.Commodity;
            int pos;
            _positions.TryGetValue(key, out pos);
            _positions[key] = pos + (buy ? qty : -qty);
            client.Deal(new DealInfo()
            {
                OrderNo = order.OrderNo, Key = order.Key, BranchNo = order.BranchNo, AccNo = order.AccNo,
                Commodity = order.Commodity, Side = order.Side, Price = last, Qty = qty, Time = DateTime.Now.ToString("HHmmssfff")
            });
        }

        internal OrderInfo Cancel(string id, string branchNo, string accNo, string orderNo, string signText, string signature)
        {
            var found = _orders.FirstOrDefault(o => o.Item1.OrderNo == orderNo && o.Item1.BranchNo == branchNo && o.Item1.AccNo == accNo);
            OrderInfo order = (found != null) ? found.Item1 : new OrderInfo() { BranchNo = branchNo, AccNo = accNo, OrderNo = orderNo };
            string code = (found == null || !IsAccount(id, branchNo, accNo)) ? "E201" :
                !CertStore.Verify(id, signText, signature) ? "E102" :
                (order.Status != "W") ? "E202" : ucClient.OK;
            if (code == ucClient.OK)
            {
                order.CanceledQty = order.Qty - order.FilledQty;
                order.Status = "C";
            }
            OrderInfo reply = order.Copy();
            reply.Code = code;
            reply.Message = (code == ucClient.OK) ? "刪單成功" : (code == "E201") ? "查無委託" : (code == "E102") ? "簽章驗證失敗" : "委託已完成，無法刪單";
            return reply;
        }

        internal PositionInfo[] Positions(string id, string branchNo, string accNo)
        {
            if (!IsAccount(id, branchNo, accNo)) return new PositionInfo[0];
            string prefix = branchNo + "-" + accNo + "|";
            return _positions.Where(p => p.Key.StartsWith(prefix) && p.Value != 0).Select(p => new PositionInfo()
            {
                BranchNo = branchNo, AccNo = accNo, Commodity = p.Key.Substring(prefix.Length), Side = (p.Value > 0) ? "B" : "S", Qty = Math.Abs(p.Value)
            }).ToArray();
        }

        internal OrderInfo[] Orders(string id, string branchNo, string accNo)
        {
            if (!IsAccount(id, branchNo, accNo)) return new OrderInfo[0];
            return _orders.Where(o => o.Item1.BranchNo == branchNo && o.Item1.AccNo == accNo).Select(o => o.Item1.Copy()).ToArray();
        }
    }
}
