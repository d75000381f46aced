namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// The stock setting's LogShowForm.
    /// </summary>
    public class LogShowForm : Future.Forms.LogShowForm
    {
        public LogShowForm(StockSetting setting) : base(setting) { }
    }
}
