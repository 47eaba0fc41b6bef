/*
 * Keeps one user-scoped string, the last settings list path, in a single synchronized shared
 * instance; its default is empty.
 */
namespace SimulatedConcentrator.Properties
{
    /// <summary>
    /// 用户设置：记录最后使用的配置文件路径
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("")]
        public string netTestSettingsListPath
        {
            // The indexer key must match the property name exactly.
            get { return (string)this["netTestSettingsListPath"]; }
            set { this["netTestSettingsListPath"] = value; }
        }
    }
}
