/*
 * Shows and edits one setting's alarm switch and limits, along with the AlarmManager's reject
 * counts for today. The controls are refilled from the setting each time the form becomes visible,
 * so reopening it shows current values. Save writes the controls back into the same AlarmSetting
 * object, saves it through SaveAlarm and closes the form.
 */
using System.Linq;
using System.Windows.Forms;
using Core.Setting.Alarm;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 警示狀態 及 設定: the AlarmSetting limits and today's reject counts of the AlarmManager.
    /// </summary>
    public class AlarmSettingForm : Form
    {
        protected BaseSetting _setting;
        private CheckBox cbEnable;
        private NumericUpDown nudMaxOrderQuantity, nudMaxRejectCount;
        private ListBox lbRejectCounts;

        public AlarmSettingForm(BaseSetting setting)
        {
            _setting = setting;
            Text = "警示狀態 及 設定";
            Width = 420;
            Height = 400;
            var panel = FormLayout.Panel(this);
            cbEnable = FormLayout.Check(panel, "cbEnable", "啟用警示");
            nudMaxOrderQuantity = FormLayout.Number(panel, "nudMaxOrderQuantity", "單筆委託口數上限(0不檢查)", 100000);
            nudMaxRejectCount = FormLayout.Number(panel, "nudMaxRejectCount", "帳號退單次數上限(0不檢查)", 100000);
            lbRejectCounts = FormLayout.Row(panel, "今日退單次數", new ListBox { Name = "lbRejectCounts", Width = 200, Height = 150 });
            var buttons = FormLayout.Buttons(panel);
            // Clears the counts and reloads at once, so the list empties while the form stays
            // open.
            FormLayout.Button(buttons, "btnClear", "清除退單次數", (s, e) => { _setting.AlarmManager.ClearRejectCount(); LoadValues(); });
            FormLayout.Button(buttons, "btnSave", "儲存", (s, e) => Save());
            VisibleChanged += (s, e) => { if (Visible) LoadValues(); };
        }

        private void LoadValues()
        {
            AlarmSetting alarm = _setting.AlarmSetting;
            cbEnable.Checked = alarm.Enable;
            // Setting Value throws if the stored limit is outside 0 to 100000.
            nudMaxOrderQuantity.Value = alarm.MaxOrderQuantity;
            nudMaxRejectCount.Value = alarm.MaxRejectCount;
            lbRejectCounts.Items.Clear();
            // Skip(1) drops the date stamp, so only "group/account=count" entries are listed.
            // ToSerialize also checks for a new day first, so counts from an earlier day never
            // appear.
            lbRejectCounts.Items.AddRange(_setting.AlarmManager.ToSerialize().Split('|').Skip(1).ToArray());
        }

        private void Save()
        {
            AlarmSetting alarm = _setting.AlarmSetting;
            alarm.Enable = cbEnable.Checked;
            alarm.MaxOrderQuantity = (int)nudMaxOrderQuantity.Value;
            alarm.MaxRejectCount = (int)nudMaxRejectCount.Value;
            _setting.SaveAlarm();
            Close();
        }
    }
}
