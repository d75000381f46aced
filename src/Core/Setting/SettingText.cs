using System.Collections.Generic;
using System.Linq;

namespace Core.Setting
{
    /// <summary>
    /// The two text forms of the settings: "key=value,key=value" for one item and
    /// "name[item]name2[item]" for a list of named items. Neither escapes its separators.
    /// </summary>
    internal static class SettingText
    {
        public static Dictionary<string, string> Pairs(string txt)
        {
            var pairs = new Dictionary<string, string>();
            foreach (string kv in (txt ?? "").Split(','))
            {
                var s = kv.Split('=');
                if (s.Length == 2) pairs[s[0]] = s[1];
            }
            return pairs;
        }

        public static IEnumerable<KeyValuePair<string, string>> Groups(string txt)
        {
            foreach (string g in (txt ?? "").Split(']'))
            {
                var s = g.Split('[');
                if (s.Length == 2) yield return new KeyValuePair<string, string>(s[0], s[1]);
            }
        }

        public static string Groups<T>(IEnumerable<KeyValuePair<string, T>> items)
        {
            return string.Concat(items.Select(o => o.Key + "[" + o.Value + "]"));
        }
    }
}
