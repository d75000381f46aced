/*
 * Sends one request-reply message over Solace with a fresh messenger per attempt, trying the
 * primary host first and, when that fails and a backup host is given, the backup host once. Each
 * attempt connects, sends with a 10 * 1000 timeout and disposes the messenger in finally, so no
 * connection outlives the call. The return code is SOLCLIENT_OK or SOLCLIENT_FAIL; ErrMsg keeps
 * the text of the last failure, and the optional logEvent callback receives progress messages.
 */
using KwayExceptionLib;
using FenviviaSolace.Net;
using FenviviaSolace.Net.Native;
using FenviviaSslExt;
using System;
using System.Security.Authentication;
using SolaceSystems.Solclient.Messaging;

namespace Core.BelveLia
{
    public static class SolaceRequester
    {
        /// <summary>
        /// 若 SSL 握手失敗或憑證不匹配，Solace API 就會直接丟例外或回 ReturnCode.SESSION_ERROR，從而被捕獲並返回錯誤訊息。
        /// </summary>
        public static ReturnCode SendSingleRequest(string host, string vpnName, string solaceUserName, string solaceUserPwd, string topic, byte[] request, out byte[] response, out string ErrMsg, string subHost = "", bool useSSL = true, LogEvent logEvent = null)
        {
            // Both out values are set first, so every return path leaves them defined; response
            // stays null unless SendRequest assigns it.
            response = null;
            ErrMsg = "";
            SolaceMessenger sMsger = null;
            try
            {
                // The TLS 1.2 chain preload for host:55443 runs only before the primary attempt;
                // the backup attempt skips it.
                SslHelper.PreloadX509SslChain($"{host}:55443", SslProtocols.Tls12);
                sMsger = new SolaceMessenger(host, vpnName, solaceUserName, solaceUserPwd, 3, false, useSSL);

                // A connect code other than Success is thrown below, so connect failures and
                // send failures both end up in ErrMsg and the log.
                var connectCode = sMsger.Connect();
                // 連線成功
                if (connectCode == CatchedReturnCode.Success)
                {
                    var RtnCode = sMsger.SendRequest((SolaceTopic)topic, request, out response, true, 10 * 1000);
                    if (RtnCode == ReturnCode.SOLCLIENT_OK)
                    {
                        // Returning inside try still runs finally, so the messenger is disposed
                        // before the caller sees success.
                        return RtnCode;
                    }
                    else
                    {
                        ErrMsg = $"傳送訊息失敗|RtnCode={RtnCode}";
                        logEvent?.Invoke($"主要伺服器傳送失敗|RtnCode={RtnCode}");
                    }
                }
                else
                    throw new Exception(connectCode.ToString());
            }
            catch (Exception ex)
            {
                ErrMsg = $"傳送訊息失敗|{ex.Message}|{ex.GetSimplifiedStackTrace()}";
                logEvent?.Invoke($"主要伺服器登入失敗|{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
            finally
            {
                // Dispose errors are caught and only logged, so they cannot stop the fallback to
                // the backup host.
                try { sMsger?.Dispose(); }
                catch (Exception) { logEvent?.Invoke("Catch 移除失敗"); }
                sMsger = null;
            }

            // A null or empty subHost means there is no second attempt, and the primary failure
            // text stays in ErrMsg.
            if (string.IsNullOrEmpty(subHost))
                return ReturnCode.SOLCLIENT_FAIL;

            logEvent?.Invoke("使用備用伺服器:");

            SolaceMessenger sMsger_backup = null;
            try
            {
                sMsger_backup = new SolaceMessenger(subHost, vpnName, solaceUserName, solaceUserPwd, 3, false, useSSL);
                var connectCode = sMsger_backup.Connect();
                // 連線成功
                if (connectCode == CatchedReturnCode.Success)
                {
                    var RtnCode = sMsger_backup.SendRequest((SolaceTopic)topic, request, out response, true, 10 * 1000);
                    if (RtnCode == ReturnCode.SOLCLIENT_OK)
                    {
                        return RtnCode;
                    }
                    else
                    {
                        ErrMsg = $"傳送訊息失敗|RtnCode={RtnCode}";
                        logEvent?.Invoke($"備用伺服器傳送失敗|RtnCode={RtnCode}");
                    }
                }
                else
                    throw new Exception(connectCode.ToString());
            }
            catch (Exception ex)
            {
                ErrMsg = $"傳送訊息失敗|{ex.Message}|{ex.GetSimplifiedStackTrace()}";
                logEvent?.Invoke($"備用伺服器登入失敗|{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
            finally
            {
                sMsger_backup?.Dispose();
                sMsger = null;
            }

            // Reached only when the backup also failed; ErrMsg then holds the backup's failure
            // message.
            return ReturnCode.SOLCLIENT_FAIL;
        }

        /// <summary>
        /// Callers may pass null, since every call goes through ?.Invoke.
        /// </summary>
        public delegate void LogEvent(string msg);
    }
}
