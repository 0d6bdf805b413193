using System;
using System.Configuration;

namespace ValreVio.Utils
{
    public static class AppSettings
    {
        /// <summary>
        /// Reads the key from the .config's appSettings afresh, so an edited file counts from the
        /// next call on. (Under Mono, ConfigurationManager.AppSettings keeps the first reading
        /// even after RefreshSection.)
        /// </summary>
        public static string GetAppSettingsValue(string key)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var setting = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }
    }
}
