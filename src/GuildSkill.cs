using System;

/// <summary>
/// A guild skill the guild has unlocked, at level lv.
/// </summary>
[Serializable]
public class GuildSkill
{
    public int id;
    public int lv;
}
