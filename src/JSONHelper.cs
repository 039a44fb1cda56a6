/*
 * Thin wrappers that turn objects into JSON text and back with LitJson's JsonMapper.
 */
using LitJson;

public static class JSONHelper
{
    public static string SerializeJSON<T>(T obj)
    {
        return JsonMapper.ToJson(obj);
    }

    public static T DeSerializeJSON<T>(string json)
    {
        return JsonMapper.ToObject<T>(json);
    }
}
