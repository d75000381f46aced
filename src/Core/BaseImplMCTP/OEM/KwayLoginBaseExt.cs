/*
 * Extension methods on the login component: one builds the updater's argument string from the
 * login info's update flag and the broker web site, the other starts the updater from the
 * application's base folder. Neither method reads the login argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// 登入元件的元件更新: 更新程式在主程式資料夾, 參數為券商網站與更新方式
    /// </summary>
    public static class KwayLoginBaseExt
    {
        /// <summary>
        /// 更新程式的參數: "券商網站" 與 Upgrade (須更新才能登入) 或 Suggest (建議更新)
        /// </summary>
        public static string BuildUpdateArgs(this IKwayLoginBase login, OEMLoginInfo info, string brokerWeb)
        {
            OEMUpdatePolicy policy = info.NeedUpdateFource ? OEMUpdatePolicy.Upgrade : OEMUpdatePolicy.Suggest;
            // Quoting brokerWeb keeps a value with spaces as one argument, and the policy goes out
            // as its enum name.
            return $"\"{brokerWeb}\" {policy}";
        }

        /// <summary>
        /// 啟動更新程式; 找不到時以 caption 為標題告知使用者
        /// </summary>
        public static void OpenUpdateProcess(this IKwayLoginBase login, string caption, string exeFile, string args, IWin32Window owner)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeFile);
            // Checking first turns a missing updater into a message to the user instead of an
            // exception from Process.Start.
            if (!File.Exists(path))
            {
                MessageBox.Show(owner, "找不到元件更新程式: " + path, caption);
                return;
            }
            Process.Start(path, args);
        }
    }
}
