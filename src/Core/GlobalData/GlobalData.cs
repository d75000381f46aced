/*
 * Holds process-wide settings and shared lookup tables in one lazily created instance reached
 * through GetInstance. Paths are built from the application base directory and LogDefaultPath.
 * Notification settings and permission flags are plain settable properties. Two thread-safe
 * dictionaries hold string-to-int and int-to-string mappings.
 */
using System;
using System.CodeDom;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Reflection.Emit;
using KwayCollections;

namespace Core.GlobalData
{
    public class GlobalData
    {
        #region 单例模式

        /// <summary>
        /// Stays null until the first GetInstance call creates the shared instance.
        /// </summary>
        private static GlobalData _entity = null;
        private static object _globalDataLocker = new object();//线程安全对象锁

        private GlobalData()
        {
        }
        //单例模式 线程安全
        public static GlobalData GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check inside the
            // lock stops two threads that both saw null from each creating an instance.
            if (_entity == null)
            {
                lock (_globalDataLocker)
                {
                    if (_entity == null)
                    {
                        _entity = new GlobalData();
                    }
                }
            }
            return _entity;
        }
        #endregion

        #region 参数信息
        /// <summary>
        /// 应用程序运行目录
        /// </summary>
        public string RunningDirectoryPath => AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\";

        public string ApplicationRegPath { get; set; } = string.Empty;

        /// <summary>
        /// ShelvesLogPath appends to this value. While it is still empty, that path becomes just
        /// "\\ShelvesLog.record".
        /// </summary>
        public string LogDefaultPath { get; set; } = string.Empty;
        /// <summary>
        /// 是否写洗价日志（默认为false，不输出洗价日志）
        /// </summary>
        public bool IsWriteWashLog { get; set; }
        /// <summary>
        /// 策略权限
        /// </summary>
        public bool StrategyPermissions { get; set; }
        /// <summary>
        /// 通知推送
        /// </summary>
        public string DiscordWebhook { get; set; } = string.Empty;
        public string TelegramAPI { get; set; } = string.Empty;
        public string TelegramChatID { get; set; } = string.Empty;

        public string LineNotifyToken { get; set; }
        /// <summary>
        /// Kway技术分析+权限
        /// </summary>
        public bool FenviviaPlusPermissions { get; set; }

        /// <summary>
        /// 货架出入日志
        /// </summary>
        public string ShelvesLogPath => LogDefaultPath + "\\ShelvesLog.record";

        /// <summary>
        /// 启动时验证
        /// </summary>
        public bool VerifyOnStart { get; set; }

        /// <summary>
        /// 下单外挂的 logo (设定的系统匣图示用); null 时用各设定自己的图示
        /// </summary>
        public System.Drawing.Icon Logo { get; set; }
        #endregion

        #region 6006通知 && K線通知
        public bool MCKindHasStrategyPermission { get; set; }
        public bool MCKindHasNotify { get; set; }
        #endregion
        #region 维护分钟K线
        /// <summary>
        /// Filled independently of TraderMCSymbols. This class never keeps the two dictionaries in
        /// step, so each must be updated separately.
        /// </summary>
        public ThreadSafeDictionary<string, int> StrategySymbolTraderIDs = new ThreadSafeDictionary<string, int>();
        public ThreadSafeDictionary<int, string> TraderMCSymbols = new ThreadSafeDictionary<int, string>();
        #endregion
    }
}
