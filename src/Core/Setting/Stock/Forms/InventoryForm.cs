namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// The stock setting's InventoryForm, which also opens the InventoryUpdateForm.
    /// </summary>
    public class InventoryForm : Future.Forms.InventoryForm
    {
        public InventoryForm(StockSetting setting) : base(setting)
        {
            FormLayout.Button(_buttons, "btnUpdate", "更新庫存", (s, e) => setting.ShowInventoryUpdateFormDialog());
        }
    }
}
