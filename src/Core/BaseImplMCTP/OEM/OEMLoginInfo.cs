/*
 * Carries a login result to the save methods. HasInfo is true only when MCUser is non-empty, and
 * the two update flags are set by CreateOEMLoginInfo's version checks.
 */
namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// OEM 登入結果: 成功時帶有 MC 使用者與授權碼，失敗時只有 ServerMsg
    /// </summary>
    public class OEMLoginInfo
    {
        public string ServerMsg { get; set; } = string.Empty;
        public string MCUser { get; set; }
        public string LicenceCode { get; set; }
        public string BrokerAcct { get; set; }
        public string BrokerPwd { get; set; }
        public bool NeedUpdateComponent { get; set; }
        public bool NeedUpdateFource { get; set; }

        public bool HasInfo => !string.IsNullOrEmpty(MCUser);
    }
}
