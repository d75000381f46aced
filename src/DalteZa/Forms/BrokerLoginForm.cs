/*
 * Shows a modal login dialog that collects an account name and password, asks the broker-login
 * object given to the constructor for OEM login information, and hands that result back to the
 * caller. On load it applies saved settings (the remember-name check state and last user name),
 * shows three version strings taken from the broker-login object, and zips the per-user Logs
 * folder into a timestamped archive. Enter in either text box, Enter on the form, or a click on
 * the login label all run CheckLogin. On success CheckLogin stores the result in _tmpLogin and
 * sets DialogResult to OK, which ends the modal loop. ShowLoginDialog then saves or clears the
 * remembered user name and returns _tmpLogin.
 */
using System;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.BaseImplMCTP.OEM;
using System.IO;
using Ionic.Zip;

namespace DalteZa.Forms
{
	/// <summary>
	/// BrokerLoginForm - 代理商登入表單
	/// </summary>
	/// <remarks>
	/// <para>功能:</para>
	/// <para>- 顯示元大期貨登入對話框</para>
	/// <para>- 處理用戶輸入的帳號密碼</para>
	/// <para>- 返回 OEM 登入信息</para>
	/// </remarks>
	public partial class BrokerLoginForm : Form
	{
		#region Modified 20211006 UI修改與修正隱碼錯誤問題


		#region Private Fields
		/// <summary>代理商登入處理器</summary>
		/// <remarks>原始變數名稱：m_BQLogin (Modified 20211006 UI修改與修正隱碼錯誤問題)</remarks>
		private ConcordBrokerLogin _brokerLogin;

		/// <summary>臨時登入信息</summary>
		/// <remarks>原始變數名稱：login_tmp (Modified 20211006 UI修改與修正隱碼錯誤問題)</remarks>
		private OEMLoginInfo _tmpLogin;
		#endregion
		#endregion

		#region Constructor & Properties
		/// <summary>取得是否為測試模式登入</summary>
		/// <remarks>
		/// 當用戶啟用「ForTest」核取方塊時回傳 true，用於開發測試環境
		/// </remarks>
		public bool LoginForTest { get { return cb_ForTest?.Checked ?? false; } }

		/// <summary>初始化 BrokerLoginForm 的新執行個體</summary>
		/// <param name="brokerLogin">代理商登入處理器</param>
		public BrokerLoginForm(ConcordBrokerLogin brokerLogin)
		{
			// Controls are built before the null check, so they exist even when the constructor
			// then throws.
			InitializeComponent();

			if (brokerLogin == null)
			{
				throw new ArgumentNullException("brokerLogin 不可為 Null");
			}

			_brokerLogin = brokerLogin;
		}
		#endregion

		#region UI Event Handlers
		/// <summary>
		/// 表單載入時的初始化
		/// </summary>
		/// <param name="sender">事件發送者</param>
		/// <param name="e">事件參數</param>
		private void BrokerLogin_Load(object sender, EventArgs e)
		{
			// Settings are validated before the saved check state and user name are read from
			// them.
			Core.BaseImplMCTP.Tools.SettingsValidator.ValidateAndAutoFix(BravaTia.Properties.Settings.Default);
			chkSaveName.Checked = BravaTia.Properties.Settings.Default.CheckState;
			txtUsername.Text = BravaTia.Properties.Settings.Default.LoginUser;
			labMainVer.Text = _brokerLogin.MCVersion;
			labOrderVer.Text = _brokerLogin.BKVersion;
			labDatafeedVer.Text = _brokerLogin.DFVersion;
			// Runs synchronously before Activate, so the form is not activated until the archive
			// is written or has failed.
			ZipMClog();
			Activate();

		}
		#endregion

		#region Public Methods
		/// <summary>取得登入表單顯示後的用戶名稱輸入段落
		/// 將游標置於登入帳號的末端，繼續編輯
		/// 
		/// 附帶效果：當因尚未符合條件的帳號密碼，登入失敗跳出時，提醒用戶繼續編輯
		/// 而非從頭讀取整個字串
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			// A zero length followed by a start equal to the text length puts the caret after the
			// remembered name: for "AB123" the caret sits at 5.
			txtUsername.SelectionLength = 0;
			txtUsername.SelectionStart = txtUsername.Text.Length;

			base.OnShown(e);
		}

		/// <summary>取得使用者交易帳號密碼</summary>
		/// <returns></returns>
		public OEMLoginInfo ShowLoginDialog()
		{
			// ShowDialog blocks until CheckLogin sets DialogResult or the form is closed, and the
			// settings below are saved in both cases.
			try
			{
				// 顯示 UI
				base.ShowDialog();

				if (chkSaveName.Checked)
				{
					// Whatever is in the user box is stored, even when the login failed or was
					// cancelled.
					BravaTia.Properties.Settings.Default.CheckState = true;
					BravaTia.Properties.Settings.Default.LoginUser = txtUsername.Text;
					BravaTia.Properties.Settings.Default.Save();
				}
				else
				{
					BravaTia.Properties.Settings.Default.CheckState = false;
					BravaTia.Properties.Settings.Default.LoginUser = "";
					BravaTia.Properties.Settings.Default.Save();
				}
			}
			catch (Exception ex)
			{

				MessageBox.Show("無法完成登入程序: " + ex.Message);
			}

			// Null unless some CheckLogin call on this instance succeeded.
			return _tmpLogin;
		}

		/// <summary>
		/// 顯示對話框並返回結果
		/// </summary>
		/// <returns>DialogResult</returns>
		[Obsolete("建議改使用 ShowLoginDialog 取得登入資訊")]
		public new DialogResult ShowDialog()
		{
			return base.ShowDialog();
		}


		//2022/07/02 撈log檔壓縮給原廠出log改這

		/// <summary>
		/// 新增MC Log壓縮
		/// </summary>
		private void ZipMClog()
		{
			DateTime now = DateTime.Now;

			// MUILti安裝路徑中，log存放路徑
			string mcLogPath = Path.Combine(Application.LocalUserAppDataPath, "Logs");

			// Zip 存放位置
			string zipPath = Path.Combine(Application.LocalUserAppDataPath, "MCLogZip");
			// The name has minute precision, so two logins in the same minute produce the same
			// path, and the older archive is deleted first.
			string zipFileName = Path.Combine(zipPath, $@"{now.ToString("yyyyMMddHHmm")}.zip");

			if (!Directory.Exists(zipPath))
			{
				Directory.CreateDirectory(zipPath);
			}

			//如果存在Zip，刪除原檔案
			if (File.Exists(zipFileName))
				File.Delete(zipFileName);

			try
			{
				if (Directory.Exists(mcLogPath))
				{
					using (FileStream fs = new FileStream(zipFileName, FileMode.OpenOrCreate))
					{
						using (ZipFile zipExp = new ZipFile(System.Text.Encoding.Default))
						{
							// Inside the archive, the log files sit under a folder with the same
							// timestamp name.
							zipExp.AddDirectory(mcLogPath, now.ToString("yyyyMMddHHmm"));
							zipExp.Comment = "This zip was created at " + System.DateTime.Now.ToString("G");
							zipExp.Save(fs);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("MultichartLog檔壓縮Exception:" + ex.Message, "元大MultiCharts");
			}
		}

		#endregion

		#region Keyboard Event Handlers

		/// <summary>登入動作，驗證帳號密碼並取得登入資訊。</summary>
		private void CheckLogin()
		{
			// The user name is upper-cased before the empty check and the broker call. The
			// password is used as typed.
			string username = this.txtUsername.Text.ToUpper();
			string password = this.txtPassword.Text;
			if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
			{
				MessageBox.Show("請輸入登入帳號及密碼");
				return;
			}

			try
			{
				// The third argument is passed as null.
				var oemLogin = this._brokerLogin.GetOEMLoginInformation(username, password, null);

				// A result is accepted only when it is non-null and HasInfo is true. Setting
				// DialogResult closes the modal form.
				if (oemLogin != null && oemLogin.HasInfo)
				{
					this._tmpLogin = oemLogin;
					this.DialogResult = DialogResult.OK;
					return;
				}
				else
				{
					// If oemLogin is null, the null-conditional yields null, and concatenation
					// then leaves the message with no server text.
					MessageBox.Show("登入失敗: " + oemLogin?.ServerMsg);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("發生錯誤: " + e.Message);
			}
		}

		#endregion

		#region Form Event Handlers

		/// <summary>
		/// '\r' is the character that the Enter key produces in KeyPress.
		/// </summary>
		private void BrokerLogin_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				CheckLogin();
			}
		}

		private void txtUsername_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				CheckLogin();
			}
		}

		private void txtPassword_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				CheckLogin();
			}
		}

		private void labelLogin_Click(object sender, EventArgs e)
		{
			CheckLogin();
		}

		private void labelLogin_MouseEnter(object sender, EventArgs e)
		{
			this.labelLogin.Image = BravaTia.Properties.Resources.labelLogin2_Image;
		}

		private void labelLogin_MouseLeave(object sender, EventArgs e)
		{
			this.labelLogin.Image = BravaTia.Properties.Resources.labelLogin_Image;
		}

		/// <summary>
		/// Closing without OK leaves _tmpLogin unchanged, so ShowLoginDialog returns its earlier
		/// value.
		/// </summary>
		private void labelExit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Uses MouseMove, so the hover image is assigned again on every move over the label.
		/// </summary>
		private void labelExit_MouseMove(object sender, MouseEventArgs e)
		{
			this.labelExit.Image = BravaTia.Properties.Resources.labelExit2_Image;
		}

		private void labelExit_MouseLeave(object sender, EventArgs e)
		{
			this.labelExit.Image = BravaTia.Properties.Resources.labelExit_Image;
		}

		#endregion

	}
}
