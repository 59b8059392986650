using System.Configuration;

namespace CommonService.Utils.Common
{
    /// <summary>
    /// 配置读取
    /// </summary>
    public class ConfigUtils
    {
        /// <summary>
        /// 读取appSettings配置值，未配置返回空
        /// </summary>
        /// <param name="key">配置项</param>
        /// <returns></returns>
        public static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
