/// <summary>
/// One effect of a halo, one row of haloconfig: the halo id (from 1), the energy each evolution
/// level needs ("300|600|1000"), the effect's skill type, its value at full energy and its target
/// ("all", "hero", "antiN" or troop ids). A halo with several effects has several rows.
/// </summary>
public class HaloRawConfig
{
    public int id;
    public string energy;
    public int type;
    public float value;
    public string target;
}
