// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

class Account
{
    public long id;
    public string email;
    public string phone;
    public string password;
    public string session;
}

/// <summary>
/// The account server (form POSTs with "cmd" on /account), over accounts kept in memory. A
/// verification code is printed on this console instead of being sent by SMS or email. Success is
/// STATUS 200 with {"id", "session"} (or "login"/"register" for the checks); a refusal is
/// STATUS 400 with the error key as the body.
/// </summary>
static class Accounts
{
    class Refused : Exception
    {
        public Refused(string key) : base(key) { }
    }

    static readonly List<Account> all = new List<Account>();
    static readonly Dictionary<string, string> codes = new Dictionary<string, string>();
    static readonly Random random = new Random();
    static long nextId = 100001;

    public static void Serve(HttpListenerContext context)
    {
        Dictionary<string, string> form = Http.Form(context.Request);
        string body;
        try
        {
            lock (Program.sync)
                body = Run(form.GetValueOrDefault("cmd", string.Empty), form);
        }
        catch (Refused e)
        {
            Http.Answer(context, 400, e.Message);
            return;
        }
        catch (KeyNotFoundException)
        {
            Http.Answer(context, 400, "network-error");
            return;
        }
        Http.Answer(context, 200, body);
    }

    /// <summary>
    /// The account whose id and session the game socket's login gives, or null.
    /// </summary>
    public static Account Verify(string id, string session)
    {
        return all.Find(a => a.id.ToString() == id && a.session != null && a.session == session);
    }

    static string Run(string cmd, Dictionary<string, string> f)
    {
        Account account;
        switch (cmd)
        {
            case "account=>login":
                account = Find(f["account"]) ?? throw new Refused("account-not-exist");
                if (account.password != f["password"])
                    throw new Refused("password-is-error");
                return Signed(account, true);
            case "account=>check_email":
                return ByEmail(f["email"]) != null ? "login" : "register";
            case "account=>check_phone":
                return ByPhone(f["phone"]) != null ? "login" : "register";
            case "account=>request_sms_code":
                return SendCode(f["phone"]);
            case "account=>request_email_code":
                return SendCode(f["email"]);
            case "account=>register_by_email":
                if (ByEmail(f["email"]) != null)
                    throw new Refused("email-bound");
                CheckCode(f["email"], f["email_code"]);
                return Signed(Add(new Account { email = f["email"], password = f["password"] }), true);
            case "account=>register_by_phone":
                if (ByPhone(f["phone"]) != null)
                    throw new Refused("phone-bound");
                CheckCode(f["phone"], f["sms_code"]);
                return Signed(Add(new Account { phone = f["phone"], password = f["password"] }), true);
            case "account=>reset_password_by_email":
                account = ByEmail(f["email"]) ?? throw new Refused("account-not-exist");
                CheckCode(f["email"], f["email_code"]);
                account.password = f["password"];
                return Signed(account, true);
            case "account=>reset_password_by_phone":
                account = ByPhone(f["phone"]) ?? throw new Refused("account-not-exist");
                CheckCode(f["phone"], f["sms_code"]);
                account.password = f["password"];
                return Signed(account, true);
            case "user=>bind_phone":
                account = ById(f["id"], f["password"]);
                if (ByPhone(f["phone"]) != null)
                    throw new Refused("phone-bound");
                CheckCode(f["phone"], f["sms_code"]);
                account.phone = f["phone"];
                return Signed(account, false);
            case "user=>modify_email":
                account = ById(f["id"], f["password"]);
                if (ByEmail(f["email"]) != null)
                    throw new Refused("email-bound");
                CheckCode(f["email"], f["email_code"]);
                account.email = f["email"];
                return Signed(account, false);
            case "user=>modify_password":
                account = ById(f["id"], f["old_password"]);
                account.password = f["new_password"];
                return Signed(account, false);
            default:
                throw new Refused("network-error");
        }
    }

    public static Account ByEmail(string email)
    {
        return all.Find(a => a.email == email);
    }

    public static Account ByPhone(string phone)
    {
        return all.Find(a => a.phone == phone);
    }

    public static Account Of(long id)
    {
        return all.Find(a => a.id == id);
    }

    // An account is named by its email or its phone.
    static Account Find(string name)
    {
        return ByEmail(name) ?? ByPhone(name);
    }

    static Account ById(string id, string password)
    {
        Account account = all.Find(a => a.id.ToString() == id) ?? throw new Refused("account-error");
        if (account.password != password)
            throw new Refused("password-is-error");
        return account;
    }

    static Account Add(Account account)
    {
        account.id = nextId++;
        all.Add(account);
        return account;
    }

    static string Signed(Account account, bool newSession)
    {
        if (newSession)
            account.session = Guid.NewGuid().ToString("N");
        return new JObject { ["id"] = account.id, ["session"] = account.session }.ToString();
    }

    static string SendCode(string address)
    {
        string code = random.Next(100000, 1000000).ToString();
        codes[address] = code;
        Console.WriteLine("[code] verification code for {0}: {1}", address, code);
        return "ok";
    }

    static void CheckCode(string address, string code)
    {
        if (!TakeCode(address, code))
            throw new Refused("verified-code-error");
    }

    /// <summary>
    /// Whether code is the one last sent to address; a code that passes is used up.
    /// </summary>
    public static bool TakeCode(string address, string code)
    {
        string sent;
        return address != null && codes.TryGetValue(address, out sent) && sent == code && codes.Remove(address);
    }
}
