/*
 * Builds a small top-most dialog in code: an icon, a word-wrapped message and an OK button, laid
 * out from the measured size of the text. With a positive timeout, a Windows Forms timer started
 * in OnShown closes the form on its first tick, on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PopupNotification
{
    /// <summary>
    /// 通知視窗: 圖示 + 訊息 + [確定] 鈕，置頂、不搶焦點；
    /// 逾時 (毫秒) 大於 0 時顯示後自動關閉，否則留到使用者按 [確定] 或被 NotificationManager.CloseNotification 關閉
    /// </summary>
    public class NotificationForm : Form
    {
        /// <summary>
        /// 通知種類，決定圖示
        /// </summary>
        internal enum ENotificationType
        {
            Information,
            Warning,
            Error,
        }

        private const int TextMaxWidth = 320;
        private readonly Timer _closeTimer;

        internal NotificationForm(ENotificationType type, string title, string message, int timeout)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            // With manual placement the form opens at its Location property rather than at a spot
            // the system chooses.
            StartPosition = FormStartPosition.Manual;

            Icon icon = type == ENotificationType.Error ? SystemIcons.Error
                : type == ENotificationType.Warning ? SystemIcons.Warning
                : SystemIcons.Information;
            var picture = new PictureBox
            {
                Image = icon.ToBitmap(),
                Location = new Point(12, 12),
                Size = new Size(32, 32),
                SizeMode = PictureBoxSizeMode.CenterImage,
            };

            // The message is measured wrapped at 320 px. The label then gets that width plus 4,
            // and at least the 32 px height of the icon.
            Size textSize = TextRenderer.MeasureText(message, Font, new Size(TextMaxWidth, 0), TextFormatFlags.WordBreak);
            var label = new Label
            {
                Text = message,
                AutoSize = false,
                Location = new Point(56, 12),
                Size = new Size(Math.Min(TextMaxWidth, textSize.Width) + 4, Math.Max(32, textSize.Height)),
            };

            // Example: a message measuring 200 px gives a label 204 wide ending at x 260, so the
            // form is max(260, 272) = 272 wide. Short messages keep the 260 minimum.
            int width = Math.Max(260, label.Right + 12);
            var ok = new Button
            {
                Text = "確定",
                Size = new Size(80, 26),
            };
            // The button sits 12 px from the right edge and 12 px below the label.
            ok.Location = new Point(width - ok.Width - 12, label.Bottom + 12);
            ok.Click += (s, e) => Close();

            Controls.Add(picture);
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new Size(width, ok.Bottom + 12);

            if (timeout > 0)
            {
                _closeTimer = new Timer { Interval = timeout };
                _closeTimer.Tick += (s, e) =>
                {
                    // Stopping first keeps the timer from ticking again while Close runs.
                    _closeTimer.Stop();
                    Close();
                };
            }
        }

        /// <summary>
        /// 顯示時不搶走使用者目前視窗的焦點
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The countdown starts when the form is first shown, not when it is constructed.
            _closeTimer?.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _closeTimer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
