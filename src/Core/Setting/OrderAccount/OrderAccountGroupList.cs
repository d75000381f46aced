/*
 * Holds the named account groups and ties their members to brokers. MakeAllList records each
 * account of a broker in AllList and sets that broker on the matching members of groups already
 * loaded. FromString sets brokers from AllList on the groups it loads, so members get their broker
 * whichever of the two runs first. FromString does not clear AllList.
 */
using System.Collections.Generic;

namespace Core.Setting.OrderAccount
{
    /// <summary>
    /// 帳號群組清單, saved as "group[key=multiple|...]group2[...]". AllList holds every account
    /// that a connected broker has listed; MakeAllList also gives the group members of those
    /// accounts their broker.
    /// </summary>
    public class OrderAccountGroupList : Dictionary<string, OrderAccountGroup>, ISettingItemSerializable
    {
        public Dictionary<string, OrderAccountInfo> AllList { get; } = new Dictionary<string, OrderAccountInfo>();

        public void MakeAllList(BaseBroker.BaseBroker broker)
        {
            foreach (BaseBroker.AccRec acc in broker.AccRecs)
            {
                // A new info with multiple 1 replaces any earlier entry for the key, so the last
                // broker that lists an account wins.
                AllList[acc.AccKey] = new OrderAccountInfo(acc.AccKey) { Broker = broker };
                foreach (var group in Values)
                {
                    OrderAccountInfo info;
                    if (group.TryGetValue(acc.AccKey, out info)) info.Broker = broker;
                }
            }
        }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Clear();
            foreach (var g in SettingText.Groups(str))
            {
                var group = new OrderAccountGroup(g.Value);
                foreach (var info in group.Values)
                {
                    OrderAccountInfo known;
                    // Members that no broker has listed yet keep a null Broker until MakeAllList
                    // lists them.
                    if (AllList.TryGetValue(info.Key, out known)) info.Broker = known.Broker;
                }
                this[g.Key] = group;
            }
        }

        public string ToSerialize()
        {
            return SettingText.Groups(this);
        }
    }
}
