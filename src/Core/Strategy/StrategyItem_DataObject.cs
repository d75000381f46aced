using System;
using DiffSnapshotLib;
using Newtonsoft.Json;

namespace Core.Strategy
{
    //策略item資料物件
    public class StrategyItem_DataObject : IDiffSnapshotable<string>
    {
        /// <summary>
        /// 主識別碼=>策略識別碼
        /// </summary>
        [JsonProperty("idx")]
        public String idx { get => StrategySymbol; set { } }

        /// <summary>
        /// 策略識別碼
        /// </summary>
        [JsonProperty("s_symb")]
        public String StrategySymbol => $"{MasterSymbolName}_{StrategyName}";

        /// <summary>
        /// 主商品名稱
        /// </summary>
        public String MasterSymbolName { get; set; }

        /// <summary>
        /// 策略名稱
        /// </summary>
        public String StrategyName { get; set; }

        /// <summary>
        /// 規則名稱
        /// </summary>
        public String ActionRuleName { get; set; }

        /// <summary>
        /// 交易帳號名稱
        /// </summary>
        public String AccountInfo { get; set; }

        /// <summary>
        /// 所屬委託群組
        /// </summary>
        public String OrderGroup { get; set; }

        /// <summary>
        /// 持倉量
        /// </summary>
        [JsonProperty("s_qty")]
        public Int32 MarketPosition { get; set; }

        /// <summary>
        /// Newtonsoft serializes this get-only alias under the name "qty", alongside "s_qty".
        /// </summary>
        public Int32 qty { get => MarketPosition; }


        /// <summary>
        /// 已實現損益
        /// </summary>
        [JsonProperty("realized")]
        public Double NetProfit { get; set; }

        /// <summary>
        /// (不含手續費)部位損益
        /// </summary>
        [JsonProperty("pl")]
        public Double PositionProfit { get; set; }

        /// <summary>
        /// Serialized as "unrealized" with the same value as "pl".
        /// </summary>
        public Double unrealized { get => PositionProfit; }

        /// <summary>
        /// 進場均價
        /// </summary>
        [JsonProperty("e_price")]
        public Double EntryPrice { get; set; }

        /// <summary>
        /// 當前回撤
        /// </summary>
        [JsonProperty("dd")]
        public Double DD { get; set; }

        /// <summary>
        /// 最大回撤
        /// </summary>
        [JsonProperty("mdd")]
        public Double MDD { get; set; }

        /// <summary>
        /// 總勝率
        /// </summary>
        public Double Win { get; set; }

        /// <summary>
        /// 獲利係數
        /// </summary>
        public Double ProfitFactor { get; set; }

        /// <summary>
        /// 平均獲益
        /// </summary>
        public Double AvgTrade { get; set; }

        /// <summary>
        /// 總交易次數
        /// </summary>
        public Int32 TotalTrades { get; set; }

        /// <summary>
        /// 手動操作策略賦能
        /// </summary>
        public Boolean ManualEnable { get; set; }

        /// <summary>
        /// 進場日期
        /// </summary>
        public String EntryDate { get; set; }

        /// <summary>
        /// 進場時間
        /// </summary>
        public String EntryTime { get; set; }

        /// <summary>
        /// 最後更新日時
        /// </summary>
        public DateTime LastUpdateDateTime { get; set; }

        /// <summary>
        /// 最後更新日時時間
        /// </summary>
        [JsonProperty("time")]
        public String time
        {
            get => LastUpdateDateTime.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Removes every "/" from EntryDate for the serialized "entryDate" (null without an entry date).
        /// </summary>
        public String entryDate { get => EntryDate?.Replace("/", "");  }

        /// <summary>
        /// 策略狀態
        /// </summary>
        public EStrategyState StrategyState { get; set; }

        /// <summary>
        /// The numeric value of StrategyState, serialized as "state".
        /// </summary>
        public Int32 state { get => (Int32)StrategyState; }

        //---比較區
        public static bool operator ==(StrategyItem_DataObject a, StrategyItem_DataObject b) => a is null ? b is null : a.Equals(b);
        /// <summary>
        /// Defined through ==, so it always gives the opposite result.
        /// </summary>
        public static bool operator !=(StrategyItem_DataObject a, StrategyItem_DataObject b) => !(a == b);

        /// <summary>
        /// Null and objects of other types are never equal. For objects of this type, the result
        /// comes from ArePropertiesEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is StrategyItem_DataObject)) return false;            
            var other = (StrategyItem_DataObject)obj;
            return this.ArePropertiesEqual<StrategyItem_DataObject, string>(other);
        }

        public override int GetHashCode()
        {
            // Equal objects have the same idx, so the hash stays consistent with Equals.
            return idx.GetHashCode();
        }
        /// <summary>
        /// Compares only idx, so this is true for the same master symbol and strategy name even
        /// when the figures differ.
        /// </summary>
        public bool IsSameTarget(StrategyItem_DataObject other)
        {
            return this.idx == other.idx;
        }

        /// <summary>
        /// Requires the exact same runtime type, so a derived type always returns false. Otherwise
        /// it uses ==, which goes through Equals.
        /// </summary>
        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            if (other.GetType() == this.GetType())
            {
                return ((StrategyItem_DataObject)other) == this;
            }
            else
            {
                return false;
            }
        }
    }   
}
