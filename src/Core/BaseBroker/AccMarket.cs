using System;

namespace Core.BaseBroker
{
    /// <summary>
    /// 帳號可交易的市場, 旗標可合併 (市場代號 0~15). Stored as a number in AccRec.PersistentString.
    /// </summary>
    [Flags]
    public enum AccMarket
    {
        None = 0,
        /// <summary> 台股 </summary>
        TwStk = 1,
        /// <summary> 台期 </summary>
        TwFut = 2,
        /// <summary> 複委託 </summary>
        FrStk = 4,
        /// <summary> 國外期貨 </summary>
        FrFut = 8,
        All = TwStk | TwFut | FrStk | FrFut
    }
}
