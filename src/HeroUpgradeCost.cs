/// <summary>
/// The gold and crystal that raising a hero to level lv costs.
/// </summary>
public class HeroUpgradeCost
{
    public int lv;
    public int gold;
    public int crystal;
}
