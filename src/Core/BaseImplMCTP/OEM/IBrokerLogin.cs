/*
 * Contract for getting OEM login information and its strategy, and for saving futures and stock
 * broker connection parameters, login information and strategy. The optional arguments default to
 * null or to empty strings.
 */
namespace Core.BaseImplMCTP.OEM
{
    public interface IBrokerLogin
    {
        OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null);
        string GetOEMStrategy(OEMLoginInfo info);
        void SaveFutureBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");
        void SaveStockBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");
        void SaveLoginInfoForDF(OEMLoginInfo info);
        void SaveStrategyForMC(string strategy);
    }
}
