/*
 * Edits month-switch groups on a private copy loaded from the FutureSetting each time the form is
 * shown. The grid holds the selected group's switches. Leaving a group or saving rebuilds that
 * group from the grid, and a parse error in the rebuild is shown and stops the selection change or
 * the save. Save copies the groups back, writes the registry and then calls
 * UpdateCurrentOrderSettingSymbol.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Core.Setting.Future.SwitchMonth;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 換月模組設定: each month model's switches (time "yyyy/MM/dd HH:mm", old and new month
    /// "YYYY/MM"). A switch that does not parse is refused and nothing is saved.
    /// </summary>
    public class SwitchMonthForm : Form
    {
        private FutureSetting _setting;
        private SwitchMonthGroupList _groups = new SwitchMonthGroupList();
        private ListBox lbGroup;
        private DataGridView dgvMonth;
        private TextBox tbName;
        /// <summary>
        /// Name of the group the grid shows, or null; KeepEdits writes back only that group.
        /// </summary>
        private string _groupName;

        public SwitchMonthForm(FutureSetting setting)
        {
            _setting = setting;
            Text = "換月模組設定";
            Width = 520;
            Height = 520;
            var panel = FormLayout.Panel(this);
            tbName = FormLayout.Text(panel, "tbName", "新換月模組名稱");
            var buttons = FormLayout.Buttons(panel);
            FormLayout.Button(buttons, "btnAdd", "新增", (s, e) => Add());
            FormLayout.Button(buttons, "btnDelete", "刪除", (s, e) => Delete());
            lbGroup = FormLayout.Row(panel, "換月模組", new ListBox { Name = "lbGroup", Width = 250, Height = 100 });
            lbGroup.SelectedIndexChanged += (s, e) => ShowGroup();
            dgvMonth = FormLayout.Grid(panel, "dgvMonth", 480, 220,
                FormLayout.TextColumn("SwitchTime", "換月時間"),
                FormLayout.TextColumn("OldMonth", "舊月份"),
                FormLayout.TextColumn("NewMonth", "新月份"));
            FormLayout.Button(panel, "btnSave", "儲存", (s, e) => Save());
            VisibleChanged += (s, e) => { if (Visible) LoadValues(); };
        }

        private void LoadValues()
        {
            _groups.FromString(_setting.SwitchMonthGroupList.ToString());
            _groupName = null;
            lbGroup.Items.Clear();
            lbGroup.Items.AddRange(_groups.Keys.ToArray());
        }

        private void Add()
        {
            if (string.IsNullOrEmpty(tbName.Text) || _groups.ContainsKey(tbName.Text)) return;
            _groups.Add(tbName.Text, new SwitchMonthGroup());
            lbGroup.Items.Add(tbName.Text);
        }

        private void Delete()
        {
            if (lbGroup.SelectedItem == null) return;
            _groups.Remove((string)lbGroup.SelectedItem);
            // Cleared before the item is removed, so a SelectedIndexChanged raised by the removal
            // does not rebuild the deleted group from the grid.
            _groupName = null;
            lbGroup.Items.Remove(lbGroup.SelectedItem);
            dgvMonth.Rows.Clear();
        }

        private void ShowGroup()
        {
            // On a parse error the grid keeps its rows and _groupName still names the old group,
            // even though the list now highlights the new one.
            if (!KeepEdits()) return;
            dgvMonth.Rows.Clear();
            _groupName = (string)lbGroup.SelectedItem;
            if (_groupName == null) return;
            // Each switch's text is split on ",", giving the three cells in the order KeepEdits
            // joins them.
            foreach (var month in _groups[_groupName]) dgvMonth.Rows.Add(month.ToString().Split(','));
        }

        private bool KeepEdits()
        {
            if (_groupName == null) return true;
            try
            {
                // Rows become "time,old,new" joined by "|", so two rows give "t1,o1,n1|t2,o2,n2";
                // an exception from the SwitchMonthGroup constructor is caught below and leaves
                // the stored group unchanged.
                _groups[_groupName] = new SwitchMonthGroup(string.Join("|", dgvMonth.Rows.Cast<DataGridViewRow>().Where(o => !o.IsNewRow)
                    .Select(o => o.Cells[0].Value + "," + o.Cells[1].Value + "," + o.Cells[2].Value)));
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "換月設定格式錯誤: " + ex.Message, Text);
                return false;
            }
        }

        private void Save()
        {
            if (!KeepEdits()) return;
            _setting.SwitchMonthGroupList.FromString(_groups.ToString());
            _setting.SaveRegistry();
            // Called only after the new month groups are in the setting and saved.
            _setting.UpdateCurrentOrderSettingSymbol();
        }
    }
}
