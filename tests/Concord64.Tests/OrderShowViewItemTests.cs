/*
 * Builds rows for the order view from a snapshot diff of master orders. The first order's copy
 * goes through JSON and changes state, so the diff reports it as modified; a second order with a
 * new ID is reported as added. Each row's side, price type, state and time text is then checked.
 */
using System;
using System.Linq;
using Core.MCOrderInterface;
using Core.UI;
using DiffSnapshotLib;
using KWTools.JsonSupport;
using Xunit;

namespace Concord64.Tests
{
    public class OrderShowViewItemTests
    {
        [Fact]
        public void RowsFollowTheOrderSnapshotForAFilledAndARejectedOrder()
        {
            var time = new DateTime(2024, 3, 15, 21, 30, 5);
            var working = new MasterOrder_DataObject()
            {
                OrderID = 7, MC_SymbolName = "TXF", Account = "F001", BS = (int)BS.Buy, OrigQty = 2,
                OriginalPriceType = (int)SrcPriceType.PRICE_TYPE_LIMIT, OrigOrderPrice = 17000,
                OrderGenerateTime = time, State = MasterOrderState.MasterNew, LinkedStrategyName = "S1"
            };
            // The order file keeps it as JSON; the engine copies it again on every snapshot.
            var filled = new MasterOrder_DataObject(JsonHelper.Deserialize<MasterOrder_DataObject>(JsonHelper.Serialize(working)))
            {
                State = MasterOrderState.MasterFilled, OrigFilledQty = 2
            };
            // ID 8 is absent from the old list, so the diff reports it as added.
            var rejected = new MasterOrder_DataObject()
            {
                OrderID = 8, MC_SymbolName = "MXF", BS = (int)BS.Sell,
                OriginalPriceType = (int)SrcPriceType.PRICE_TYPE_MARKET, State = MasterOrderState.MasterRejected
            };

            // The new list comes first and the old one second, as the Add and Mod results show.
            var diff = new DiffDataSnapshot<int, MasterOrder_DataObject>(new[] { filled, rejected }, new[] { working });
            Assert.Equal(new[] { 8 }, diff.Add.Select(x => x.OrderID));
            Assert.Equal(new[] { 7 }, diff.Mod.Select(x => x.OrderID));

            var row = new OrderShowViewItem(diff.Mod[0]);
            // The filled quantity of 2 equals OrigQty, and the row shows the fully filled state
            // text.
            Assert.Equal(("TXF", "F001", "S1", 2.0), (row.MC_SymbolName, row.Account, row.LinkedStrategyName, row.OrigFilledQty));
            Assert.Equal(("買", "限價", "全部成交"), (row.BSstring, row.OrderType, row.OrderState));
            // Time text is year, month and day, each followed by its character, then 24-hour time,
            // all zero padded.
            Assert.Equal("2024年03月15日21:30:05", row.OrderTime);

            row = new OrderShowViewItem(diff.Add[0]);
            // A market sell in the rejected state shows the master-order error text.
            Assert.Equal(("賣", "市價", "母單錯誤"), (row.BSstring, row.OrderType, row.OrderState));
        }
    }
}
