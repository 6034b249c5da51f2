// Stand-in for a channel's third-party sign-in SDK: see README.md. The sign-in service is not
// rebuilt, so it signs nobody in: every Login fails.
using System;

public class ThirdPartyLogin
{
    public string channel { get; private set; }

    public ThirdPartyLogin(string channel)
    {
        this.channel = channel;
    }

    public void Login(Action<string> onSuccess, Action<string> onFailed)
    {
        if (onFailed != null)
            onFailed("login-failed");
    }

    // Nobody is ever signed in, so there is no one to sign out.
    public void Logout()
    {
    }
}
