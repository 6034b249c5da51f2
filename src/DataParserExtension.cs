using System;

/// <summary>
/// DataParser's conversions called on the value itself.
/// </summary>
public static class DataParserExtension
{
    public static T DeserializeObject<T>(this string str)
    {
        return DataParser.DeserializeObject<T>(str);
    }

    public static string ObjectToJson(this object obj)
    {
        return DataParser.ObjectToJson(obj);
    }

    // Unix seconds to a DateTime.
    public static DateTime ParseDateTime(this long seconds)
    {
        return DataParser.ParseDateTime(seconds);
    }
}
