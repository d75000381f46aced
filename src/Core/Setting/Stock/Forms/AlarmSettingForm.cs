namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// The stock setting's AlarmSettingForm.
    /// </summary>
    public class AlarmSettingForm : Future.Forms.AlarmSettingForm
    {
        public AlarmSettingForm(StockSetting setting) : base(setting) { }
    }
}
