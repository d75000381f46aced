/*
 * Holds the order groups by name for the settings form. Add creates an empty group, Delete removes
 * one, and the text goes through SettingText.Groups.
 */
using System.Collections.Generic;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 委託模組清單, saved as "name[group]name2[group]".
    /// </summary>
    public class OrderGroupList : Dictionary<string, OrderGroup>, IMode, ISettingItemSerializable
    {
        public void Add(string modeName)
        {
            // Dictionary.Add throws ArgumentException when the name already exists.
            Add(modeName, new OrderGroup());
        }

        public void Delete(string modeName)
        {
            Remove(modeName);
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
                // Uses Add, so a repeated name in the text throws ArgumentException, unlike the
                // indexer used by the other lists.
                Add(g.Key, new OrderGroup(g.Value));
            }
        }

        public string ToSerialize()
        {
            return SettingText.Groups(this);
        }
    }
}
