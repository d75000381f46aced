/*
 * Reuses the futures log-upload form unchanged, supplying a stock setting instead.
 */
namespace Core.Setting.Stock.Forms.LogUpload
{
    /// <summary>
    /// 【證】Log上傳.
    /// </summary>
    public class LogUploadForm : Future.Forms.LogUpload.LogUploadForm
    {
        public LogUploadForm(StockSetting setting) : base(setting) { }
    }
}
