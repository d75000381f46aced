/*
 * Enums and two fixed-layout order structs describing the orders, order states, positions and
 * symbol fields passed through the plugin interface. The structs use sequential layout with 8-byte
 * packing, so their field order and alignment stay fixed when they are marshalled. MTPA_SOrder3
 * keeps the fields of MTPA_SOrder but splits the single price into stop and limit prices. It also
 * adds a replaced order id and time-in-force fields. Several enums use separate bit values so that
 * members can be OR-ed together.
 */
using System;
using System.Runtime.InteropServices;

namespace ATPluginInterface
{
	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_OrdrActn
	{
		eMTPA_OA_Buy = 0x00000001,        
		eMTPA_OA_Sell = 0x00000002,       

		/// <summary>
		/// Mask covers both side bits, so AND-ing an action with it strips flags such as
		/// IgnoreEmulator; for example Sell|IgnoreEmulator is 6, and 6 &amp; 3 gives 2, which is
		/// Sell.
		/// </summary>
		eMTPA_OA_Mask = 0x00000003,
		eMTPA_OA_IgnoreEmulator = 0x00000004,
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_OrdrType
	{
        /// <summary>
        /// No member is zero, so a zero-initialised order struct holds a Type value that matches no
        /// name here.
        /// </summary>
        eMTPA_OT_Entry = 0x00000001,        
        eMTPA_OT_Exit = 0x00000002,       
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_OrdrCtgry
	{
		/// <summary>
		/// Unsupported is zero, so a zero-initialised order struct reports this category until
		/// Category is set.
		/// </summary>
		eMTPA_OC_Unsupported = 0x00000000,
        eMTPA_OC_Market = 0x00000001,     
		eMTPA_OC_Stop = 0x00000002,       
		eMTPA_OC_Limit = 0x00000003,      
		eMTPA_OC_StopLimit = 0x00000004,  
		eMTPA_OC_MarketRange = 0x00000005,      
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_OrdrsStatus
	{
		/// <summary>
		/// The numeric values do not follow the order of events, since Sent (5) comes after Filled
		/// (3); test states for equality and do not compare their sizes.
		/// </summary>
		eMTPA_OS_PreSubmitted = 0x00000000, // 已輸入
		eMTPA_OS_Submitted   =  0x00000001, // 已送單
		eMTPA_OS_Cancelled    = 0x00000002, // 已刪單
		eMTPA_OS_Filled       = 0x00000003, // 全部成交
		eMTPA_OS_Rejected       = 0x00000004, // 交易所或中介商拒單
		eMTPA_OS_Sent       = 0x00000005, // 交易所已接受
		eMTPA_OS_PreCancelled       = 0x00000006, // 已輸入刪單
		eMTPA_OS_PartiallyFilled       = 0x00000007, // 部分成交
		eMTPA_OS_PreModified       = 0x00000008, // 已輸入改單
		eMTPA_OS_Ignored       = 0x00000009, // 已被Mulpipler略過，成為實體假單，例如處置股、或是只投機模式、不支援指定某些價格區間、不支援指定某類交易等。
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_OrdrsProcessingBasis
	{
		eMTPA_OPB_PerPositionBasis = 0x00000000, //指介面上取得的總口數為完整的交易策略。
		eMTPA_OPB_PerTradeBasis   =  0x00000001, //介面上取得的總口數不是完整策略，需經由本程式在內部完成處理。但由於本程式可取得的資訊有限，因此對於已過期商品仍應回報，不可略過。
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_PositionAttribites
	{
		eMTPA_PA_MarketPositionValue = 0x00000001, //檢查出入金用的總持倉保證金金額
		eMTPA_PA_AvgEntryPrice = 0x00000002,//平均成交價
		eMTPA_PA_OpenPL = 0x00000003, //開倉損益
		eMTPA_PA_RealizedPL = 0x00000004, //平倉損益
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_UpdatableItems
	{
		/// <summary>
		/// Each item has its own bit, so Positions|Orders, which is 5, selects both.
		/// </summary>
		eMTPA_UI_Positions = 0x00000001, //持倉資訊
		eMTPA_UI_Accounts = 0x00000002,  //帳戶資訊
		eMTPA_UI_Orders = 0x00000004,    //訂單資訊
	}

    /// <summary>
    /// Sequential layout with Pack = 8 fixes field order and padding, so reordering or adding
    /// fields changes the layout seen on the other side of the interop.
    /// </summary>
    [GuidAttribute("8D8D602E-78ED-4ECE-80A1-3197E5E5FAD1")]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [Serializable()]
    public struct MTPA_SOrder
    {
		public MTPA_OrdrActn Action;
		public MTPA_OrdrType Type;    
		public MTPA_OrdrCtgry Category;   
		public int Quantity;
        /// <summary>
        /// A single Price field serves every category; MTPA_SOrder3 splits it into separate stop
        /// and limit prices.
        /// </summary>
        public Double Price;
		public int FromEntryID;       
		public System.Int64 tag;    
	}

	[GuidAttribute("35D467E5-7880-4EA3-AFA9-675868864402")]
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[Serializable()]
	public struct MTPA_SOrder3
	{
		public MTPA_OrdrActn Action;
		public MTPA_OrdrType Type;    
		public MTPA_OrdrCtgry Category;   
		public int Quantity;
		public Double StopPrice; 
		public Double LimitPrice; 
		public int FromEntryID;   
		public int ReplacedOrderID;
		public long tag;    
		public MTPA_OrdrTimeInForce TIFType;
		public DateTime TIFGTDDate;
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_OrdrTimeInForce
	{
		/// <summary>
		/// Unsupported is -1 while UNSPECIFIED is 0, so a zero-initialised MTPA_SOrder3 reads as
		/// UNSPECIFIED rather than Unsupported.
		/// </summary>
		eMTPA_TIF_Unsupported = -1,
		eMTPA_TIF_UNSPECIFIED = 0, // Same as GFA
		eMTPA_TIF_DAY = 1,         // Same as GFD
		eMTPA_TIF_GTC = 2 ,        // Good Til Cancelled
		eMTPA_TIF_GTD = 3 ,        // Good Til Date/Time
		eMTPA_TIF_IOC = 4,         // Immediate or Cancel
		eMTPA_TIF_FOK = 5,         // Fill Or Kill - Fill entire order immediately or cancel
		eMTPA_TIF_AON = 6,         // All Or None - Fill entire order or cancel  
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]	
	public enum MTPA_RTPriceType
	{
		eMTPA_RTPT_Ask = 0x00000000,
		eMTPA_RTPT_Bid = 0x00000001,
		eMTPA_RTPT_Trade =  0x00000002,
	}

    [GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]	
	public enum MTPA_ModifiableOrderFields
	{
		/// <summary>
		/// These are bit flags, so Price|Quantity, which is 3, marks both fields as modifiable.
		/// </summary>
		eMTPA_MOF_Price =  0x00000001,
		eMTPA_MOF_Quantity = 0x00000002,
		eMTPA_MOF_Category = 0x00000004,
		eMTPA_MOF_TimeInForce = 0x00000008,
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_SymbolFields
	{
		/// <summary>
		/// All bits set in -1 means ALL contains every field flag, and any flag tested against it
		/// is present; bit 0x2 has no member.
		/// </summary>
		eMTPA_SF_ALL = -1,
		eMTPA_SF_Root = 0x00000001,
		eMTPA_SF_Exchange =  0x00000004,
		eMTPA_SF_Description = 0x00000008,
		eMTPA_SF_Category = 0x00000010,
		eMTPA_SF_Expiry  = 0x00000020,
		eMTPA_SF_PutOrCall  = 0x00000040,
		eMTPA_SF_StrikePrice =  0x00000080,
		eMTPA_SF_Multiplier =  0x00000100,
		eMTPA_SF_Currency =  0x00000200,
	}

	[GuidAttribute("71628194-8143-4364-9001-bcafe47638c6"), Serializable]
	public enum MTPA_TraderProperties
	{
		eMTPA_TP_Account = 0x00000000,  
	}

}
