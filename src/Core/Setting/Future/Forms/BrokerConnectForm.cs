/*
 * Edits a setting's broker connection list in a grid and lets one row be tested. The constructor
 * builds the grid and fills it through Reload. Test and Save do not read cells one by one: they
 * join the grid's row texts and parse them with BrokerConnectInformationList, so the grid stays
 * the only working copy until Save replaces the setting's list and writes the registry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.BrokerConnect;
using Core.Setting.Stock.Forms;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 連線參數設定: the connection list (broker from the types given, login, host, enable, time
    /// jobs "HHMM~HHMM"). A test raises OnBrokerConnectTest and opens a BrokerConnectTester, whose
    /// accounts join the setting's AccList. Saving also syncs the time jobs to the other settings.
    /// </summary>
    public class BrokerConnectForm : Form
    {
        /// <summary>
        /// Raised by Test with the chosen row's parsed information, before the tester dialog opens.
        /// </summary>
        public event BaseSetting.evntBrokerConnectTest OnBrokerConnectTest;

        protected BaseSetting _setting;
        private DataGridView dgvConnect;

        public BrokerConnectForm(BaseSetting setting, IEnumerable<BrokerManager.BrokerTypeInfo> types)
        {
            _setting = setting;
            Text = "連線參數設定";
            Width = 980;
            Height = 360;
            // The choices are the given type names plus any broker already saved, so a saved row
            // whose broker is not among the types still has a combo item; Union drops duplicate
            // names.
            var brokers = types.Select(o => o.Name).Union(setting.BrokerConnectInformations.Select(o => o.Broker))
                .Select(o => new ComboBoxModelExt<string>(o));
            var panel = FormLayout.Panel(this);
            dgvConnect = FormLayout.Grid(panel, "dgvConnect", 950, 250,
                FormLayout.ComboColumn("Broker", "券商", brokers),
                FormLayout.TextColumn("ID", "登入帳號"),
                FormLayout.TextColumn("Pwd", "密碼"),
                FormLayout.TextColumn("Host", "主機"),
                FormLayout.TextColumn("Param1", "參數1"),
                FormLayout.TextColumn("Param2", "參數2"),
                FormLayout.CheckColumn("Enable", "啟用"),
                FormLayout.TextColumn("TimeJobs", "定時連線(HHMM~HHMM)"));
            var buttons = FormLayout.Buttons(panel);
            FormLayout.Button(buttons, "btnTest", "連線測試", (s, e) => Test());
            FormLayout.Button(buttons, "btnSave", "儲存", (s, e) => Save());
            Reload();
        }

        /// <summary>
        /// 重新載入 the setting's saved connections.
        /// </summary>
        public void Reload()
        {
            dgvConnect.Rows.Clear();
            foreach (var info in _setting.BrokerConnectInformations)
            {
                dgvConnect.Rows.Add(info.Broker, info.ConnectID, info.ConnectPwd, info.ConnectHost, info.ConnectParam_1, info.ConnectParam_2, info.Enable.ToString(), info.TimeJobs);
            }
        }

        private IEnumerable<BrokerConnectInformation> Rows()
        {
            var list = new BrokerConnectInformationList();
            // Rows are joined with "|" and parsed as one list string, so the result holds new
            // objects built from the grid text.
            list.FromString(string.Join("|", FormLayout.RowTexts(dgvConnect)));
            return list;
        }

        private void Test()
        {
            // The current row's index picks the parsed entry at the same position; with no current
            // row the index is -1, ElementAtOrDefault returns null and nothing is tested.
            var info = Rows().ElementAtOrDefault(dgvConnect.CurrentRow?.Index ?? -1);
            if (info == null) return;
            OnBrokerConnectTest?.Invoke(info);
            var tester = new BrokerConnectTester(info);
            tester.OnAcctListBack += accs =>
            {
                // Adds only accounts not already in AccList and saves the account list at once,
                // apart from the form's Save.
                _setting.AccList.AddRange(accs.Where(o => !_setting.AccList.Contains(o)));
                _setting.SaveAccList();
            };
            tester.ShowDialog(this);
            // A form shown with ShowDialog is not disposed on close, so it is disposed here.
            tester.Dispose();
        }

        private void Save()
        {
            var infos = Rows().ToList();
            // The setting's list object is cleared and refilled in place rather than reassigned,
            // so other holders of that same list see the new entries.
            _setting.BrokerConnectInformations.Clear();
            _setting.BrokerConnectInformations.AddRange(infos);
            _setting.SaveRegistry();
            BaseSetting.SyncConnectInformationTimeJobs(_setting);
        }
    }
}
