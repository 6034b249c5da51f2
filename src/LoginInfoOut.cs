/// <summary>
/// What a login selector reports when it has signed the player in.
/// </summary>
public class LoginInfoOut
{
    public bool isGuest;
}
