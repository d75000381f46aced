/*
 * Lists the reply codes returned to app requests: zero for success and negative values for
 * failures. Each Description attribute holds the reply text sent with its code.
 */
using System.ComponentModel;

namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// 下單機回覆APP請求的代碼 (FenviviaPlusBaseResponse.rspCode); Description 為回覆的 rspMsg.
    /// 成功為 0, 與網路服務的回覆相同
    /// </summary>
    public enum EAppSolaceRspCode
    {
        [Description("成功")]
        Success = 0,
        [Description("未知的錯誤")]
        Unknow = -1,
        [Description("參數錯誤")]
        InvalidParam = -2,
        [Description("不支援的請求")]
        NotSupported = -3,
        [Description("裝置未登錄")]
        NoLogin = -4,
        [Description("執行發生錯誤")]
        Exception = -5
    }
}
