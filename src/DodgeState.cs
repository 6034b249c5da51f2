/// <summary>
/// How a hit treats the target's dodge (Troop.hurt).
/// </summary>
public enum DodgeState
{
    /// <summary>Always lands.</summary>
    Hit,
    /// <summary>May be dodged: hurt rolls the target's dodge against the attacker's anti-dodge.</summary>
    CanBeDodge,
    /// <summary>A normal attack that may be dodged, so it reserves none of the target's hp; rolled like CanBeDodge.</summary>
    CanDodgeRecover = CanBeDodge,
    /// <summary>Always misses.</summary>
    Dodge,
}
