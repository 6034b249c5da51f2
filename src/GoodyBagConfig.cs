/// <summary>
/// A row of goodybagconfig (no field is read yet).
/// </summary>
public class GoodyBagConfig
{
}
