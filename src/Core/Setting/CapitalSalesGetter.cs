using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections;

namespace Core.Setting
{
    public static class CapitalSalesGetter
    {
        private static string _headerKey = "<HEADER_KEY>";
        private static string tailKey = "<TAIL_KEY>";

        private static string _SELLER_URL = "https://gateway.example/MultiChartsAccount/MultiChartsSellerEmail";

        public static bool GetSalesMail(string id, out string result)
        {
            WebUrl45.HttpAgent httpAgent = new WebUrl45.HttpAgent("",100, WebUrl45.HttpAgent.EHttpContentType.FormUrlencoded);
            httpAgent.Encoding = Encoding.UTF8;
            httpAgent.IgnoreSSLErrors = false;
            httpAgent.AsFormUrlEncoded();
            String i = id.ToUpper();
            // The timestamp uses local time to the second, for example 20240131093005, and is sent
            // with the hash so the gateway can check the request.
            String t = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The hash covers the upper-cased id and the timestamp between two fixed keys, so the
            // i and t posted below must be exactly these strings or the hash no longer matches.
            String h = GetCapitalSellerManHash(i, t);
            httpAgent.WithData("i", i);
            httpAgent.WithData("t", t);
            httpAgent.WithData("h", h);
            httpAgent.ExecPost(_SELLER_URL);
            string output = httpAgent.ResponseContent;
            // A status other than 200 is reported before the body is examined, with the code
            // placed in the message.
            if(httpAgent.ResponseCode != 200)
            {
                result = string.Format("無法取得營業員資料:ResponseCode = {0}", httpAgent.ResponseCode);
                return false;
            }
            string[] split = output.Split(',');
            // A reply whose first comma-separated field is "999" and that has at least one more
            // field is treated as a gateway error. Any other body is taken as the e-mail text.
            if(split.Length >= 2 && split[0] == "999")
            {
                result = "無法取得營業員資料:" + output;
                return false;
            }
            result = output;
            // A 200 reply with an empty body also counts as failure, although result is still set.
            return !string.IsNullOrEmpty(result);
        }
        private static string GetCapitalSellerManHash(string i, string t)
        {
            string head = _headerKey;
            return GetMD5Hash(head + i + t + tailKey);
        }

        /// <summary>
        /// Returns 32 lowercase hex characters, two per byte of the 16-byte MD5 digest of the UTF-8
        /// input.
        /// </summary>
        private static string GetMD5Hash(string input)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            foreach (var item in data)
            {
                sBuilder.Append(item.ToString("x2").ToLower());
            }
            return sBuilder.ToString();
        }
    }
    public class ListViewColumnSorter : IComparer
    {
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;
        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private System.Windows.Forms.SortOrder OrderOfSort;
        /// <summary>
        ///  Case insentive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;
        /// <summary>
        ///  Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = System.Windows.Forms.SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new CaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y)
        {
            // With SortOrder.None every pair compares equal, so the list keeps no defined order.
            int compareResult;
            System.Windows.Forms.ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (System.Windows.Forms.ListViewItem)x;
            listviewY = (System.Windows.Forms.ListViewItem)y;

            // Compare the two items
            // 判斷是否為數字類型的欄位
            string x_text = listviewX.SubItems[ColumnToSort].Text;
            // SortColumn must be less than the SubItems count of every item, or the indexer
            // throws.
            string y_text = listviewY.SubItems[ColumnToSort].Text;
            double x_num, y_num;
            // Numeric ordering applies only when both cells parse as double under the current
            // culture. Otherwise both are compared as case-insensitive text, so in a mixed column
            // "10" sorts before "9".
            if (double.TryParse(x_text, out x_num) && double.TryParse(y_text, out y_num))
            {
                compareResult = ObjectCompare.Compare(x_num, y_num);
            }
            else
            {
                compareResult = ObjectCompare.Compare(x_text, y_text);
            }

            // Calculate correct return value based on object comparison
            if (OrderOfSort == System.Windows.Forms.SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation
                return compareResult;
            }
            else if (OrderOfSort == System.Windows.Forms.SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public System.Windows.Forms.SortOrder Order
        {
            set
            {
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }
    }
    /// <summary>
    /// 通用的相關設定
    /// </summary>
    public class CommonSetting : ISettingItemSerializable
    {
        //斷線禁止交易
        public bool DisconnectDeny { get; set; }
        //登入委託查詢斷線部位
        public bool CheckOrderDisconnect { get; set; }
        //平倉委託查詢斷線部位
        public bool CheckCloseOrder { get; set; }
        //切價
        public bool CheckWashPriceRange { get; set; }
        public int WashPriceRange { get; set; }
        /// <summary>
        /// 啟動時自動驗證報價及交易帳號密碼 - default true
        /// </summary>
        public bool VerifyOnStart { get; set; } = true;

        /// <summary>
        /// 啟用手機App通知
        /// </summary>
        public bool SendApp { get; set; }

        public CommonSetting()
        {
        }
        public CommonSetting(string txt)
        {
            FromString(txt);
        }
        public override string ToString()
        {
            return ToSerialize();
        }
        public void FromString(string str)
        {
            // Pairs are split on ',' and then on '=', so a value containing either character is
            // dropped by the Length check below. Unknown keys are ignored, and keys that are
            // absent keep their current values.
            foreach (string pair in str.Split(','))
            {
                string[] kv = pair.Split('=');
                if (kv.Length != 2) continue;
                switch (kv[0])
                {
                    case "DisconnectDeny":
                        // Only the exact text "True" turns a flag on; "true" or any other spelling
                        // reads as false, which matches what bool.ToString writes in ToSerialize.
                        DisconnectDeny = (kv[1] == "True") ? true : false;
                        break;
                    case "CheckOrderDisconnect":
                        CheckOrderDisconnect = (kv[1] == "True") ? true : false;
                        break;
                    case "CheckCloseOrder":
                        CheckCloseOrder = (kv[1] == "True") ? true : false;
                        break;
                    case "CheckWashPriceRange":
                        CheckWashPriceRange = (kv[1] == "True") ? true : false;
                        break;
                    case "WashPriceRange":
                        int range;
                        // A value that is not an integer sets WashPriceRange to 0 rather than
                        // leaving the previous value in place.
                        int.TryParse(kv[1], out range);
                        WashPriceRange = range;
                        break;
                    case "SendApp":
                        bool sendApp;
                        // Unlike VerifyOnStart, a value bool.TryParse cannot read sets SendApp to
                        // false.
                        bool.TryParse(kv[1], out sendApp);
                        SendApp = sendApp;
                        break;
                    case "VerifyOnStart":
                        bool tmp = true;
                        // An unparsable value keeps VerifyOnStart on, so a damaged entry never
                        // silently turns start-up verification off.
                        if (bool.TryParse(kv[1], out tmp))
                        {
                            VerifyOnStart = tmp;
                        }
                        else
                        {
                            VerifyOnStart = true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public string ToSerialize()
        {
            // OrderWaitDatafeed is always written as False and FromString has no case for it, so
            // it is skipped on reading. The field order here does not need to match FromString,
            // since every pair is matched by key.
            return string.Format("DisconnectDeny={0},CheckOrderDisconnect={1},OrderWaitDatafeed={2},CheckCloseOrder={3},CheckWashPriceRange={4},WashPriceRange={5},SendApp={6},VerifyOnStart={7}"
                , DisconnectDeny
                , CheckOrderDisconnect
                , false
                , CheckCloseOrder
                , CheckWashPriceRange
                , WashPriceRange
                , SendApp
                , VerifyOnStart
                );
        }
    }
}
