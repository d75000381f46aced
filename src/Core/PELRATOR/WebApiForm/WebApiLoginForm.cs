/*
 * Builds a small centred dialog in code that asks whether to log in to the web service. The two
 * buttons carry Yes and No, so clicking either one closes a modal ShowDialog with that result.
 * Enter maps to login and Escape to cancel. Closing from the title bar returns
 * DialogResult.Cancel, which is neither Yes nor No.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Core.PELRATOR.WebApiForm
{
    /// <summary>
    /// 網路服務登入詢問: 登入回傳 DialogResult.Yes, 取消回傳 DialogResult.No
    /// </summary>
    public class WebApiLoginForm : Form
    {
        public WebApiLoginForm()
        {
            var label = new Label() { AutoSize = true, Location = new Point(12, 15), Text = "是否登入網路服務以取得權限?" };
            var login = new Button() { Location = new Point(12, 45), Size = new Size(100, 30), Text = "登入", DialogResult = DialogResult.Yes };
            var cancel = new Button() { Location = new Point(124, 45), Size = new Size(100, 30), Text = "取消", DialogResult = DialogResult.No };
            this.ClientSize = new Size(236, 87);
            this.Controls.AddRange(new Control[] { label, login, cancel });
            this.AcceptButton = login;
            this.CancelButton = cancel;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "網路服務登入";
        }
    }
}
