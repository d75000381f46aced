/*
 * Holds one sync path and serializes it as the bare string, so ToSerialize, ToString and
 * FromString round-trip it unchanged.
 */
namespace Core.Setting
{
    public class LogSetting : ISettingItemSerializable
    {
        public string SyncPath { get; set; } = "";
        public LogSetting() { }
        public LogSetting(string txt) : this() { FromString(txt); }
        public override string ToString() { return ToSerialize(); }
        public void FromString(string str)
        {
            SyncPath = str;
        }
        public string ToSerialize()
        {
            return SyncPath;
        }
    }


}
