namespace Core.BaseBroker
{
    /// <summary>
    /// 下單機種類 (OEM 版本). PELRATOR is the 0 value, which the app user list sends as an empty kind.
    /// </summary>
    public enum MCKind
    {
        PELRATOR = 0,
        TraderServer,
        OrderFenvivia,
        FenviviaPlus,
        Fenvivia,
        KwayBox,
        YUANTA,
        CAPITAL,
        KGI,
        MASTER_LINK,
        CENTRAL,
        KGI_CTP,
        UFO,
        Master,
        Online,
        TradeStation,
        IB,
        CTP,
        TNS,
        MC2_Future,
        MC3_Future,
        MC4_Future,
        MC5_Future,
        MC6_Future,
        MC7_Future,
        MC8_Future,
        Broker_Wk1_New,
        Capital_core,
        ConcordStock_core,
        SolviTecStock_core,
        NorneMex_core,
        Obbera_Core,
        EVTAVIK_Core,
        ArcherTrading_Core
    }
}
