/*
 * Wraps Newtonsoft.Json to turn objects into JSON text, JSON text into typed objects, and one
 * JObject property into plain text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonService.Utils
{
    /// <summary>
    /// JSON序列化
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// 对象转JSON
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="formatting">格式：0紧凑，1缩进</param>
        /// <returns></returns>
        public static string ToJson(object obj, int formatting = 0)
        {
            return JsonConvert.SerializeObject(obj, (Formatting)formatting);
        }

        /// <summary>
        /// JSON转对象
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 取JObject属性的文本，找不到返回空
        /// </summary>
        public static string GetJObjectValue(JObject jo, string name)
        {
            JToken token = jo[name];
            // A missing property gives null from the indexer and so "". A string value comes back
            // without quotes, and an object or array comes back as its JSON text.
            return token == null ? "" : token.ToString();
        }
    }
}
