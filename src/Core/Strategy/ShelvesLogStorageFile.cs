using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Core.Strategy
{
    /// <summary>
    /// 上下架日誌檔 (GlobalData.ShelvesLogPath), one ShelvesLogItem a line. StrategyItem writes it
    /// on every state change, the strategy window and the app read it back.
    /// </summary>
    public static class ShelvesLogStorageFile
    {
        /// <summary> 日誌保留天數, the same as the strategy window's </summary>
        private const int KEEP_DAYS = 14;

        private static readonly object _locker = new object();

        private static string FilePath => Core.GlobalData.GlobalData.GetInstance().ShelvesLogPath;

        private static bool IsObsolete(ShelvesLogItem item) => (DateTime.Now.Date - item.LogTime.Date).TotalDays > KEEP_DAYS;

        /// <summary>
        /// 寫入一筆上下架日誌
        /// </summary>
        public static void Write(ShelvesLogItem item)
        {
            lock (_locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, item.ToString() + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>
        /// 讀取檔案內所有上下架日誌; lines that do not parse are skipped
        /// </summary>
        public static List<ShelvesLogItem> LoadShelvesLogToList()
        {
            lock (_locker)
            {
                if (!File.Exists(FilePath)) return new List<ShelvesLogItem>();
                return File.ReadAllLines(FilePath, Encoding.UTF8)
                           .Select(line => ShelvesLogItem.BuildShelvesLog(line))
                           .Where(item => item != null)
                           .ToList();
            }
        }

        /// <summary>
        /// 檔案內是否有過期的日誌
        /// </summary>
        public static bool CheckNeedDeleteObsoleteShelvesLogInFile()
        {
            return LoadShelvesLogToList().Any(IsObsolete);
        }

        /// <summary>
        /// 以給定的日誌重寫檔案, leaving out the obsolete ones
        /// </summary>
        public static void ReWriteShelvesLogFile(IEnumerable<ShelvesLogItem> items)
        {
            lock (_locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, items.Where(item => !IsObsolete(item)).Select(item => item.ToString()).ToArray(), Encoding.UTF8);
            }
        }
    }
}
