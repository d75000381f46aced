/*
 * Makes a throwaway TLS client handshake to a server so the operating system builds and caches its
 * certificate chain. Every failure is swallowed.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

namespace FenviviaSslExt
{
    /// <summary>
    /// SSL 輔助工具
    /// </summary>
    public static class SslHelper
    {
        private const int TIMEOUT_MS = 5000;

        /// <summary>
        /// 先以 .NET 與 "host:port" 做一次 TLS 交握。交握時系統會建立伺服器的憑證鏈,
        /// 並下載、快取缺少的中繼/根憑證, 之後其他元件 (例如原生的訊息 API) 連同一台伺服器時即可直接取用。
        /// 只是預先載入: 這裡不檢查憑證, 連不上或交握失敗也不丟例外, 真正的檢查留給之後的連線。
        /// </summary>
        public static void PreloadX509SslChain(string hostPort, SslProtocols protocols)
        {
            try
            {
                // Splits at the last ':' so "host:55443" gives host and 55443. A string with no
                // ':' or with a non-numeric port throws, and the catch swallows it.
                int idx = hostPort.LastIndexOf(':');
                string host = hostPort.Substring(0, idx);
                int port = int.Parse(hostPort.Substring(idx + 1));

                using (TcpClient client = new TcpClient())
                {
                    // Gives up silently if the TCP connect has not finished within 5 seconds.
                    if (!client.ConnectAsync(host, port).Wait(TIMEOUT_MS))
                    {
                        return;
                    }

                    // The validation callback returns true, so certificate errors do not abort the
                    // handshake. The read and write timeouts bound a stalled handshake.
                    using (SslStream ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => true))
                    {
                        ssl.ReadTimeout = TIMEOUT_MS;
                        ssl.WriteTimeout = TIMEOUT_MS;
                        ssl.AuthenticateAsClient(host, null, protocols, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
