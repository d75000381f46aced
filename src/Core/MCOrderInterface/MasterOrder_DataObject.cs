/*
 * Holds a flat copy of one master order's IMCOrder values. It is built either empty, for
 * deserialization, or from any IMCOrder source by reflection. It also compares itself with another
 * snapshot of the same kind. idx is the IDiffSnapshotable key: it always returns OrderID, and its
 * setter discards the value, so the key cannot drift from the order ID. IsDataSame tells the
 * snapshot logic whether two entries with that key hold different data.
 */
using System;
using System.Reflection;
using DiffSnapshotLib;

namespace Core.MCOrderInterface
{
    /// <summary>
    /// 母單資料物件: the serializable copy of a master order for the order file, the windows and the
    /// app, keyed by OrderID.
    /// </summary>
    public class MasterOrder_DataObject : IMCOrder, IDiffSnapshotable<int>
    {
        /// <summary>
        /// 主識別碼=>委託ID
        /// </summary>
        public int idx { get => OrderID; set { } }

        public int OrderID { get; set; }
        public int TradeID { get; set; }
        public string Account { get; set; }
        public string Exchange { get; set; }
        public string MC_SymbolName { get; set; }
        public int BS { get; set; }
        public int OriginalPriceType { get; set; }
        public int OriginalEntryType { get; set; }
        public int TimeInForce { get; set; }
        public double OrigOrderPrice { get; set; }
        public double OrigOrderTriggerPrice { get; set; }
        public double OrigQty { get; set; }
        public double OrigFilledQty { get; set; }
        public double OrigCanceledQty { get; set; }
        public double MultiplePrice { get; set; }
        public DateTime OrderGenerateTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public MasterOrderState State { get; set; }
        public bool IsAutoOrder { get; set; }
        public string LinkedStrategyName { get; set; }
        public bool IsStrategyOffShelves { get; set; }
        public bool DoWash { get; set; }
        public bool DoAllowance { get; set; }
        public bool IsGroupSymbol { get; set; }
        public bool IsAccountGroup { get; set; }

        /// <summary> 供反序列化使用 </summary>
        public MasterOrder_DataObject() { }

        /// <summary> 複製來源母單的每個 IMCOrder 屬性 </summary>
        public MasterOrder_DataObject(IMCOrder source)
        {
            // Only properties declared on IMCOrder are copied, so members added to this class but
            // not to the interface stay at their defaults. A null source makes GetValue throw.
            foreach (PropertyInfo prop in typeof(IMCOrder).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                prop.SetValue(this, prop.GetValue(source));
            }
        }

        public bool IsDataSame(IDiffSnapshotable<int> other)
        {
            // Another type, or a null argument, counts as different; otherwise ArePropertiesEqual
            // decides.
            return other is MasterOrder_DataObject data && this.ArePropertiesEqual<MasterOrder_DataObject, int>(data);
        }
    }
}
