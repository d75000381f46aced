/*
 * Shows and edits a setting's CommonSetting together with reconnect, clear-order and log values
 * kept on the setting itself. The controls are refilled each time the form becomes visible, so
 * reopening it drops unsaved edits. Save writes every control back, persists through SaveRegistry
 * and then raises OnCommonSettingChange.
 */
using System;
using System.Windows.Forms;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 一般參數設定: the CommonSetting and the values shared at the registry root (reconnect, clear
    /// order, log). Saved through SaveRegistry; OnCommonSettingChange follows each save.
    /// </summary>
    public class CommonSettingForm : Form
    {
        /// <summary>
        /// Handlers receive the CommonSetting that Save has just filled and persisted.
        /// </summary>
        public delegate void CommonSettingChangeEvent(CommonSetting setting);
        public event CommonSettingChangeEvent OnCommonSettingChange;

        protected BaseSetting _setting;
        private CheckBox cbDisconnectDeny, cbCheckOrderDisconnect, cbCheckCloseOrder, cbCheckWashPriceRange, cbVerifyOnStart, cbSendApp;
        private CheckBox cbReconnectEnable, cbEnableClearOrder, cbWriteWashLog;
        private NumericUpDown nudWashPriceRange, nudReconnectWaitSeconds, nudLogKeepDays;
        private TextBox tbTimeToClearOrder, tbLogPath;

        public CommonSettingForm(BaseSetting setting)
        {
            _setting = setting;
            Text = "一般參數設定";
            Width = 460;
            Height = 520;
            var panel = FormLayout.Panel(this);
            cbDisconnectDeny = FormLayout.Check(panel, "cbDisconnectDeny", "斷線禁止交易");
            cbCheckOrderDisconnect = FormLayout.Check(panel, "cbCheckOrderDisconnect", "登入委託查詢斷線部位");
            cbCheckCloseOrder = FormLayout.Check(panel, "cbCheckCloseOrder", "平倉委託查詢斷線部位");
            cbCheckWashPriceRange = FormLayout.Check(panel, "cbCheckWashPriceRange", "洗價切價檢查");
            nudWashPriceRange = FormLayout.Number(panel, "nudWashPriceRange", "切價範圍(%)", 100);
            cbVerifyOnStart = FormLayout.Check(panel, "cbVerifyOnStart", "啟動時自動驗證報價及交易帳號密碼");
            cbSendApp = FormLayout.Check(panel, "cbSendApp", "啟用手機App通知");
            cbReconnectEnable = FormLayout.Check(panel, "cbReconnectEnable", "斷線重連");
            nudReconnectWaitSeconds = FormLayout.Number(panel, "nudReconnectWaitSeconds", "斷線重連秒數(至少10秒)", 3600);
            cbEnableClearOrder = FormLayout.Check(panel, "cbEnableClearOrder", "定時清除委託");
            tbTimeToClearOrder = FormLayout.Text(panel, "tbTimeToClearOrder", "清除委託時間(HH:mm:ss)");
            tbLogPath = FormLayout.Text(panel, "tbLogPath", "Log路徑");
            nudLogKeepDays = FormLayout.Number(panel, "nudLogKeepDays", "Log保留天數", 3650);
            cbWriteWashLog = FormLayout.Check(panel, "cbWriteWashLog", "記錄洗價Log");
            FormLayout.Button(panel, "btnSave", "儲存", (s, e) => Save());
            // Reloading on every show makes the controls follow the current setting, which may
            // change while the form is hidden.
            VisibleChanged += (s, e) => { if (Visible) LoadValues(); };
        }

        private void LoadValues()
        {
            CommonSetting common = _setting.Common;
            cbDisconnectDeny.Checked = common.DisconnectDeny;
            cbCheckOrderDisconnect.Checked = common.CheckOrderDisconnect;
            cbCheckCloseOrder.Checked = common.CheckCloseOrder;
            cbCheckWashPriceRange.Checked = common.CheckWashPriceRange;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside the control's range,
            // so the stored value is clamped to the same 0..100 given at creation; a stored 150
            // shows as 100 and is saved back as 100.
            nudWashPriceRange.Value = Math.Max(0, Math.Min(100, common.WashPriceRange));
            cbVerifyOnStart.Checked = common.VerifyOnStart;
            // The App notice box reads AppSetting.AppSend, while Save writes both
            // AppSetting.AppSend and CommonSetting.SendApp.
            cbSendApp.Checked = _setting.AppSetting.AppSend;
            cbReconnectEnable.Checked = _setting.ReconnectEnable;
            // Clamped to 0..3600 for the control's range; a stored 0 shows as 0, but Save then
            // stores at least 10.
            nudReconnectWaitSeconds.Value = Math.Max(0, Math.Min(3600, _setting.ReconnectWaitSeconds));
            cbEnableClearOrder.Checked = _setting.EnableClearOrder;
            tbTimeToClearOrder.Text = _setting.TimeToClearOrder;
            tbLogPath.Text = _setting.LogPath;
            // Clamped to 0..3650, the limit given when the control was created.
            nudLogKeepDays.Value = Math.Max(0, Math.Min(3650, _setting.LogKeepDays));
            cbWriteWashLog.Checked = _setting.WriteWashLog;
        }

        private void Save()
        {
            CommonSetting common = _setting.Common;
            common.DisconnectDeny = cbDisconnectDeny.Checked;
            common.CheckOrderDisconnect = cbCheckOrderDisconnect.Checked;
            common.CheckCloseOrder = cbCheckCloseOrder.Checked;
            common.CheckWashPriceRange = cbCheckWashPriceRange.Checked;
            common.WashPriceRange = (int)nudWashPriceRange.Value;
            common.VerifyOnStart = cbVerifyOnStart.Checked;
            common.SendApp = cbSendApp.Checked;
            _setting.AppSetting.AppSend = cbSendApp.Checked;
            _setting.ReconnectEnable = cbReconnectEnable.Checked;
            // Keeps the 10-second minimum the label names: a control value of 3 is stored as 10,
            // while 45 is stored unchanged.
            _setting.ReconnectWaitSeconds = Math.Max(10, (int)nudReconnectWaitSeconds.Value);
            _setting.EnableClearOrder = cbEnableClearOrder.Checked;
            // The clear-order time is stored as typed; its HH:mm:ss form is not checked here.
            _setting.TimeToClearOrder = tbTimeToClearOrder.Text;
            _setting.LogPath = tbLogPath.Text;
            _setting.LogKeepDays = (int)nudLogKeepDays.Value;
            _setting.WriteWashLog = cbWriteWashLog.Checked;
            // Persisted before the event, so handlers see values that are already saved.
            _setting.SaveRegistry();
            OnCommonSettingChange?.Invoke(common);
        }
    }
}
