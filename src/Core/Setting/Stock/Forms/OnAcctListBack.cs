using Core.BaseBroker;

namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// 連線測試取得的可交易帳號.
    /// </summary>
    public delegate void OnAcctListBack(AccRec[] accs);
}
