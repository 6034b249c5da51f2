/*
 * Is the component that BuildSettings.instance attaches to a new GameObject on its first access
 * during play. Awake applies the frame rate, screen sleep and tracking setup, while Update and
 * OnGUI share quitTime to implement press-twice-to-quit on the Escape key.
 */
using UnityEngine;

public class BuildSettingsMono : MonoBehaviour
{
    void Awake()
    {
        var settings = BuildSettings.instance;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = settings.TargetFrameRate;

        var channel = settings.Channel;
        if (Application.platform == RuntimePlatform.Android)
        {
            if (channel == "googleplay")
            {
                // The tracking channel is relabelled by system language: on Android only
                // "googleplay" gets a Chinese variant, while on iPhone the configured channel is
                // replaced outright.
                channel = settings.IsChinese ? "googleplay-cn" : "googleplay";
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            channel = settings.IsChinese ? "appstore-cn" : "appstore";
        }

        if (settings.Tracking_Enabled)
        {
            var tracking = gameObject.AddComponent<Tracking>();
            tracking.Init(settings.TrackingID, channel, settings.TrackingDeviceAccount, settings.TrackingEnableLog);
        }
    }

    private Texture2D background;
    private Rect rect;
    private string quitLable;
    void Start()
    {
        background = new Texture2D(1, 1);
        background.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.95f));
        background.Apply();

        style = new GUIStyle();
        style.alignment = TextAnchor.MiddleCenter;
        style.normal.background = background;
        style.normal.textColor = Color.white;
        style.fontStyle = FontStyle.Bold;
        style.fontSize = 24;

        // A 260x60 box centred horizontally, 65 pixels above the bottom edge.
        rect = new Rect(Screen.width / 2 - 130, Screen.height - 65, 260, 60);
        quitLable = BuildSettings.instance.IsChinese ? "再按一次退出" : "Press again to quit.";
    }

    private float quitTime = 0;
    private GUIStyle style;
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A first press, or one more than 2 seconds after the last, only opens the window; a
            // second press within 2 seconds quits.
            if (Time.time - quitTime > 2f)
            {
                quitTime = Time.time;
            }
            else
            {
                print("Application Quit");
                Application.Quit();
            }
        }
    }

    void OnGUI()
    {
        if (quitTime > 0f)
        {
            if (Time.time - quitTime < 2f)
            {
                GUI.Box(rect, quitLable, style);
            }
            else
            {
                // Resetting to 0 hides the box until the next press.
                quitTime = 0;
            }
        }
    }
}
