/*
 * Shows stacked popup notifications from any caller thread by routing all form work onto one
 * background STA thread that runs its own message loop. GetInvoker starts that thread on first use
 * and returns a control bound to it. Show marshals form creation synchronously with Invoke so the
 * form can be returned, while CloseNotification queues its close with BeginInvoke. _openForms is
 * touched only inside those marshaled callbacks, and every add or close re-runs Arrange so the
 * open forms restack from the bottom-right corner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PopupNotification
{
    /// <summary>
    /// 右下角的通知視窗 (資訊 / 警告 / 錯誤)。可從任何執行緒呼叫，不等使用者回應：
    /// 視窗都在本類別自己的 UI 執行緒上建立與顯示，多個通知由下往上排列。
    /// timeout 為自動關閉的毫秒數，0 或負數表示不自動關閉。
    /// </summary>
    public static class NotificationManager
    {
        /// <summary>
        /// Guards only the one-time creation of _invoker; it is not held around _openForms.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until the first GetInvoker call; after that the same control is returned for the
        /// life of the process.
        /// </summary>
        private static Control _invoker;
        // 只在通知 UI 執行緒上存取
        private static readonly List<NotificationForm> _openForms = new List<NotificationForm>();

        /// <summary>顯示資訊通知</summary>
        public static NotificationForm Information(string message, int timeout)
        {
            return Show(NotificationForm.ENotificationType.Information, "訊息", message, timeout);
        }

        /// <summary>顯示警告通知</summary>
        public static NotificationForm Warning(string message, int timeout)
        {
            return Warning(message, null, timeout);
        }

        /// <summary>顯示警告通知；title 為 null 時標題為「警告」</summary>
        public static NotificationForm Warning(string message, string title, int timeout)
        {
            return Show(NotificationForm.ENotificationType.Warning, title ?? "警告", message, timeout);
        }

        /// <summary>顯示錯誤通知</summary>
        public static NotificationForm Error(string message, int timeout)
        {
            return Error(message, null, timeout);
        }

        /// <summary>顯示錯誤通知；title 為 null 時標題為「錯誤」</summary>
        public static NotificationForm Error(string message, string title, int timeout)
        {
            return Show(NotificationForm.ENotificationType.Error, title ?? "錯誤", message, timeout);
        }

        /// <summary>
        /// 關閉通知視窗 (不等關閉完成)；null 或已關閉的視窗不做事
        /// </summary>
        public static void CloseNotification(NotificationForm form)
        {
            if (form == null)
            {
                return;
            }
            // BeginInvoke returns at once; the IsDisposed check runs later on the notification
            // thread, so a form that has closed in the meantime is skipped.
            GetInvoker().BeginInvoke(new Action(() =>
            {
                if (!form.IsDisposed)
                {
                    form.Close();
                }
            }));
        }

        private static NotificationForm Show(NotificationForm.ENotificationType type, string title, string message, int timeout)
        {
            // Assigned inside the marshaled delegate; Invoke blocks until the delegate has run, so
            // form is set by the time it is returned.
            NotificationForm form = null;
            // 只等到視窗建立並顯示 (呼叫端要拿到視窗物件)，不等使用者
            GetInvoker().Invoke(new Action(() =>
            {
                form = new NotificationForm(type, title, message ?? "", timeout);
                // Runs on the notification thread, so removing the closed form and restacking the
                // rest keeps _openForms on that one thread.
                form.FormClosed += (s, e) =>
                {
                    _openForms.Remove((NotificationForm)s);
                    Arrange();
                };
                _openForms.Add(form);
                // Arrange runs before Show, so the new form already has its Location from the
                // stack when it appears.
                Arrange();
                form.Show();
            }));
            return form;
        }

        /// <summary>
        /// 由工作區右下角往上排列開著的通知，排到頂端時從底部重新開始
        /// </summary>
        private static void Arrange()
        {
            // Stacks in _openForms order with 4-pixel gaps: with WorkingArea.Bottom 1040 and
            // 100-pixel-high forms, the first lands at Y 936 and the second at 832. A form that
            // would cross area.Top restarts at the bottom and overlaps the earlier ones.
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            int bottom = area.Bottom;
            foreach (var f in _openForms)
            {
                if (bottom - f.Height - 4 < area.Top)
                {
                    bottom = area.Bottom;
                }
                bottom -= f.Height + 4;
                // The right edge sits 4 pixels inside the working area's right edge.
                f.Location = new Point(area.Right - f.Width - 4, bottom);
            }
        }

        /// <summary>
        /// 第一次使用時啟動通知專用的 UI 執行緒 (STA、背景執行緒、自己的訊息迴圈)，
        /// 回傳該執行緒上的控制項，用來把工作排進該執行緒
        /// </summary>
        private static Control GetInvoker()
        {
            lock (_lock)
            {
                // Checked under _lock, so several first callers arriving at once start only one
                // thread.
                if (_invoker == null)
                {
                    Control invoker = null;
                    using (var ready = new ManualResetEvent(false))
                    {
                        var thread = new Thread(() =>
                        {
                            // The control is created on the new thread, so it and its handle
                            // belong to that thread.
                            invoker = new Control();
                            // 先建立 Handle，Invoke/BeginInvoke 才能排進這個執行緒
                            IntPtr handle = invoker.Handle;
                            // Signals only after the handle exists, so the waiting caller reads a
                            // control that can already take Invoke calls.
                            ready.Set();
                            // Runs a message loop with no main form, so it keeps serving Invoke
                            // calls until the process ends; IsBackground keeps the thread from
                            // holding the process open.
                            Application.Run();
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Name = "PopupNotification";
                        thread.Start();
                        // Blocks the first caller until the thread signals, which also guarantees
                        // the captured invoker variable has been assigned before it is read.
                        ready.WaitOne();
                    }
                    _invoker = invoker;
                }
                return _invoker;
            }
        }
    }
}
