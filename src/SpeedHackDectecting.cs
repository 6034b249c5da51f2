/*
 * Reacts to a detected speed hack by flagging the player, closing the WebSocket connection with a
 * cheat status and showing an alert whose actions both quit the app. Detection starts disabled and
 * is toggled through DectectEnable.
 */
using UnityEngine;

using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;

public class SpeedHackDectecting : MonoBehaviour
{
    static bool _isCheat = false;

    public static bool IsCheat { get { return _isCheat; } }

    void Start()
    {
        DectectEnable(false);
    }

    public static void DectectEnable(bool enable)
    {
        SpeedHackDetector.Instance.enabled = enable;
    }

    public void OnSpeedHackDetected()
    {
        Debug.LogError("On Finding Speed Hack!!!!!!!!");
        // The static flag is never cleared in this class, so IsCheat stays true for the rest of
        // the run.
        _isCheat = true;
        CatchCheater();
    }

    public static void CatchCheater()
    {
        if (WebSocketClient.instance.IsConnected)
        {
            WebSocketClient.instance.Disconnect(MyWebSocket.MyCloseStatusCode.ERROR_PLAYER_CHEAT);
        }
        Alert.Init(
            Localization.Get("speed-hack"),
            () => { Application.Quit(); },
            () => { Application.Quit(); }
        );
    }
}
