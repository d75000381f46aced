// Stand-in for the vendor's web service that answers on the message broker's "Service/..." topics
// (the sign-in and purchase service behind Core.BelveLia.BelveLiaAPI), which cannot be had. It
// plays the broker under its host name (a SolaceRouter of the Solace stand-in) and answers each
// request from what it is sent, gzip'ed JSON as the client sends it: a login with an account it
// was set up with (AddAccount) gives a new token and the account's GUID, other logins are refused;
// a known token is renewed; user info answers unpaid (perms 0) unless a test's own SetPaid call
// says otherwise; the app password is set and updated (the old one must match); the transport
// address names the router "transport.<host>" that this stand-in opens for the app channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using SolaceSystems.Solclient.Messaging;

namespace VendorServiceStub
{
    public class PlusWebService
    {
        private class Account
        {
            public string PasswordMd5;
            public string Guid = System.Guid.NewGuid().ToString("N");
            public bool Paid;
            public string Expiry = "";
            public string AppPwdMd5;
        }

        private static readonly Dictionary<string, PlusWebService> _services = new Dictionary<string, PlusWebService>();

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _tokens = new Dictionary<string, Account>();
        private readonly ISession _session;

        /// <summary> the host name of the router that the transport address names </summary>
        public string TransportHost { get; }

        private PlusWebService(string host)
        {
            TransportHost = "transport." + host;
            SolaceRouter.Open(host);
            SolaceRouter.Open(TransportHost);
            _session = ContextFactory.Instance.CreateContext(new ContextProperties(), null)
                .CreateSession(new SessionProperties { Host = "tcps://" + host }, OnRequest, null);
            _session.Connect();
            _session.Subscribe(ContextFactory.Instance.CreateTopic("Service/>"), true);
        }

        /// <summary> 取得 (或開啟) host 上的服務 </summary>
        public static PlusWebService Open(string host)
        {
            lock (_services)
            {
                PlusWebService service;
                if (!_services.TryGetValue(host, out service))
                    _services[host] = service = new PlusWebService(host);
                return service;
            }
        }

        public void AddAccount(string account, string password)
        {
            lock (_accounts)
                _accounts[account] = new Account { PasswordMd5 = Md5Base64(password) };
        }

        public string GetGuid(string account)
        {
            lock (_accounts)
                return _accounts[account].Guid;
        }

        /// <summary> a purchase: only a test's own call sets it </summary>
        public void SetPaid(string account, bool paid, DateTime expiry)
        {
            lock (_accounts)
            {
                _accounts[account].Paid = paid;
                _accounts[account].Expiry = expiry.ToString("yyyyMMdd");
            }
        }

        private void OnRequest(object sender, MessageEventArgs e)
        {
            JObject response;
            try
            {
                JObject request = JObject.Parse(Encoding.UTF8.GetString(Gunzip(e.Message.BinaryAttachment)));
                lock (_accounts)
                    response = Answer(e.Message.Destination.Name, request);
            }
            catch (Exception ex)
            {
                response = Response("-9998", "BadRequest|" + ex.Message, null);
            }
            IMessage reply = ContextFactory.Instance.CreateMessage();
            reply.BinaryAttachment = Gzip(Encoding.UTF8.GetBytes(response.ToString()));
            _session.SendReply(e.Message, reply);
        }

        private JObject Answer(string topic, JObject request)
        {
            Account account;
            if (topic == "Service/Login/PC")
            {
                if (!_accounts.TryGetValue((string)request["account"] ?? "", out account) || account.PasswordMd5 != (string)request["password"])
                    return Response("-1", "帳號或密碼錯誤", null);
                return Response("0", "登入成功", Login(account));
            }

            string token = (string)request["u_token"] ?? "";
            if (!_tokens.TryGetValue(token, out account))
                return Response("-9100", "請重新登入", null);

            switch (topic)
            {
                case "Service/Login/PC/Renew":
                    _tokens.Remove(token);
                    return Response("0", "更新成功", Login(account));
                case "Service/Userinfo":
                    return Response("0", "查詢成功", new JObject
                    {
                        ["perms"] = account.Paid ? 1 : 0,
                        ["perms_expiry"] = account.Expiry,
                        ["pwd_set"] = account.AppPwdMd5 != null ? 1 : 0,
                    });
                case "Service/AppPwd/Set":
                    account.AppPwdMd5 = (string)request["new_pwd"];
                    return Response("0", "設定成功", null);
                case "Service/AppPwd/Update":
                    if (account.AppPwdMd5 != (string)request["old_pwd"])
                        return Response("-5", "密碼不一致", null);
                    account.AppPwdMd5 = (string)request["new_pwd"];
                    return Response("0", "設定成功", null);
                case "Service/Transport/PC":
                    return Response("0", "查詢成功", new JObject { ["transport"] = TransportHost });
            }
            return Response("-9998", "BadRequest", null);
        }

        private JObject Login(Account account)
        {
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = account;
            return new JObject { ["u_token"] = token, ["u_guid"] = account.Guid };
        }

        private static JObject Response(string rspCode, string rspMsg, JObject data)
        {
            return new JObject { ["rspCode"] = rspCode, ["rspMsg"] = rspMsg, ["data"] = data };
        }

        private static string Md5Base64(string text)
        {
            using (MD5 md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private static byte[] Gzip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        private static byte[] Gunzip(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
