using UnityEngine;

/// <summary>
/// A panel that opens over its page and closes again: CloseView fades it out, SuddenClose hides it
/// at once. Either way OnClose runs.
/// </summary>
public class TabView : MonoBehaviour
{
    const float FADE_TIME = 0.2f;

    bool isOpen;

    /// <summary>A panel starts closed: only OpenView shows it.</summary>
    protected virtual void Awake()
    {
        if (!isOpen) gameObject.SetActive(false);
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    public void OpenView()
    {
        isOpen = true;
        gameObject.SetActive(true);
        TweenAlpha.Begin(gameObject, FADE_TIME, 1f);
    }

    public void CloseView()
    {
        if (!isOpen) return;
        isOpen = false;
        TweenAlpha.Begin(gameObject, FADE_TIME, 0f).SetOnFinished(() =>
        {
            if (!isOpen) gameObject.SetActive(false);
        });
        OnClose();
    }

    public void SuddenClose()
    {
        if (!isOpen) return;
        isOpen = false;
        gameObject.SetActive(false);
        OnClose();
    }

    protected virtual void OnClose()
    {
    }
}
