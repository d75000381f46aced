/*
 * Edits order groups and account groups on private copies loaded from the setting each time the
 * form is shown. _orderGroupName and _accountGroupName record which group each grid belongs to.
 * Selecting a group first stores the grid of the group shown before (KeepEdits) and then draws the
 * new one. Save stores the last edits, copies both lists back into the setting through their text
 * form, and writes the registry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.OrderAccount;
using Core.Setting.OrderGroupList;

namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 委託參數設定: the order groups (委託模組) with each master symbol's OrderSetting, and the
    /// account groups with each account's quantity multiple. The lists are edited as copies and
    /// saved back through SaveRegistry.
    /// </summary>
    public class OrderSettingForm : Form
    {
        protected BaseSetting _setting;
        private OrderGroupList.OrderGroupList _orderGroups = new OrderGroupList.OrderGroupList();
        private OrderAccountGroupList _accountGroups = new OrderAccountGroupList();
        private ListBox lbOrderGroup, lbAccountGroup;
        private ComboBox cbAutoMarket;
        private NumericUpDown nudAutoMarketSeconds;
        private DataGridView dgvOrderSetting, dgvAccount;
        private TextBox tbName;
        /// <summary>
        /// Names of the groups the grids show, or null. KeepEdits writes back only these, so
        /// clearing a name keeps a grid from overwriting a deleted or reloaded group.
        /// </summary>
        private string _orderGroupName, _accountGroupName;

        public OrderSettingForm(BaseSetting setting)
        {
            _setting = setting;
            Text = "委託參數設定";
            Width = 1000;
            Height = 760;
            var panel = FormLayout.Panel(this);
            tbName = FormLayout.Text(panel, "tbName", "新模組/群組名稱");
            var buttons = FormLayout.Buttons(panel);
            // The exists flag is computed on click before AddName runs; an empty or duplicate name
            // adds nothing.
            FormLayout.Button(buttons, "btnAddOrderGroup", "新增委託模組", (s, e) => AddName(lbOrderGroup, _orderGroups.ContainsKey(tbName.Text), () => _orderGroups.Add(tbName.Text)));
            FormLayout.Button(buttons, "btnAddAccountGroup", "新增帳號群組", (s, e) => AddName(lbAccountGroup, _accountGroups.ContainsKey(tbName.Text), () => _accountGroups.Add(tbName.Text, new OrderAccountGroup())));
            FormLayout.Button(buttons, "btnDelete", "刪除選取的模組/群組", (s, e) => Delete());

            lbOrderGroup = FormLayout.Row(panel, "委託模組", new ListBox { Name = "lbOrderGroup", Width = 300, Height = 80 });
            lbOrderGroup.SelectedIndexChanged += (s, e) => ShowOrderGroup();
            cbAutoMarket = FormLayout.EnumCombo(panel, "cbAutoMarket", "自動市價", typeof(EAutoMarketOrderMode));
            nudAutoMarketSeconds = FormLayout.Number(panel, "nudAutoMarketSeconds", "自動市價秒數", 3600);
            dgvOrderSetting = FormLayout.Grid(panel, "dgvOrderSetting", 960, 220,
                FormLayout.TextColumn("MasterSymbol", "商品代碼"),
                FormLayout.TextColumn("SymbolMod", "商品模組"),
                FormLayout.CheckColumn("GroupSymbol", "組合商品"),
                FormLayout.EnumColumn("Market", "市場別", typeof(MarketType)),
                FormLayout.EnumColumn("MarketOrder", "市價單", typeof(MarketOrderType)),
                FormLayout.EnumColumn("LimitOrder", "限價單", typeof(LimitOrderType)),
                FormLayout.EnumColumn("StopOrder", "停止單", typeof(StopOrderType)),
                FormLayout.EnumColumn("StopLimitOrder", "停止限價單", typeof(StopLimitOrderType)),
                FormLayout.TextColumn("WashStartTime", "洗價開始(HHmm)"),
                FormLayout.TextColumn("WashEndTime", "洗價結束(HHmm)"),
                FormLayout.TextColumn("AllowancePoint", "讓價點數"),
                FormLayout.CheckColumn("PreDeal", "提前成交"),
                FormLayout.TextColumn("AutoSpliteOrder", "自動拆單"),
                FormLayout.CheckColumn("DayTrade", "當沖"),
                FormLayout.TextColumn("MultiplePrice", "價格倍數"),
                FormLayout.EnumColumn("StockMode", "進出場模式(證)", typeof(StockInOutMode)));

            lbAccountGroup = FormLayout.Row(panel, "帳號群組", new ListBox { Name = "lbAccountGroup", Width = 300, Height = 80 });
            lbAccountGroup.SelectedIndexChanged += (s, e) => ShowAccountGroup();
            dgvAccount = FormLayout.Grid(panel, "dgvAccount", 400, 160,
                new DataGridViewComboBoxColumn { Name = "Key", HeaderText = "帳號" },
                FormLayout.TextColumn("MultipleQty", "數量倍數"));
            FormLayout.Button(panel, "btnSave", "儲存", (s, e) => Save());
            VisibleChanged += (s, e) => { if (Visible) LoadValues(); };
        }

        /// <summary>
        /// 更新可選的帳號: the accounts that the connected brokers list.
        /// </summary>
        public void MakeAllOrderAccountList(Dictionary<string, OrderAccountInfo> allList)
        {
            // Choices are the union of the given accounts, the setting's AccList and every account
            // already in a group, so a row whose account is no longer listed still has a combo
            // item.
            var column = (DataGridViewComboBoxColumn)dgvAccount.Columns["Key"];
            var keys = allList.Keys.Union(_setting.AccList.Select(o => o.AccKey))
                .Union(_accountGroups.Values.SelectMany(o => o.Keys)).ToArray();
            column.Items.Clear();
            column.Items.AddRange(keys);
        }

        private void LoadValues()
        {
            // The copies are made by round-tripping the setting's lists through text, so edits
            // here leave the setting's objects untouched.
            _orderGroups.FromString(_setting.OrderGroupList.ToString());
            _accountGroups.FromString(_setting.OrderAccountList.ToString());
            // Names are cleared first, so any KeepEdits run while the lists are refilled writes
            // nothing from the old grids into the fresh copies.
            _orderGroupName = _accountGroupName = null;
            MakeAllOrderAccountList(_setting.OrderAccountList.AllList);
            Fill(lbOrderGroup, _orderGroups.Keys);
            Fill(lbAccountGroup, _accountGroups.Keys);
        }

        private static void Fill(ListBox list, IEnumerable<string> names)
        {
            list.Items.Clear();
            list.Items.AddRange(names.ToArray());
        }

        private void AddName(ListBox list, bool exists, System.Action add)
        {
            if (string.IsNullOrEmpty(tbName.Text) || exists) return;
            add();
            list.Items.Add(tbName.Text);
        }

        private void Delete()
        {
            // Edits are stored first; those of the group being deleted are dropped with it.
            KeepEdits();
            // One group is deleted per click, and a selected order group takes precedence over a
            // selected account group.
            if (lbOrderGroup.SelectedItem != null)
            {
                _orderGroups.Delete((string)lbOrderGroup.SelectedItem);
                // Cleared before the item is removed: removing the selection can raise
                // SelectedIndexChanged, and KeepEdits would otherwise put the deleted group back
                // through the indexer.
                _orderGroupName = null;
                lbOrderGroup.Items.Remove(lbOrderGroup.SelectedItem);
                dgvOrderSetting.Rows.Clear();
            }
            else if (lbAccountGroup.SelectedItem != null)
            {
                _accountGroups.Remove((string)lbAccountGroup.SelectedItem);
                _accountGroupName = null;
                lbAccountGroup.Items.Remove(lbAccountGroup.SelectedItem);
                dgvAccount.Rows.Clear();
            }
        }

        private void ShowOrderGroup()
        {
            // _orderGroupName still names the previous group here, so its grid is stored before
            // the grid is cleared.
            KeepEdits();
            dgvOrderSetting.Rows.Clear();
            _orderGroupName = (string)lbOrderGroup.SelectedItem;
            if (_orderGroupName == null) return;
            OrderGroup group = _orderGroups[_orderGroupName];
            // Selected by the enum's integer as text, the same text KeepEdits writes back as
            // AutoMarketOrderMode.
            cbAutoMarket.SelectedValue = ((int)group.AutoMarketOrderMode).ToString();
            nudAutoMarketSeconds.Value = group.AutoMarketSeconds;
            // Each OrderSetting is shown through its serialized text, the form KeepEdits joins
            // back with "|".
            foreach (var orderSetting in group.Values) FormLayout.AddRow(dgvOrderSetting, orderSetting.ToSerialize());
        }

        private void ShowAccountGroup()
        {
            KeepEdits();
            dgvAccount.Rows.Clear();
            _accountGroupName = (string)lbAccountGroup.SelectedItem;
            if (_accountGroupName == null) return;
            foreach (var info in _accountGroups[_accountGroupName].Values) dgvAccount.Rows.Add(info.Key, info.MultipleQty.ToString());
        }

        /// <summary>
        /// Keeps the grids' edits in the copies of the groups shown.
        /// </summary>
        private void KeepEdits()
        {
            if (_orderGroupName != null)
            {
                // Rebuilds the group from text: the auto-market pair first, then each grid row
                // prefixed by "|"; mode 1, 30 seconds and two rows give
                // "AutoMarketOrderMode=1,AutoMarketSeconds=30|row1|row2".
                var group = new OrderGroup("AutoMarketOrderMode=" + cbAutoMarket.SelectedValue + ",AutoMarketSeconds=" + nudAutoMarketSeconds.Value
                    + string.Concat(FormLayout.RowTexts(dgvOrderSetting).Select(o => "|" + o)));
                _orderGroups[_orderGroupName] = group;
            }
            if (_accountGroupName != null)
            {
                // Each account row becomes "key=qty|", with the new-row placeholder skipped; rows
                // A 2 and B 1 give "A=2|B=1|".
                _accountGroups[_accountGroupName] = new OrderAccountGroup(string.Concat(dgvAccount.Rows.Cast<DataGridViewRow>()
                    .Where(o => !o.IsNewRow).Select(o => o.Cells[0].Value + "=" + o.Cells[1].Value + "|")));
            }
        }

        private void Save()
        {
            KeepEdits();
            // The setting's lists are refilled from the copies' text rather than replaced, so
            // existing references to them stay valid.
            _setting.OrderGroupList.FromString(_orderGroups.ToString());
            _setting.OrderAccountList.FromString(_accountGroups.ToString());
            _setting.SaveRegistry();
        }
    }
}
