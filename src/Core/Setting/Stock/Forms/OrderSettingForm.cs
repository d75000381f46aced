namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// The stock setting's OrderSettingForm.
    /// </summary>
    public class OrderSettingForm : Future.Forms.OrderSettingForm
    {
        public OrderSettingForm(StockSetting setting) : base(setting) { }
    }
}
