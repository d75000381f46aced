using System.Windows.Controls.Primitives;

namespace Core.UI
{
    /// <summary>
    /// 下單機狀態列 (PELRATOR 以別名 StatusBar 引用); no caller sets anything on it yet.
    /// </summary>
    public class MCStatusBar : StatusBar
    {
    }
}
