/*
 * Defines the JSON shapes exchanged with the app: sign-on and heartbeat messages, request bodies
 * tagged by a term string, publish payloads that split changes into add, mod and del arrays, and
 * the string constants that name actions, terms and publish types. Newtonsoft attributes rename or
 * hide properties, so wire names often differ from C# names. Item types implementing
 * IDiffSnapshotable<string> pair an identity check on idx with a full-value check in IsDataSame,
 * which lets two snapshots be told apart as the same item changed versus a different item. Several
 * wrappers take their values from strategy data objects in their constructors, so they hold a
 * snapshot of those values.
 */
using Core.MCOrderInterface;
using Core.Strategy;
using DiffSnapshotLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace Core.BelveLia.APPJson
{
    #region Connect / Reconnect / Sign On
    public struct APPSignOn_Request
    {
        public string token { get; set; }
    }
    public struct APPSignOn_Publish
    {
        public int state { get; set; }
        public string msg { get; set; }
        public string time { get; set; }
    }
    public struct APPHeartBeat_Request
    {
        public string t { get; set; }
    }
    public struct APPHeartBeat_Response
    {
        public string rt { get; set; }
    }
    #endregion
    /// <summary>
    /// Action names are matched as exact strings, so the spelling Exucute is the wire value itself
    /// and changing it changes what is sent or recognised.
    /// </summary>
    public static class RequestActionTypeNames
    {
        public const string Exucute = "Exucute";
        public const string Query = "Query";
        public const string Subscribe = "Subscribe";
        public const string Unsubscribe = "Unsubscribe";
        public const string h = "h";
    }
    #region Request Terms
    /// <summary>
    /// ConnectState here has the same value as RequestQueryTerms.ConnectState, so the term string
    /// alone does not tell an execute request from a query.
    /// </summary>
    public static class RequestExucuteTerms
    {
        public const string ConnectState = "ConnectState";
        public const string LogUpload = "LogUpload";
        public const string StrategyAction = "StrategyAction";
    }
    public static class RequestQueryTerms
    {
        /// <summary>
        /// Every value comes from nameof, so each string equals its own identifier, and renaming a
        /// constant silently changes the term sent over the wire.
        /// </summary>
        public const string HistoryOrder = nameof(HistoryOrder);//查詢歷史委託/成交
        public const string Account = nameof(Account);//查詢帳號列表
        public const string BrokerType = nameof(BrokerType);//@"查詢券商列表"
        public const string Order = nameof(Order);//查詢委託/成交
        public const string RealPosition = nameof(RealPosition);//查詢真實倉
        public const string StrategyPosition = nameof(StrategyPosition);//查詢策略倉位
        public const string Wash = nameof(Wash);//洗價單
        public const string WarnOrder = nameof(WarnOrder);//注意單
        public const string StrategyMain = nameof(StrategyMain);//策略主控台
        public const string StrategyKPI = nameof(StrategyKPI);
        public const string StrategyList = nameof(StrategyList);//策略列表
        public const string Permissions = nameof(Permissions);//權限查詢
        public const string ConnectState = nameof(ConnectState);//連線狀態
    }
    /// <summary>
    /// Subclasses add their payload beside term: some nest it under a data object, others put
    /// fields at the top level, so the JSON layout differs per request type.
    /// </summary>
    public class BasicAPPRequest
    {        
        public string term { get; set; }
    }
    #region Exucute Terms
    /// <summary>
    /// 變更策略上下架狀態
    /// </summary>
    public class APPChangeStrategyAction_Request: BasicAPPRequest
    {
      
        public APPChangeStrategyAction_ObjectData data { get; set; }
    }
    public class APPChangeStrategyAction_ObjectData
    {
        /// <summary>
        /// 控制
        /// </summary>
        public string[] idxs { get; set; }
        public int state { get; set; }
    }
    public class APPUploadLog_Request : BasicAPPRequest
    {
       
        public LogUploadData data { get; set; }
    }
    public class LogUploadData
    {
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// 業務名稱
        /// </summary>
        public string sales { get; set; }
        /// <summary>
        /// 上傳券商
        /// </summary>
        public string[] bk { get; set; }
        /// <summary>
        /// 紀錄類型 (1 = File, 2 = 訊息, 3 = 網址連結)
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string msg { get; set; }
    }
    /// <summary>
    /// Unlike the strategy-action and log-upload requests, this body puts idx and state at the top
    /// level next to term rather than under data.
    /// </summary>
    public class APPChangeConnectState_Request: BasicAPPRequest
    {
       
       
        public string[] idx { get; set; }
        /// <summary>
        /// 1 = 連線, 2 = 斷線.
        /// </summary>
        public int state { get; set; }
    }
    #endregion
    #region Query Terms
    public class AcctInfo_ForAPP
    {
        public string bk { get; set; }
        public string acct { get; set; }

        /// <summary>
        /// JsonIgnore keeps this key out of the serialized JSON; it exists only for in-process
        /// lookups.
        /// </summary>
        [JsonIgnore]
        public string HashKey
        {
            // The key is the plain concatenation of broker and account; for example bk "A" and
            // acct "123" give "A123".
            get { return this.bk + this.acct; }
        }
    }
    /// <summary>
    /// Filters sit directly beside term instead of inside a data object.
    /// </summary>
    public class APPQueryHistoryOrder_Request : BasicAPPRequest
    {
       
        /// <summary>
        /// {time1,time2}
        /// </summary>
        public string[] range { get; set; }
        public Dictionary<string,int> ownlist { get; set; }
       
    }
    #endregion
    #region Publish Terms
    public class LogInfo_ForApp
    {
        public string time { get; set; }
        public int level { get; set; }
        public string log { get; set; }
    }
    /// <summary>
    /// Log lines are published as an array, so several entries can travel in one message under the
    /// log name.
    /// </summary>
    public class Log_PublishData
    {
        public LogInfo_ForApp[] log { get; set; }
    }

    /// <summary>
    /// Carries one real position for publishing; idx identifies the item across snapshots, while
    /// the other fields decide whether it changed.
    /// </summary>
    public struct Realposition_ForAPP : IDiffSnapshotable<string>
    {
        public string idx { get; set; }
        public string acct { get; set; }
        public string symb { get; set; }        
        public decimal qty { get; set; }

        //==
        public static bool operator ==(Realposition_ForAPP a, Realposition_ForAPP b)
        {
            // Equality is defined once in Equals; both operators route through it, and passing b
            // boxes the struct into the object overload.
            return a.Equals(b);
        }

        //!=
        public static bool operator !=(Realposition_ForAPP a, Realposition_ForAPP b)
        {
            return !(a == b);
        }
       
        public override bool Equals(object obj)
        {
            // Null and other types are rejected before the cast, so the unboxing cast below cannot
            // throw.
            if (obj == null)
                return false;

            if (!(obj is Realposition_ForAPP))
                return false;

            var me = this;
            var other = (Realposition_ForAPP)obj;
            // All four fields must match; the same idx with qty 1 versus qty 2 is unequal here
            // even though IsSamePosition is true.
            return me.idx == other.idx && me.acct == other.acct && me.symb == other.symb  && me.qty == other.qty;
        }

        public override int GetHashCode()
        {
            // The hash comes from the same four fields concatenated; idx "7", acct "A", symb "TX"
            // and qty 3 give the string "7ATX3", whose hash is returned.
            return (idx + acct + symb + qty.ToString()).GetHashCode();
        }

        /// <summary>
        /// Identity test used to pair items across snapshots: only idx is compared, so a changed
        /// qty still counts as the same position.
        /// </summary>
        public bool IsSamePosition(Realposition_ForAPP other)
        {
            return this.idx == other.idx;
        }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            // The type check runs first and && short-circuits, so the cast is only attempted when
            // other really is this struct; a boxed struct reports the struct type from GetType.
            return other.GetType() == this.GetType() && (Realposition_ForAPP)other == this;
        }
    }
    /// <summary>
    /// New and changed items are sent whole in add and mod, while removals in del are plain strings
    /// rather than full items.
    /// </summary>
    public class RealPosition_PublishData
    {
        public Realposition_ForAPP[] add { get; set; }
        public Realposition_ForAPP[] mod { get; set; }
        public string[] del { get; set; }
    }
    /// <summary>
    /// Mirrors the real-position item: idx is the identity and idx, name and state together decide
    /// whether the value changed.
    /// </summary>
    public struct ConnectState_ForApp : IDiffSnapshotable<string>
    {
        public string idx { get; set; }
        public string name { get; set; }
        public int state { get; set; }
        //==
        public static bool operator ==(ConnectState_ForApp a, ConnectState_ForApp b)
        {
            return a.Equals(b);
        }

        //!=
        public static bool operator !=(ConnectState_ForApp a, ConnectState_ForApp b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is ConnectState_ForApp))
                return false;

            var me = this;
            var other = (ConnectState_ForApp)obj;
            // Any difference in name or state with the same idx makes the two unequal, which is
            // what marks an item as modified rather than new.
            return me.idx == other.idx && me.name == other.name && me.state == other.state;
        }

        public override int GetHashCode()
        {
            // For example idx "1", name "Main" and state 1 hash the string "1Main1".
            return (idx + name + state.ToString()).GetHashCode();
        }

        public bool IsSameTarget(ConnectState_ForApp other)
        {
            // Matching on idx alone lets a state change be reported as a modification of the same
            // target.
            return this.idx == other.idx;
        }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other.GetType() == this.GetType() && (ConnectState_ForApp)other == this;
        }
    }
    /// <summary>
    /// Besides the add, mod and del diff arrays this payload has a fourth array, quote, holding the
    /// same item type.
    /// </summary>
    public class ConnectState_PublishData
    {
        public ConnectState_ForApp[] add { get; set; }
        public ConnectState_ForApp[] mod { get; set; }
        public string[] del { get; set; }
        public ConnectState_ForApp[] quote { get; set; }
    }

    /// <summary>
    /// 新增/修改/移除注意逐筆委託回報
    /// </summary>
    public class OrderState_PublishData
    {
        /// <summary>
        /// Order publishes reuse MasterOrder_DataObject directly with no app wrapper, so the
        /// serialized fields are whatever that type exposes.
        /// </summary>
        public MasterOrder_DataObject[] add { get; set; }
        public MasterOrder_DataObject[] mod { get; set; }
        public string[] del { get; set; }
    }
    public class StrategyLog_PublishData
    {
        /// <summary>
        /// log is a public field, not a property; Newtonsoft serializes public fields too, so it
        /// still appears in the JSON under log.
        /// </summary>
        public StrategyLog_ForAPP[] log;
    }
    public class StrategyLog_ForAPP
    {
        /// <summary>
        /// 時間
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// 總合約
        /// </summary>
        public string s_symb { get; set; }
        /// <summary>
        /// 訊息
        /// </summary>
        public string msg { get; set; }
    }
    /// <summary>
    /// idx is written to JSON as o_id, so the app sees o_id while diffing code and IsSamePosition
    /// use idx.
    /// </summary>
    public struct WashState_ForApp : IDiffSnapshotable<string>
    {
        /// <summary>
        /// 單號
        /// </summary>
        [JsonProperty("o_id")]
        public string idx { get; set; }
      
        /// <summary>
        /// 商品
        /// </summary>
        public string symb { get; set; }
        /// <summary>
        /// 委託類別
        /// </summary>
        public int o_type { get; set; }
        /// <summary>
        /// 別側
        /// </summary>
        public int o_side { get; set; }
        /// <summary>
        /// 洗價
        /// </summary>
        public decimal w_price { get; set; }
        /// <summary>
        /// 現價
        /// </summary>
        public decimal? market { get; set; }
        /// <summary>
        /// 移除
        /// </summary>
        public bool hide { get; set; }

        //==
        public static bool operator ==(WashState_ForApp a, WashState_ForApp b)
        {
            return a.Equals(b);
        }

        //!=
        public static bool operator !=(WashState_ForApp a, WashState_ForApp b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is WashState_ForApp))
                return false;

            var me = this;
            var other = (WashState_ForApp)obj;


            // market is a nullable decimal: two nulls compare equal, and null against any value
            // compares unequal, so gaining or losing a market price marks the item as changed.
            return
                me.idx == other.idx &&
                me.market == other.market &&
                me.w_price == other.w_price &&                
                me.o_side == other.o_side &&                               
                me.symb == other.symb &&
                me.o_type == other.o_type &&
                me.hide == other.hide;
        }

        public override int GetHashCode()
        {
            // Nullable ToString gives an empty string when there is no value; idx "5", market
            // null, symb "TX", w_price 100, o_side 1, o_type 2 and hide false hash the string
            // "5TX10012False".
            return (idx + market.ToString() + symb + w_price.ToString() + o_side.ToString() +
                o_type.ToString() + hide.ToString()).GetHashCode();
        }

        public bool IsSamePosition(WashState_ForApp other)
        {
            // Only the order id is compared, so a changed price or hide flag still pairs the two
            // snapshots as the same order.
            return this.idx == other.idx;
        }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            // Same guard as the other items: the type test precedes the cast, and the cast value
            // is compared through the == operator, which uses Equals.
            return other.GetType() == this.GetType() && (WashState_ForApp)other == this;
        }
    }
    public class WashState_PublishData
    {
        public WashState_ForApp[] add { get; set; }
        public WashState_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }
    /// <summary>
    /// Strategy list entries are published as StrategyItem_DataObject directly, with no
    /// app-specific wrapper.
    /// </summary>
    public class StrategyList_PublishData
    {
        public StrategyItem_DataObject[] add { get; set; }
        public StrategyItem_DataObject[] mod { get; set; }
        public string[] del { get; set; }

    }

    /// <summary>
    /// 注意委託回報
    /// </summary>
    public class WarnOrder_PublishData
    {
        /// <summary>
        /// Shares its layout with OrderState_PublishData, but it is a separate type, so each can
        /// change independently.
        /// </summary>
        public MasterOrder_DataObject[] add { get; set; }
        public MasterOrder_DataObject[] mod { get; set; }
        public string[] del { get; set; }
    }

    /// <summary>
    /// Publishes one strategy's position; its identity is the combined symbol built from
    /// MasterSymbolName and StrategyName rather than a stored id.
    /// </summary>
    public class StrategyPosition_ForApp : IDiffSnapshotable<string>
    {
        /// <summary>
        /// Takes six values from the source; StrategySymbol is not copied but rebuilt from the two
        /// names on every read.
        /// </summary>
        public StrategyPosition_ForApp(StrategyItem_DataObject source)
        {
            this.MasterSymbolName = source.MasterSymbolName;
            this.StrategyName = source.StrategyName;
            this.MarketPosition = source.MarketPosition;
            this.NetProfit = source.NetProfit;            
            this.PositionProfit = source.PositionProfit;
            this.EntryPrice = source.EntryPrice;
        }
        /// <summary>
        /// idx reads StrategySymbol and its setter does nothing, so a deserialized idx value is
        /// dropped and idx always follows the two name properties.
        /// </summary>
        [JsonProperty("idx")]
        public string idx { get { return StrategySymbol; } set { } }
        /// <summary>
        /// Read-only and derived: MasterSymbolName "TXF" with StrategyName "A1" gives "TXF_A1"; if
        /// both are null the result is "_", because string concatenation treats null as empty.
        /// </summary>
        [JsonProperty("s_symb")]
        public string StrategySymbol { get { return MasterSymbolName + "_" + StrategyName; } }
        /// <summary>
        /// MasterSymbolName and StrategyName are hidden from JSON, so they reach the app only
        /// inside s_symb.
        /// </summary>
        [JsonIgnore]
        public string MasterSymbolName { get; set; }
        [JsonIgnore]
        public string StrategyName { get; set; }

        [JsonProperty("qty")]
        public int MarketPosition { get; set; }
        [JsonProperty("realized")]
        public double NetProfit { get; set; }
        [JsonProperty("unrealized")]
        public double PositionProfit { get; set; }
        [JsonProperty("e_price")]
        public double EntryPrice { get; set; }

        //==
        public static bool operator ==(StrategyPosition_ForApp a, StrategyPosition_ForApp b)
        {
            // Class operators route through Equals just as the structs do, so the comparison rules
            // live in one place.
            return a.Equals(b);
        }

        //!=
        public static bool operator !=(StrategyPosition_ForApp a, StrategyPosition_ForApp b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is StrategyPosition_ForApp))
                return false;

            var other = (StrategyPosition_ForApp)obj;
            // Field-by-field comparison is delegated to the ArePropertiesEqual extension with the
            // item and key types, so what counts as a change is decided there.
            return this.ArePropertiesEqual<StrategyPosition_ForApp, string>(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsSameTarget(StrategyPosition_ForApp other)
        {
            // Two objects with the same master symbol and strategy name produce the same idx and
            // so count as the same target.
            return this.idx == other.idx;
        }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            // IsDataSame relies on == and therefore on the ArePropertiesEqual comparison in
            // Equals.
            return other.GetType() == this.GetType() && (StrategyPosition_ForApp)other == this;
        }
    }
    public class StrategyPosition_PublishData
    {
        public StrategyPosition_ForApp[] add { get; set; }
        public StrategyPosition_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }

    /// <summary>
    /// idx and MasterSymbolName are one value: idx reads and writes MasterSymbolName, so each
    /// serialized object carries that value twice, as idx and as symb.
    /// </summary>
    public class MasterSymbolStrategy_ForAPP : IDiffSnapshotable<string>
    {
        /// <summary>
        /// Takes nine counts and positions from the view item and turns the update time into a
        /// string.
        /// </summary>
        public MasterSymbolStrategy_ForAPP(MasterSymbolStrategyViewItem source)
        {
            this.MasterSymbolName = source.MasterSymbolName;
            this.StrategyPosition = source.StrategyPosition;
            this.TruePosition = source.TruePosition;
            this.StrategyCount = source.StrategyCount;
            this.RunningStrategyCount = source.RunningStrategyCount;
            this.WashCount = source.WashCount;
            this.BrokerWorkingCount = source.BrokerWorkingCount;
            this.BrokerWorkingMarketOrderCount = source.BrokerWorkingMarketOrderCount;
            this.IncompleteCount = source.IncompleteCount;
            // The format yields 14 digits, year first with a 24-hour clock, so the strings sort in
            // time order; the text is fixed at construction and does not follow later source
            // updates.
            this.LastUpdateTime = source.LastUpdateDateTime.ToString("yyyyMMddHHmmss");
        }


        /// <summary>
        /// 使用 MasterSymbolName 作為 idx
        /// </summary>
        [JsonProperty("idx")]
        public string idx { get { return MasterSymbolName; } set { MasterSymbolName = value; } }
        /// <summary>
        /// 總合約
        /// </summary>
        [JsonProperty("symb")]
        public string MasterSymbolName { get; set; }
        /// <summary>
        /// 策略倉位
        /// </summary>
        [JsonProperty("s_qty")]
        public int StrategyPosition { get; set; }
        /// <summary>
        /// 真實倉位
        /// </summary>
        [JsonProperty("r_qty")]
        public int TruePosition { get; set; }
        
        /// <summary>
        /// 全部策略
        /// </summary>
        [JsonProperty("s_cnt")]
        public int StrategyCount { get; set; }
        /// <summary>
        /// 上架中策略
        /// </summary>
        [JsonProperty("s_act_cnt")]
        public int RunningStrategyCount { get; set; }
        /// <summary>
        /// 洗價總數
        /// </summary>
        [JsonProperty("w_cnt")]
        public int WashCount { get; set; }
        /// <summary>
        /// 待成交
        /// </summary>
        [JsonProperty("wait_order")]
        public int BrokerWorkingCount { get; set; }
        /// <summary>
        /// 市價單
        /// </summary>
        [JsonProperty("maket_order")]
        public int BrokerWorkingMarketOrderCount { get; set; }
        /// <summary>
        /// 部份委託
        /// </summary>
        [JsonProperty("s_part_order")]
        public int IncompleteCount { get; set; }
        /// <summary>
        /// 最後更新時間
        /// </summary>
        [JsonProperty("l_time")]
        public string LastUpdateTime { get; set; }
      
       
        //==
        public static bool operator ==(MasterSymbolStrategy_ForAPP a, MasterSymbolStrategy_ForAPP b)
        {
            // Both operators route through Equals, which includes LastUpdateTime, so a new
            // timestamp alone is enough to make two snapshots differ.
            return a.Equals(b);
        }

        //!=
        public static bool operator !=(MasterSymbolStrategy_ForAPP a, MasterSymbolStrategy_ForAPP b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is MasterSymbolStrategy_ForAPP))
                return false;

            var other = (MasterSymbolStrategy_ForAPP)obj;
            // Comparison is delegated to ArePropertiesEqual for this type.
            return this.ArePropertiesEqual<MasterSymbolStrategy_ForAPP, string>(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsSameTarget(MasterSymbolStrategy_ForAPP other)
        {
            // Identity is the master symbol name, so one entry exists per master symbol in a
            // snapshot.
            return this.idx == other.idx;
        }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            // The type check guards the cast; the data comparison then goes through == and Equals.
            return other.GetType() == this.GetType() && (MasterSymbolStrategy_ForAPP)other == this;
        }
    }
    public class StrategyMain_PublishData
    {
        public MasterSymbolStrategy_ForAPP[] add { get; set; }
        public MasterSymbolStrategy_ForAPP[] mod { get; set; }
        public string[] del { get; set; }
    }

    /// <summary>
    /// 策略績效 App用的
    /// </summary>
    public class StrategyKPI_ForApp : IDiffSnapshotable<string>
    {
        /// <summary>
        /// Takes eleven values from the source, including StrategySymbol directly, unlike
        /// StrategyPosition_ForApp, which rebuilds it. idx reads and writes StrategySymbol, so both
        /// idx and s_symb carry the same string in the JSON.
        /// </summary>
        public StrategyKPI_ForApp(StrategyItem_DataObject source)
        {
            this.StrategySymbol = source.StrategySymbol;
            this.MarketPosition = source.MarketPosition;
            this.NetProfit = source.NetProfit;
            this.PositionProfit = source.PositionProfit;
            this.EntryPrice = source.EntryPrice;
            this.DD = source.DD;
            this.MDD = source.MDD;
            this.Win = source.Win;
            this.ProfitFactor = source.ProfitFactor;
            this.AvgTrade = source.AvgTrade;
            this.TotalTrades = source.TotalTrades;
        }
        /// <summary>
        /// 使用 StrategySymbol 作為 idx
        /// </summary>
        [JsonProperty("idx")]
        public string idx { get { return StrategySymbol; } set { StrategySymbol = value; } }
        /// <summary>
        /// 策略名稱
        /// </summary>
        [JsonProperty("s_symb")]
        public string StrategySymbol { get; set; }
        /// <summary>
        /// 倉位
        /// </summary>
        [JsonProperty("s_qty")]
        public int MarketPosition { get; set; }
        /// <summary>
        /// Netprofit
        /// </summary>
        [JsonProperty("netprofit")]
        public double NetProfit { get; set; }
        /// <summary>
        /// PositionProfit
        /// </summary>
        [JsonProperty("pl")]
        public double PositionProfit { get; set; }
        /// <summary>
        /// EntryPrice
        /// </summary>
        [JsonProperty("e_price")]
        public double EntryPrice { get; set; }
        /// <summary>
        /// DD
        /// </summary>
        [JsonProperty("dd")]
        public double DD { get; set; }
        /// <summary>
        /// MDD
        /// </summary>
        [JsonProperty("mdd")]
        public double MDD { get; set; }
        /// <summary>
        /// Win
        /// </summary>
        [JsonProperty("win")]
        public double Win { get; set; }
        /// <summary>
        /// ProfitFactor
        /// </summary>
        [JsonProperty("factor")]
        public double ProfitFactor { get; set; }
        /// <summary>
        /// AvgTrade
        /// </summary>
        [JsonProperty("avg_trade")]
        public double AvgTrade { get; set; }
        /// <summary>
        /// TotalTrades
        /// </summary>
        [JsonProperty("count")]
        public int TotalTrades { get; set; }
        //==
        public static bool operator ==(StrategyKPI_ForApp a, StrategyKPI_ForApp b)
        {
            return a.Equals(b);
        }

        //!=
        public static bool operator !=(StrategyKPI_ForApp a, StrategyKPI_ForApp b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is StrategyKPI_ForApp))
                return false;

            var other = (StrategyKPI_ForApp)obj;
            // Whether a KPI item counts as changed is decided by ArePropertiesEqual over this
            // type's properties.
            return this.ArePropertiesEqual<StrategyKPI_ForApp, string>(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsSameTarget(StrategyKPI_ForApp other)
        {
            // Items pair by strategy symbol, so a change in any KPI value for that symbol is a
            // modification, not an addition.
            return this.idx == other.idx;
        }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            // Same guarded cast as the other items before comparing through ==.
            return other.GetType() == this.GetType() && (StrategyKPI_ForApp)other == this;
        }
    }
    /// <summary>
    /// Uses the same add, mod and del layout as the other publish payloads.
    /// </summary>
    public class StrategyKPI_PublishData
    {
        public StrategyKPI_ForApp[] add { get; set; }
        public StrategyKPI_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }
    #endregion
    #endregion
    #region Subscribe
    /// <summary>
    /// These are string literals, not nameof, so renaming a constant keeps its wire value. Nine of
    /// them (Order, RealPosition, StrategyPosition, Wash, WarnOrder, StrategyMain, StrategyKPI,
    /// StrategyList, ConnectState) hold the same strings as RequestQueryTerms; Log and
    /// StrategyActionLog have no matching query term.
    /// </summary>
    public static class SolacePublishTypeNames
    {        
        public const string Order = "Order";        
        public const string Log = "Log";
        public const string RealPosition = "RealPosition";
        public const string StrategyPosition = "StrategyPosition";
        public const string Wash = "Wash";
        public const string WarnOrder = "WarnOrder";        
        public const string StrategyMain = "StrategyMain";
        /// <summary>
        /// "ST" 
        /// 策略異動,策略排程異動,時段性中止交易
        /// </summary>
        public const string StrategyActionLog = "StrategyActionLog";
        public const string StrategyKPI = "StrategyKPI";
        public const string StrategyList = "StrategyList";
        public const string ConnectState = "ConnectState";
    }
    #endregion
}

namespace Core.BelveLia.Enums
{
    /// <summary>
    /// Values are implicit, 0 to 3 in declaration order, so inserting or reordering members changes
    /// their numbers; the Description text is only available through reflection.
    /// </summary>
    public enum EAPPNotificationType {
        [System.ComponentModel.Description("連線狀態")]
        ConnectState,
        [System.ComponentModel.Description("委託回報")]
        OrderReply,
        [System.ComponentModel.Description("成交回報")]
        DealReply,
        [System.ComponentModel.Description("策略上下架紀錄")]
        StrategyLog,
    }
    /// <summary>
    /// Values are explicit, so members can be reordered without changing the numbers sent or
    /// received.
    /// </summary>
    public enum EServicesRspCodeType
    {
        /// <summary>
        /// 代表成功，且應該消除所有警告
        /// </summary>
        [System.ComponentModel.Description("代表成功，且應該消除所有警告")]
        Success = 0,
        /// <summary>
        /// 代表失敗，但是不為強制剔除的狀況，通常為伺服器端的問題，標記警告，但暫時不做處理，直到多次不成功才會強制剔除
        /// </summary>
        [System.ComponentModel.Description("代表失敗，但是不為強制剔除的狀況，通常為伺服器端的問題，標記警告，但暫時不做處理，直到多次不成功才會強制剔除")]
        Warn = 1,
        /// <summary>
        /// 代表失敗，而且應該強制剔除，並不幫忙重新連線
        /// </summary>
        [System.ComponentModel.Description("代表失敗，而且應該強制剔除，並不幫忙重新連線")]
        Kick = 2,
        /// <summary>
        /// 代表伺服器要求重新連線，收到時下單機應進行重連
        /// </summary>
        [System.ComponentModel.Description("代表伺服器要求重新連線，收到時下單機應進行重連")]
        Reconnect = 3,
    }
    //伺服器狀態
    public enum APPConnecterState
    {
        /// <summary>
        /// Members are numbered implicitly, Init 0, Inited 1, Connected 2, in declaration order.
        /// </summary>
        [System.ComponentModel.Description("初始化中")]
        Init,
        [System.ComponentModel.Description("初始化完成")]
        Inited,
        [System.ComponentModel.Description("連接成功")]
        Connected
    }
}
