/*
 * Keeps one overlay, found lazily under the HUD and cached, and exposes it only through static
 * calls. DoCommand first activates the overlay and moves it to the end of its siblings, then
 * unpacks the loosely typed args by command, so each argument must be boxed as the exact type its
 * case casts to. Clear hides every part, and the arrows are a pool grown from the first arrow
 * sprite. Taps on the screen catcher and the scroll text, and the stages of FADE_IN_AND_OUT, are
 * reported as notifications, not callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial overlay over every page. Tutorials drive it with DoCommand: a cover, a hint circle,
/// a pointing hand, texts, arrows and a skip button. Buttons a tutorial points at are moved into
/// UIContainer, above the cover, while it points at them.
/// </summary>
public class TutorialCanvas : MonoBehaviour
{
    public enum TCommand
    {
        CLEAR_CANVAS,
        SHOW_COVER,         // (bool show)
        SCREEN_LISTEN,      // (bool listen): a tap anywhere notifies TUTORIAL_SCREEN_CLICK
        SHOW_HINT,          // (Vector3 position)
        SHOW_HAND,          // (Vector3 position[, float scale])
        SHOW_TEXT,          // (Vector3 position, UIWidget.Pivot pivot, string text[, int width])
        SHOW_SCROLL_TEXT,   // (Vector3 from, Vector3 to, UIWidget.Pivot pivot, string text): a tap notifies TUTORIAL_SCROLL_TEXT_CLICK
        HIDE_SCROLL_TEXT,   // (float fadeTime)
        SHOW_ARROW,         // (List<ArrowInfo> arrows)
        HIDE_ARROW,
        ENABLE_SKIP,        // (bool enable[, Vector3 position])
        FADE_IN_AND_OUT,    // (float fadeIn, float stay, float fadeOut): EMBATTLE_FADE_IN when dark, EMBATTLE_FADE_OUT when clear
    }

    const float SCROLL_TIME = 0.5f;

    public GameObject container;
    public UISprite cover;
    public UIWidget screen;
    public ScaleSelf hint;
    public UISprite hand;
    public UILabel text;
    public UILabel scroll_text;
    public UISprite arrow;
    public UIButton btn_skip;

    readonly List<UISprite> arrows = new List<UISprite>();

    static TutorialCanvas _instance;

    static TutorialCanvas instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = HUD.instance.FindObject<TutorialCanvas>();
            }
            return _instance;
        }
    }

    public static GameObject UIContainer
    {
        get { return instance.container; }
    }

    void Awake()
    {
        // The screen widget catches taps while SCREEN_LISTEN has it active, and the scroll text
        // reports taps on itself.
        UIEventListener.Get(screen.gameObject).onClick = go => Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_SCREEN_CLICK);
        UIEventListener.Get(scroll_text.gameObject).onClick = go => Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_SCROLL_TEXT_CLICK);
        btn_skip.onClick.Add(new EventDelegate(() => TutorialManager.Instance.Skip()));
        // The arrow from the scene is the first of the pool and the template that ShowArrows
        // copies.
        arrows.Add(arrow);
        Clear();
    }

    /// <summary>Shows or hides the overlay; hiding clears it.</summary>
    public static void Enable(bool enable)
    {
        // Clearing before deactivating means the next Enable(true) or DoCommand starts from an
        // empty overlay.
        if (!enable) instance.Clear();
        instance.gameObject.SetActive(enable);
    }

    public static void DoCommand(TCommand command, params object[] args)
    {
        TutorialCanvas c = instance;
        // Every command activates the overlay, even one that only hides parts of it.
        c.gameObject.SetActive(true);
        c.transform.SetAsLastSibling();
        switch (command)
        {
            case TCommand.CLEAR_CANVAS:
                c.Clear();
                break;
            case TCommand.SHOW_COVER:
                c.cover.gameObject.SetActive((bool)args[0]);
                break;
            case TCommand.SCREEN_LISTEN:
                c.screen.gameObject.SetActive((bool)args[0]);
                break;
            case TCommand.SHOW_HINT:
                Place(c.hint.gameObject, args[0]);
                c.hint.size = 0f;
                break;
            case TCommand.SHOW_HAND:
                Place(c.hand.gameObject, args[0]);
                // Unboxing needs an exact type, so a scale passed as an int instead of a float
                // throws InvalidCastException; the same holds for every cast in this switch.
                c.hand.transform.localScale = Vector3.one * (args.Length > 1 ? (float)args[1] : 1f);
                break;
            case TCommand.SHOW_TEXT:
                Place(c.text.gameObject, args[0]);
                c.text.pivot = (UIWidget.Pivot)args[1];
                c.text.text = (string)args[2];
                if (args.Length > 3) c.text.width = (int)args[3];
                break;
            case TCommand.SHOW_SCROLL_TEXT:
                Place(c.scroll_text.gameObject, args[0]);
                c.scroll_text.pivot = (UIWidget.Pivot)args[2];
                c.scroll_text.text = (string)args[3];
                // Alpha is reset to 1 because HIDE_SCROLL_TEXT fades it to 0, and the text then
                // tweens from args[0] to args[1] over SCROLL_TIME.
                c.scroll_text.alpha = 1f;
                TweenPosition.Begin(c.scroll_text.gameObject, SCROLL_TIME, Position(args[1]));
                break;
            case TCommand.HIDE_SCROLL_TEXT:
                // Fades the scroll text to alpha 0 over args[0] seconds and deactivates it only
                // once the fade has finished.
                TweenAlpha.Begin(c.scroll_text.gameObject, (float)args[0], 0f).SetOnFinished(() => c.scroll_text.gameObject.SetActive(false));
                break;
            case TCommand.SHOW_ARROW:
                c.ShowArrows((List<ArrowInfo>)args[0]);
                break;
            case TCommand.HIDE_ARROW:
                // Hides every pooled arrow, copies included, but keeps them for later SHOW_ARROW
                // calls.
                foreach (UISprite a in c.arrows) a.gameObject.SetActive(false);
                break;
            case TCommand.ENABLE_SKIP:
                c.btn_skip.gameObject.SetActive((bool)args[0]);
                if (args.Length > 1) c.btn_skip.transform.localPosition = Position(args[1]);
                break;
            case TCommand.FADE_IN_AND_OUT:
                c.StartCoroutine(c.FadeInAndOut((float)args[0], (float)args[1], (float)args[2]));
                break;
        }
    }

    static Vector3 Position(object position)
    {
        // Accepts a boxed Vector2, which gets z = 0, or a boxed Vector3; any other type throws
        // InvalidCastException.
        return position is Vector2 v ? (Vector3)v : (Vector3)position;
    }

    static void Place(GameObject go, object position)
    {
        go.SetActive(true);
        go.transform.localPosition = Position(position);
    }

    void Clear()
    {
        cover.gameObject.SetActive(false);
        screen.gameObject.SetActive(false);
        hint.gameObject.SetActive(false);
        hand.gameObject.SetActive(false);
        text.gameObject.SetActive(false);
        scroll_text.gameObject.SetActive(false);
        btn_skip.gameObject.SetActive(false);
        foreach (UISprite a in arrows) a.gameObject.SetActive(false);
    }

    /// <summary>One arrow sprite for each ArrowInfo, copies of the first made as needed.</summary>
    void ShowArrows(List<ArrowInfo> infos)
    {
        // The pool only grows: with one arrow and three infos, two copies are made; a later call
        // with one info hides arrows 1 and 2.
        while (arrows.Count < infos.Count)
        {
            arrows.Add(Instantiate(arrow, arrow.transform.parent));
        }
        for (int i = 0; i < arrows.Count; i++)
        {
            arrows[i].gameObject.SetActive(i < infos.Count);
            if (i >= infos.Count) continue;
            ArrowInfo info = infos[i];
            arrows[i].transform.localPosition = info.position;
            arrows[i].transform.localRotation = Quaternion.Euler(0f, 0f, info.angle);
            // Sizes are truncated to whole pixels, so 40.9 becomes 40.
            arrows[i].width = (int)info.size.x;
            arrows[i].height = (int)info.size.y;
            arrows[i].spriteName = info.spriteName;
        }
    }

    IEnumerator FadeInAndOut(float fadeIn, float stay, float fadeOut)
    {
        // The cover starts transparent so that the fade-in starts from clear.
        cover.gameObject.SetActive(true);
        cover.alpha = 0f;
        TweenAlpha.Begin(cover.gameObject, fadeIn, 1f);
        yield return new WaitForSeconds(fadeIn);
        // With (0.3, 1, 0.3), EMBATTLE_FADE_IN comes at 0.3 s, the fade-out starts at 1.3 s and
        // EMBATTLE_FADE_OUT comes at 1.6 s, all in scaled game time.
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_FADE_IN);
        yield return new WaitForSeconds(stay);
        TweenAlpha.Begin(cover.gameObject, fadeOut, 0f);
        yield return new WaitForSeconds(fadeOut);
        cover.gameObject.SetActive(false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_FADE_OUT);
    }
}
