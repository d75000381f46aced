/*
 * Represents one log line in the text form 'time|symbol|message;' and converts between that text
 * and its parts. The string factory splits the line and passes the time through the private
 * LogTimeDisplayString setter, which parses it into LogTime. ToString writes the same form back.
 * The private constructor leaves the BuildShelvesLog overloads as the only way to create an
 * instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ExtLib.PropertyChanged;

namespace Core.Strategy
{
    public class ShelvesLogItem : INotifyPropertyChanged
    {
        private const string DATE_FORMAT = "yyyy/MM/dd HH:mm:ss";
        public event PropertyChangedEventHandler PropertyChanged;
        private String _strategySymbol = "";
        private DateTime _logTime;
        private string _msg = "";

        public DateTime LogTime
        {
            get { return _logTime; }
            set { _logTime = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("LogTime")); }
        }

        [ChangeDependOn("LogTime")]
        public string LogTimeDisplayString
        {
            get
            {
                return _logTime.ToString(DATE_FORMAT);
            }
            // Text that does not match DATE_FORMAT leaves LogTime unchanged, which is
            // default(DateTime) for a newly built item. With a null provider, '/' and ':' match
            // the current culture's separators.
            private set
            {
                DateTime tempTime;
                if (DateTime.TryParseExact(value, DATE_FORMAT, null, DateTimeStyles.None, out tempTime))
                {
                    this.LogTime = tempTime;
                }
            }
        }

        public String StrategySymbol
        {
            get { return _strategySymbol; }
            set { _strategySymbol = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategySymbol")); }
        }

        public String Msg
        {
            get { return _msg; }
            set { _msg = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("Msg")); }
        }

        private ShelvesLogItem() { }
        /// <summary>
        ///  2016/07/28 11:21:30|W8-2|OutOfSession-WAP for New Strategy;
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ShelvesLogItem BuildShelvesLog(String str)
        {
            var log = new ShelvesLogItem();
            String[] strs = str.Split(new[] { '|' });
            // Requires exactly three parts and a trailing ';', so a message containing '|' returns
            // null. An empty string splits into one part and returns null before Substring runs.
            // For 'A|B|C;' the symbol is 'B', the message is 'C', and the time stays default.
            if (strs.Length != 3 || str.Substring(str.Length - 1) != ";")
                return null;
            log.LogTimeDisplayString = strs[0];
            log.StrategySymbol = strs[1];
            log.Msg = strs[2].Substring(0, strs[2].Length - 1); // 去掉;

            return log;
        }

        public static ShelvesLogItem BuildShelvesLog(DateTime time, String strategySymbol, String msg)
        {
            var log = new ShelvesLogItem();
            log.LogTime = time;
            log.Msg = msg;
            log.StrategySymbol = strategySymbol;
            return log;
        }

        /// <summary>
        /// Seconds are the finest unit written, so a round trip through BuildShelvesLog drops
        /// fractions of a second.
        /// </summary>
        public override string ToString()
        {
            return this.LogTimeDisplayString + "|" + this.StrategySymbol + "|" + this.Msg + ";";
        }
    }
}
