/*
 * Dialog that switches sending data to the app on or off and sets or changes the app password
 * through the given BelveLiaAPI. The checkbox starts from the API's SendApp flag. On load, the
 * form asks the API whether a server password exists; the answer decides whether the old-password
 * box is enabled and whether Submit calls ChangeAppPwd or SetupAppPwd. The caller reads SendAPP
 * and PwdModified after an OK result, because this form never writes the checkbox back to the API.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Core.BelveLia;

namespace Core.PELRATOR.WebApiForm
{
    /// <summary>
    /// APP設定視窗: 傳送資料至APP的開關, 與APP密碼的設定/變更 (經由 BelveLiaAPI 存到伺服器與本機)
    /// </summary>
    public class AppSettingForm : Form
    {
        private readonly BelveLiaAPI _webApi;
        /// <summary>
        /// Set in OnLoad, so the Submit handler depends on the form having been loaded first.
        /// </summary>
        private bool _remotePwdExist;
        private CheckBox SendApp_CheckBox;
        private Label State_Label;
        private Label OldPwd_Label;
        private TextBox OldPwd_TextBox;
        private Label NewPwd_Label;
        private TextBox NewPwd_TextBox;
        private Button Submit_Button;

        /// <summary>
        /// APP密碼已在伺服器設定或變更
        /// </summary>
        public bool PwdModified { get; private set; }

        /// <summary>
        /// 傳送資料至APP (視窗上的勾選)
        /// </summary>
        public bool SendAPP => SendApp_CheckBox.Checked;

        public AppSettingForm(BelveLiaAPI webApi)
        {
            _webApi = webApi;
            InitializeComponent();
            SendApp_CheckBox.Checked = webApi.SendApp;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // 已設定過的密碼要以原密碼變更; 尚未設定時直接設定
            _remotePwdExist = _webApi.CheckRemotePwdExist();
            OldPwd_TextBox.Enabled = _remotePwdExist;
            if (!_remotePwdExist)
            {
                State_Label.Text = "尚未設定APP密碼";
            }
            else if (_webApi.CheckPwdDiff())
            {
                State_Label.Text = "本機APP密碼與伺服器不一致，請輸入原密碼後重設";
            }
            else
            {
                State_Label.Text = "已設定APP密碼";
            }
        }

        /// <summary>
        /// 新密碼空白時只更新傳送設定
        /// </summary>
        private void Submit_Button_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(NewPwd_TextBox.Text))
            {
                string errMsg;
                // When no server password exists, the old-password box is disabled and its text is
                // not used.
                bool success = _remotePwdExist
                    ? _webApi.ChangeAppPwd(OldPwd_TextBox.Text, NewPwd_TextBox.Text, out errMsg)
                    : _webApi.SetupAppPwd(NewPwd_TextBox.Text, out errMsg);
                if (!success)
                {
                    MessageBox.Show(this, errMsg, "APP密碼設定失敗");
                    // Returns without setting DialogResult, so the dialog stays open for another
                    // attempt.
                    return;
                }
                PwdModified = true;
            }
            // Also reached when the new password is empty, so the dialog closes with OK and
            // PwdModified false, and only the send setting changes.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.SendApp_CheckBox = new CheckBox() { AutoSize = true, Location = new Point(12, 12), Text = "傳送資料至APP", TabIndex = 0 };
            this.State_Label = new Label() { AutoSize = true, Location = new Point(12, 40) };
            this.OldPwd_Label = new Label() { AutoSize = true, Location = new Point(12, 68), Text = "原APP密碼" };
            this.OldPwd_TextBox = new TextBox() { Location = new Point(90, 64), Size = new Size(180, 22), PasswordChar = '*', TabIndex = 1 };
            this.NewPwd_Label = new Label() { AutoSize = true, Location = new Point(12, 96), Text = "新APP密碼" };
            this.NewPwd_TextBox = new TextBox() { Location = new Point(90, 92), Size = new Size(180, 22), PasswordChar = '*', TabIndex = 2 };
            this.Submit_Button = new Button() { Location = new Point(195, 122), Size = new Size(75, 23), Text = "確定", TabIndex = 3 };
            this.Submit_Button.Click += new EventHandler(this.Submit_Button_Click);
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 155);
            this.Controls.AddRange(new Control[] { SendApp_CheckBox, State_Label, OldPwd_Label, OldPwd_TextBox, NewPwd_Label, NewPwd_TextBox, Submit_Button });
            this.AcceptButton = this.Submit_Button;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "AppSettingForm";
            this.Text = "APP設定";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
