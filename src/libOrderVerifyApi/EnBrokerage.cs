/*
 * Members are numbered from 0 in declaration order, and ConnectionParams uses their names as
 * registry subkeys, so renaming one changes where its data is stored.
 */
namespace libOrderVerifyApi
{
    /// <summary>
    /// 驗證與資料源的券商別: 下單機驗證(PELRATOR)與資料源帳密(BelveLia)依此區分
    /// </summary>
    public enum EnBrokerage
    {
        General = 0,
        YUANTA,
        CAPITAL,
        KGI,
        MASTERLINK,
        CENTRAL,
        KGICTP,
        UFO,
        MasterW,
        Online,
        TradeStation,
        IB,
        Fenvivia,
        CTP,
        TNS,
        Fenvivia_Web
    }
}
