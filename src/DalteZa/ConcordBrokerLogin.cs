/*
 * Signs a broker account in and supplies installation defaults to the login base class.
 * GetOEMLoginInformation first signs a timestamped string with the account's certificate through
 * ucClient. Only when that call returns "120" does it send an HTTP GET with the account, password,
 * certificate serial and signed string, most of them encrypted with keys built from _DRM_KEY and
 * the account. It decrypts the reply with the account and splits it on '|' to decide whether the
 * login succeeded. GenOEMDefaultData packs the static registry paths, file names and download
 * addresses into an OEMDefaultData for the broker type.
 */
using Core.BaseImplMCTP;
using Core.BaseImplMCTP.OEM;
using System;
using Concord.API.Future.Client;
using WebUrl45;

namespace DalteZa
{
    public class ConcordBrokerLogin : ABrokerLogin
    {
        private static string _LOGIN_URL = "https://drmweb.broker.example/CD_MCCheck/DRMCheck.aspx";
        private static string _BROKER_WEB = "https://www.broker.example/multicharts/";
        private static string _DRM_KEY = "<DRM_KEY>";
        private static string _REG_TRDING_SERVER = @"Software\TS Support\Concord MultiCharts64\TraderServer\Concord64";
        private static string _OEM_MC_TYPE = "MC12x64";
        private static string _REG_ROOT = @"Software\TS Support\Concord MultiCharts64";

        protected override string _DataFeedsAESKey { get; } = "<DATAFEEDS_AES_KEY>";

        public ConcordBrokerLogin()
            : base()
        {

        }

        /// <summary>
        /// On any failure path this returns an OEMLoginInfo with only ServerMsg set, and ServerMsg
        /// stays empty when the HTTP response is not successful.
        /// </summary>
        public override OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null)
        {
            string messageForClient = string.Empty;

            string cet = GetCertificateID(acct);
            ucClient _client = new ucClient();
            // The string carries local time to the second in yyyyMMddHHmmss form, so each attempt
            // signs a different string. The same string is sent later, encrypted, as origstr next
            // to the signature.
            string strBeforeSignature = $"Login_{DateTime.Now.ToString("yyyyMMddHHmmss")}_Multicharts_Win";
            string signature, serial, msg;
            string strSignature = _client.GetSignature(cet, strBeforeSignature, out signature, out serial, out msg);
            if (strSignature == "120")
            {
                var http = new HttpAgent(_LOGIN_URL, 100);
                http.IgnoreSSLErrors = false;
                // The account id is encrypted with _DRM_KEY alone, while the password, serial and
                // original string use _DRM_KEY followed by the account, which gives each account
                // its own key.
                http.WithData("idno", Encrypt(_DRM_KEY, acct));
                http.WithData("key", Encrypt(_DRM_KEY + acct, pwd));
                http.WithData("ver", _OEM_MC_TYPE );
                http.WithData("certno", Encrypt(_DRM_KEY + acct, serial));
                http.WithData("signdata", signature);
                http.WithData("origstr", Encrypt(_DRM_KEY + acct, strBeforeSignature));
                http.ExecGet();
                if (http.IsResponseSuccess)
                {
                    var data = http.ResponseContent;
                    var text = Decrypt(acct, data);
                    string[] splits = null;
                    // If Decrypt returns null, Split throws and the catch leaves splits null, so
                    // the else branch below passes text on as the message.
                    try
                    {
                        splits = text.Split(new char[] { '|' });
                    }
                    catch (Exception)
                    {
                    }
                    // Success needs at least two '|'-separated fields, the first starting with
                    // "SUCCESS"; for example "SUCCESS|x" gives two fields, which go whole to
                    // CreateOEMLoginInfo. Any other reply is shown as it is.
                    if ((splits != null) && (splits[0].StartsWith("SUCCESS")) && (splits.Length >= 2))
                    {
                        return this.CreateOEMLoginInfo(acct, pwd, splits);
                    }
                    else
                    {
                        messageForClient = text;
                    }
                }
            }
            else
            {
                messageForClient = $"簽章失敗[{ strSignature }]: { msg }";
            }
            return new OEMLoginInfo() { ServerMsg = messageForClient };
        }

        /// <summary>
        /// The values must follow the OEMDefaultData constructor order: broker type, registry
        /// roots, order executable and installer URL, order SDK file and URL, data feed SDK file
        /// and URL, then the broker web page.
        /// </summary>
        protected override OEMDefaultData GenOEMDefaultData()
        {
            string brokerRegRoot = _REG_ROOT;
            string brokerRegTraderServerRootPath = _REG_TRDING_SERVER;
            string brokerWeb = _BROKER_WEB;
            string orderExe = "Concord MultiCharts64.exe";
            string orderExeUrl = "https://vm-intratest.broker.example:4432/multicharts/康和MultiCharts12完整安裝包x64.exe";

            string ordererSdkFileName = "BravaTia.dll";
            string orderSdkUrl = "https://vm-intratest.broker.example:4432/multicharts/康和MultiCharts12下單元件x64.exe";

            string dataFeedsSDKFileName = "Datafeed.Concord64V2.dll";
            string dataFeedsSDKUrl = "https://vm-intratest.broker.example:4432/multicharts/康和MultiCharts12數據源x64.exe";
            return new OEMDefaultData(typeof(ConcordBroker.ConcordBroker)
                , brokerRegRoot, brokerRegTraderServerRootPath, orderExe, orderExeUrl
                , ordererSdkFileName, orderSdkUrl, dataFeedsSDKFileName, dataFeedsSDKUrl
                , brokerWeb);
        }
    }
}
