/*
 * Posts account, inventory and order data to the push server as JSON, with one public method for
 * each kind. All three go through Send, which builds the address and turns any failure into a
 * returned message instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using KWTools.JsonSupport;
using RegistryKeyRepository;

namespace Core.PELRATOR
{
    /// <summary>
    /// APP推播: 將帳號、庫存與委託訊息以 JSON POST 至推播伺服器 (程式設定機碼下 AppPushUrl 值的網址加上
    /// /UserInfo、/Inventory 或 /Order). 未設定網址時不送出. 回傳伺服器的回應或錯誤訊息
    /// </summary>
    public class AppMsgSender
    {
        public delegate void MsgNoticeEventHandler(string notice);

        /// <summary> 送出失敗的通知 </summary>
        public event MsgNoticeEventHandler MsgNoticeEvent;

        public string SendUserInfoMsg(List<AppUserInfo> users)
        {
            return Send("UserInfo", users);
        }

        public string SendInventMsg(AppInventories inventories)
        {
            return Send("Inventory", inventories);
        }

        public string SendOrdMsg(AppOrdData order)
        {
            return Send("Order", order);
        }

        private string Send(string kind, object data)
        {
            // The address is read again on every send, so a changed registry value takes effect at
            // once. An empty value returns a fixed message without raising MsgNoticeEvent.
            string url = RegistryHelper.GetValue(Core.GlobalData.GlobalData.GetInstance().ApplicationRegPath, "AppPushUrl", "");
            if (string.IsNullOrEmpty(url))
            {
                return "未設定APP推播伺服器";
            }
            try
            {
                using (var client = new WebClient() { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    // Trailing slashes are stripped before the kind is appended, so a base address
                    // with or without a final slash both yield base/Order for an order.
                    return client.UploadString(url.TrimEnd('/') + "/" + kind, JsonHelper.Serialize(data));
                }
            }
            catch (Exception ex)
            {
                string msg = $"APP推播失敗({kind}):{ex.Message}";
                MsgNoticeEvent?.Invoke(msg);
                return msg;
            }
        }
    }
}
