/*
 * Shared login logic for OEM brokers. A subclass supplies the login call, the default data and a
 * key. This base turns a successful reply into an OEMLoginInfo by comparing the component versions
 * it requires with the file versions next to the program, and writes the results under HKCU. The
 * broker connection list is read, changed in place by a delegate, and always written back as JSON,
 * with one entry per broker. Every registry path, file name and broker type comes from OEMDefData,
 * which is built on first use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.BrokerConnect;
using FenviviaCryptography;
using KWTools.JsonSupport;
using libOrderVerifyApi;
using Microsoft.Win32;

namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// OEM 券商登入的基底: 登入結果的解讀、加解密、元件版本, 以及登入後存下的設定
    /// (券商連線存到下單機設定讀取的連線清單, 行情帳密存到 ConnectionParams)
    /// </summary>
    public abstract class ABrokerLogin : IBrokerLogin
    {
        /// <summary>
        /// 行情帳密存放的券商別: TraderServer 的下單機權限驗證 (PELRATOR.InitializeVerifyApi) 以 General 讀取
        /// </summary>
        private const EnBrokerage _DATAFEED_BROKERAGE = EnBrokerage.General;

        /// <summary>
        /// Filled on the first read of OEMDefData.
        /// </summary>
        private OEMDefaultData _oemDefData;

        protected abstract string _DataFeedsAESKey { get; }

        public abstract OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null);

        protected abstract OEMDefaultData GenOEMDefaultData();

        public OEMDefaultData OEMDefData
        {
            // GenOEMDefaultData runs on the first read. If it returns null, it runs again on the
            // next read.
            get { return _oemDefData ?? (_oemDefData = GenOEMDefaultData()); }
        }

        /// <summary> 主程式版本 (主程式資料夾內的檔案版本, 未安裝為空字串) </summary>
        public string MCVersion { get { return GetFileVersion(OEMDefData.OrderExe); } }
        /// <summary> 下單元件版本 </summary>
        public string BKVersion { get { return GetFileVersion(OEMDefData.OrderSdkFileName); } }
        /// <summary> 行情元件版本 </summary>
        public string DFVersion { get { return GetFileVersion(OEMDefData.DataFeedsSdkFileName); } }

        /// <summary>
        /// 簽章用的憑證 ID: 登入帳號即身分證字號
        /// </summary>
        protected virtual string GetCertificateID(string acct)
        {
            return acct;
        }

        /// <summary>
        /// AES 加密 (AESCrypter, 金鑰與 IV 為 key 的 MD5 十六進位字串), 結果為 Base64
        /// </summary>
        protected string Encrypt(string key, string plain)
        {
            // A null plain text is encrypted as an empty string.
            return Convert.ToBase64String(CreateCrypter(key).Encrypt(Encoding.UTF8.GetBytes(plain ?? "")));
        }

        /// <summary>
        /// Encrypt 的反向; 無法解密 (非 Base64、金鑰不符) 時為 null
        /// </summary>
        protected string Decrypt(string key, string cipher)
        {
            try
            {
                // A null or non-Base64 cipher, or a key that fails to decrypt, throws here and
                // ends as null.
                return Encoding.UTF8.GetString(CreateCrypter(key).Decrypt(Convert.FromBase64String(cipher)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static AESCrypter CreateCrypter(string key)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The UTF-8 bytes of the key are hashed to 16 bytes, which give 32 lowercase hex
                // characters. The same string serves as both key and IV, and a null key is hashed
                // as empty.
                string hex = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? "")).Select(b => b.ToString("x2")));
                return new AESCrypter(Encoding.UTF8, hex, hex);
            }
        }

        /// <summary>
        /// 登入成功回覆 "SUCCESS|授權碼[|元件,版本,旗標]...": MC 使用者與券商帳密為登入帳密, 授權碼為第二欄;
        /// 其後每欄是一個元件 (OEMComponent) 要求的版本與旗標 (OEMComponentFlag), 與已安裝版本比對後決定是否更新
        /// </summary>
        protected OEMLoginInfo CreateOEMLoginInfo(string acct, string pwd, string[] replyFields)
        {
            // replyFields needs at least two entries. The login account is used as both MCUser and
            // BrokerAcct.
            var info = new OEMLoginInfo() { MCUser = acct, LicenceCode = replyFields[1], BrokerAcct = acct, BrokerPwd = pwd };
            // The flags are combined with OR across every component. Suggest sets only
            // NeedUpdateComponent, while Upgrade or Downgrade sets both flags. Example:
            // "BK,2.0,NeedNew" with 1.5 installed gives Upgrade.
            foreach (string field in replyFields.Skip(2))
            {
                OEMUpdatePolicy policy = GetUpdatePolicy(field.Split(','));
                info.NeedUpdateComponent |= policy != OEMUpdatePolicy.NoNeed;
                info.NeedUpdateFource |= policy == OEMUpdatePolicy.Upgrade || policy == OEMUpdatePolicy.Downgrade;
            }
            return info;
        }

        private OEMUpdatePolicy GetUpdatePolicy(string[] request)
        {
            OEMComponent component;
            OEMComponentFlag flag;
            Version need, installed;
            // A field with fewer than three parts, or with an unparsable component, version or
            // flag, is ignored as NoNeed.
            if (request.Length < 3 || !Enum.TryParse(request[0], out component) || !Version.TryParse(request[1], out need)
                || !Enum.TryParse(request[2], out flag))
                return OEMUpdatePolicy.NoNeed;
            // Any component other than MC or BK is checked against the data feed file.
            string version = (component == OEMComponent.MC) ? MCVersion : (component == OEMComponent.BK) ? BKVersion : DFVersion;
            // A missing file gives an empty version, which becomes 0.0, so any required version
            // counts as newer.
            if (!Version.TryParse(version, out installed))
                installed = new Version(0, 0);
            // NeedOld allows the same or an older version. Example: 3.1 installed with 3.0
            // required gives Downgrade, and 3.0 installed gives NoNeed.
            if (flag == OEMComponentFlag.NeedOld)
                return (installed > need) ? OEMUpdatePolicy.Downgrade : OEMUpdatePolicy.NoNeed;
            if (installed >= need)
                return OEMUpdatePolicy.NoNeed;
            // Reached only when the installed version is older: NeedNew forces the upgrade, and
            // any other flag only suggests it.
            return (flag == OEMComponentFlag.NeedNew) ? OEMUpdatePolicy.Upgrade : OEMUpdatePolicy.Suggest;
        }

        private static string GetFileVersion(string fileName)
        {
            // The file is looked up in the running program's base folder. A file with no version
            // resource gives an empty string.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            return File.Exists(path) ? (FileVersionInfo.GetVersionInfo(path).FileVersion ?? "") : "";
        }

        /// <summary>
        /// 此 OEM 沒有給主程式的策略
        /// </summary>
        public virtual string GetOEMStrategy(OEMLoginInfo info)
        {
            return string.Empty;
        }

        /// <summary>
        /// 給主程式的策略, 存在主程式的登錄機碼
        /// </summary>
        public void SaveStrategyForMC(string strategy)
        {
            // CreateSubKey opens the key or creates it. A null strategy is stored as an empty
            // string.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(OEMDefData.BrokerRegRoot))
            {
                key.SetValue("Strategy", strategy ?? "");
            }
        }

        public void SaveFutureBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "")
        {
            SaveBrokerConnectParam(SettingType.Futures, bkAcct, bkPwd, host, param1, param2);
        }

        /// <summary>
        /// 測試環境的登入: 同一組連線改指向測試主機, 下次正式登入時再改回
        /// </summary>
        public void SaveFutureBrokerConnectParamForTest(string bkAcct, string bkPwd, string host, string param1, string param2)
        {
            // The test host overwrites this broker's single futures entry, the same one a normal
            // save writes.
            SaveFutureBrokerConnectParam(bkAcct, bkPwd, host, param1, param2);
        }

        public void SaveStockBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "")
        {
            SaveBrokerConnectParam(SettingType.Stock, bkAcct, bkPwd, host, param1, param2);
        }

        /// <summary>
        /// 啟用或停用期貨交易模組 (下單機設定機碼的 "Futures" 為 "1" 時 PELRATOR 才建立期貨設定)
        /// 與此券商的期貨連線 (下單機啟動時只連線啟用的連線)
        /// </summary>
        public void SetFutureParts(bool enable)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(OEMDefData.BrokerRegTraderServerRootPath))
            {
                // The value is named after the module, "Futures", and stored as the text "1" or
                // "0".
                key.SetValue(ETradeModule.Futures.ToString(), enable ? "1" : "0");
            }
            // Only this broker's entries are toggled. If there are none, the list is still
            // rewritten unchanged.
            EditConnectList(SettingType.Futures, list => list.Where(o => o.Broker == BrokerName).ToList().ForEach(o => o.Enable = enable));
        }

        /// <summary>
        /// 行情帳密 (下單機權限驗證亦以此登入), 以原值存入 ConnectionParams
        /// </summary>
        public void SaveLoginInfoForDF(OEMLoginInfo info)
        {
            // Stored under General, the brokerage the TraderServer verification reads.
            new ConnectionParams() { Account = info.BrokerAcct, Pws = info.BrokerPwd, BrokerUserID = info.BrokerAcct }.SaveToStorage(_DATAFEED_BROKERAGE);
        }

        /// <summary> 券商名稱: 設定的連線清單以 BrokerManager 登錄的名稱記錄券商 </summary>
        private string BrokerName
        {
            // Built from OEMDefData.BrokerType on every read, so the name matches the one
            // BrokerManager registers for that type.
            get { return new BrokerManager.BrokerTypeInfo(OEMDefData.BrokerType).Name; }
        }

        /// <summary>
        /// 一個券商一組連線: 已有此券商的連線時更新帳密與主機 (保留啟用與時段), 否則新增
        /// </summary>
        private void SaveBrokerConnectParam(SettingType type, string bkAcct, string bkPwd, string host, string param1, string param2)
        {
            EditConnectList(type, list =>
            {
                // Only the first entry with this broker name is updated. Enable and other fields
                // of an existing entry are kept.
                BrokerConnectInformation info = list.FirstOrDefault(o => o.Broker == BrokerName);
                if (info == null)
                {
                    // A new entry gets the class defaults for every field not set below.
                    info = new BrokerConnectInformation() { Broker = BrokerName };
                    list.Add(info);
                }
                info.ConnectID = bkAcct;
                info.ConnectPwd = bkPwd;
                info.ConnectHost = host;
                info.ConnectParam_1 = param1;
                info.ConnectParam_2 = param2;
            });
        }

        /// <summary>
        /// 讀出、修改並寫回設定的連線清單 (下單機設定機碼\設定類別 的 "Connect", 與 BaseSetting 同一格式)
        /// </summary>
        private void EditConnectList(SettingType type, Action<BrokerConnectInformationList> edit)
        {
            // The subkey is the settings root plus the type name, for example root\Futures or
            // root\Stock.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(OEMDefData.BrokerRegTraderServerRootPath + "\\" + type))
            {
                var list = new BrokerConnectInformationList();
                string value = key.GetValue("Connect") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // If Deserialize returns null, the empty list is kept.
                        list = JsonHelper.Deserialize<BrokerConnectInformationList>(value) ?? list;
                    }
                    catch (Exception)
                    {
                        // A value that is not valid JSON is read with the list's own text parser
                        // instead.
                        list.FromString(value);
                    }
                }
                edit(list);
                // The list is always saved as JSON, so a value read by FromString is stored as
                // JSON from then on.
                key.SetValue("Connect", JsonHelper.Serialize(list));
            }
        }
    }
}
