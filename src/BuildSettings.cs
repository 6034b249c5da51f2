using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class BuildSettings : ScriptableObject
{
    public int TargetFrameRate = 60;

    public string BundleVersion;
    public int BundleVersionCode;
    public string BundleIosBuild;
    public string BundleIdentifier;
    public string BundleIDTencent;
    public string BundleIDM4399;
    public string Channel;
    public string Commit;

    public bool Tracking_Enabled = false;
    public string TrackingID;
    public bool TrackingDeviceAccount;
    public bool TrackingEnableLog;

    public bool BraneVio_Enabled = false;
    public string BraneVioID;

    public bool Admob_Enabled = false;
    public string Admob_iOS_BannerId;
    public string Admob_iOS_InterstitialId;
    public string Admob_iOS_RewardedVideoId;
    public string Admob_Android_BannerId;
    public string Admob_Android_InterstitialId;
    public string Admob_Android_RewardedVideoId;

    public bool UnityAds_Enabled = false;
    public string UnityAds_iOS_GameId;
    public string UnityAds_Android_GameId;
    public bool UnityAds_isTestMode;
    public string UnityAds_RewardedVideo_ZoneId;

    public bool QQAd_Enabled = false;
    public string QQAd_Android_AppID;
    public string QQAd_Android_InterstitialID;

    public bool MiAd_Enabled = false;
    public string MiAd_AppID;
    public string MiAd_InterstitialID;

    public bool OneWay_Enabled = false;
    public string OneWay_Android_PublishID;
    public string OneWay_iOS_PublishID;
    public bool OneWay_DebugMode;

    public bool BlueberryAds_Enabled = false;
    public string BlueberryAds_AppID;
    public bool BlueberryAds_DebugMode;

    public bool FanqieAd_Enabled = false;
    public string FanqieAd_AppID;

    public bool KsAd_Enabled = false;
    public string KsAd_AppID;
    public string KsAd_VideoAdID;
    public bool KsAd_DebugMode;

    public bool Ad4399_Enabled = false;
    public string Ad4399_AppKey;

    public bool ShenQiAd_Enabled = false;
    public string ShenQiAd_AppKey;
    public bool ShenQiAd_DebugMode;

    public bool DurianAd_Enabled = false;
    public string DurianAd_AppID;
    public bool DurianAd_DebugMode;

    public bool UPSDK_Enabled = false;

    public bool IAP_Enabled = false;
    public string IAP_Android_PublicKey;

    public bool MiPay_Enabled = false;
    public string MiPay_AppId;
    public string MiPay_AppKey;
    public bool MiPay_DebugMode;

    public bool MyPay_Enabled = false;
    public string WXPay_AppId;

    public bool TencentPay_Enabled = false;
    public string TencentPay_QQAppId;
    public string TencentPay_WXAppId;

    public bool M4399_Enabled = false;
    public string M4399_AppKey;
    public bool M4399_DebugMode;

    public readonly string Admob_Symbol = "Admob";
    public readonly string UnityAds_Symbol = "UnityAds";
    public readonly string QQAd_Symbol = "QQAd";
    public readonly string MiAd_Symbol = "MiAd";
    public readonly string OneWay_Symbol = "OneWay";
    public readonly string BlueberryAds_Symbol = "BlueberryAds";
    public readonly string FanqieAd_Symbol = "FanqieAd";
    public readonly string KsAd_Symbol = "KsAd";
    public readonly string Ad4399_Symbol = "Ad4399";
    public readonly string ShenQiAd_Symbol = "ShenQiAd";
    public readonly string DurianAd_Symbol = "DurianAd";
    public readonly string UPSDK_Symbol = "UPSDK";
    public readonly string IAP_Symbol = "IAP";
    public readonly string MiPay_Symbol = "MiPay";
    public readonly string MyPay_Symbol = "MyPay";
    public readonly string TencentPay_Symbol = "TencentPay";
    public readonly string M4399_Symbol = "M4399";

    private static BuildSettings _instance;
    private static bool isInitialized = false;
    public static BuildSettings instance
    {
        get
        {
            if (_instance == null)
                _instance = Resources.Load<BuildSettings>(typeof(BuildSettings).Name);
            if (Application.isPlaying && !isInitialized)
            {
                isInitialized = true;
                var go = new GameObject(typeof(BuildSettings).Name);
                var mirageGo = GameObject.Find("[ELVIVIA]") ?? new GameObject("[ELVIVIA]");
                go.transform.parent = mirageGo.transform;
                go.AddComponent<BuildSettingsMono>();
            }
            return _instance;
        }
    }

    public bool TestBuild
    {
        get { return Channel == "test"; }
    }

    public bool IsChargeEnabled
    {
        get { return IAP_Enabled || MiPay_Enabled || MyPay_Enabled || TencentPay_Enabled || M4399_Enabled; }
    }

    public bool IsChinese
    {
        get { return Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified; }
    }

    public bool IsThirdPartySignOn
    {
        get
        {
            bool IsOfficial = Channel == "appstore"
                || Channel == "test"
                || Channel == "elvivia"
                || Channel == "googleplay";
            return !IsOfficial;
        }
    }

    public void UpdateDefineSymbols()
    {
#if UNITY_EDITOR

        var symbolsForTarget = new Dictionary<UnityEditor.BuildTargetGroup, List<string>> { };
        symbolsForTarget.Add(UnityEditor.BuildTargetGroup.Android, new List<string>());
        symbolsForTarget.Add(UnityEditor.BuildTargetGroup.iOS, new List<string>());
        symbolsForTarget.Add(UnityEditor.BuildTargetGroup.Standalone, new List<string>());
        symbolsForTarget.Add(UnityEditor.BuildTargetGroup.WSA, new List<string>());

        foreach (var key in symbolsForTarget.Keys)
        {
            var symbols = UnityEditor.PlayerSettings.GetScriptingDefineSymbolsForGroup(key).Split(';');

            foreach (var symbol in symbols)
            {
                FieldInfo fieldSymbolEnable = this.GetType().GetField(symbol + "_Enabled");
                if (!symbol.EndsWith("_Enabled") &&
                    (fieldSymbolEnable == null || (bool)fieldSymbolEnable.GetValue(this)))
                    symbolsForTarget[key].Add(symbol);
            }

            foreach (FieldInfo fieldSymbol in this.GetType().GetFields())
            {
                if (!fieldSymbol.Name.EndsWith("_Symbol"))
                    continue;
                var symbolName = (string)fieldSymbol.GetValue(this);
                FieldInfo fieldEnable = this.GetType().GetField(symbolName + "_Enabled");
                if (fieldEnable != null && (bool)fieldEnable.GetValue(this) && !symbolsForTarget[key].Contains(symbolName))
                    symbolsForTarget[key].Add(symbolName);
            }
        }

        foreach (var kvp in symbolsForTarget) //apply symbols
            UnityEditor.PlayerSettings.SetScriptingDefineSymbolsForGroup(kvp.Key, string.Join(";", kvp.Value.ToArray()));
#endif
    }
}
