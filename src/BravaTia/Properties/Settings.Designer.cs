namespace BravaTia.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// 登入畫面的使用者設定: 是否記住帳號 (CheckState) 與記住的帳號 (LoginUser)
    /// </summary>
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CheckState
        {
            get { return (bool)this["CheckState"]; }
            set { this["CheckState"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string LoginUser
        {
            get { return (string)this["LoginUser"]; }
            set { this["LoginUser"] = value; }
        }
    }
}
