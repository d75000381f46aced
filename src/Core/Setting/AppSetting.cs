/*
 * Holds one on/off flag and turns it into text and back; the string constructor reads it through
 * FromString.
 */
using Core.Setting;

namespace Core.Setting
{
    public class AppSetting : ISettingItemSerializable
    {
        public bool AppSend { get; set; }
        public AppSetting() { }
        public AppSetting(string txt) : this()
        {
            this.FromString(txt);
        }
        public override string ToString()
        {
            return this.ToSerialize();
        }
        public void FromString(string str)
        {
            // Only the exact text "True" sets the flag; "true", empty or null give false.
            // bool.ToString writes "True", so its own output reads back.
            AppSend = (str == "True") ? true : false;
        }
        public string ToSerialize()
        {
            return AppSend.ToString();
        }
    }
}
