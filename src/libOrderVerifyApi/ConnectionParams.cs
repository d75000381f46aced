/*
 * Reads and writes three string values under HKCU, at RegistryRoot plus a subkey named after the
 * brokerage enum member, e.g. ...\DataFeeds\KGI.
 */
using Microsoft.Win32;

namespace libOrderVerifyApi
{
    /// <summary>
    /// 資料源登入帳密: 登入時存入登錄檔(每個券商別一個機碼), 驗證與 App 服務由此讀取
    /// </summary>
    public class ConnectionParams
    {
        /// <summary>
        /// 資料源登入的登錄機碼根 (HKCU)
        /// </summary>
        public static string RegistryRoot { get; set; } = @"Software\TS Support\DataFeeds";

        public string Account { get; set; }
        public string Pws { get; set; }
        public string BrokerUserID { get; set; }

        /// <summary>
        /// 讀取券商別的資料源帳密; 未曾存入時為 null
        /// </summary>
        public static ConnectionParams LoadFromStorage(EnBrokerage brokerage)
        {
            // OpenSubKey opens read-only and returns null when the key is absent, which is the
            // only case that returns null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryRoot + "\\" + brokerage))
            {
                if (key == null)
                {
                    return null;
                }
                // Missing values fall back to empty strings; a value stored with a registry type
                // other than string becomes null through the as cast.
                return new ConnectionParams()
                {
                    Account = key.GetValue("Account", "") as string,
                    Pws = key.GetValue("Pws", "") as string,
                    BrokerUserID = key.GetValue("BrokerUserID", "") as string
                };
            }
        }

        public void SaveToStorage(EnBrokerage brokerage)
        {
            // CreateSubKey opens the key for writing and creates the path if needed; null
            // properties are written as empty strings.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryRoot + "\\" + brokerage))
            {
                key.SetValue("Account", Account ?? "");
                key.SetValue("Pws", Pws ?? "");
                key.SetValue("BrokerUserID", BrokerUserID ?? "");
            }
        }
    }
}
