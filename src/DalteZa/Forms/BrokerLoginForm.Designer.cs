namespace DalteZa.Forms
{
	partial class BrokerLoginForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlTest;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.pnlTest = new System.Windows.Forms.Panel();
			this.cb_ForTest = new System.Windows.Forms.CheckBox();
			this.labMainVer = new System.Windows.Forms.Label();
			this.labDatafeedVer = new System.Windows.Forms.Label();
			this.rbtnSim = new System.Windows.Forms.RadioButton();
			this.rbtnMain = new System.Windows.Forms.RadioButton();
			this.labOrderVer = new System.Windows.Forms.Label();
			this.chkSaveName = new System.Windows.Forms.CheckBox();
			this.labelBackground2 = new System.Windows.Forms.Label();
			this.labelSetup2 = new System.Windows.Forms.Label();
			this.labelExit2 = new System.Windows.Forms.Label();
			this.labelForget2 = new System.Windows.Forms.Label();
			this.labelLogin2 = new System.Windows.Forms.Label();
			this.labelExit = new System.Windows.Forms.Label();
			this.labelLogin = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.MaskedTextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.pnlContainer.SuspendLayout();
			this.pnlTest.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlContainer
			// 
			this.pnlContainer.Controls.Add(this.pnlTest);
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 0);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(452, 301);
			this.pnlContainer.TabIndex = 1;
			// 
			// pnlTest
			// 
			this.pnlTest.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pnlTest.BackgroundImage = global::BravaTia.Properties.Resources.pnlTest_BackgroundImage_20211005;
			this.pnlTest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlTest.Controls.Add(this.cb_ForTest);
			this.pnlTest.Controls.Add(this.labMainVer);
			this.pnlTest.Controls.Add(this.labDatafeedVer);
			this.pnlTest.Controls.Add(this.rbtnSim);
			this.pnlTest.Controls.Add(this.rbtnMain);
			this.pnlTest.Controls.Add(this.labOrderVer);
			this.pnlTest.Controls.Add(this.chkSaveName);
			this.pnlTest.Controls.Add(this.labelBackground2);
			this.pnlTest.Controls.Add(this.labelSetup2);
			this.pnlTest.Controls.Add(this.labelExit2);
			this.pnlTest.Controls.Add(this.labelForget2);
			this.pnlTest.Controls.Add(this.labelLogin2);
			this.pnlTest.Controls.Add(this.labelExit);
			this.pnlTest.Controls.Add(this.labelLogin);
			this.pnlTest.Controls.Add(this.txtPassword);
			this.pnlTest.Controls.Add(this.label3);
			this.pnlTest.Controls.Add(this.txtUsername);
			this.pnlTest.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlTest.Location = new System.Drawing.Point(0, 0);
			this.pnlTest.Name = "pnlTest";
			this.pnlTest.Size = new System.Drawing.Size(452, 301);
			this.pnlTest.TabIndex = 0;
			// 
			// cb_ForTest
			// 
			this.cb_ForTest.AutoSize = true;
			this.cb_ForTest.Location = new System.Drawing.Point(154, 181);
			this.cb_ForTest.Name = "cb_ForTest";
			this.cb_ForTest.Size = new System.Drawing.Size(59, 16);
			this.cb_ForTest.TabIndex = 23;
			this.cb_ForTest.Text = "ForTest";
			this.cb_ForTest.UseVisualStyleBackColor = true;
			this.cb_ForTest.Visible = false;
			// 
			// labMainVer
			// 
			this.labMainVer.AutoSize = true;
			this.labMainVer.BackColor = System.Drawing.Color.Transparent;
			this.labMainVer.Font = new System.Drawing.Font("新細明體", 8F);
			this.labMainVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this.labMainVer.Location = new System.Drawing.Point(82, 272);
			this.labMainVer.Name = "labMainVer";
			this.labMainVer.Size = new System.Drawing.Size(34, 11);
			this.labMainVer.TabIndex = 18;
			this.labMainVer.Text = "6.0.3.0";
			// 
			// labDatafeedVer
			// 
			this.labDatafeedVer.AutoSize = true;
			this.labDatafeedVer.BackColor = System.Drawing.Color.Transparent;
			this.labDatafeedVer.Font = new System.Drawing.Font("新細明體", 8F);
			this.labDatafeedVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this.labDatafeedVer.Location = new System.Drawing.Point(373, 272);
			this.labDatafeedVer.Name = "labDatafeedVer";
			this.labDatafeedVer.Size = new System.Drawing.Size(44, 11);
			this.labDatafeedVer.TabIndex = 21;
			this.labDatafeedVer.Text = "1.0.3.680";
			// 
			// rbtnSim
			// 
			this.rbtnSim.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.rbtnSim.AutoSize = true;
			this.rbtnSim.BackColor = System.Drawing.Color.Transparent;
			this.rbtnSim.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(151)))));
			this.rbtnSim.Location = new System.Drawing.Point(426, 58);
			this.rbtnSim.Name = "rbtnSim";
			this.rbtnSim.Size = new System.Drawing.Size(14, 13);
			this.rbtnSim.TabIndex = 20;
			this.rbtnSim.TabStop = true;
			this.rbtnSim.UseVisualStyleBackColor = false;
			this.rbtnSim.Visible = false;
			// 
			// rbtnMain
			// 
			this.rbtnMain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.rbtnMain.AutoSize = true;
			this.rbtnMain.BackColor = System.Drawing.Color.Transparent;
			this.rbtnMain.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(151)))));
			this.rbtnMain.Location = new System.Drawing.Point(380, 58);
			this.rbtnMain.Name = "rbtnMain";
			this.rbtnMain.Size = new System.Drawing.Size(14, 13);
			this.rbtnMain.TabIndex = 19;
			this.rbtnMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.rbtnMain.UseVisualStyleBackColor = false;
			this.rbtnMain.Visible = false;
			// 
			// labOrderVer
			// 
			this.labOrderVer.AutoSize = true;
			this.labOrderVer.BackColor = System.Drawing.Color.Transparent;
			this.labOrderVer.Font = new System.Drawing.Font("新細明體", 8F);
			this.labOrderVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this.labOrderVer.Location = new System.Drawing.Point(226, 272);
			this.labOrderVer.Name = "labOrderVer";
			this.labOrderVer.Size = new System.Drawing.Size(69, 11);
			this.labOrderVer.TabIndex = 17;
			this.labOrderVer.Text = "1.0.4151.35000";
			// 
			// chkSaveName
			// 
			this.chkSaveName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkSaveName.AutoSize = true;
			this.chkSaveName.BackColor = System.Drawing.Color.Transparent;
			this.chkSaveName.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkSaveName.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkSaveName.ForeColor = System.Drawing.SystemColors.Desktop;
			this.chkSaveName.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.chkSaveName.Location = new System.Drawing.Point(265, 183);
			this.chkSaveName.Name = "chkSaveName";
			this.chkSaveName.Size = new System.Drawing.Size(15, 14);
			this.chkSaveName.TabIndex = 3;
			this.chkSaveName.UseVisualStyleBackColor = false;
			// 
			// labelBackground2
			// 
			this.labelBackground2.AutoSize = true;
			this.labelBackground2.Location = new System.Drawing.Point(562, 213);
			this.labelBackground2.Name = "labelBackground2";
			this.labelBackground2.Size = new System.Drawing.Size(33, 12);
			this.labelBackground2.TabIndex = 16;
			this.labelBackground2.Text = "label1";
			this.labelBackground2.Visible = false;
			// 
			// labelSetup2
			// 
			this.labelSetup2.BackColor = System.Drawing.Color.Transparent;
			this.labelSetup2.Location = new System.Drawing.Point(549, 156);
			this.labelSetup2.Name = "labelSetup2";
			this.labelSetup2.Size = new System.Drawing.Size(72, 23);
			this.labelSetup2.TabIndex = 14;
			this.labelSetup2.Visible = false;
			// 
			// labelExit2
			// 
			this.labelExit2.BackColor = System.Drawing.Color.Transparent;
			this.labelExit2.Location = new System.Drawing.Point(549, 119);
			this.labelExit2.Name = "labelExit2";
			this.labelExit2.Size = new System.Drawing.Size(72, 23);
			this.labelExit2.TabIndex = 13;
			this.labelExit2.Visible = false;
			// 
			// labelForget2
			// 
			this.labelForget2.BackColor = System.Drawing.Color.Transparent;
			this.labelForget2.Location = new System.Drawing.Point(549, 82);
			this.labelForget2.Name = "labelForget2";
			this.labelForget2.Size = new System.Drawing.Size(72, 23);
			this.labelForget2.TabIndex = 12;
			this.labelForget2.Visible = false;
			// 
			// labelLogin2
			// 
			this.labelLogin2.BackColor = System.Drawing.Color.Transparent;
			this.labelLogin2.Location = new System.Drawing.Point(549, 45);
			this.labelLogin2.Name = "labelLogin2";
			this.labelLogin2.Size = new System.Drawing.Size(72, 23);
			this.labelLogin2.TabIndex = 11;
			this.labelLogin2.Visible = false;
			// 
			// labelExit
			// 
			this.labelExit.BackColor = System.Drawing.Color.Transparent;
			this.labelExit.Image = global::BravaTia.Properties.Resources.labelExit_Image;
			this.labelExit.Location = new System.Drawing.Point(254, 206);
			this.labelExit.Name = "labelExit";
			this.labelExit.Size = new System.Drawing.Size(72, 23);
			this.labelExit.TabIndex = 6;
			this.labelExit.Click += new System.EventHandler(this.labelExit_Click);
			this.labelExit.MouseLeave += new System.EventHandler(this.labelExit_MouseLeave);
			this.labelExit.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labelExit_MouseMove);
			// 
			// labelLogin
			// 
			this.labelLogin.BackColor = System.Drawing.Color.Transparent;
			this.labelLogin.Image = global::BravaTia.Properties.Resources.labelLogin_Image;
			this.labelLogin.Location = new System.Drawing.Point(152, 206);
			this.labelLogin.Name = "labelLogin";
			this.labelLogin.Size = new System.Drawing.Size(72, 23);
			this.labelLogin.TabIndex = 4;
			this.labelLogin.Click += new System.EventHandler(this.labelLogin_Click);
			this.labelLogin.MouseEnter += new System.EventHandler(this.labelLogin_MouseEnter);
			this.labelLogin.MouseLeave += new System.EventHandler(this.labelLogin_MouseLeave);
			// 
			// txtPassword
			// 
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.txtPassword.Font = new System.Drawing.Font("Times New Roman", 7.5F);
			this.txtPassword.Location = new System.Drawing.Point(233, 142);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(195, 19);
			this.txtPassword.TabIndex = 2;
			this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(166, 22);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(0, 12);
			this.label3.TabIndex = 6;
			// 
			// txtUsername
			// 
			this.txtUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUsername.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.txtUsername.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtUsername.Font = new System.Drawing.Font("Times New Roman", 10F);
			this.txtUsername.Location = new System.Drawing.Point(233, 110);
			this.txtUsername.MaxLength = 20;
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(195, 23);
			this.txtUsername.TabIndex = 1;
			this.txtUsername.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUsername_KeyDown);
			// 
			// BrokerLoginForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(452, 301);
			this.Controls.Add(this.pnlContainer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "BrokerLoginForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Concord MultiCharts";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.BrokerLogin_Load);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BrokerLogin_KeyPress);
			this.pnlContainer.ResumeLayout(false);
			this.pnlTest.ResumeLayout(false);
			this.pnlTest.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

			
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.Panel pnlContainer;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.MaskedTextBox txtPassword;
		private System.Windows.Forms.Label labelExit;
		private System.Windows.Forms.Label labelLogin;
		private System.Windows.Forms.Label labelSetup2;
		private System.Windows.Forms.Label labelExit2;
		private System.Windows.Forms.Label labelForget2;
		private System.Windows.Forms.Label labelLogin2;
		private System.Windows.Forms.Label labelBackground2;
		private System.Windows.Forms.CheckBox chkSaveName;
        private System.Windows.Forms.Label labOrderVer;
        private System.Windows.Forms.Label labMainVer;
        private System.Windows.Forms.RadioButton rbtnSim;
        private System.Windows.Forms.RadioButton rbtnMain;
        private System.Windows.Forms.Label labDatafeedVer;
        private System.Windows.Forms.CheckBox cb_ForTest;

	}
}
