/// <summary>
/// The sign-in of channels that log in through a third party (BuildSettings.IsThirdPartySignOn):
/// Initial makes the channel's sign-in once; official channels have none (curLogger null).
/// </summary>
public class LoginHelper
{
    public ThirdPartyLogin curLogger { get; private set; }

    public void Initial()
    {
        if (curLogger == null && BuildSettings.instance.IsThirdPartySignOn)
            curLogger = new ThirdPartyLogin(BuildSettings.instance.Channel);
    }
}
