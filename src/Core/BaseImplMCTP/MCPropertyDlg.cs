using System.Drawing;
using System.Runtime.InteropServices;
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.Future.Forms;

namespace Core.BaseImplMCTP
{
    /// <summary>
    /// 設定視窗的基底 (主程式以外掛的 PropertyWindowCLSID 建立其子類): 顯示設定機碼所存的一般參數設定
    /// (與系統匣選單的【期】一般參數設定同一視窗), 儲存後寫回該機碼
    /// </summary>
    [ComVisible(true)]
    public class MCPropertyDlg
    {
        /// <summary> 子類以 new 給出自己的 COM Guid </summary>
        public const string Guid = "";

        private readonly string _regKey;
        private readonly Icon _logo;
        private readonly string _caption;

        public MCPropertyDlg(string regKey, Icon logo, string caption)
        {
            _regKey = regKey;
            _logo = logo;
            _caption = caption;
        }

        /// <summary> 主程式開啟此視窗所用的 CLSID (子類設定) </summary>
        public string CLSID_ { get; protected set; } = "";

        /// <summary> 主程式開啟設定視窗 </summary>
        public void Show()
        {
            using (var setting = new FutureSetting(default(MCKind), _regKey, _caption, GlobalData.GlobalData.GetInstance().LogDefaultPath))
            using (var form = new CommonSettingForm(setting) { Icon = _logo })
            {
                form.Text = _caption + " - " + form.Text;
                form.ShowDialog();
            }
        }
    }
}
