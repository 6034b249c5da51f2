// Stand-in for the ad SDK bridge AdBridge: see README.md. No ad network is here: no ad format is
// supported or ever ready, so a request to show one gives no reward.
using System;
using UnityEngine;

public class AdBridge
{
    public static readonly AdBridge instance = new AdBridge();

    /// <summary>The SDK's debug overlay switch.</summary>
    public bool debugUI;
    /// <summary>The ad settings the game set up the SDK with.</summary>
    public string config;

    public static bool isRewardedVideoReady { get { return false; } }
    public static bool isVideoInterstitialReady { get { return false; } }
    public static bool isStaticInterstitialReady { get { return false; } }

    public static bool IsRewardedVideoSupported() { return false; }
    public static bool IsVideoInterstitialSupported() { return false; }
    public static bool IsStaticInterstitialSupported() { return false; }

    public void init(string config)
    {
        this.config = config;
    }

    /// <summary>No video is ever ready, so onRewarded is never called.</summary>
    public static void ShowRewardedVideo(string placement, Action onRewarded)
    {
        Debug.Log("AdBridge: no rewarded video for " + placement);
    }
}
