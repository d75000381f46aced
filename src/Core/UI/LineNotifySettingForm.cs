/*
 * Lets the user view and change a token kept under a given path in the current user's registry.
 * The constructor fills the text box from the saved value. The submit button writes the box back
 * to that key, copies it into the shared global settings, then closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Core.GlobalData;
using Microsoft.Win32;

namespace Core.UI
{
    /// <summary>
    /// Line Notify設定視窗
    /// </summary>
    public class LineNotifySettingForm : Form
    {
        private IContainer components;
        private TextBox Token_TextBox;
        private Label label1;
        private Button Submit_Button;
        private Label label2;

        /// <summary>
        /// Holds the constructor's path so that the submit handler writes to the same key the form
        /// read from.
        /// </summary>
        private string TradingServerRegRoot = string.Empty;

        public LineNotifySettingForm(string regPath)
        {
            InitializeComponent();
            TradingServerRegRoot = regPath;
            // CreateSubKey opens the key or creates it under the current user, so opening the form
            // creates the path even if nothing is ever saved.
            using RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regPath);
            if (regKey == null) return;

            object savedToken = regKey.GetValue("LineNotifyToken");

            // A missing value leaves the box empty. A stored value of any other kind is shown
            // through ToString.
            if (savedToken == null) return;

            this.Token_TextBox.Text = savedToken.ToString();
        }

        /// <summary>
        /// 綁定權杖
        /// </summary>
        private void Submit_Button_Click(object sender, EventArgs e)
        {
            using RegistryKey regKey = Registry.CurrentUser.CreateSubKey(TradingServerRegRoot);
            if (regKey != null)
            {
                // An empty box is stored as is. The label says that an empty token sends no
                // messages.
                regKey.SetValue("LineNotifyToken", Token_TextBox.Text);   // 寫入登錄
                // The in-memory copy changes only when the registry write ran, so the two stay in
                // step.
                GlobalData.GlobalData.GetInstance().LineNotifyToken = Token_TextBox.Text;
            }

            // The form closes even when the key could not be opened and nothing was saved.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Token_TextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Submit_Button = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Token_TextBox
            // 
            this.Token_TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.Token_TextBox.Location = new System.Drawing.Point(98, 8);
            this.Token_TextBox.Name = "Token_TextBox";
            this.Token_TextBox.Size = new System.Drawing.Size(240, 22);
            this.Token_TextBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "LineNotify權杖";
            // 
            // Submit_Button
            // 
            this.Submit_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Submit_Button.Location = new System.Drawing.Point(344, 7);
            this.Submit_Button.Name = "Submit_Button";
            this.Submit_Button.Size = new System.Drawing.Size(75, 23);
            this.Submit_Button.TabIndex = 2;
            this.Submit_Button.Text = "綁定";
            this.Submit_Button.UseVisualStyleBackColor = true;
            this.Submit_Button.Click += new System.EventHandler(this.Submit_Button_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(225, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(113, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "※空白則不傳送訊息";
            // 
            // LineNotifySettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(439, 50);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Submit_Button);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Token_TextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "LineNotifySettingForm";
            this.Text = "Line Notify設定視窗";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
