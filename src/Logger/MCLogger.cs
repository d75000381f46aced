/*
 * Named, buffered file logger. GetInstance returns one MCLogger per name from a static registry.
 * WriteLog formats each line and its target path at call time and only enqueues it. Each
 * instance's background thread sleeps for the write interval and calls Flush, which swaps out the
 * queue, appends the lines to their files in order and then raises OnWritten for each entry. A
 * ProcessExit handler flushes every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Logger
{
    /// <summary>
    /// 具名 Log 記錄器: 同名只有一個實例，每個實例每天一個 Log 檔 (資料夾\名稱_yyyyMMdd.log)。
    /// 任何執行緒都可寫入；寫入只放進佇列，由該實例的背景執行緒每隔固定毫秒數批次寫檔，
    /// 寫檔後在背景執行緒上對每筆 Log 觸發 OnWritten。
    /// </summary>
    public class MCLogger
    {
        /// <summary>
        /// 一筆已寫出的 Log
        /// </summary>
        public class LogInfo
        {
            /// <summary>Log 等級</summary>
            public ELogType Type { get; private set; }
            /// <summary>寫入的記錄器名稱</summary>
            public string Channel { get; private set; }
            /// <summary>寫入的 Log 檔完整路徑</summary>
            public string Path { get; private set; }
            /// <summary>呼叫端給的原始訊息</summary>
            public string OrigMsg { get; private set; }
            /// <summary>寫進檔案的整行文字 (時間 [等級] 訊息)</summary>
            public string LogMsg { get; private set; }
            /// <summary>寫入 (呼叫 WriteLog) 的時間</summary>
            public DateTime LogTime { get; private set; }

            internal LogInfo(ELogType type, string channel, string path, string origMsg, string logMsg, DateTime logTime)
            {
                Type = type;
                Channel = channel;
                Path = path;
                OrigMsg = origMsg;
                LogMsg = logMsg;
                LogTime = logTime;
            }
        }

        /// <summary>
        /// Loggers are registered by name and this dictionary itself is the lock. Entries are never
        /// removed, so each logger's writer thread runs for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, MCLogger> _instances = new Dictionary<string, MCLogger>();

        private readonly string _name;
        /// <summary>
        /// _queueLock guards only enqueuing and swapping _queue, while _writeLock serializes whole
        /// flushes, so WriteLog never waits on file IO.
        /// </summary>
        private readonly object _queueLock = new object();
        private readonly object _writeLock = new object();
        private Queue<LogInfo> _queue = new Queue<LogInfo>();
        /// <summary>
        /// These are volatile because GetInstance can change them from another thread while
        /// WriteLog and WriteLoop read them.
        /// </summary>
        private volatile string _folder;
        private volatile int _writeInterval;

        /// <summary>
        /// 每筆 Log 寫檔後觸發 (在記錄器的背景執行緒上)
        /// </summary>
        public event Action<LogInfo> OnWritten;

        static MCLogger()
        {
            // 程式結束前把各記錄器佇列中尚未寫出的 Log 寫完
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                List<MCLogger> loggers;
                lock (_instances)
                {
                    // The loggers are copied under the lock so the flushing, which does file IO,
                    // runs without holding it.
                    loggers = new List<MCLogger>(_instances.Values);
                }
                foreach (var logger in loggers)
                {
                    logger.Flush();
                }
            };
        }

        private MCLogger(string name, string folder, int writeInterval)
        {
            _name = name;
            _folder = folder;
            _writeInterval = writeInterval;

            var writer = new Thread(WriteLoop);
            writer.IsBackground = true;
            writer.Name = "MCLogger_" + name;
            writer.Start();
        }

        /// <summary>
        /// 取得名稱為 name 的記錄器，沒有就建立。已存在時改用這次給的資料夾與間隔，
        /// 之後的 Log 寫到新的資料夾。
        /// </summary>
        /// <param name="name">記錄器名稱，也是 Log 檔名的開頭</param>
        /// <param name="folder">Log 檔所在資料夾，不存在時寫檔前自動建立</param>
        /// <param name="writeInterval">批次寫檔的間隔 (毫秒)</param>
        public static MCLogger GetInstance(string name, string folder, int writeInterval)
        {
            lock (_instances)
            {
                MCLogger logger;
                if (_instances.TryGetValue(name, out logger))
                {
                    // Entries already queued keep their old path; only later WriteLog calls use
                    // the new folder.
                    logger._folder = folder;
                    logger._writeInterval = writeInterval;
                }
                else
                {
                    logger = new MCLogger(name, folder, writeInterval);
                    _instances.Add(name, logger);
                }
                return logger;
            }
        }

        /// <summary>
        /// 寫一筆 Log (只放進佇列，不等寫檔)
        /// </summary>
        public void WriteLog(ELogType type, string msg)
        {
            DateTime now = DateTime.Now;
            // The date in the file name comes from the call time, so a line written just before
            // midnight goes into that day's file even if it is flushed after midnight. A null
            // folder gives a bare file name.
            string path = System.IO.Path.Combine(_folder ?? "", _name + "_" + now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            // Example: Warn("disk low") produces "<time> [Warn] disk low"; the level text is the
            // enum name.
            string line = now.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + type + "] " + msg;
            var info = new LogInfo(type, _name, path, msg, line, now);
            lock (_queueLock)
            {
                _queue.Enqueue(info);
            }
        }

        /// <summary>寫一筆 Info Log</summary>
        public void Info(string msg)
        {
            WriteLog(ELogType.Info, msg);
        }

        /// <summary>寫一筆 Warn Log</summary>
        public void Warn(string msg)
        {
            WriteLog(ELogType.Warn, msg);
        }

        /// <summary>寫一筆 Error Log</summary>
        public void Error(string msg)
        {
            WriteLog(ELogType.Error, msg);
        }

        private void WriteLoop()
        {
            while (true)
            {
                // Math.Max keeps the sleep at 1 ms or more. An interval of 0 would spin with
                // Sleep(0), -1 would block forever and other negative values would throw.
                Thread.Sleep(Math.Max(1, _writeInterval));
                Flush();
            }
        }

        /// <summary>
        /// 把佇列中的 Log 依序寫進各自的檔案，再逐筆觸發 OnWritten
        /// </summary>
        private void Flush()
        {
            // 同一時間只有一個執行緒寫檔 (背景執行緒或程式結束時)，Log 順序不亂
            lock (_writeLock)
            {
                Queue<LogInfo> batch;
                lock (_queueLock)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }
                    // Swapping in a new queue holds the queue lock only briefly; WriteLog callers
                    // enqueue into the new queue while this batch is written.
                    batch = _queue;
                    _queue = new Queue<LogInfo>();
                }

                // 跨日或換資料夾時同一批會分屬不同檔案，依檔案分段寫出
                var text = new StringBuilder();
                string path = null;
                foreach (var info in batch)
                {
                    // Example: paths A, A, B, A give three appends, two lines to A, one to B and
                    // one to A, keeping the original order.
                    if (path != null && path != info.Path)
                    {
                        Append(path, text.ToString());
                        text.Clear();
                    }
                    path = info.Path;
                    text.Append(info.LogMsg).Append(Environment.NewLine);
                }
                // path is non-null here because an empty queue returned early.
                Append(path, text.ToString());

                // The handler is read once, so subscribers added mid-loop do not see this batch.
                // It runs after the files are written, even if Append failed.
                var handler = OnWritten;
                if (handler != null)
                {
                    foreach (var info in batch)
                    {
                        try
                        {
                            handler(info);
                        }
                        catch (Exception)
                        {
                            // 訂閱者的例外不影響之後的 Log
                        }
                    }
                }
            }
        }

        private static void Append(string path, string text)
        {
            try
            {
                string folder = System.IO.Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // 允許其他程式 (或另一個同名的處理程序) 同時開啟這個檔案
                using (var fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var sw = new StreamWriter(fs, new UTF8Encoding(true)))
                {
                    // With UTF8Encoding(true), StreamWriter writes a BOM only when the stream
                    // starts at position 0, so appending to an existing file adds none.
                    sw.Write(text);
                }
            }
            catch (Exception)
            {
                // 寫檔失敗 (路徑無效、磁碟問題) 時這批 Log 只會留在 OnWritten，記錄器繼續運作
            }
        }
    }
}
