/*
 * Adapts LitJson's JsonMapper to the framework JSON helper interface; serialization and generic
 * deserialization pass straight through, while the Type overload throws NotSupportedException.
 */
using GameFramework;
using System;
using LitJson;

namespace BurgerIdle
{
    /// <summary>
    /// 使用 Litjson 解析 Json。
    /// </summary>
    internal sealed class LitJsonHelper : Utility.Json.IJsonHelper
    {
        public string ToJson(object obj)
        {
            return JsonMapper.ToJson(obj);
        }

        public T ToObject<T>(string json)
        {
            return JsonMapper.ToObject<T>(json);
        }

        public object ToObject(Type objectType, string json)
        {
            throw new NotSupportedException("ToObject(Type objectType, string json)");
        }
    }
}
