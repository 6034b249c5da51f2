/*
 * Shows reward popups driven by GET_REWARD notifications whose info is a flat list of item and
 * count pairs. PushReward queues a reward list while the window is open and otherwise sends it at
 * once; OnGetReward pops the window up and lays the icons out in one or two rows with staggered
 * scale and fade tweens. On exit the next queued list is sent the same way, and when none remain
 * the tutorial check and close notifications fire. BeginIntercept lets a caller receive GET_REWARD
 * notifications in place of the window, and OnGetTitle reuses the window to show a title and hero
 * animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardWin : MonoBehaviour
{
    private static RewardWin _instance = null;

    public UIButton exit_btn;
    public Transform grid;
    public IconBase original_icon;

    public UILabel title_txt;
    public UIWidget title_node;
    public LobbyHeroAnim heroAnim;

    /// <summary>
    /// Children spared by DestroyChildren; holds the template icon so it can serve as the first
    /// icon of every grid.
    /// </summary>
    private HashSet<GameObject> keepSet = new HashSet<GameObject>();

    private const float ICON_DISTANCE_Y = 40;

    private const float ICON_DISTANCE_X = 20;

    private const float ICON_WIDTH = 96;

    private const float ICON_HEIGHT = 96;

    /// <summary>
    /// Reward lists waiting for the open window to close, sent first in, first out.
    /// </summary>
    private List<List<object>> attach_list = new List<List<object>>();

    public static RewardWin instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = HUD.instance.FindObject<RewardWin>();
            }
            return _instance;
        }
    }

    public void PushReward(List<object> list)
    {
        // While a reward is on screen, new ones wait in attach_list until OnClickExit.
        if (gameObject.activeSelf)
        {
            attach_list.Add(list);
        }
        else
        {
            BeginListen();
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, list.ToArray());
            StopListen();
        }
    }

    void Awake()
    {
        exit_btn.onClick.Add(new EventDelegate(OnClickExit));
        if (original_icon != null)
        {
            keepSet.Add(original_icon.gameObject);
        }
    }

    public void OnEnter()
    {
    }

    /// <summary>
    /// Count of callers wanting OnGetReward registered; the listener is added on the step from 0 to
    /// 1 and removed on the step from 1 to 0, so nested Begin and Stop pairs register it once.
    /// </summary>
    static int _listenCount = 0;
    public static void BeginListen()
    {
        if (_listenCount == 0)
        {
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_REWARD, OnGetReward);
        }
        _listenCount++;
    }

    public static void StopListen()
    {
        _listenCount--;
        if (_listenCount == 0)
        {
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_REWARD, OnGetReward);
        }

    }

    static Action<Notification> _intercept_callback = null;
    public static void BeginIntercept(Action<Notification> callback)
    {
        _intercept_callback = callback;
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_REWARD, OnInterceptGetReward);
    }

    public static void StopIntercept()
    {
        _intercept_callback = null;
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_REWARD, OnInterceptGetReward);
    }

    public static void BeginListenTitle()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_TITLE, OnGetTitle);
    }

    public static void StopListenTitle()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_TITLE, OnGetTitle);
    }

    public static void OnGetReward(Notification no)
    {
        if (no.id != NotificationID.GET_REWARD)
        {
            return;
        }

        // An active intercept suppresses the window; OnInterceptGetReward hands the notification
        // to the callback instead.
        if (_intercept_callback != null)
        {
            return;
        }

        var obj = MyPage.RootPopUp(nameof(RewardWin));
        if (obj != null)
        {
            var win_scr = obj.GetComponent<RewardWin>();
            win_scr.Init(no);
        }
    }

    public static void OnInterceptGetReward(Notification no)
    {
        if (_intercept_callback != null)
        {
            _intercept_callback.Invoke(no);
        }
    }

    public static void OnGetTitle(Notification no)
    {
        var obj = MyPage.RootPopUp(nameof(RewardWin));
        if (obj != null)
        {
            var win_scr = obj.GetComponent<RewardWin>();
            win_scr.title_node.gameObject.SetActive(true);
            win_scr.grid.gameObject.SetActive(false);

            // Info slot 0 must hold a string or the cast throws.
            string title = (string)no.GetInfo(0);
            win_scr.title_txt.text = title;

            win_scr.heroAnim.SetHeroID(Singleton<PlayerData>.Instance.currentHero,
                LobbyHeroAnim.View.Reward);
        }
    }

    private void Init(Notification no)
    {
        exit_btn.isEnabled = true;
        RefreshGrid(no);
    }

    const float ICON_START_Y = 76;
    const float ICON_START_Y_2_LINE = 140;
    void RefreshGrid(Notification no)
    {
        title_node.gameObject.SetActive(false);
        grid.gameObject.SetActive(true);
        grid.gameObject.DestroyChildren(keepSet);

        int count = (int)(no.infoLen * 0.5f);
        int line = count > 5 ? Mathf.CeilToInt(count * 0.5f) : count;

        // Starting x of the first row: for 3 rewards line is 3, x is -116 and the icons land at
        // -116, 0 and 116; an even line is shifted right by half an icon width.
        float x = (ICON_WIDTH + ICON_DISTANCE_X) * Mathf.FloorToInt(line / 2f) * -1f;
        x = (line % 2) == 0 ? x + ICON_WIDTH * 0.5f : x;
        float y = count > 5 ? ICON_START_Y_2_LINE : ICON_START_Y;

        float ix = x;
        float iy = y;
        float delay = 0.3f;

        for (int i = 0; i < no.infoLen; i += 2)
        {
            IconBase icon = null;
            var type_id = no.GetInfo(i);
            // The count is unboxed straight to int, so that slot must hold a boxed int.
            var num = (int)no.GetInfo(i + 1);
            if (i == 0)
            {
                // The template itself shows the first reward; the rest are pooled copies parented
                // to the grid.
                icon = original_icon;
            }
            else
            {
                icon = GameObjectPool.Instantiate<IconBase>(original_icon.gameObject, grid, Vector3.zero);
            }
            
            icon.SetIconInfo(type_id, num, IconBase.Shape.Square);
            icon.transform.localPosition = new Vector3(ix, iy, 0);

            // After the last icon of the first row, wraps down by 136 units and back to the
            // starting x; with a single row this only triggers on the final icon.
            if (i == (line - 1) * 2)
            {
                iy = y - (ICON_HEIGHT + ICON_DISTANCE_Y);
                ix = x;
            }
            else
            {
                ix += ICON_WIDTH + ICON_DISTANCE_X;
            }
            // Icons start nearly invisible and appear when their tweens begin, 0.3 s for the first
            // and 0.2 s later for each next one.
            icon.GetComponent<UIWidget>().alpha = 0.01f;

            AddAutoScale(icon.gameObject, delay);
            AddAlphaTween(icon.gameObject, delay);

            delay += 0.2f;
        }
    }

    public void AddAutoScale(GameObject go, float delay)
    {
        var scaleTween = go.GetComponent<TweenScale>();
        if (scaleTween == null)
        {
            scaleTween = go.AddComponent<TweenScale>();
        }
        scaleTween.from = new Vector3(3, 3);
        scaleTween.to = new Vector3(1, 1);
        scaleTween.delay = delay;
        scaleTween.duration = 0.3f;
        scaleTween.style = UITweener.Style.Once;
        scaleTween.ResetToBeginning();
        scaleTween.PlayForward();
    }

    public void AddAlphaTween(GameObject go, float delay)
    {
        var tween = go.GetComponent<TweenAlpha>();
        if (tween == null)
        {
            tween = go.AddComponent<TweenAlpha>();
        }
        // The fade lasts 0.01 s, so each icon effectively pops in at its delay while the scale
        // tween shrinks it from 3 to 1 over 0.3 s.
        tween.from = 0.01f;
        tween.to = 1;
        tween.delay = delay;
        tween.duration = 0.01f;
        tween.style = UITweener.Style.Once;
        tween.ResetToBeginning();
        tween.PlayForward();
    }

    void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown(nameof(RewardWin));
        // Sends the oldest queued list through a temporary listener so it opens the window again;
        // with nothing queued, tells listeners the reward sequence has ended.
        if (attach_list.Count > 0)
        {
            BeginListen();
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, attach_list[0].ToArray());
            StopListen();
            attach_list.RemoveAt(0);
        }
        else
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CLOSE_REWARD_WIN);
        }
    }
}
