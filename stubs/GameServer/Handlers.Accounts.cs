// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The game socket's account commands: binding a guest player to an account, binding a phone or
/// changing the email of an account's player, and the safety code that guards its items and clan.
/// </summary>
static partial class Handlers
{
    // The safety codes set, by player id; the player's state tells only that one is set.
    static readonly Dictionary<int, string> safetyCodes = new Dictionary<int, string>();

    static partial void AddAccounts()
    {
        table[SocketCmd.BIND_ACCOUNT] = BindAccount;
        table[SocketCmd.BIND_PHONE] = (s, args) => SetAddress(s, args, "phone");
        table[SocketCmd.MODIFY_EMAIL] = (s, args) => SetAddress(s, args, "email");
        table[SocketCmd.MODIFY_ACCOUNT] = ModifyAccount;
        table[SocketCmd.OPEN_SAFETY_CODE] = OpenSafetyCode;
        table[SocketCmd.PASS_SAFETY_CODE] = PassSafetyCode;
    }

    static JObject AccountInfo(Account account)
    {
        return new JObject
        {
            ["id"] = account.id.ToString(),
            ["session"] = account.session,
            ["email"] = account.email ?? string.Empty,
            ["phone"] = account.phone ?? string.Empty,
        };
    }

    /// <summary>
    /// {account, session}: the guest player takes the account that the account server has just
    /// signed in (ON_BIND_ACCOUNT); an account that has a player already is offered to be loaded
    /// instead (ON_LOAD_ACCOUNT).
    /// </summary>
    static string BindAccount(Session s, JObject args)
    {
        Account account = Accounts.Verify((string)args["account"], (string)args["session"]);
        if (account == null)
            return "account-verify-failed";
        if (s.player.account != 0)
            return "account-error";
        if (Players.Find(p => p.account == account.id) != null)
        {
            s.Push(SocketCmd.ON_LOAD_ACCOUNT, new JObject());
            return null;
        }
        s.player.account = account.id;
        s.Update(new JObject { ["accountData"] = AccountInfo(account) });
        s.Push(SocketCmd.ON_BIND_ACCOUNT, new JObject());
        return null;
    }

    /// <summary>
    /// {phone or email, password, verifyCode}: the account's password and the code sent to the
    /// new address; an address that another account has is refused.
    /// </summary>
    static string SetAddress(Session s, JObject args, string key)
    {
        Account account = Accounts.Of(s.player.account);
        string address = (string)args[key];
        if (account == null)
            return "account-error";
        if (account.password != (string)args["password"])
            return "password-is-error";
        if ((key == "phone" ? Accounts.ByPhone(address) : Accounts.ByEmail(address)) != null)
            return key + "-bound";
        if (!Accounts.TakeCode(address, (string)args["verifyCode"]))
            return "verified-code-error";
        if (key == "phone")
            account.phone = address;
        else
            account.email = address;
        s.Update(new JObject { ["accountData"] = new JObject { [key] = address } });
        return null;
    }

    /// <summary>
    /// {session}: the account's new session, after the account server changed it.
    /// </summary>
    static string ModifyAccount(Session s, JObject args)
    {
        Account account = Accounts.Of(s.player.account);
        if (account == null || account.session != (string)args["session"])
            return "account-verify-failed";
        s.Update(new JObject { ["accountData"] = AccountInfo(account) });
        return null;
    }

    /// <summary>
    /// {safetyCode, verifyCode}: sets the code, proven by the verification code sent to the
    /// account's phone (else its email). It is asked for again after each login.
    /// </summary>
    static string OpenSafetyCode(Session s, JObject args)
    {
        Account account = Accounts.Of(s.player.account);
        string code = (string)args["safetyCode"];
        if (account == null || string.IsNullOrEmpty(account.phone) && string.IsNullOrEmpty(account.email))
            return "safety-code-condition";
        if (string.IsNullOrEmpty(code))
            return "safety-code-empty";
        if (!Accounts.TakeCode(string.IsNullOrEmpty(account.phone) ? account.email : account.phone, (string)args["verifyCode"]))
            return "verified-code-error";
        safetyCodes[s.player.id] = code;
        s.UpdatePlayer("safetyPass", false);
        s.UpdatePlayer("safetyCode", true);
        return null;
    }

    /// <summary>
    /// {safetyCode}: the right code lets this login through (safetyPass, not kept).
    /// </summary>
    static string PassSafetyCode(Session s, JObject args)
    {
        string code;
        if (!safetyCodes.TryGetValue(s.player.id, out code) || code != (string)args["safetyCode"])
            return "safety-code-error";
        s.Update(new JObject { ["playerData"] = new JObject { ["safetyPass"] = true } });
        return null;
    }
}
