using System.Collections.Generic;
using System.Linq;

namespace Core.BaseBroker
{
    /// <summary>
    /// 委託單池: keeps the orders a broker has sent until they are done (filled, cancelled or
    /// rejected), matches each reply to its order and raises the matching OnProcess*Reply. An order
    /// is found by RegID from the moment it is added, and also by OrderNo once a reply has given it
    /// one.
    /// </summary>
    public class OrderPool
    {
        public delegate void EventProcessReply(ReplyWork reply, Order order);
        public delegate void LogEvent(string msg);

        public event EventProcessReply OnProcessSendReply;
        public event EventProcessReply OnProcessOrderReply;
        public event EventProcessReply OnProcessDealReply;
        public event EventProcessReply OnProcessCancelReply;
        public event LogEvent OnLog;

        private readonly object _locker = new object();
        private readonly Dictionary<string, Order> _regIdOrders;
        private readonly Dictionary<string, Order> _orderNoOrders;

        public OrderPool(int capacity)
        {
            _regIdOrders = new Dictionary<string, Order>(capacity);
            _orderNoOrders = new Dictionary<string, Order>(capacity);
        }

        /// <summary>
        /// 加入送出中的委託單 (its RegID must be set).
        /// </summary>
        public void Add(Order order)
        {
            lock (_locker)
            {
                _regIdOrders[order.RegID] = order;
            }
        }

        /// <summary>
        /// Replies run one at a time, so a broker's Process*Reply never sees two replies at once.
        /// A reply whose order is not kept (unknown, or already done) is only logged.
        /// </summary>
        public void Reply(ReplyWork reply)
        {
            lock (_locker)
            {
                Order order;
                bool found = (reply.Work == ReplyWork.EWork.Send) ?
                    _regIdOrders.TryGetValue(reply.RegID ?? "", out order) :
                    _orderNoOrders.TryGetValue(reply.OrderNo ?? "", out order);
                if (!found)
                {
                    OnLog?.Invoke("回報找不到對應的委託單: " + reply);
                    return;
                }

                switch (reply.Work)
                {
                    case ReplyWork.EWork.Send: OnProcessSendReply?.Invoke(reply, order); break;
                    case ReplyWork.EWork.Order: OnProcessOrderReply?.Invoke(reply, order); break;
                    case ReplyWork.EWork.Deal: OnProcessDealReply?.Invoke(reply, order); break;
                    case ReplyWork.EWork.Cancel: OnProcessCancelReply?.Invoke(reply, order); break;
                }

                if (!string.IsNullOrEmpty(order.OrderNo)) _orderNoOrders[order.OrderNo] = order;
                if (order.State == OrderState.FullFilled || order.State == OrderState.OrderCanceled || order.State == OrderState.NewRejected)
                {
                    _regIdOrders.Remove(order.RegID);
                    if (!string.IsNullOrEmpty(order.OrderNo)) _orderNoOrders.Remove(order.OrderNo);
                }
            }
        }

        /// <summary>
        /// 已送出且尚未完成的委託單
        /// </summary>
        public Order[] WorkingOrders
        {
            get
            {
                lock (_locker)
                {
                    return _regIdOrders.Values.ToArray();
                }
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _regIdOrders.Clear();
                _orderNoOrders.Clear();
            }
        }
    }
}
