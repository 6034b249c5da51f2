using System;

/// <summary>
/// One manor of a guild battle: the defending member's hero and formation (a base64 deflate string,
/// see MyUtils.DecompressStringFromBase64String), and whether the attackers have taken it.
/// </summary>
[Serializable]
public class ManorInfo
{
    public int playerID;
    public string nickname;
    public HeroInfo heroInfo;
    public string formation;
    public bool captured;
}
