using Newtonsoft.Json;
using quavoza.top0CameraTool.Models.Universal;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    /// <summary>
    /// Saves and loads the config file (camera list) as JSON in the app's data folder
    /// </summary>
    public static class ConfigHelper
    {
        static string ConfigFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "quavoza.top0CameraTool", "TOP0Config.json");

        public static void SaveConfig(TOP0ConfigInfo configInfo)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, JsonConvert.SerializeObject(configInfo, Formatting.Indented));
        }

        /// <summary>
        /// null where nothing was saved yet
        /// </summary>
        public static TOP0ConfigInfo LoadConfig()
        {
            if (!File.Exists(ConfigFilePath))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<TOP0ConfigInfo>(File.ReadAllText(ConfigFilePath));
        }
    }
}
