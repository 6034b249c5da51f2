/*
 * Json.NET converter that writes a DateTime as whole seconds since EPOCH and reads values back
 * through DataParser.ParseDateTime, so null, numeric and string JSON all become a DateTime.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Converters;

public class DateTimeConverter : DateTimeConverterBase
{
    public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        writer.WriteRawValue(((long)((DateTime)value - EPOCH).TotalSeconds).ToString());
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (reader.Value == null)
            return new DateTime();
        return DataParser.ParseDateTime(reader.Value);
    }
}
