/*
 * Checks that DateTimeConverter writes a UTC moment as whole Unix seconds, drops its milliseconds
 * when reading back, and reads JSON null as the default DateTime.
 */
using System;
using Newtonsoft.Json;
using Xunit;

public class DateTimeConverterTests
{
    [Fact]
    public void DatesTravelAsWholeUnixSeconds()
    {
        DateTime moment = new DateTime(2020, 1, 1, 0, 0, 30, 700, DateTimeKind.Utc);
        string json = JsonConvert.SerializeObject(moment, new DateTimeConverter());
        // 2020-01-01 00:00 UTC is 1577836800; adding 30 s gives 1577836830, and the 700 ms are
        // dropped.
        Assert.Equal("1577836830", json);
        Assert.Equal(moment.AddMilliseconds(-700), JsonConvert.DeserializeObject<DateTime>(json, new DateTimeConverter()));
        Assert.Equal(new DateTime(), JsonConvert.DeserializeObject<DateTime>("null", new DateTimeConverter()));
    }
}
