/*
 * Summarizes one master symbol for data binding: its name, its StrategyItem collection, the
 * strategy and true positions, several counters and the last update time. Each settable property
 * stores its value and raises PropertyChanged with its own name through InvokeExt, even when the
 * value is unchanged. The read-only properties are recomputed on every read and carry
 * ChangeDependOn attributes naming the properties they read. Adding or removing items in
 * StrategyItems, or changing an item's IsOnShelves, raises nothing from this class, so
 * CallPropertyChanged is the way to raise those names.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ExtLib.PropertyChanged;

namespace Core.Strategy
{
    public class MasterSymbolStrategyViewItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _masterSymbolName = "";
        public object modifyLocker = new object();
        public String MasterSymbolName
        {
            get { return _masterSymbolName; }
            set { _masterSymbolName = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("MasterSymbolName")); }
        }

        /// <summary>
        /// Starts as an empty collection, so StrategyCount and RunningStrategyCount return 0 before
        /// any items exist. Replacing the whole collection is the only change here that raises the
        /// StrategyItems notification.
        /// </summary>
        private ObservableCollection<StrategyItem> _strategyItems = new ObservableCollection<StrategyItem>();
        public ObservableCollection<StrategyItem> StrategyItems
        {
            get { return _strategyItems; }
            set { _strategyItems = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategyItems")); }
        }
        [ChangeDependOn("StrategyItems")]
        public int StrategyCount
        {
            get { return this.StrategyItems.Count; }
        }

        private int _strategyPosition = 0;
        public int StrategyPosition
        {
            get { return _strategyPosition; }
            set { _strategyPosition = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategyPosition")); }
        }

        private int _truePosition = 0;
        public int TruePosition
        {
            get { return _truePosition; }
            set { _truePosition = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("TruePosition")); }
        }

        [ChangeDependOn("TruePosition")]
        [ChangeDependOn("StrategyPosition")]
        public bool PositionSame
        {
            get
            {
                // For example, TruePosition 3 and StrategyPosition 3 give true; both start at 0,
                // so a new item reads as matching.
                return this.TruePosition == this.StrategyPosition;
            }
        }

        [ChangeDependOn("StrategyItems")]
        public int RunningStrategyCount
        {
            get
            {
                // Walks the whole collection on each read and counts only items whose IsOnShelves
                // is true; an empty collection gives 0.
                int runCount = 0;
                foreach (var item in StrategyItems)
                {
                    if (item.IsOnShelves) runCount++;
                }
                return runCount;
            }
        }

        private DateTime _lastUpdateDateTime = new DateTime();
        public DateTime LastUpdateDateTime
        {
            get { return _lastUpdateDateTime; }
            set { _lastUpdateDateTime = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("LastUpdateDateTime")); }
        }

        [ChangeDependOn("LastUpdateDateTime")]
        public string LastCheckDate
        {
            get
            {
                // Until LastUpdateDateTime is set, the default DateTime formats with year 0001
                // here and 00:00 below. The '/' is written as the current culture's date
                // separator.
                return this.LastUpdateDateTime.ToString("yyyy/MM/dd");
            }
        }

        [ChangeDependOn("LastUpdateDateTime")]
        public string LastCheckTime
        {
            get
            {
                return this.LastUpdateDateTime.ToString("HH:mm");
            }
        }

        private int _washCount = 0;
        public int WashCount
        {
            get { return _washCount; }
            set { _washCount = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("WashCount")); }
        }

        private int _brokerWorkingCount = 0;
        public int BrokerWorkingCount
        {
            get { return _brokerWorkingCount; }
            set { _brokerWorkingCount = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("BrokerWorkingCount")); }
        }

        private int _brokerWorkingMarketOrderCount = 0;

        public int BrokerWorkingMarketOrderCount
        {
            get { return _brokerWorkingMarketOrderCount; }
            set { _brokerWorkingMarketOrderCount = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("BrokerWorkingMarketOrderCount")); }
        }

        private int _incompleteCount = 0;

        public int IncompleteCount
        {
            get { return _incompleteCount; }
            set { _incompleteCount = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("IncompleteCount")); }
        }

        /// <summary>
        /// Raises PropertyChanged for any name, including computed ones such as
        /// RunningStrategyCount, when the underlying data changed without going through a setter.
        /// </summary>
        public void CallPropertyChanged(string name)
        {
            this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(name));
        }
    }

}
