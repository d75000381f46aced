/*
 * Keeps one shared account record per branch-account-subaccount key in a static, lock-guarded
 * registry, and builds each record's key, persistent string and display string from its fields.
 * Callers get records only through FetchAccRec. It either parses a persistent string or takes
 * explicit fields, then creates and announces a new record or merges market flags and name into
 * the existing one. Every field change runs OnDataChanged, which rebuilds the derived strings and
 * raises DataChanged. Each record can also carry a digital-signing helper, loaded from an assembly
 * by path or by name through CreateAssemblyObject.
 */
using KwayExceptionLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

/// <summary>
/// 交易帳號.
/// 識別字元為: 類別 + "-" + 分行代號 + 帳號 + 子帳號
/// 類別代號: 1:台股:2:台期:3:複委託倩權:4:複委託國外期貨
/// </summary>

namespace Core.BaseBroker
{
	public class AccRec : IAccRec
	{

		public delegate void AccRecCreatedHandler(AccRec accRec);
		/// <summary>
		/// Raised by FetchAccRec once for each newly registered key, on the calling thread, while
		/// the registry lock is still held.
		/// </summary>
		public static event AccRecCreatedHandler AccRecCreated;

        /// <summary>
        /// Registry of every record, sorted by AccKey. AccList and FindAccRec read it, only
        /// FetchAccRec adds to it, and nothing in this class removes entries.
        /// </summary>
        static private SortedList<string, AccRec> _GLOBAL_ACCRECS = new SortedList<string, AccRec>();
        /// <summary>
        /// Guards the registry and is also taken by GenerateAccPrefix. Monitor locks are reentrant,
        /// so that nested use under FetchAccRec, through the constructor or a merge, does not
        /// block.
        /// </summary>
        static private Object _LOCKER = new object();


        /// <summary>
        /// Carries fields between GenerateAccParam and FetchAccRec. Only market, branch, account,
        /// subaccount and name are read by the code in this class.
        /// </summary>
        private struct AccRecParams
        {
            /// <summary>
            /// Default value: every string is null and AccMarket is at its default.
            /// </summary>
            public static AccRecParams Empty
            {
                get { return new AccRecParams(); }
            }

            public AccMarket AccMarket { get; set; }
            public String BranchNo { get; set; }
            public String AccNo { get; set; }
            public String SubNo { get; set; }
            public String AccName { get; set; }
            public bool AccOk { get; set; }
            public string CaType { get; set; }
        }

        //
        private AccMarket _accMarket;
        private string _branchNo;
        private string _accNo;
        private string _subNo;
        private string _accName;

        // 自動產生的內容, key = _branchNo-_accNo-_subNo 
        // 此 key 為唯一的標示
        private string _accKey;

        // 自動產生內容, Ex: 
        // AccMarket : TwStk-0-12345-6666666-1-王小明
        // Show      : 0-1-2-3-1 (市場代號 : 0~15)
        private string _caType;
        private string _displayStr;
        /// <summary>
        /// Both strings are set only by OnDataChanged, which the constructor calls, so every record
        /// has them filled.
        /// </summary>
        private string _persistentStr;

        // 代理人Id(default 下單登入帳號)
        private string _agentId;

        /// <summary>
        /// Raised after the derived strings are rebuilt, including after merges done by FetchAccRec
        /// and after CleanAccMarket.
        /// </summary>
        public event EventHandler DataChanged;
        public string ID { get; set; }

        /// <summary>
        /// Signing helper set by LoadDigSgnCreater; HasCertificate reads through it.
        /// </summary>
        public DefaultDigSgnCreater DigSgnCreater { get; set; }

        #region >> static methods <<

        // persistentString: 台股-0-12345-6666666-1-王小明
        // --> (2-0-12345-6666666-1-王小明)
        static private AccRecParams GenerateAccParam(string persistentString)
        {
            // Fields are filled by token count after splitting on '-'. Five or more tokens are
            // read as market-branch-account-sub-name; four drop the market; three also drop the
            // name; two keep only branch and account. A single token, null or empty input leaves
            // everything unset. With five or more tokens, anything after the fifth is ignored, so
            // only the part of a name before its first dash is kept.
            AccRecParams param = AccRecParams.Empty;
            if (string.IsNullOrEmpty(persistentString) == true) return param;
            string[] tokens = persistentString.Split(new char[] { '-' });
            if (tokens.Length >= 5)
            {
                int tempType;
                // A non-numeric first token gives AccMarket.None, which FetchAccRec treats as no
                // market to merge. Example: "2-0-12345-1-N" gives market (AccMarket)2, branch 0,
                // account 12345, sub 1, name N.
                param.AccMarket = (int.TryParse(tokens[0], out tempType) == true) ?
                    (AccMarket)tempType : AccMarket.None;
                param.BranchNo = tokens[1];
                param.AccNo = tokens[2];
                param.SubNo = tokens[3];
                param.AccName = tokens[4];
            }
            else if (tokens.Length == 4) //### 回復預設市場
            {
                param.BranchNo = tokens[0];
                param.AccNo = tokens[1];
                param.SubNo = tokens[2];
                param.AccName = tokens[3];
            }
            else if (tokens.Length == 3)
            {
                // Three tokens match a bare AccKey such as "0-12345-1", which is how
                // AccRecsBase.Fetch ends up here when looking a record up by key.
                param.BranchNo = tokens[0];
                param.AccNo = tokens[1];
                param.SubNo = tokens[2];
            }
            else if (tokens.Length == 2)
            {
                param.BranchNo = tokens[0];
                param.AccNo = tokens[1];
            }
            return param;
        }

        static private AccRecParams GenerateAccParam(AccMarket type, string branchNo, string accNo, string subNo, string accName)
        {
            AccRecParams param = new AccRecParams()
            {
                AccMarket = type,
                BranchNo = branchNo,
                AccNo = accNo,
                SubNo = subNo,
                AccName = accName
            };
            return param;
        }

        static private AccRec FetchAccRec(AccRecParams param)
        {
            // Lookup, creation and merging all happen under _LOCKER, so two threads fetching the
            // same key get the same instance.
            lock (_LOCKER)
            {
                AccRec accRec;
                String key = GenerateAccKey(param.BranchNo, param.AccNo, param.SubNo);
                if (_GLOBAL_ACCRECS.TryGetValue(key, out accRec) == false)
                {
                    if (_GLOBAL_ACCRECS.TryGetValue(key, out accRec) == false)
                    {
                        // A new record takes all five fields as given, and AccRecCreated fires
                        // before the record is returned.
                        accRec = new AccRec(param);
                        _GLOBAL_ACCRECS.Add(key, accRec);
                        if (AccRecCreated != null)
                            AccRecCreated(accRec);
                        return accRec;
                    }
                }

                bool needEvent = false;
                // For an existing record, a None market means nothing is merged, not even the
                // name. Otherwise the market is OR-ed in, so an existing TwStk record passed TwFut
                // ends up holding both flags, and the name is replaced when it differs.
                if (param.AccMarket != AccMarket.None)
                {
                    // The whole value is compared, so passing a flag the record already holds
                    // alongside others still counts as a change and raises DataChanged with the
                    // value unchanged.
                    if ((accRec.AccMarket != param.AccMarket))
                    {
                        accRec._accMarket |= param.AccMarket;
                        needEvent = true;
                    }

                    if ((accRec.AccName != param.AccName))
                    {
                        accRec._accName = param.AccName;
                        needEvent = true;
                    }

                    if (needEvent)
                    {
                        // One rebuild covers both a market change and a name change.
                        accRec.OnDataChanged();
                    }
                }
                return accRec;
            }
        }

        // persistentString: 台股-0-12345-6666666-1-王小明
        static public AccRec FetchAccRec(string persistentString)
        {
            // Accepts either a full persistent string or a bare AccKey; GenerateAccParam tells
            // them apart by token count.
            return FetchAccRec(GenerateAccParam(persistentString));
        }

        public static AccRec FetchAccRec(AccMarket type, string branchNo, string accNo, string subNo, string accName)
        {
            return FetchAccRec(GenerateAccParam(type, branchNo, accNo, subNo, accName));
        }

        static public string GenerateAccKey(string branchNo, string accNo, string subNo)
        {
            // Example: ("0", "12345", "1") gives "0-12345-1". Null parts format as empty text.
            return String.Format("{0}-{1}-{2}", branchNo, accNo, subNo);
        }

        static private string GetShortMarketString(MarketType type)
        {
            // Maps a MarketType to a one-character tag; any other value gives an empty string.
            switch (type)
            {
                case MarketType.Stock: return "證";
                case MarketType.TWFuture: return "期";
                case MarketType.Stock_foreign: return "複";
                case MarketType.FrFut: return "外";
            }
            return "";
        }


        static public ReadOnlyCollection<AccRec> AccList
        {
            get
            {
                // Wraps a snapshot of the registry's value list in key order, taken under the
                // registry lock.
                lock (_LOCKER)
                    return new ReadOnlyCollection<AccRec>(new List<AccRec>(_GLOBAL_ACCRECS.Values));
            }
        }

        static public AccRec FindAccRec(String brokerNo, String accNo, String subNo)
        {
            // Lookup only: an unknown key returns null and nothing is created, unlike FetchAccRec.
            string key = AccRec.GenerateAccKey(brokerNo, accNo, subNo);
            return FindAccRec(key);
        }

        static public AccRec FindAccRec(string accKey)
        {
            AccRec accRec = null;
            lock (_LOCKER)
                _GLOBAL_ACCRECS.TryGetValue(accKey, out accRec);
            return accRec;
        }

        #endregion

        #region >>  instance methods <<

        /// <summary>
        /// Private, so records come only from FetchAccRec. OnDataChanged runs here to fill the key
        /// and strings; no handler can be attached to DataChanged yet.
        /// </summary>
        private AccRec(AccRecParams param)
        {
            _accMarket = param.AccMarket;
            _branchNo = param.BranchNo;
            _accNo = param.AccNo;
            _subNo = param.SubNo;
            _accName = param.AccName;

            OnDataChanged();
        }

        private String GenerateAccPrefix(AccMarket market)
        {
            // Takes the registry lock, which is already held when this is reached from
            // FetchAccRec.
            lock (_LOCKER)
            {
                // All returns the literal text "All". Any other value gets one tag per set flag,
                // in a fixed order, so TwStk|FrFut gives "證外".
                if (market == AccMarket.All)
                    return "All";

                String pre = "";
                if ((market & AccMarket.TwStk) == AccMarket.TwStk) pre += "證";
                if ((market & AccMarket.TwFut) == AccMarket.TwFut) pre += "期";
                if ((market & AccMarket.FrStk) == AccMarket.FrStk) pre += "複";
                if ((market & AccMarket.FrFut) == AccMarket.FrFut) pre += "外";
                return pre;
            }
        }

        private void OnDataChanged()
        {
            _accKey = GenerateAccKey(_branchNo, _accNo, _subNo);
            // The persistent form is integer market, key, name. For example, market value 3, key
            // 0-12345-1 and name N give "3-0-12345-1-N", which GenerateAccParam reads back as five
            // tokens.
            _persistentStr = String.Format("{0}-{1}-{2}",
                (int)_accMarket, _accKey, _accName);

            _displayStr = GenerateAccPrefix(_accMarket);
            // The display form uses the tag prefix in place of the integer, e.g. "證期-0-12345-1-N".
            _displayStr = String.Format("{0}-{1}-{2}", _displayStr, _accKey, _accName);

            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        public override String ToString()
        {
            return _displayStr;
        }

        public AccMarket AccMarket
        {
            get { return _accMarket; }
            set
            {
                // Replaces the flags outright, unlike the OR merge in FetchAccRec, and raises
                // DataChanged even when the value is the same.
                _accMarket = value;
                OnDataChanged();
            }
        }

        public String BranchNo
        {
            get { return _branchNo; }
        }

        public String AccNo
        {
            get { return _accNo; }
        }

        public String SubNo
        {
            get { return _subNo; }
        }

        public String AccName
        {
            get { return _accName; }
            set
            {
                // Raises DataChanged on every assignment, whether or not the name changed.
                _accName = value;
                OnDataChanged();
            }
        }

        public String AccKey
        {
            get { return _accKey; }
        }

        public String PersistentString
        {
            get { return _persistentStr; }
        }

        /// <summary>
        /// 20191029修改 增加Agent ID
        /// </summary>
        public String AgentId
        {
            get { return _agentId; }
            set { _agentId = value; }
        }

        public String CaType
        {
            get { return _caType; }
            set { _caType = value; }
        }


        public  bool HasCertificate
        {
            get
            {
                // True only when a creator, its signer and that signer's certificate all exist.
                return DigSgnCreater?.Signer?.Certificate != null;
            }
        }
        public bool LoadDigSgnCreater(string dllFile, string className, string subjectName, string userid)
        {
            // Cleared first, so a failed load leaves no creator. On failure CreateAssemblyObject
            // returns a message string, which the cast turns into null, so the reason is not
            // passed on.
            DigSgnCreater = null;
            var creater = CreateAssemblyObject(dllFile, className) as DefaultDigSgnCreater;

            if (creater == null)
            {
                return false;
            }
            return LoadDigSgnCreater(creater, subjectName, userid);
        }
        public  bool LoadDigSgnCreater(DefaultDigSgnCreater creater, string subjectName, string userid)
        {
            string tempStr;
            return LoadDigSgnCreater(creater, subjectName,  userid, out tempStr);
        }
        public  bool LoadDigSgnCreater(DefaultDigSgnCreater creater, string subjectName, string userid, out string msg)
        {
            msg = string.Empty;

            // Assigned before the null check, so a null creator also clears the property. The
            // record itself is passed to CreateSigner.
            DigSgnCreater = creater;
            if (DigSgnCreater == null)
                return false;
            return DigSgnCreater.CreateSigner(subjectName, userid, this, out msg);
        }

        /// <summary>
        /// 建立動態連結檔對象
        /// </summary>
        /// <param name="dllFile">動態連結檔路徑</param>
        /// <param name="className">類別名稱</param>
        /// <returns>
        /// 驗證通過 : return System.Object(類別實體)  
        /// 驗證失敗 : return String(錯誤訊息)
        /// </returns>
        public static object CreateAssemblyObject(string dllFile, string className = "")
        {
            Assembly asmb;

            try
            {
                // A ".dll" extension in any letter case loads from the path; anything else is
                // treated as an assembly display name. A null path throws inside the try and so
                // also comes back as a message.
                if (Path.GetExtension(dllFile).ToLower() == ".dll")
                {
                    asmb = Assembly.LoadFrom(dllFile);
                }
                else
                {
                    asmb = Assembly.Load(new AssemblyName(dllFile));
                }

            }
            catch (Exception ex)
            {
                return "Load assembly fail: " + dllFile + "\n" + ex.Message;
            }

            if (asmb == null)
            {
                return "Load assembly fail: " + dllFile;
            }

            // 此種情形只有內層 DataServices 才會出現
            if (className == "")
            {
                return asmb;
            }

            try
            {
                // CreateInstance returns null when the type is not found, which falls through to
                // the final message. A constructor that throws is reported through its inner
                // exception when there is one.
                object obj = asmb.CreateInstance(className);
                if (obj != null)
                {
                    return obj;
                }
            }

            catch (Exception ex)
            {

                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                return "asmb->CreateInstance fail: " + className + "\r\nMsg=" + ex.Message + "\r\n" + ex.GetSimplifiedStackTrace();
            }
            return "Cannot create object: " + className;
        }
        /// <summary>
        /// 清除註冊市場
        /// </summary>
        public void CleanAccMarket()
        {
            // Goes through the property after setting the field, so the strings are rebuilt and
            // DataChanged fires. The record stays registered, and a later FetchAccRec with a
            // market other than None ORs into None.
            _accMarket = AccMarket.None;
            this.AccMarket = AccMarket.None;
        }
        #endregion
    }
}
