/*
 * Collects contact details, a record type, a description and the brokers to report, then hands
 * them with the log folder to MailSender. The folder is zipped, and mailed only if zipping
 * succeeds. The message from whichever step ran last is shown to the user.
 */
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.LogUpload;

namespace Core.Setting.Future.Forms.LogUpload
{
    /// <summary>
    /// Log上傳: the user's contact, the record type, a message and the brokers concerned; the log
    /// folder (LogPath) is zipped and mailed by MailSender.
    /// </summary>
    public class LogUploadForm : Form
    {
        protected BaseSetting _setting;
        private TextBox tbName, tbPhone, tbEmail, tbSales, tbMsg;
        private ComboBox cbType;
        private CheckedListBox clbBroker;

        public LogUploadForm(BaseSetting setting)
        {
            _setting = setting;
            // Taken once here, with DefaultLogPath used when the setting's LogPath is empty; the
            // public property can still be set before Upload.
            LogPath = string.IsNullOrEmpty(setting.LogPath) ? setting.DefaultLogPath : setting.LogPath;
            Text = "Log上傳";
            Width = 460;
            Height = 480;
            var panel = FormLayout.Panel(this);
            tbName = FormLayout.Text(panel, "tbName", "姓名");
            tbPhone = FormLayout.Text(panel, "tbPhone", "電話");
            tbEmail = FormLayout.Text(panel, "tbEmail", "Email");
            tbSales = FormLayout.Text(panel, "tbSales", "業務名稱");
            cbType = FormLayout.Row(panel, "紀錄類型", new ComboBox { Name = "cbType", DropDownStyle = ComboBoxStyle.DropDownList });
            cbType.Items.AddRange(new object[] { "1 檔案", "2 訊息", "3 網址連結" });
            cbType.SelectedIndex = 0;
            tbMsg = FormLayout.Row(panel, "描述", new TextBox { Name = "tbMsg", Multiline = true, Width = 200, Height = 80 });
            clbBroker = FormLayout.Row(panel, "上傳券商", new CheckedListBox { Name = "clbBroker", Width = 200, Height = 80 });
            // Future names come before stock names, the same sequence Upload walks to map checked
            // names back to broker types.
            clbBroker.Items.AddRange(BrokerManager.Manager.FutureTypeInfos.Concat(BrokerManager.Manager.StockTypeInfos).Select(o => o.Name).ToArray());
            FormLayout.Button(panel, "btnUpload", "上傳", (s, e) => Upload());
        }

        public string LogPath { get; set; }

        private void Upload()
        {
            // Checked names are matched against the type infos to get each broker's Type; a name
            // shared by several infos selects all of them.
            var types = BrokerManager.Manager.FutureTypeInfos.Concat(BrokerManager.Manager.StockTypeInfos)
                .Where(o => clbBroker.CheckedItems.Contains(o.Name)).Select(o => o.Type).ToArray();
            var sender = new MailSender();
            // The record type number is the combo index plus one, matching the leading digit of
            // each item, such as "2 訊息" giving 2.
            sender.setMailSender(tbName.Text, tbPhone.Text, tbEmail.Text, tbSales.Text, cbType.SelectedIndex + 1, _setting.MultiChartsKind,
                tbMsg.Text, false, LogPath, _setting.MCTPCaption, types, Icon, true, true);
            string message;
            if (sender.zipFile_App(out message)) sender.sendMail_APP(out message);
            MessageBox.Show(this, message, Text);
        }
    }
}
