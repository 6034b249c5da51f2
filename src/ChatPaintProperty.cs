using System;

/// <summary>
/// A chat colour: its colour code, how long it lasts and how many paint items it costs. Sorted by
/// id, so each colour keeps its slot.
/// </summary>
public class ChatPaintProperty : IComparable<ChatPaintProperty>
{
    public int id;
    public string color;
    public int time;
    public int cost;

    public int CompareTo(ChatPaintProperty other)
    {
        return id.CompareTo(other.id);
    }
}
