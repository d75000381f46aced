// Stand-in for WPF's PresentationFramework assembly, for Mono only (Mono has no WPF). It holds the
// types that the plug-in's running code names, so that classes with fields of window types load:
// Window, the Application that Core.UI's IndependentUIThread starts, and the XAML style connector.
// Application.Run returns at once without raising Startup: there is no WPF UI thread under Mono, so
// IndependentUIThread.Dispatcher stays null and the engine goes on without its WPF windows.
// Under .NET Framework the real PresentationFramework in the GAC is loaded instead.
namespace System.Windows
{
    public class Window
    {
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application : System.Windows.Threading.DispatcherObject
    {
        public static Application Current { get; private set; }

        public event StartupEventHandler Startup;

        /// <summary> 無 WPF 可執行: 不啟動 UI, 直接返回 </summary>
        public int Run()
        {
            return 0;
        }
    }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
