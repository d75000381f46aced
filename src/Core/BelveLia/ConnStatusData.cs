using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using Newtonsoft.Json;

// App_Web與伺服器端雙向通訊Json字串轉換檔案

namespace Core.BelveLia
{
    #region App_Web到伺服器連線Jason
    /// <summary>
    /// App_Web到伺服器的Json轉換格式
    /// </summary>
    public class FenviviaPlusBaseResponse
    {
        /// <summary>
        /// 文件回應代碼
        /// </summary>
        [JsonProperty("rspCode")]
        public string rspCode { get; set; }
        /// <summary>
        /// 文件回應內容
        /// </summary>
        [JsonProperty("rspMsg")]
        public string rspMsg { get; set; }
        /// <summary>
        /// JSON欄位內文
        /// </summary>
        [JsonProperty("data")]
        public object data { get; set; }
        /// <summary>
        /// 回應錯誤代碼像別專用
        /// </summary>
        [JsonIgnore]
        public EServicesRspCodeType RspCodeType
        {
            // Worked out from rspCode on every read. JsonIgnore keeps it out of the JSON that is
            // sent and received.
            get
            {
                return GetRspCodeActionType(this.rspCode);
            }
        }
        /// <summary>
        /// 回應錯誤代碼辨識方式
        /// </summary>
        /// <param name="rspCode"></param>
        /// <returns></returns>
        private EServicesRspCodeType GetRspCodeActionType(string rspCode)
        {
            // A null or missing rspCode falls to default and counts as Warn, not as Success. Only
            // the exact string "0" counts as success, so "00" or " 0" count as Warn.
            switch (rspCode)
            {
                case "0":
                    return EServicesRspCodeType.Success;
                // "-9100" is the only code that asks for a reconnect rather than a warning.
                case "-9100":
                    return EServicesRspCodeType.Reconnect;
                // These four codes end the session as Kick. The same list appears in
                // FenviviaPlusBaseResponse_Array and ConnectStateQueryResponse, and all three
                // copies must be changed together or the same reply will be sorted differently.
                case "-8004":
                case "-8101":
                case "-8001":
                case "-7999":
                    return EServicesRspCodeType.Kick;
                default:
                    return EServicesRspCodeType.Warn;
            }
        }
    }
    /// <summary>
    /// App_Web到伺服器的Json轉換格式
    /// </summary>
    public class FenviviaPlusBaseResponse_Array
    {
        /// <summary>
        /// 文件回應代碼
        /// </summary>
        [JsonProperty("rspCode")]
        public string rspCode { get; set; }
        /// <summary>
        /// 文件回應內容
        /// </summary>
        [JsonProperty("rspMsg")]
        public string rspMsg { get; set; }
        /// <summary>
        /// JSON欄位內文
        /// </summary>
        [JsonProperty("data")]
        public object[] data { get; set; }
        /// <summary>
        /// 回應錯誤代碼像別專用
        /// </summary>
        [JsonIgnore]
        public EServicesRspCodeType RspCodeType
        {
            // Same rule as FenviviaPlusBaseResponse. The only difference is that data is read here
            // as a JSON array.
            get
            {
                return GetRspCodeActionType(this.rspCode);
            }
        }
        /// <summary>
        /// 回應錯誤代碼辨識方式
        /// </summary>
        /// <param name="rspCode"></param>
        /// <returns></returns>
        private EServicesRspCodeType GetRspCodeActionType(string rspCode)
        {
            // This must match the code lists in the other two response classes exactly.
            switch (rspCode)
            {
                case "0":
                    return EServicesRspCodeType.Success;
                case "-9100":
                    return EServicesRspCodeType.Reconnect;
                case "-8004":
                case "-8101":
                case "-8001":
                case "-7999":
                    return EServicesRspCodeType.Kick;
                default:
                    return EServicesRspCodeType.Warn;
            }
        }
    }
    /// <summary>
    /// App_Web到伺服器的Json轉換格式
    /// </summary>
    public class ConnectStateQueryResponse
    {
        /// <summary>
        /// 文件回應代碼
        /// </summary>
        [JsonProperty("rspCode")]
        public string rspCode { get; set; }
        /// <summary>
        /// 文件回應內容
        /// </summary>
        [JsonProperty("rspMsg")]
        public string rspMsg { get; set; }
        /// <summary>
        /// JSON欄位內文
        /// </summary>
        [JsonProperty("order")]
        public ConnectState_ForApp[] order { get; set; }
        /// <summary>
        /// JSON欄位內文
        /// </summary>
        [JsonProperty("quote")]
        public ConnectState_ForApp[] quote { get; set; }
        /// <summary>
        /// 回應錯誤代碼像別專用
        /// </summary>
        [JsonIgnore]
        public EServicesRspCodeType RspCodeType
        {
            // This reply has no data field. Its results come in the order and quote arrays, and
            // either one is null when the server leaves it out.
            get
            {
                return GetRspCodeActionType(this.rspCode);
            }
        }
        /// <summary>
        /// 回應錯誤代碼辨識方式
        /// </summary>
        /// <param name="rspCode"></param>
        /// <returns></returns>
        private EServicesRspCodeType GetRspCodeActionType(string rspCode)
        {
            // This must match the code lists in the other two response classes exactly.
            switch (rspCode)
            {
                case "0":
                    return EServicesRspCodeType.Success;
                case "-9100":
                    return EServicesRspCodeType.Reconnect;
                case "-8004":
                case "-8101":
                case "-8001":
                case "-7999":
                    return EServicesRspCodeType.Kick;
                default:
                    return EServicesRspCodeType.Warn;
            }
        }
    }
    /// <summary>
    /// 使用者登入請求格式
    /// </summary>
    public class FenviviaPlusLoginRequesetData
    {
        /// <summary>
        /// 使用者帳號
        /// </summary>
        [JsonProperty("account")]
        public string account { get; set; }
        /// <summary>
        /// 使用者密碼
        /// </summary>
        [JsonProperty("password")]
        public string password { get; set; }
        /// <summary>
        /// FENVIVIA PLUS App 客戶端標示
        /// </summary>
        [JsonProperty("kind")]
        public string kind { get; set; }
    }
    /// <summary>
    /// 使用者TOKEN更新請求格式
    /// </summary>
    public class FenviviaPlusRenewRequesetData
    {
        /// <summary>
        /// 使用者TOKEN
        /// </summary>
        [JsonProperty("u_token")]
        public string u_token { get; set; }
    }
    /// <summary>
    /// 使用者狀態資料格式
    /// </summary>
    public struct FenviviaPlusLoginData
    {
        /// <summary>
        /// 使用者TOKEN
        /// </summary>
        [JsonProperty("u_token")]
        public string u_token { get; set; }
        /// <summary>
        /// App端GUID,用來判斷是否為正常登入
        /// </summary>
        [JsonProperty("u_guid")]
        public string u_guid { get; set; }
    }
    /// <summary>
    /// APP修改密碼請求格式
    /// </summary>
    public class FenviviaPlusAppPwdRequestData
    {
        /// <summary>
        /// 使用者TOKEN
        /// </summary>
        [JsonProperty("u_token")]
        public string u_token { get; set; }
        /// <summary>
        /// 客戶操作ID
        /// </summary>
        [JsonProperty("id")]
        public string id { get; set; }
        /// <summary>
        /// 使用者帳號
        /// </summary>
        [JsonProperty("acct")]
        public string acct { get; set; }
        /// <summary>
        /// 使用者新密碼
        /// </summary>
        [JsonProperty("new_pwd")]
        public string new_pwd { get; set; }
        /// <summary>
        /// 使用者舊密碼
        /// </summary>
        [JsonProperty("old_pwd")]
        public string old_pwd { get; set; }
    }
    /// <summary>
    /// 回應的使用者個人資訊內容
    /// </summary>
    public class FenviviaPlusUserDataInfo
    {
        /// <summary>
        /// 使用者名稱
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 使用者暱稱
        /// </summary>
        public string n_name { get; set; }
        /// <summary>
        /// 使用者帳號ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 使用者電子郵件
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 使用者電話
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 使用者頭像圖片 
        /// </summary>
        public string pic { get; set; }
        /// <summary>
        /// 功能清單
        /// </summary>
        public int perms { get; set; }
        /// <summary>
        /// 功能期限
        /// </summary>
        public string perms_expiry { get; set; }
        /// <summary>
        /// 使用者網站登入密碼設定狀態
        /// </summary>
        public int pwd_set { get; set; }
    }
    /// <summary>
    /// 轉交手機通知物件
    /// </summary>
    public class FenviviaPlusAPPNotificationObject
    {
        /// <summary>
        /// These properties have no JsonProperty, so their JSON names are the C# names as written.
        /// Renaming a property changes the wire field.
        /// </summary>
        public string u_token { get; set; }
        public int type { get; set; }
        public string msg { get; set; }
    }
    /// <summary>
    /// 請求使用者個人資訊
    /// </summary>
    public class FenviviaPlusGetUserDataRequest
    {
        /// <summary>
        /// 使用者TOKEN
        /// </summary>
        [JsonProperty("u_token")]
        public string u_token { get; set; }

        /// <summary>
        /// 欲查看的使用者個人資訊項目
        /// [name:使用者名稱,pic:使用者大頭照圖片]
        /// [name, pic]
        /// </summary>
        [JsonProperty("field")]
        public string[] field { get; set; }
    }
    /// <summary>
    /// 伺服器傳送App端過站伺服器的IP傳輸物件
    /// </summary>
    public class FenviviaTransferIPObject
    {
        /// <summary>
        /// This has no JsonProperty, so renaming it changes the JSON field name.
        /// </summary>
        public string transport { get; set; }
    }
    /// <summary>
    /// Kway登入取得使用者服務總表 請求 的基底
    /// </summary>
    public class FenviviaBasicServiceRequestObject
    {
        /// <summary>
        /// Every request derived from this class also sends term.
        /// </summary>
        public string term { get; set; }
    }
    /// <summary>
    /// Kway登入取得使用者服務過站IP位置總表 請求
    /// </summary>
    public class FenviviaGetTransferIPRequestObject : FenviviaBasicServiceRequestObject
    {
        /// <summary>
        /// This is serialized together with the inherited term field.
        /// </summary>
        public string u_token { get; set; }
    }
    /// <summary>
    /// Fenvivia  開啟 App,向平台重取過站IP WebSocket登入使用者Terminal 身分 請求Object
    /// </summary>
    public class FenviviaWebSocketTokenObject
    {
        /// <summary>
        /// These names are sent unchanged as JSON keys. perms is a string here, while
        /// FenviviaPlusUserDataInfo holds perms as an int.
        /// </summary>
        public string acct { get; set; }
        public string token { get; set; }
        public string perms { get; set; }
    }

    /// <summary>
    /// Fenvivia app 登入成功之後取得使用者個人資料及功能表等相關資訊
    /// </summary>
    public class FenviviaPlusUser
    {
        /// <summary>
        /// 使用者個人資訊
        /// </summary>
        public object userDataInfo { get; set; }
    }


    /// <summary>
    /// 功能權限
    /// </summary>
    public struct PermissionState
    {
        /// <summary>
        /// The setters are private, so a value can only be set through the constructor.
        /// default(PermissionState) gives Enable false and StateMsg null.
        /// </summary>
        public bool Enable
        {
            get;
            private set;
        }
        public string StateMsg
        {
            get;
            private set;
        }
        public PermissionState(bool enable, string msg)
        {
            this.Enable = enable;
            this.StateMsg = msg;
        }

        public override string ToString()
        {
            // For example, new PermissionState(true, "ok") prints "[True],StateMsg:ok".
            return string.Format("[{0}],StateMsg:{1}", Enable, StateMsg);
        }
    }
    #endregion
}
