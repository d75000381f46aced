/*
 * Starts a logon on a wrapped OBDERAApi instance. FunLogon reads the stored data-feed account and
 * password for the constructor's brokerage and the verify server address from the registry. It
 * turns each into a zero-terminated byte array and calls FunOpenStart. The result comes back later
 * through the wrapped API's EvOnConnect, which is forwarded as OnLogonState; exceptions while
 * starting go to OnErrorLog.
 */
using System;
using System.Text;
using KwayExceptionLib;
using libOBDERAApi;
using RegistryKeyRepository;

namespace libOrderVerifyApi
{
    /// <summary>
    /// 下單機權限驗證: OBDERAApi 之上的一層. FunLogon 以券商別的資料源帳密與下單機 ID 向驗證伺服器登入,
    /// 結果非同步由 OnLogonState 回報 (5 = 通過, 30 = 無權限, 33 = 重複登入, -97 = 伺服器錯誤, -98 = 逾時)
    /// </summary>
    public class OrderVerifyApi
    {
        private const string _ALLOW_KEY = "827A47D3-F6E8-4D77-A60A-08B022723A6A";

        /// <summary>
        /// 驗證伺服器位址 (host:port), 放在程式設定機碼 (GlobalData.ApplicationRegPath) 的此值
        /// </summary>
        public const string VERIFY_SERVER_VALUE_NAME = "VerifyServer";
        private const string _DEFAULT_VERIFY_SERVER = "127.0.0.1:6000";

        public delegate void LogonStateEventHandler(string Account, string Pass, string sBrokerNo, int iState, string sMsg);
        public delegate void ErrorLogEventHandler(string cMsg);

        public event LogonStateEventHandler OnLogonState;
        public event ErrorLogEventHandler OnErrorLog;

        private readonly EnBrokerage _brokerage;
        private readonly OBDERAApi _api;

        public OrderVerifyApi(EnBrokerage brokerage, string apiAllowKey)
        {
            _brokerage = brokerage;
            _api = new OBDERAApi(_ALLOW_KEY);
            _api.EvOnConnect += Api_EvOnConnect;
        }

        private void Api_EvOnConnect(int connstate, string cMsg, string sAccount, string sPass, string sBrokerNo)
        {
            // Reorders the wrapped event's arguments: connstate becomes iState and cMsg becomes
            // sMsg.
            OnLogonState?.Invoke(sAccount, sPass, sBrokerNo, connstate, cMsg);
        }

        /// <summary>
        /// 開始驗證下單機 ID; false 表示驗證未能送出
        /// </summary>
        public bool FunLogon(string arkID)
        {
            try
            {
                // With nothing stored, an empty ConnectionParams is used, so the account and
                // password go out as a lone terminator each.
                ConnectionParams dataFeed = ConnectionParams.LoadFromStorage(_brokerage) ?? new ConnectionParams();
                string server = RegistryHelper.GetValue(Core.GlobalData.GlobalData.GetInstance().ApplicationRegPath, VERIFY_SERVER_VALUE_NAME, _DEFAULT_VERIFY_SERVER);
                int colon = server.LastIndexOf(':');
                // Only a FunOpenStart result of 0 counts as sent; the logon outcome itself arrives
                // later through OnLogonState.
                return _api.FunOpenStart(ToAnsi(server.Substring(0, colon)), ToAnsi(server.Substring(colon + 1))
                    , ToAnsi(dataFeed.Account), ToAnsi(dataFeed.Pws), ToAnsi(arkID)) == 0;
            }
            catch (Exception ex)
            {
                OnErrorLog?.Invoke("下單機驗證[" + arkID + "]: " + ex.GetSimplifiedStackTrace());
                return false;
            }
        }

        /// <summary>
        /// 原生函式收以 0 結尾的 ANSI 字串
        /// </summary>
        private static byte[] ToAnsi(string text)
        {
            // Encoding.Default picks the platform's default code page, and the appended \0 becomes
            // the trailing zero byte.
            return Encoding.Default.GetBytes((text ?? "") + "\0");
        }
    }
}
