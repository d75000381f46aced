// Stand-in for WPF's WindowsBase assembly, for Mono only. Mono has no WPF, and its own partial
// WindowsBase lacks the members the plug-in's code is compiled against (Dispatcher.Invoke(Action)),
// so a class that merely names the WPF dispatcher fails to compile at run time. This stand-in holds
// only the members that the plug-in's running code names; under Mono no WPF window is ever shown.
// Under .NET Framework the real WindowsBase in the GAC is loaded instead.
namespace System.Windows.Threading
{
    /// <summary> 派送器: 在呼叫端的執行緒上直接執行工作 </summary>
    public class Dispatcher
    {
        public void Invoke(Action callback)
        {
            callback();
        }
    }

    public abstract class DispatcherObject
    {
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}
