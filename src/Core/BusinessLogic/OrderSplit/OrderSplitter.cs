/*
 * Splits one order request into several broker orders whose quantities add up to the request.
 * SplitOrder cuts the absolute quantity into pieces and passes each signed piece to CreateOrder.
 * CreateOrder asks the given broker to build the order. For AdvancedOrderParam input it also
 * copies the extra grouping and original-value fields onto the order. OrderParam and
 * AdvancedOrderParam are plain mutable carriers for these inputs.
 */
using System;
using System.Collections.Generic;

using Broker = Core.BaseBroker.BaseBroker;
using MarketType = Core.BaseBroker.MarketType;
using OrderPType = Core.BaseBroker.OrderPType;
using OrderEType = Core.BaseBroker.OrderEType;
using TimeInForce = Core.BaseBroker.TimeInForce;
using Symbol = Core.BaseBroker.Symbol;
using Order = Core.BaseBroker.Order;
using AccRec = Core.BaseBroker.AccRec;

namespace Core.BusinessLogic.OrderSplit
{

    public class OrderParam : IOrderParam
    {
        public Broker Broker { get; set; }
        public AccRec AccRec { get; set; }
        public Symbol Symbol { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public OrderPType Ptype { get; set; }
        public OrderEType Etype { get; set; }
        public TimeInForce Tif { get; set; }
        public string Log { get; set; }
    }

    /// <summary>
    /// These fields are copied unchanged onto every piece, so all pieces of one split share the
    /// same TradeID, OrderID and OrigQty, not their own piece size.
    /// </summary>
    public class AdvancedOrderParam : OrderParam
    {
        public string OrderGroupName { get; set; }
        public int TradeID { get; set; }
        public int OrderID { get; set; }
        public double MultipleQty { get; set; }
        public double MultiplePrice { get; set; }
        public double OrigPrice { get; set; }
        public int OrigQty { get; set; }
        public double O_TriggerPrice { get; set; }
        public bool PreDeal { get; set; }
    }

    public static class OrderSpliter
    {
        public static readonly int MAX_QTY = 5;

        public static List<Order> SplitOrder(Broker broker, OrderParam param, int splitSize = int.MaxValue)
        {
            List<Order> list = new List<Order>();

            int totalQty = Math.Abs(param.Quantity);
            Symbol symb = param.Symbol;

            // Only Limit orders on the HK market are capped at MAX_QTY. Other orders use
            // splitSize, whose default yields one piece with the full quantity. For example,
            // Quantity -12 on an HK limit order gives pieces -5, -5, -2.
            int pieceSize = (param.Ptype == OrderPType.Limit && symb.Market == MarketType.HK) ?
                Math.Min(splitSize, MAX_QTY) : splitSize;

            // Zero counts as positive, but a zero quantity returns an empty list because the loop
            // never runs.
            int sign = (param.Quantity >= 0) ? 1 : -1;

            while (totalQty > 0)
            {
                int size = Math.Min(pieceSize, totalQty) * sign;
                list.Add(CreateOrder(broker, param, size));

                totalQty -= Math.Abs(size);
            }

            return list;
        }

        private static Order CreateOrder(Broker broker, OrderParam param, int qty)
        {
            Order o = broker.CreateOrder(param.AccRec,
                param.Symbol, param.Price, qty, param.Ptype, param.Etype, param.Tif, param.Log);

            // The broker argument, not param.Broker, builds the order and is stored on it.
            o.Broker = broker;

            AdvancedOrderParam ap = param as AdvancedOrderParam;
            if (ap != null)
            {
                o.OrderGroupName = ap.OrderGroupName;
                o.TradeID = ap.TradeID;
                o.OrderID = ap.OrderID;
                o.MultipleQty = ap.MultipleQty;
                o.O_TriggerPrice = ap.O_TriggerPrice;
                o.MultiplePrice = ap.MultiplePrice;
                o.OrigPrice = ap.OrigPrice;
                o.PreDeal = ap.PreDeal;
                o.OrigQuantity = ap.OrigQty;
            }

            return o;
        }
    }

}
