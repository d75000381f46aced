using System;

namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// OEM 預設資料: 券商 Broker 類別、登錄檔位置、主程式/下單元件/行情元件的檔名與安裝檔網址、券商網站
    /// </summary>
    public class OEMDefaultData
    {
        public OEMDefaultData(Type brokerType, string brokerRegRoot, string brokerRegTraderServerRootPath
            , string orderExe, string orderExeUrl, string orderSdkFileName, string orderSdkUrl
            , string dataFeedsSdkFileName, string dataFeedsSdkUrl, string brokerWeb)
        {
            BrokerType = brokerType;
            BrokerRegRoot = brokerRegRoot;
            BrokerRegTraderServerRootPath = brokerRegTraderServerRootPath;
            OrderExe = orderExe;
            OrderExeUrl = orderExeUrl;
            OrderSdkFileName = orderSdkFileName;
            OrderSdkUrl = orderSdkUrl;
            DataFeedsSdkFileName = dataFeedsSdkFileName;
            DataFeedsSdkUrl = dataFeedsSdkUrl;
            BrokerWeb = brokerWeb;
        }

        /// <summary> 期貨 Broker 類別 (BrokerManager 登錄的類別) </summary>
        public Type BrokerType { get; }
        /// <summary> 主程式的登錄機碼 (HKCU) </summary>
        public string BrokerRegRoot { get; }
        /// <summary> 下單機設定的登錄機碼 (HKCU), 與 ImplMCTP 的 regKey 相同 </summary>
        public string BrokerRegTraderServerRootPath { get; }
        /// <summary> 主程式 (MC) 執行檔 </summary>
        public string OrderExe { get; }
        public string OrderExeUrl { get; }
        /// <summary> 下單元件 (BK) 檔名 </summary>
        public string OrderSdkFileName { get; }
        public string OrderSdkUrl { get; }
        /// <summary> 行情元件 (DF) 檔名 </summary>
        public string DataFeedsSdkFileName { get; }
        public string DataFeedsSdkUrl { get; }
        public string BrokerWeb { get; }
    }
}
