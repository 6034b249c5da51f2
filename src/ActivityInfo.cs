using System;

/// <summary>
/// A row of activityconfig: an activity of type open from begin to end (dates as text, server
/// time), with parameters value1 and value2 whose form depends on the type.
/// </summary>
public class ActivityInfo
{
    public string id;
    public int type;
    public string begin;
    public string end;
    public string value1;
    public string value2;

    public DateTime getBegin()
    {
        return DataParser.ParseDateTime(begin);
    }

    public DateTime getEnd()
    {
        return DataParser.ParseDateTime(end);
    }
}
