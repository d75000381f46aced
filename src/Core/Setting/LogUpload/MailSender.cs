using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Core.BaseBroker;
using Ionic.Zip;
using Microsoft.Win32;

namespace Core.Setting.LogUpload
{
    /// <summary>
    /// Log 上傳: zips the log folder and mails it, with the user's contact and message, through the
    /// mail server named at the registry root of the program (GlobalData.ApplicationRegPath):
    /// MailHost, MailPort and MailTo, the support address. With no MailHost nothing is sent.
    /// </summary>
    public class MailSender
    {
        private string _name, _phone, _email, _sales, _msg, _logPath, _caption;
        private int _type;
        private MCKind _kind;
        private Type[] _brokerTypes;
        private bool _todayOnly, _withSystemInfo, _attachLog;
        private string _zipPath;

        /// <summary>
        /// The three flags are readings of the callers: todayOnly zips only the files written
        /// today, withSystemInfo adds the machine's data to the mail, attachLog attaches the zip.
        /// type is the record type of the app (1 file, 2 message, 3 link). The icon is the
        /// caller's window icon and is not needed for the mail.
        /// </summary>
        public void setMailSender(string name, string phone, string email, string sales, int type, MCKind kind, string msg,
            bool todayOnly, string logPath, string caption, Type[] brokerTypes, Icon icon, bool withSystemInfo, bool attachLog)
        {
            _name = name;
            _phone = phone;
            _email = email;
            _sales = sales;
            _type = type;
            _kind = kind;
            _msg = msg;
            _todayOnly = todayOnly;
            _logPath = logPath;
            _caption = caption;
            _brokerTypes = brokerTypes ?? new Type[0];
            _withSystemInfo = withSystemInfo;
            _attachLog = attachLog;
        }

        /// <summary>
        /// 壓縮 Log 資料夾 to a zip in the temp folder; message is empty on success.
        /// </summary>
        public bool zipFile_App(out string message)
        {
            message = "";
            try
            {
                _zipPath = Path.Combine(Path.GetTempPath(), string.Format("{0}_Log_{1:yyyyMMddHHmmss}.zip", _kind, DateTime.Now));
                File.Delete(_zipPath); // an upload in the same second leaves a zip of this name, which ZipFile would update
                using (var zip = new ZipFile(_zipPath, System.Text.Encoding.UTF8))
                {
                    foreach (var file in Directory.GetFiles(_logPath, "*", SearchOption.AllDirectories)
                        .Where(o => !_todayOnly || File.GetLastWriteTime(o).Date == DateTime.Today))
                    {
                        zip.AddEntry(file.Substring(_logPath.Length).TrimStart('\\', '/'), File.ReadAllBytes(file));
                    }
                    zip.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                _zipPath = null;
                message = "Log壓縮失敗: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 寄出 Log; message tells the result.
        /// </summary>
        public bool sendMail_APP(out string message)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(GlobalData.GlobalData.GetInstance().ApplicationRegPath ?? "");
            string host = key?.GetValue("MailHost") as string;
            string to = key?.GetValue("MailTo") as string;
            int port;
            if (!int.TryParse(key?.GetValue("MailPort")?.ToString(), out port)) port = 25;
            key?.Close();
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(to))
            {
                message = "Log上傳失敗: 未設定郵件伺服器";
                return false;
            }

            try
            {
                using (var mail = new MailMessage(string.IsNullOrEmpty(_email) ? to : _email, to))
                using (var client = new SmtpClient(host, port))
                {
                    mail.Subject = string.Format("[{0}] {1} Log上傳 - {2}", _kind, _caption, _name);
                    mail.Body = string.Format("姓名: {0}\r\n電話: {1}\r\nEmail: {2}\r\n業務: {3}\r\n紀錄類型: {4}\r\n券商: {5}\r\n描述: {6}\r\n",
                        _name, _phone, _email, _sales, _type, string.Join(", ", _brokerTypes.Select(o => o.Name)), _msg);
                    if (_withSystemInfo)
                    {
                        mail.Body += string.Format("電腦: {0}\r\n作業系統: {1}\r\n", Environment.MachineName, Environment.OSVersion);
                    }
                    if (_attachLog && _zipPath != null)
                    {
                        // Mono leaves an attachment without a Content-ID, which some mail readers expect.
                        mail.Attachments.Add(new Attachment(_zipPath) { ContentId = Path.GetFileName(_zipPath) });
                    }
                    client.Send(mail);
                }
                message = "Log上傳成功";
                return true;
            }
            catch (Exception ex)
            {
                message = "Log上傳失敗: " + (ex.InnerException ?? ex).Message;
                return false;
            }
        }
    }
}
