/*
 * Shows the setting's inventory positions read-only and edits the inventory common setting. When
 * the setting is a FutureSetting it also adds a rollover grid, a button that sends an immediate
 * rollover for the selected position, and a button that opens the month-model dialog. Everything
 * is reloaded whenever the form becomes visible, and Save turns the combos and the rollover grid
 * into the setting's text formats before SaveRegistry.
 */
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.Future.SwitchInventory;
using Core.Setting.Inventory;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 庫存部位 及 轉倉: the positions, the inventory common setting and, for a futures setting,
    /// the rollover settings, the month models (SwitchMonthForm) and a rollover started by hand.
    /// </summary>
    public class InventoryForm : Form
    {
        protected BaseSetting _setting;
        protected FlowLayoutPanel _buttons;
        private DataGridView dgvInventory, dgvSwitch;
        private ComboBox cbExitType, cbUpdateMode;

        public InventoryForm(BaseSetting setting)
        {
            _setting = setting;
            Text = "庫存部位 及 轉倉";
            Width = 820;
            Height = 640;
            var panel = FormLayout.Panel(this);
            dgvInventory = FormLayout.Grid(panel, "dgvInventory", 780, 200,
                FormLayout.TextColumn("Key", "部位"),
                FormLayout.TextColumn("RealQuantity", "數量"),
                FormLayout.TextColumn("ProcessState", "轉倉狀態"));
            dgvInventory.ReadOnly = true;
            dgvInventory.AllowUserToAddRows = false;
            _buttons = FormLayout.Buttons(panel);
            FormLayout.Button(_buttons, "btnRefresh", "重新整理", (s, e) => LoadValues());
            // Clears empty positions on the setting right away, without Save, then redraws the
            // grid.
            FormLayout.Button(_buttons, "btnClearEmpty", "清除空部位", (s, e) => { _setting.ClearEmptyInventory(); LoadValues(); });
            cbExitType = FormLayout.EnumCombo(panel, "cbExitType", "轉倉平倉委託條件", typeof(OrderEType));
            cbUpdateMode = FormLayout.EnumCombo(panel, "cbUpdateMode", "庫存更新方式", typeof(InventoryUpdate));
            // For any other setting dgvSwitch stays null, and LoadValues and Save test that null
            // to skip the rollover part.
            var future = setting as FutureSetting;
            if (future != null)
            {
                FormLayout.Button(_buttons, "btnSwitch", "選取部位立即轉倉", (s, e) => SwitchSelected(future));
                dgvSwitch = FormLayout.Grid(panel, "dgvSwitch", 780, 180,
                    FormLayout.TextColumn("Account", "帳號"),
                    FormLayout.TextColumn("Symbol", "商品代號"),
                    FormLayout.EnumColumn("Market", "市場", typeof(SiMarket)),
                    FormLayout.EnumColumn("SwitchMode", "轉倉模式", typeof(SiSwitchMode)),
                    FormLayout.TextColumn("MonthModel", "換月模組"));
                FormLayout.Button(panel, "btnSwitchMonth", "換月模組設定", (s, e) => future.ShowSwitchMonthFormDialog());
            }
            FormLayout.Button(panel, "btnSave", "儲存", (s, e) => Save());
            VisibleChanged += (s, e) => { if (Visible) LoadValues(); };
        }

        private void LoadValues()
        {
            dgvInventory.Rows.Clear();
            foreach (var state in _setting.InventoryGroup.InventoryList)
            {
                dgvInventory.Rows.Add(state.Key, state.RealQuantity.ToString(), state.ProcessState.ToString());
            }
            // The combo is selected by the enum's integer as text, the same text Save writes back
            // after "ExitType=" and "UpdateMode=".
            cbExitType.SelectedValue = ((int)_setting.InventoryCommonSetting.ExitType).ToString();
            cbUpdateMode.SelectedValue = ((int)_setting.InventoryCommonSetting.UpdateMode).ToString();
            if (dgvSwitch == null) return;
            dgvSwitch.Rows.Clear();
            // Each rollover item is added through its ToString text, the form that Save joins with
            // "|" and parses back.
            foreach (var item in _setting.SwitchInventoryGroup) FormLayout.AddRow(dgvSwitch, item.ToString());
        }

        private void SwitchSelected(FutureSetting future)
        {
            // The first cell holds the position's Key, which is matched back to the live inventory
            // state so the rollover gets the real object rather than grid text.
            var key = (string)dgvInventory.CurrentRow?.Cells[0].Value;
            var state = _setting.InventoryGroup.InventoryList.FirstOrDefault(o => o.Key == key);
            if (state != null) future.SendSwitchInventory(state);
        }

        private void Save()
        {
            // Both combo values go into one key=value string, so InventoryCommonSetting parses
            // them with its own reader.
            _setting.InventoryCommonSetting.FromString("ExitType=" + cbExitType.SelectedValue + ",UpdateMode=" + cbUpdateMode.SelectedValue);
            if (dgvSwitch != null) _setting.SwitchInventoryGroup.FromString(string.Join("|", FormLayout.RowTexts(dgvSwitch)));
            _setting.SaveRegistry();
        }
    }
}
