namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// The stock setting's CommonSettingForm.
    /// </summary>
    public class CommonSettingForm : Future.Forms.CommonSettingForm
    {
        public CommonSettingForm(StockSetting setting) : base(setting) { }
    }
}
