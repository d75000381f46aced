/*
 * Reads every setting once to force the user settings file to load. A ConfigurationErrorsException
 * is taken as a corrupt file, which is deleted before Reload.
 */
using System.Configuration;
using System.IO;

namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// 使用者設定檔檢查: 設定檔損毀時讀取設定值會丟例外, 此時刪除該檔並重新載入 (回到預設值)
    /// </summary>
    public static class SettingsValidator
    {
        /// <returns>設定檔可讀為 true; 損毀並已修正為 false</returns>
        public static bool ValidateAndAutoFix(ApplicationSettingsBase settings)
        {
            try
            {
                foreach (SettingsProperty property in settings.Properties)
                {
                    // The read is only there to trigger loading; the value is discarded.
                    object value = settings[property.Name];
                }
                return true;
            }
            catch (ConfigurationErrorsException ex)
            {
                // The file name comes from the exception or its inner one. If neither has one,
                // File.Exists(null) is false, so only Reload runs.
                string file = ex.Filename ?? (ex.InnerException as ConfigurationErrorsException)?.Filename;
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                settings.Reload();
                return false;
            }
        }
    }
}
