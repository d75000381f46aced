/*
 * Thin wrappers over JsonConvert with default settings, callable as obj.Serialize() or
 * json.Deserialize<T>().
 */
using Newtonsoft.Json;

namespace KWTools.JsonSupport
{
    /// <summary>
    /// Json 序列化工具 (Newtonsoft.Json)，可用靜態或擴充方法的形式呼叫
    /// </summary>
    public static class JsonHelper
    {
        public static string Serialize<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
