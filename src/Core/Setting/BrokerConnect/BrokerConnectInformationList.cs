/*
 * Parses each '|'-separated item with SettingText.Pairs into a BrokerConnectInformation and
 * appends it, after first emptying the list.
 */
using System.Collections.Generic;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// 券商連線設定清單. Saved as JSON; FromString reads the older text form, one connection a
    /// '|'-separated item of "Broker=,ID=,Pwd=,Host=,Param1=,Param2=,Enable=,TimeJobs=".
    /// </summary>
    public class BrokerConnectInformationList : List<BrokerConnectInformation>
    {
        public void FromString(string str)
        {
            // Clearing first means each call replaces the whole list instead of merging into it.
            Clear();
            foreach (string item in str.Split('|'))
            {
                Dictionary<string, string> pairs = SettingText.Pairs(item);
                string v;
                // Items without a Broker key are dropped. Other missing keys keep the empty-text
                // and false defaults of BrokerConnectInformation.
                if (!pairs.TryGetValue("Broker", out v)) continue;
                var info = new BrokerConnectInformation { Broker = v };
                if (pairs.TryGetValue("ID", out v)) info.ConnectID = v;
                if (pairs.TryGetValue("Pwd", out v)) info.ConnectPwd = v;
                if (pairs.TryGetValue("Host", out v)) info.ConnectHost = v;
                if (pairs.TryGetValue("Param1", out v)) info.ConnectParam_1 = v;
                if (pairs.TryGetValue("Param2", out v)) info.ConnectParam_2 = v;
                // Enable is on only for the exact text "True".
                if (pairs.TryGetValue("Enable", out v)) info.Enable = v == "True";
                if (pairs.TryGetValue("TimeJobs", out v)) info.TimeJobs = v;
                Add(info);
            }
        }
    }
}
