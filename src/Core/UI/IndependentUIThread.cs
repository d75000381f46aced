/*
 * Hosts a WPF Application on its own background STA thread, started once by the static
 * constructor, and hands out that application's Dispatcher so other code can run UI work there.
 * The Dispatcher getter waits until the Startup event sets settingDone before reading _app, and
 * returns null if that takes 10 seconds or more.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Core.UI
{
    /// <summary>
    /// 獨立UI程序
    /// </summary>
    public static class IndependentUIThread
    {
        private const int CHECK_INITIALIZED_SECONDS = 10;

        private static Thread _uiThread;

        private static Application _app;

        public static Dispatcher Dispatcher
        {
            get
            {
                if (!settingDone)
                {
                    DateTime t1 = DateTime.Now;
                    // With the 10 ms sleep this loop polls at most about a thousand times before
                    // the timeout below.
                    while (!settingDone)
                    {
                        // The constant also goes to Thread.Sleep, which takes milliseconds, so
                        // this polls every 10 ms.
                        Thread.Sleep(CHECK_INITIALIZED_SECONDS);
                        // Callers must handle null, which comes back once 10 seconds pass without
                        // Startup having fired.
                        if ((DateTime.Now - t1).TotalSeconds >= CHECK_INITIALIZED_SECONDS) return null;
                    }
                }
                return _app.Dispatcher;
            }
        }

        static IndependentUIThread()
        {
            _uiThread = new Thread(() =>
            {
                if (_app == null)
                {
                    _app = new Application();
                    _app.Startup += delegate (object o, StartupEventArgs e)
                    {
                        settingDone = true;
                    };
                    // Run blocks this thread in the dispatcher loop until the application shuts
                    // down, and Startup fires from inside it, so settingDone becomes true only
                    // once the loop is running.
                    _app.Run();
                }
                else
                {
                    _app = Application.Current;
                    settingDone = true;
                }
                GC.KeepAlive(_app);
            });
            // WPF requires an STA thread, and a background thread does not keep the process alive.
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
        }

        private static bool settingDone;
    }
}
