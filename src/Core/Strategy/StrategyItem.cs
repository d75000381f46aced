/*
 * Holds one strategy's signal values and its on/off shelves state, and moves that state by rules.
 * A text signal line is split by SplitDataToDictionary and copied in by SetValue.
 * UpdateStateByActionRule looks up the rule pair named by ActionRuleName, tests DD and MDD against
 * it and asks the current state mode object for the next state, then logs the change and fires
 * order-cancel and position-fix callbacks. The StrategyState setter pairs the enum with its mode
 * object, and _lastOnOffShelvesState carries one evaluation's outcome into the next. MakeData and
 * SaveDataToREG store the item as JSON in the registry, and SetValueByStrategyItemDataObject
 * restores it without running a rule check.
 */
namespace Core.Strategy
{
    using Core.GlobalData;
    using ExtLib.Enum;
    using ExtLib.PropertyChanged;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// One strategy's row: signal values, on/off shelves state and the callbacks fired when that
    /// state changes. It is keyed everywhere by StrategySymbol.
    /// </summary>
    public class StrategyItem : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Only SetValue takes this lock. Other setters and UpdateStateByActionRule run unlocked.
        /// </summary>
        private object _locker = new object();
        /// <summary>
        /// String fields start empty rather than null, so a fresh item's StrategySymbol is "_".
        /// </summary>
        private string _signalVersion = "";
        private string _masterSymbolName = "";
        private string _strategyName = "";
        private string _actionRuleName = "";
        private string _accountInfo = "";
        private string _orderGroup = "";
        /// <summary>
        /// UpdateStateByActionRule passes the state mode only whether this is zero, so any nonzero
        /// value, positive or negative, counts the same there.
        /// </summary>
        private int _marketPosition;
        private double _netProfit;
        private double _positionProfit;
        private double _entryPrice;
        /// <summary>
        /// Holds display text ("2024/03/15", "未進場" or "Parse ERROR") built by the EntryDate setter,
        /// whereas _entryTime keeps the raw signal digits and is formatted only when read.
        /// </summary>
        private string _entryDate = "";
        private string _entryTime = "";
        /// <summary>
        /// _dd and _mdd are the only values passed to the rule pair's IsRuleTriggered, so they
        /// alone decide which shelves rules fire.
        /// </summary>
        private double _dd;
        private double _mdd;
        private double _win;
        private double _profitFactor;
        private double _avgTrade;
        private int _totalTrades;
        /// <summary>
        /// Written directly on restore; writing it through ManualEnable would start a rule
        /// evaluation, a log entry and possibly callbacks.
        /// </summary>
        private bool _manualEnable;
        private DateTime _lastUpdateDateTime;
        private EStrategyState _strategyState;
        /// <summary>
        /// Changed only through IncompleteCount; MakeData leaves it out, so it is not saved to the
        /// registry.
        /// </summary>
        private int _incompleteCount;
        /// <summary>
        /// UpdateStateByActionRule calls FrameUpdateResult on this object, so it must stay in step
        /// with _strategyState; the StrategyState setter replaces it on each assignment.
        /// </summary>
        private IStrategyStateMode _strategyStateMode = new StrategyStateMode_Disable(); // 策略的狀態模組
        /// <summary>
        /// Reset to None when no rule pair is found and otherwise replaced by each
        /// FrameUpdateResult. SetValueByStrategyItemDataObject does not set it.
        /// </summary>
        private ELastOnOffShelvesState _lastOnOffShelvesState = ELastOnOffShelvesState.None; // 策略上次因為規則導致上下架的狀態，用來判斷是否需要補倉，以及補倉時補倉的方向。

        /// <summary>
        /// Each setter tests it for null before calling InvokeExt, so with no subscriber nothing is
        /// raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These callbacks are public delegate fields, not events, so any holder can assign them
        /// with = and replace every handler; with several handlers on GetRulePairEvent, the
        /// invocation returns only the last one's result.
        /// </summary>
        public GetRulePairEventHandler GetRulePairEvent;
        /// <summary>
        /// Called with this item when FrameUpdateResult asks for a position fix in either
        /// direction; Dispose clears these two.
        /// </summary>
        public ShevlesPositionFixEventHandler OnShevlesCoverPosition;
        public ShevlesPositionFixEventHandler OffShevlesClosePosition;
        /// <summary>
        /// Fired when the state enters or leaves OnShelves, only on the path where a rule pair was
        /// found.
        /// </summary>
        public ShevlesPositionFixEventHandler ShevlesOrderCancelFix;
        public StrategyStateChangedEvent OnStrategyStateChanged;  // 策略狀態改變時，紀錄上下架日誌。
        /// <summary>
        /// Invoked only from SetValue's catch, with the exception message appended.
        /// </summary>
        public StrategyItemErrLog OnErrLog;

        /// <summary>
        /// 最近一次觸發的規則類型
        /// </summary>
        public EShelvesType TriggeredRuleType = EShelvesType.None;

        /// <summary>
        /// Because the log writer is attached with +=, others may add handlers with += too, but
        /// assigning the field with = would remove the log writer.
        /// </summary>
        public StrategyItem()
        {// 在啟動時綁定上下架日誌的紀錄事件。
            // Every message passed to OnStrategyStateChanged is written to the shelves log file,
            // including those raised inside UpdateStateByActionRule.
            this.OnStrategyStateChanged += new StrategyItem.StrategyStateChangedEvent(this.OnStrategyItemStateChanged); // 當策略狀態改變時，進行上下架日誌的紀錄。
        }

        /// <summary>
        /// Assigns backing fields directly, so no rule check runs. EntryDate is stored as given,
        /// without reformatting. EntryTime was saved as its getter shows it ("13:45", "未進場"), so
        /// it is turned back into the signal's form ("1345", "0") that the getter formats.
        /// StrategyState goes through its setter, which builds the matching mode object (and
        /// raises its PropertyChanged).
        /// </summary>
        public void SetValueByStrategyItemDataObject(StrategyItem_DataObject data)
        {
            _accountInfo = data.AccountInfo;
            _actionRuleName = data.ActionRuleName;
            _avgTrade = data.AvgTrade;
            _dd = data.DD;
            // Going through the EntryDate setter would reparse the display form: "2024/03/15"
            // gives "15", then "3/", and Int32.Parse("2024/0") throws, so the stored date would
            // become "Parse ERROR".
            _entryDate = data.EntryDate;
            _entryPrice = data.EntryPrice;
            // A null EntryTime stays null here, and the EntryTime getter then returns "Parse
            // ERROR".
            _entryTime = data.EntryTime == "未進場" ? "0" : data.EntryTime?.Replace(":", "");
            _lastUpdateDateTime = data.LastUpdateDateTime;
            // Assigned to the field so that restoring does not log a manual on/off entry or fire
            // callbacks through UpdateStateByActionRule.
            _manualEnable = data.ManualEnable;
            _marketPosition = data.MarketPosition;
            _masterSymbolName = data.MasterSymbolName;
            _mdd = data.MDD;
            _netProfit = data.NetProfit;
            _orderGroup = data.OrderGroup;
            _positionProfit = data.PositionProfit;
            _profitFactor = data.ProfitFactor;
            _strategyName = data.StrategyName;
            // Only StrategyState is rebuilt; TriggeredRuleType and _lastOnOffShelvesState keep
            // what this instance held, and the next UpdateStateByActionRule starts from the
            // restored mode.
            StrategyState = data.StrategyState;
            _totalTrades = data.TotalTrades;
            _win = data.Win;
        }

        /// <summary>
        /// Filled only by SetValue and left out of MakeData, so it is not restored from the
        /// registry.
        /// </summary>
        public string SignalVersion
        {
            get { return this._signalVersion; }
            set
            {
                this._signalVersion = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("SignalVersion"));
            }
        }

        /// <summary>
        /// MasterSymbolName and StrategyName form the registry value name used by SaveDataToREG, so
        /// after a change the next save writes a new value and the one under the old name stays.
        /// </summary>
        public string MasterSymbolName
        {
            get { return this._masterSymbolName; }
            set
            {
                this._masterSymbolName = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("MasterSymbolName"));
            }
        }

        public string StrategyName
        {
            get { return this._strategyName; }
            set
            {
                this._strategyName = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("StrategyName"));
            }
        }

        /// <summary>
        /// Changing the name does not re-run the rule check; the new pair is looked up at the next
        /// UpdateStateByActionRule call.
        /// </summary>
        public string ActionRuleName
        {
            get { return this._actionRuleName; }
            set
            {
                this._actionRuleName = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("ActionRuleName"));
            }
        }

        [ChangeDependOn("ActionRuleName")]
        public string ActionRuleName_Display
        {
            get
            {
                // Calls the rule lookup on every read. With no handler attached, or no matching
                // pair, the name gets the "(未設定)" suffix.
                RulePair TargetPair = GetRulePairEvent?.Invoke(ActionRuleName);
                // For example, "R1" with no matching pair reads "R1(未設定)", and with a pair it
                // reads "R1".
                if (TargetPair == null)
                    return ActionRuleName + "(未設定)";
                else
                    return ActionRuleName;
            }
        }

        public string AccountInfo
        {
            get { return this._accountInfo; }
            set
            {
                this._accountInfo = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("AccountInfo"));
            }
        }

        public string OrderGroup
        {
            get { return this._orderGroup; }
            set
            {
                this._orderGroup = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("OrderGroup"));
            }
        }

        /// <summary>
        /// With MasterSymbolName "TXF" and StrategyName "S1" the key is "TXF_S1". Parts may contain
        /// "_", so "A_B" with "C" and "A" with "B_C" both give "A_B_C".
        /// </summary>
        [ChangeDependOn("MasterSymbolName")]
        [ChangeDependOn("StrategyName")]
        public string StrategySymbol
        {// 策略的識別名稱。
            get
            {
                // This "MasterSymbol_StrategyName" string is the key for the trader ID lookup, the
                // registry value name and the log name. Changing either part changes all three.
                return MasterSymbolName + "_" + StrategyName;
            }
        }

        public int MarketPosition
        {
            get { return this._marketPosition; }
            set
            {
                this._marketPosition = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("MarketPosition"));
            }
        }

        public double NetProfit
        {
            get { return this._netProfit; }
            set
            {
                this._netProfit = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("NetProfit"));
            }
        }

        public double PositionProfit
        {
            get { return this._positionProfit; }
            set
            {
                this._positionProfit = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("PositionProfit"));
            }
        }

        public double EntryPrice
        {
            get { return this._entryPrice; }
            set
            {
                this._entryPrice = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("EntryPrice"));
            }
        }

        public string EntryDate
        {
            get { return this._entryDate; }
            set
            {
                // "0" marks no entry. Otherwise the digits are read from the right: "1240315"
                // gives Time "15", Date "03" and Year 124+1900, so the result is "2024/03/15".
                if (value == "0")
                {
                    this._entryDate = "未進場";
                }
                else
                {
                    try
                    {
                        string Date;
                        string Time;
                        // Exactly four characters fail as well: "0315" leaves an empty year, and
                        // Int32.Parse("") throws.
                        Time = value.Substring(value.Length - 2, 2);
                        value = value.Substring(0, value.Length - 2);
                        Date = value.Substring(value.Length - 2, 2);
                        value = value.Substring(0, value.Length - 2);
                        // A value under four characters, a null value or a non-numeric prefix
                        // throws here or above. The catch stores "Parse ERROR" instead of
                        // propagating.
                        string Year = (Int32.Parse(value) + 1900).ToString();
                        // The year is not padded: "990315" gives 99+1900, so "1999/03/15".
                        this._entryDate = Year + "/" + Date + "/" + Time;
                    }
                    catch
                    {
                        this._entryDate = "Parse ERROR";
                    }
                }
                // Raised in every branch, including after "Parse ERROR", so views see the failure
                // text.
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("EntryDate"));
            }
        }

        public string EntryTime
        {
            get
            {
                try
                {
                    // A null _entryTime is not "0", so it reaches Substring, throws, and the catch
                    // returns "Parse ERROR".
                    if (_entryTime == "0")
                    {
                        return "未進場";
                    }
                    else
                    {
                        string TimeString = this._entryTime;

                        // Minutes are the last two digits and the hour is whatever remains: "1345"
                        // gives "13:45", "945" gives "9:45", "45" gives ":45", and a one-character
                        // value throws, ending in "Parse ERROR".
                        string Minute = TimeString.Substring(TimeString.Length - 2, 2);
                        TimeString = TimeString.Substring(0, TimeString.Length - 2);
                        string Hour = TimeString;

                        return Hour + ":" + Minute;
                    }
                }
                catch
                {
                    return "Parse ERROR";
                }
            }
            set
            {
                // Stored raw with no check, so a bad value shows only as "Parse ERROR" when read.
                this._entryTime = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("EntryTime"));
            }
        }

        /// <summary>
        /// Setting DD or MDD does not re-evaluate the rules; the new value counts at the next
        /// UpdateStateByActionRule call.
        /// </summary>
        public double DD
        {
            get { return this._dd; }
            set
            {
                this._dd = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("DD"));
            }
        }

        public double MDD
        {
            get { return this._mdd; }
            set
            {
                this._mdd = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("MDD"));
            }
        }

        public double Win
        {
            get { return this._win; }
            set
            {
                this._win = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("Win"));
            }
        }

        public double ProfitFactor
        {
            get { return this._profitFactor; }
            set
            {
                this._profitFactor = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("ProfitFactor"));
            }
        }

        public double AvgTrade
        {
            get { return this._avgTrade; }
            set
            {
                this._avgTrade = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("AvgTrade"));
            }
        }

        public int TotalTrades
        {
            get { return this._totalTrades; }
            set
            {
                this._totalTrades = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("TotalTrades"));
            }
        }

        public bool ManualEnable
        {
            get { return this._manualEnable; }
            set
            {
                // The field is written before UpdateStateByActionRule runs because that method
                // reads ManualEnable to pick the manual log text and the next state.
                this._manualEnable = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("ManualEnable"));
                // Runs on every assignment, even when the value is unchanged. Each set logs a
                // manual on/off entry and can fire order-cancel and position-fix callbacks.
                UpdateStateByActionRule(true);
            }
        }

        public DateTime LastUpdateDateTime
        {
            get { return this._lastUpdateDateTime; }
            set
            {
                // SetValue sets this to DateTime.Now only after every field has parsed, so it
                // marks the last complete signal.
                this._lastUpdateDateTime = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("LastUpdateDateTime"));
            }
        }

        [ChangeDependOn("LastUpdateDateTime")]
        public string LastCheckDate
        {
            // In a custom format "/" is the culture's date separator, so the output follows the
            // current culture.
            get { return this.LastUpdateDateTime.ToString("yyyy/MM/dd"); }
        }

        [ChangeDependOn("LastUpdateDateTime")]
        public string LastCheckTime
        {
            // "HH" is the 24-hour clock, so 1:05 pm reads "13:05".
            get { return this.LastUpdateDateTime.ToString("HH:mm"); }
        }

        /// <summary>
        /// 策略的狀態模組
        /// </summary>
        public IStrategyStateMode StrategyStateMode
        {
            get { return _strategyStateMode; }
            private set
            {
                _strategyStateMode = value;
                // Keeps the enum in step with the mode object, so both always describe the same
                // state.
                this._strategyState = _strategyStateMode.PresentState;
                if (this.PropertyChanged != null)
                    this.PropertyChanged.InvokeExt(this, new PropertyChangedEventArgs("StrategyState"));
            }
        }

        /// <summary>
        /// 策略的狀態(目前只顯示 '上下架')
        /// </summary>
        public EStrategyState StrategyState
        {
            get { return _strategyState; }
            // Every assignment builds a new mode object, even when the state is unchanged. A state
            // outside the switch keeps the previous mode object.
            private set
            {
                _strategyState = value;
                // A new mode object is created on each assignment, so nothing a mode object held
                // is carried over.
                switch(_strategyState)
                {
                    case EStrategyState.Disable:
                        _strategyStateMode = new StrategyStateMode_Disable();
                        break;
                    case EStrategyState.NoConnection:
                        _strategyStateMode = new StrategyStateMode_NoConnection();
                        break;
                    case EStrategyState.OffShelves:
                        _strategyStateMode = new StrategyStateMode_OffShelves();
                        break;
                    case EStrategyState.OnShelves:
                        _strategyStateMode = new StrategyStateMode_OnShelves();
                        break;
                    case EStrategyState.WaittingForPosition:
                        _strategyStateMode = new StrategyStateMode_WaittingForPosition();
                        break;
                    case EStrategyState.Waitting:
                        _strategyStateMode = new StrategyStateMode_Waitting();
                        break;
                }
                // Raised even when the state did not change.
                if (this.PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("StrategyState"));
            }
        }

        [ChangeDependOn("StrategyState")]
        public string StrategyStateDisplay
        {
            // The same description text goes into UpdateStateByActionRule's log messages, read
            // after the state has been updated.
            get { return StrategyState.GetEnumDescription(); }
        }

        [ChangeDependOn("StrategyState")]
        public bool IsOnShelves
        {
            // Computed on each read from StrategyState.
            get { return (this.StrategyState == EStrategyState.OnShelves); }
        }

        public int IncompleteCount
        {
            get { return this._incompleteCount; }
            set
            {
                this._incompleteCount = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("IncompleteCount"));
            }
        }

        #region method
        /// <summary>
        /// Any missing key or unparsable number stops the sequence at that field. Fields assigned
        /// before it keep their new values, and LastUpdateDateTime is not refreshed. Numbers are
        /// parsed with the current culture. This method never re-evaluates the shelves state.
        /// </summary>
        public void SetValue(Dictionary<string, string> valueDic)
        {
            // The lock keeps two concurrent SetValue calls from interleaving their fields.
            lock (this._locker)
            {
                try
                {
                    this.MasterSymbolName = valueDic["MasterSymbolName"];
                    this.StrategyName = valueDic["StrategyName"];
                    this.ActionRuleName = valueDic["ActionRuleName"];
                    this.SignalVersion = valueDic["SignalVersion"];
                    // For example, a "MarketPosition" of "abc" throws here after the four names
                    // and SignalVersion have been replaced, so the item mixes new names with old
                    // numbers.
                    this.MarketPosition = int.Parse(valueDic["MarketPosition"]);
                    this.NetProfit = double.Parse(valueDic["NetProfit"]);
                    this.PositionProfit = double.Parse(valueDic["PositionProfit"]);
                    this.EntryPrice = double.Parse(valueDic["EntryPrice"]);
                    // EntryTime is stored as raw digits, while EntryDate below is parsed into
                    // display form by its setter.
                    this.EntryTime = valueDic["EntryTime"];
                    this.EntryDate = valueDic["EntryDate"];
                    this.DD = double.Parse(valueDic["DD"]);
                    this.MDD = double.Parse(valueDic["MDD"]);
                    this.Win = double.Parse(valueDic["Win"]);
                    this.ProfitFactor = double.Parse(valueDic["ProfitFactor"]);
                    this.AvgTrade = double.Parse(valueDic["AvgTrade"]);
                    this.TotalTrades = int.Parse(valueDic["TotalTrades"]);
                    this.AccountInfo = valueDic["AccountInfo"];
                    this.OrderGroup = valueDic["OrderGroup"];
                    // Local time, not UTC.
                    this.LastUpdateDateTime = DateTime.Now;
                }
                catch(Exception ex)
                {
                    // The error is reported through OnErrLog and not rethrown, so a bad signal
                    // line never stops the caller.
                    OnErrLog?.Invoke("FenviviaSignal格式不符合:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 設定要檢查是否進出場規則被達成的規則內容
        /// </summary>
        /// <param name="isManualControl"></param>
        public void UpdateStateByActionRule(bool isManualControl)
        {// 依據停損停利規則判斷現在是否該下架，並處理策略的上下架。
            string OnMeetInfo = string.Empty; // 條件達成時的輸出訊息。
            string OffMeetInfo = string.Empty; // 條件達成時的輸出訊息。
            // The rule pair is looked up once per call; with no handler attached the result is
            // null and the no-rule branch runs.
            RulePair TargetPair = this.GetRulePairEvent?.Invoke(this.ActionRuleName);  // 抓此策略的狀態觸發規則對象。
            bool OnRuleTriggered; // 停損停利是否已觸發。
            bool OffRuleTriggered; // 停損停利是否已觸發。
            bool NeedPositionFix; // 是否要補倉。
            // Without a registered trader ID for this symbol, an OnShelves result becomes
            // NoConnection below.
            bool HasStrategyConnection = GlobalData.GetInstance().StrategySymbolTraderIDs.ContainsKey(this.StrategySymbol);  // 防止交易程式沒啟動。
            EStrategyState BeforeState = this.StrategyState;

            // 手動啟用 / 關閉，會立刻影響啟動狀態，和停損停利無關。
            if(isManualControl && this.ManualEnable)
            {// 手動啟用
                // The ManualEnable setter passes true, so each assignment to it logs one of these
                // two lines.
                this.OnStrategyStateChanged?.Invoke(DateTime.Now, this.StrategySymbol, "手動啟用規則");
            }
            else if(isManualControl && this.ManualEnable == false)
            {// 手動關閉
                this.OnStrategyStateChanged?.Invoke(DateTime.Now, this.StrategySymbol, "手動關閉規則");
            }
            BeforeState = this.StrategyState;

            // 檢查是否進出場規則達成數量有符合的進行上下架。
            if(TargetPair == null)
            {// 規則未設定，直接檢查是否要改成手動開關。
                // With no rule pair the state follows ManualEnable alone: true gives OnShelves,
                // which becomes NoConnection when the trader ID is missing, so PropertyChanged for
                // StrategyState can be raised twice.
                this._lastOnOffShelvesState = ELastOnOffShelvesState.None;
                this.TriggeredRuleType = EShelvesType.None;
                this.StrategyState = (this.ManualEnable == true) ? EStrategyState.OnShelves : EStrategyState.OffShelves;
                if((HasStrategyConnection == false) && (this.StrategyState == EStrategyState.OnShelves))
                    this.StrategyState = EStrategyState.NoConnection;

                // Example: with ManualEnable false and ActionRuleName "R1" the message is "[關閉]("
                // plus the state description plus ") : \"R1\"未設定".
                if(BeforeState != this.StrategyState)
                    this.OnStrategyStateChanged?.Invoke(DateTime.Now, this.StrategySymbol, "[" + ((ManualEnable == true) ? "啟用" : "關閉") + "](" + this.StrategyStateDisplay + ") : \"" + this.ActionRuleName + "\"未設定");
                // Returning here skips the order-cancel and position-fix callbacks, even when the
                // state moved into or out of OnShelves.
                return;
            }

            // 檢查此次檢查的資料流跑哪些條件。
            OnRuleTriggered = TargetPair.IsRuleTriggered(EShelvesType.On, this.DD, this.MDD, out OnMeetInfo);
            OffRuleTriggered = TargetPair.IsRuleTriggered(EShelvesType.Off, this.DD, this.MDD, out OffMeetInfo);
            NeedPositionFix = TargetPair.PositionFix;

            // 根據檢查的資料流，從現在的狀態起刷新下個狀態。
            StrategyStateFrameUpdateData Result = StrategyStateMode.FrameUpdateResult(this._lastOnOffShelvesState, OnRuleTriggered, OffRuleTriggered, NeedPositionFix, HasStrategyConnection, this.ManualEnable, this._marketPosition == 0);

            // 根據狀態刷新結果，更新指定規則進出場結果，並紀錄相關數值。
            EStrategyState tempLastState = this.StrategyState;
            // The next state is applied through its enum, so the setter builds a fresh mode object
            // instead of keeping Result.NextState itself.
            this.StrategyState = Result.NextState.PresentState;
            // Saved for the next call, which passes it back to FrameUpdateResult.
            this._lastOnOffShelvesState = Result.LastOnOffShelvesState;
            EShelvesType LastTriggedRuleType = this.TriggeredRuleType;

            // On wins when both triggered. When neither triggered, the previous type is kept, so
            // it reflects the last rule that fired.
            if(OnRuleTriggered)
            {
                this.TriggeredRuleType = EShelvesType.On;
            }
            else if(OffRuleTriggered)
            {
                this.TriggeredRuleType = EShelvesType.Off;
            }

            // 處理上下架日誌。
            if((this.TriggeredRuleType != LastTriggedRuleType) || BeforeState != this.StrategyState)
            {// 停損停利條件或狀態有變化，則紀錄訊息。
                // While TriggeredRuleType is still None, a state change is not logged here, for
                // instance a move to NoConnection before any rule has fired.
                if(this.TriggeredRuleType == EShelvesType.On)
                    this.OnStrategyStateChanged?.Invoke(DateTime.Now, this.StrategySymbol, "[" + ((ManualEnable == true) ? "啟用" : "關閉") + "](" + this.StrategyStateDisplay + ") : \"" + this.ActionRuleName + "\" " + OnMeetInfo);
                else if(this.TriggeredRuleType == EShelvesType.Off)
                    this.OnStrategyStateChanged?.Invoke(DateTime.Now, this.StrategySymbol, "[" + ((ManualEnable == true) ? "啟用" : "關閉") + "](" + this.StrategyStateDisplay + ") : \"" + this.ActionRuleName + "\" " + OffMeetInfo);
            }

            // 處理委託單刷新。
            if(((this.StrategyState == EStrategyState.OnShelves) && (tempLastState != EStrategyState.OnShelves)) ||
                ((this.StrategyState != EStrategyState.OnShelves) && (tempLastState == EStrategyState.OnShelves)))
            {
                // Fires on crossing the OnShelves boundary either way: OffShelves to OnShelves or
                // OnShelves to NoConnection calls it, while OffShelves to Disable does not.
                ShevlesOrderCancelFix?.Invoke(this); // 委託單堆積補救機制。
            }

            // 處理補倉動作。
            if(Result.PositionFixDirection == EPositionFixDirection.On)
            {// 啟動補倉機制。
                // The direction comes from the mode object; any other direction fires neither
                // callback.
                this.OnShevlesCoverPosition?.Invoke(this);
            }
            else if(Result.PositionFixDirection == EPositionFixDirection.Off)
            {// 關閉補倉機制。
                this.OffShevlesClosePosition?.Invoke(this);
            }
        }

        /// <summary>
        /// 依照切分字以轉換字串為Dictionary的方式
        /// </summary>
        /// <param name="inputData">要切的字串</param>
        /// <param name="nextDataFlag">空格符號</param>
        /// <param name="splitKeyFlag">Key&Value的分隔符號</param>
        /// <returns></returns>
        public static Dictionary<string, string> SplitDataToDictionary(String inputData, char nextDataFlag, char splitKeyFlag)
        {
            // For example, "A=1;B=2;" with ';' and '=' gives A "1" and B "2"; a null inputData
            // throws here.
            string[] DataSet = inputData.Split(nextDataFlag);

            Dictionary<string, string> Output = new Dictionary<string, string>();
            foreach(string eachData in DataSet)
            {
                // A piece with more separators keeps only its first value: "C=x=y" maps C to "x".
                string[] eachDataSet = eachData.Split(splitKeyFlag);

                // A piece without the key-value separator (such as the empty one after a last
                // item separator) has no value and is skipped.
                if (eachDataSet.Length > 1 && !Output.ContainsKey(eachDataSet[0]))
                {
                    // When a key repeats, the first value wins and later ones are dropped; a piece
                    // such as "=5" is stored under the empty key.
                    Output.Add(eachDataSet[0], eachDataSet[1]);
                }
            }

            return Output;
        }

        /// <summary>
        /// 建立資料打包物件。
        /// </summary>
        /// <returns></returns>
        public StrategyItem_DataObject MakeData()
        {
            // Values are read through the getters, so EntryDate and EntryTime are stored in
            // display form and SetValueByStrategyItemDataObject turns EntryTime back.
            // SignalVersion, IncompleteCount, TriggeredRuleType and _lastOnOffShelvesState are not
            // included.
            return new StrategyItem_DataObject()
            {
                // 基本資訊
                AccountInfo = this.AccountInfo,
                ActionRuleName = this.ActionRuleName,
                AvgTrade = this.AvgTrade,
                DD = this.DD,
                EntryDate = this.EntryDate,
                EntryPrice = this.EntryPrice,
                EntryTime = this.EntryTime,
                LastUpdateDateTime = this.LastUpdateDateTime,
                ManualEnable = this.ManualEnable,
                MarketPosition = this.MarketPosition,
                MasterSymbolName = this.MasterSymbolName,
                MDD = this.MDD,
                NetProfit = this.NetProfit,
                OrderGroup = this.OrderGroup,
                PositionProfit = this.PositionProfit,
                ProfitFactor = this.ProfitFactor,
                StrategyName = this.StrategyName,
                StrategyState = this.StrategyState,
                TotalTrades = this.TotalTrades,
                Win = this.Win,
            };
        }

        /// <summary>
        /// 將當前資訊儲存到REG
        /// </summary>
        /// <param name="regPath"></param>
        public void SaveDataToREG(RegistryKey regPath)
        {
            // Newtonsoft serializes the data object with its default settings.
            string SaveData = JsonConvert.SerializeObject(this.MakeData());
            // CreateSubKey opens the "StrategyItem" subkey or creates it, and the value named by
            // StrategySymbol is overwritten on each save; only the subkey is disposed, and regPath
            // stays with the caller.
            using (RegistryKey itemKey = regPath.CreateSubKey("StrategyItem"))
                itemKey.SetValue(this.StrategySymbol, SaveData);
        }

        /// <summary>
        /// 當策略狀態產生變化時進行紀錄
        /// </summary>
        /// <param name="time"></param>
        /// <param name="name"></param>
        /// <param name="msg"></param>
        private void OnStrategyItemStateChanged(DateTime time, string name, string msg)
        {
            // Each message passed to OnStrategyStateChanged becomes one log entry written by
            // ShelvesLogStorageFile.
            ShelvesLogItem logItem = ShelvesLogItem.BuildShelvesLog(time, name, msg);
            ShelvesLogStorageFile.Write(logItem);
        }

        #endregion

        /// <summary>
        /// A null return is read by this class as no rule set.
        /// </summary>
        public delegate Core.Strategy.RulePair GetRulePairEventHandler(string RulePairName);

        public delegate void ShevlesPositionFixEventHandler(StrategyItem sender);

        public delegate void StrategyItemErrLog(string msg);

        /// <summary>
        /// In every call shown here, name is the item's StrategySymbol.
        /// </summary>
        public delegate void StrategyStateChangedEvent(DateTime time, string name, string msg);

        /// <summary>
        /// Only the cover and close callbacks are cleared. The other handlers stay attached.
        /// </summary>
        public void Dispose()
        {
            // Setting the fields to null drops all their handlers at once, so later position-fix
            // results call nothing.
            OnShevlesCoverPosition = null;
            OffShevlesClosePosition = null;
        }
    }
}
