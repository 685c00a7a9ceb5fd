namespace RubiconCfg.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Рабочий каталог с конфигурациями приборов</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Path
        {
            get { return ((string)(this["Path"])); }
            set { this["Path"] = value; }
        }

        /// <summary>Перенести настройки предыдущей версии при первом запуске</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NeedUpdate
        {
            get { return ((bool)(this["NeedUpdate"])); }
            set { this["NeedUpdate"] = value; }
        }

        /// <summary>Кодировка JSON при сравнении конфигурации (0 - UTF-8)</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CoderJSON
        {
            get { return ((int)(this["CoderJSON"])); }
            set { this["CoderJSON"] = value; }
        }

        /// <summary>TCP-порт для входящих подключений приборов (0 - не слушать)</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ListenTcpPort
        {
            get { return ((int)(this["ListenTcpPort"])); }
            set { this["ListenTcpPort"] = value; }
        }
    }
}
