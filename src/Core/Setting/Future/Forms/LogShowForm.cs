/*
 * Lists the .log files in the setting's log folder, falling back to the default path, and shows
 * the chosen file's text. The list is rebuilt each time the form becomes visible, and a close by
 * the user only hides the form, so the same instance can be shown again.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// Log 檢視器: the log files under the setting's LogPath (or its default path) and the content
    /// of the one chosen. Closing only hides it.
    /// </summary>
    public class LogShowForm : Form
    {
        protected BaseSetting _setting;
        private ListBox lbFiles;
        private TextBox tbLog;

        public LogShowForm(BaseSetting setting)
        {
            _setting = setting;
            Text = "Log 檢視器";
            Width = 900;
            Height = 600;
            lbFiles = new ListBox { Name = "lbFiles", Dock = DockStyle.Left, Width = 260 };
            lbFiles.SelectedIndexChanged += (s, e) => ShowFile();
            tbLog = new TextBox { Name = "tbLog", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Controls.Add(tbLog);
            Controls.Add(lbFiles);
            VisibleChanged += (s, e) => { if (Visible) LoadFiles(); };
            // Only a close by the user turns into hiding; closes for other reasons, such as
            // application exit, go ahead.
            FormClosing += (s, e) => { if (e.CloseReason != CloseReason.UserClosing) return; e.Cancel = true; Visible = false; };
        }

        private string Folder
        {
            get { return string.IsNullOrEmpty(_setting.LogPath) ? _setting.DefaultLogPath : _setting.LogPath; }
        }

        private void LoadFiles()
        {
            lbFiles.Items.Clear();
            if (!Directory.Exists(Folder)) return;
            // Only file names are listed, sorted descending; ShowFile joins the chosen name back
            // onto Folder.
            lbFiles.Items.AddRange(Directory.GetFiles(Folder, "*.log").Select(Path.GetFileName).OrderByDescending(o => o).ToArray());
        }

        private void ShowFile()
        {
            if (lbFiles.SelectedItem == null) return;
            // FileShare.ReadWrite lets a file be read while another writer still has it open.
            using (var stream = new FileStream(Path.Combine(Folder, (string)lbFiles.SelectedItem), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                tbLog.Text = reader.ReadToEnd();
            }
        }
    }
}
