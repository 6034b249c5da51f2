/// <summary>
/// A row of chargeconfig (no field is read yet).
/// </summary>
public class ChargeConfig
{
}
