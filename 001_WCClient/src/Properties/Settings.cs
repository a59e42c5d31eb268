using System.Configuration;

namespace WCClient.Properties
{
    /// <summary>
    /// 程序设置，默认值在各项的 DefaultSettingValue 中
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Mono's provider writes a value that was never set as empty: each value is handed back first, so every one is written as it stands.</summary>
        public override void Save()
        {
            foreach (SettingsPropertyValue value in PropertyValues) value.PropertyValue = value.PropertyValue;
            base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("CHN")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ChatListStyle
        {
            get { return (int)this["ChatListStyle"]; }
            set { this["ChatListStyle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public int SessionTimeout
        {
            get { return (int)this["SessionTimeout"]; }
            set { this["SessionTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public int SessionTimeOut
        {
            get { return (int)this["SessionTimeOut"]; }
            set { this["SessionTimeOut"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int UseProxy
        {
            get { return (int)this["UseProxy"]; }
            set { this["UseProxy"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyAddress
        {
            get { return (string)this["ProxyAddress"]; }
            set { this["ProxyAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ProxyPort
        {
            get { return (int)this["ProxyPort"]; }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUsername
        {
            get { return (string)this["ProxyUsername"]; }
            set { this["ProxyUsername"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyDomain
        {
            get { return (string)this["ProxyDomain"]; }
            set { this["ProxyDomain"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int LoadChatList
        {
            get { return (int)this["LoadChatList"]; }
            set { this["LoadChatList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("720")]
        public int ChatListTimeout
        {
            get { return (int)this["ChatListTimeout"]; }
            set { this["ChatListTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ChatListKeep
        {
            get { return (int)this["ChatListKeep"]; }
            set { this["ChatListKeep"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ChatListAutoClear
        {
            get { return (int)this["ChatListAutoClear"]; }
            set { this["ChatListAutoClear"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int AutoSynchHistory
        {
            get { return (int)this["AutoSynchHistory"]; }
            set { this["AutoSynchHistory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int DisplayInputState
        {
            get { return (int)this["DisplayInputState"]; }
            set { this["DisplayInputState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ChatListOrder
        {
            get { return (int)this["ChatListOrder"]; }
            set { this["ChatListOrder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int HideClueFunctionTip
        {
            get { return (int)this["HideClueFunctionTip"]; }
            set { this["HideClueFunctionTip"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AutoClearSession
        {
            get { return (int)this["AutoClearSession"]; }
            set { this["AutoClearSession"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowGuidePage
        {
            get { return (bool)this["ShowGuidePage"]; }
            set { this["ShowGuidePage"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OnlyOneSession
        {
            get { return (int)this["OnlyOneSession"]; }
            set { this["OnlyOneSession"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AutoCloseSession
        {
            get { return (int)this["AutoCloseSession"]; }
            set { this["AutoCloseSession"] = value; }
        }
    }
}
