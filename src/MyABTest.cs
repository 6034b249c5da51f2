using System;
using System.Text;

/// <summary>
/// Splits players into test groups by their id: in each test, even ids are group "A" and odd ids
/// group "B". tag lists the player's group of every test, e.g. "BattleTutorial:A", and goes with
/// each tracking event.
/// </summary>
public class MyABTest : Singleton<MyABTest>
{
    public enum TestID
    {
        BattleTutorial
    }

    private int _playerId;

    public string tag { get; private set; } = string.Empty;

    public void SetDataSrc(int playerId)
    {
        _playerId = playerId;
        StringBuilder sb = new StringBuilder();
        foreach (TestID test in Enum.GetValues(typeof(TestID)))
        {
            if (sb.Length > 0)
                sb.Append(',');
            sb.Append(test).Append(':').Append(GetGroup(test));
        }
        tag = sb.ToString();
    }

    public bool IsGroupInTag(TestID test, string group)
    {
        return GetGroup(test) == group;
    }

    private string GetGroup(TestID test)
    {
        return ((_playerId + (int)test) & 1) == 0 ? "A" : "B";
    }
}
