/*
 * Takes an account, a stock code and a signed quantity, passes them to the stock setting's
 * SetInventory on save, then closes.
 */
using System.Windows.Forms;
using Core.BaseBroker;

namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// 更新庫存: sets the quantity of an account's position in a stock (0 keeps an empty position,
    /// which 清除空部位 removes).
    /// </summary>
    public class InventoryUpdateForm : Form
    {
        private StockSetting _setting;
        private TextBox tbAccount, tbSymbol;
        private NumericUpDown nudQuantity;

        public InventoryUpdateForm(StockSetting setting)
        {
            _setting = setting;
            Text = "更新庫存";
            Width = 420;
            Height = 220;
            var panel = FormLayout.Panel(this);
            tbAccount = FormLayout.Text(panel, "tbAccount", "帳號(分公司-帳號-子帳號)");
            tbSymbol = FormLayout.Text(panel, "tbSymbol", "商品代號");
            // The range lets the quantity be negative as well as positive, from −1,000,000 to
            // 1,000,000.
            nudQuantity = FormLayout.Row(panel, "數量", new NumericUpDown { Name = "nudQuantity", Minimum = -1000000, Maximum = 1000000 });
            FormLayout.Button(panel, "btnSave", "儲存", (s, e) => Save());
        }

        private void Save()
        {
            // If either box is empty, nothing is stored and the form stays open.
            if (tbAccount.Text.Length == 0 || tbSymbol.Text.Length == 0) return;
            // The position is keyed by a stock-market Symbol with no category and the default
            // InventoryKind.
            _setting.SetInventory(AccRec.FetchAccRec(tbAccount.Text), new Symbol(tbSymbol.Text, null, MarketType.Stock, CommodityCategory.None),
                default(InventoryKind), (int)nudQuantity.Value);
            Close();
        }
    }
}
