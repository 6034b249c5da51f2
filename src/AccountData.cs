/*
 * Keeps the signed-in account's state: login identifiers, session and device live in PlayerPrefs
 * through static properties, while the bound email, phone and info live on the singleton instance.
 * Update copies fields from a server reply into both places, and Reset and Logout clear them. The
 * IsAccountUser, IsGuestUser, IsBinded and IsLogin checks read the stored values back to tell
 * which kind of user is present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class AccountData : Singleton<AccountData>
{
    //-----------------------------------
    // 本機持久資訊
    public static string UsedPhone
    {
        get { return PlayerPrefs.GetString("used_phone"); }
        private set { PlayerPrefs.SetString("used_phone", value); }
    }
    public static string UsedEmail
    {
        get { return PlayerPrefs.GetString("used_email"); }
        private set { PlayerPrefs.SetString("used_email", value); }
    }
    public static string Account
    {
        get { return PlayerPrefs.GetString("account"); }
        set { PlayerPrefs.SetString("account", value); }
    }
    public static string Session
    {
        get { return PlayerPrefs.GetString("session"); }
        set { PlayerPrefs.SetString("session", value); }
    }
    public static string Device
    {
        get { return PlayerPrefs.GetString("device"); }
        set { PlayerPrefs.SetString("device", value); }
    }
    public static string UDID
    {
        get {
            string id = PlayerPrefs.GetString("UDID");
            // The lookup order is PlayerPrefs, then native persistent storage, then the device
            // identifier. Only the last case writes the value to both stores, so an id found in
            // native storage is not copied back into PlayerPrefs.
            if(string.IsNullOrEmpty(id)) id = MobileNative.GetPersistentData("com.elvivia.udid");
            if(string.IsNullOrEmpty(id)){
                id = SystemInfo.deviceUniqueIdentifier;
                PlayerPrefs.SetString("UDID", id);
                MobileNative.SetPersistentData("com.elvivia.udid", id);
            }
            return id;
        }
    }

    public static bool IsAccountUser
    {
        get
        {
            // An empty or non-numeric Account leaves intAcc at 0, so only a positive number
            // counts: "1024" is an account user, while "" or "-3" is not.
            long intAcc = 0;
            long.TryParse(Account, out intAcc);
            return intAcc > 0;
        }
    }

    public static bool IsGuestUser
    {
        get { return !string.IsNullOrEmpty(Device) && !IsAccountUser; }
    }

    public static bool IsBinded
    {
        get { return !string.IsNullOrEmpty(Instance.email) || !string.IsNullOrEmpty(Instance.phone); }
    }

    public static bool IsLogin
    {
        get { return IsAccountUser || (IsGuestUser && !string.IsNullOrEmpty(PlayerData.nickname2)); }
    }
    //-----------------------------------
    // 重設
    public void Reset()
    {
        // The remembered UsedEmail, UsedPhone and UDID keys are not deleted, so they outlive a
        // reset; the extra IsVip key is cleared along with the login keys.
        email = string.Empty;
        phone = string.Empty;
        info = string.Empty;

        PlayerPrefs.DeleteKey("account");
        PlayerPrefs.DeleteKey("session");
        PlayerPrefs.DeleteKey("device");
        PlayerPrefs.DeleteKey("IsVip");
    }

    public static void Logout()
    {
        Instance.Reset();
        if(Singleton<LoginHelper>.Instance.curLogger != null){
            Singleton<LoginHelper>.Instance.curLogger.Logout();
        }
    }
    //-----------------------------------
    // 更新資訊
    public void Update(IDictionary<string, object> data)
    {
        if (data == null) return;

        // Convert.ToString accepts an id that arrived as a number as well as a string; keys absent
        // from data leave the stored value unchanged.
        if (data.ContainsKey("id")) AccountData.Account = System.Convert.ToString(data["id"]);
        if (data.ContainsKey("session")) AccountData.Session = (string)data["session"];

        if (data.ContainsKey("email")) email = (string)data["email"];
        if (data.ContainsKey("phone")) phone = (string)data["phone"];
        if (data.ContainsKey("info")) info = (string)data["info"];

        // 更新已綁定
        if (!string.IsNullOrEmpty(email) || !string.IsNullOrEmpty(phone))
        {
            // Both are written together whenever either is bound, so a reply with only an email
            // also clears the remembered phone; a reply with neither keeps the previous values.
            UsedEmail = email;
            UsedPhone = phone;
        }
    }

    // Account
    public string email = string.Empty;
    public string phone = string.Empty;
    public string info = string.Empty;
}
