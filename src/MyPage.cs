using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The page system. Each page and popup is one object under the HUD, named after its prefab and
/// built from it on first use, carrying a MyPage. The HUD's MyPage, root, keeps the pages switched
/// to (the last one is on screen; switching back returns to the one before) and the popups shown
/// over the current page. A page or popup gets OnEnter when shown and OnExit when hidden, and the
/// view then in front is announced with VIEW_BRING_TO_FRONT (its name and its current subview).
/// </summary>
public class MyPage : MonoBehaviour
{
    public static MyPage root;

    readonly List<MyPage> pages = new List<MyPage>();
    public Stack<MyPage> popups { get; private set; } = new Stack<MyPage>();
    // The subview shown inside this page (see ReplaceSubview).
    string subview = string.Empty;

    public MyPage currentPage { get { return pages.Count > 0 ? pages[pages.Count - 1] : null; } }
    public MyPage currentPopup { get { return popups.Count > 0 ? popups.Peek() : null; } }

    /// <summary>Shows the popup over the current view (moving it to the top if it is open already).</summary>
    public static GameObject RootPopUp(string name)
    {
        MyPage popup = Find(name);
        root.RemovePopup(popup);
        root.popups.Push(popup);
        Show(popup);
        root.NotifyCurrentView();
        return popup.gameObject;
    }

    /// <summary>Hides the popup of that name, or the top one when no name is given.</summary>
    public static void RootPopDown(string name = "")
    {
        MyPage popup = string.IsNullOrEmpty(name) ? root.currentPopup : root.popups.FirstOrDefault(p => p.name == name);
        if (popup == null) return;
        root.RemovePopup(popup);
        Hide(popup);
        root.NotifyCurrentView();
    }

    public static void RootPopClear()
    {
        root.ClosePopups();
        root.NotifyCurrentView();
    }

    /// <summary>
    /// Makes the page current, closing the popups: a page switched to earlier is returned to (the
    /// pages after it are left), any other goes on top of the current one.
    /// </summary>
    public static GameObject RootSwitchTo(string name)
    {
        MyPage page = Find(name);
        root.ClosePopups();
        MyPage old = root.currentPage;
        int at = root.pages.IndexOf(page);
        if (at >= 0) root.pages.RemoveRange(at + 1, root.pages.Count - at - 1);
        else root.pages.Add(page);
        if (old != page)
        {
            if (old != null) Hide(old);
            Show(page);
        }
        root.NotifyCurrentView();
        return page.gameObject;
    }

    /// <summary>Leaves the current page for the one switched from.</summary>
    public static void RootSwitchBack()
    {
        if (root.pages.Count < 2) return;
        root.ClosePopups();
        MyPage old = root.currentPage;
        root.pages.RemoveAt(root.pages.Count - 1);
        Hide(old);
        Show(root.currentPage);
        root.NotifyCurrentView();
    }

    /// <summary>Records which subview the page shows; it goes with the page's VIEW_BRING_TO_FRONT.</summary>
    public static void ReplaceSubview(string parent, string sub)
    {
        MyPage page = Find(parent);
        page.subview = sub;
        if (root.TopView() == page) root.NotifyCurrentView();
    }

    /// <summary>Announces the view in front: the top popup, else the current page.</summary>
    public void NotifyCurrentView()
    {
        MyPage top = TopView();
        if (top != null)
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, top.name, top.subview);
    }

    MyPage TopView()
    {
        return currentPopup != null ? currentPopup : currentPage;
    }

    void RemovePopup(MyPage popup)
    {
        popups = new Stack<MyPage>(popups.Where(p => p != popup).Reverse());
    }

    void ClosePopups()
    {
        while (popups.Count > 0) Hide(popups.Pop());
    }

    static void Show(MyPage view)
    {
        view.gameObject.SetActive(true);
        view.transform.SetAsLastSibling();
        view.gameObject.SendMessage("OnEnter", SendMessageOptions.DontRequireReceiver);
    }

    static void Hide(MyPage view)
    {
        view.gameObject.SendMessage("OnExit", SendMessageOptions.DontRequireReceiver);
        view.gameObject.SetActive(false);
    }

    /// <summary>The page or popup of that name under the HUD, built if there is none yet.</summary>
    static MyPage Find(string name)
    {
        Transform t = HUD.instance.transform.Find(name);
        GameObject go = t != null ? t.gameObject : Build(name);
        MyPage page = go.GetComponent<MyPage>();
        return page != null ? page : go.AddComponent<MyPage>();
    }

    /// <summary>
    /// Builds the prefab of that name under the HUD, hidden and not yet awake (as a page that the
    /// scene holds inactive), with the panel and MyPage that every page has.
    /// </summary>
    public static GameObject Build(string name)
    {
        GameObject prefab = Resources.Load<GameObject>(name);
        prefab.SetActive(false);
        GameObject go = Instantiate(prefab, HUD.instance.transform);
        prefab.SetActive(true);
        go.name = name;
        if (go.GetComponent<UIPanel>() == null) go.AddComponent<UIPanel>();
        go.AddComponent<MyPage>();
        return go;
    }
}
