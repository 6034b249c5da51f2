/*
 * Drives MyPage's root page history and popups on a new HUD and checks three things: which HUD
 * children are active, the enter and exit lines that probe components add to one shared static
 * log, and the names carried by each VIEW_BRING_TO_FRONT notification. xUnit builds a new instance
 * for each test, so the constructor clears the log and subscribes before every test, and Dispose
 * unsubscribes after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Records the page messages of the pages named after it (the prefab rule gives them this class).</summary>
public class PageProbe : MonoBehaviour
{
    /// <summary>
    /// Static, so every probe, popups included, writes to this one list.
    /// </summary>
    public static readonly List<string> log = new List<string>();

    /// <summary>
    /// A " hidden" suffix marks a message received while the object itself was inactive. None of
    /// the expected lines has it, so enter comes after showing and exit comes before hiding.
    /// </summary>
    public void OnEnter() { log.Add(name + " enter" + (gameObject.activeSelf ? "" : " hidden")); }
    public void OnExit() { log.Add(name + " exit" + (gameObject.activeSelf ? "" : " hidden")); }
}

public class PopupProbe : PageProbe { }

/// <summary>MyPage's rules: the page stack, the popups over it, OnEnter/OnExit and VIEW_BRING_TO_FRONT.</summary>
public class PageStackTests : SceneTest, IDisposable
{
    readonly List<string> fronts = new List<string>();
    /// <summary>
    /// Kept so that Dispose removes the very delegate that was added, because a second lambda would
    /// not be equal to it.
    /// </summary>
    readonly Action<Notification> onFront;

    public PageStackTests()
    {
        new GameObject("HUD").AddComponent<HUD>();
        PageProbe.log.Clear();
        onFront = no => fronts.Add((string)no.GetInfo(0));
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, onFront);
    }

    public void Dispose()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, onFront);
    }

    /// <summary>
    /// A plain name makes Transform.Find search only the HUD's direct children.
    /// </summary>
    static GameObject Child(string name)
    {
        Transform t = HUD.instance.transform.Find(name);
        return t == null ? null : t.gameObject;
    }

    [Fact]
    public void SwitchingPushesThePageAndSwitchingBackReturnsToTheOneBefore()
    {
        MyPage.RootSwitchTo("PageProbe");
        GameObject b = MyPage.RootSwitchTo("PageB");
        Assert.Equal(new[] { "PageProbe enter", "PageProbe exit" }, PageProbe.log);
        Assert.False(Child("PageProbe").activeSelf);
        Assert.True(b.activeSelf);
        Assert.Same(HUD.instance.transform, b.transform.parent);

        MyPage.RootSwitchBack();
        Assert.Equal("PageProbe", MyPage.root.currentPage.name);
        Assert.True(Child("PageProbe").activeSelf);
        Assert.False(b.activeSelf);
        Assert.Equal(new[] { "PageProbe", "PageB", "PageProbe" }, fronts);

        // Nothing before the first page: it stays.
        MyPage.RootSwitchBack();
        Assert.Equal("PageProbe", MyPage.root.currentPage.name);
        // The three lines are the enter, the exit and the enter from the first switch back, so the
        // second switch back logged nothing.
        Assert.Equal(3, PageProbe.log.Count);
    }

    [Fact]
    public void SwitchingToAnEarlierPageLeavesThePagesAfterIt()
    {
        MyPage.RootSwitchTo("PageProbe");
        MyPage.RootSwitchTo("PageB");
        MyPage.RootSwitchTo("PageC");
        MyPage.RootSwitchTo("PageProbe");
        Assert.False(Child("PageC").activeSelf);
        // Switching to PageProbe dropped PageB and PageC from the history, so going back finds
        // nothing before it.
        MyPage.RootSwitchBack();
        Assert.Equal("PageProbe", MyPage.root.currentPage.name);

        // The current page again: no exit and no enter.
        PageProbe.log.Clear();
        MyPage.RootSwitchTo("PageProbe");
        Assert.Empty(PageProbe.log);
    }

    [Fact]
    public void PopupsStackOverThePageAndASwitchClosesThem()
    {
        MyPage.RootSwitchTo("PageB");
        GameObject popup = MyPage.RootPopUp("PopupProbe");
        MyPage.RootPopUp("PopupB");
        Assert.Equal("PopupB", MyPage.root.currentPopup.name);
        // Popping up an open popup returns the same object and lifts it above PopupB instead of
        // adding a copy.
        Assert.Same(popup, MyPage.RootPopUp("PopupProbe"));
        Assert.Equal(new[] { "PopupProbe", "PopupB" }, new[] { MyPage.root.currentPopup.name, MyPage.root.popups.ToArray()[1].name });

        // PopupB is no longer on top, yet popping it by name still removes it.
        MyPage.RootPopDown("PopupB");
        Assert.Equal("PopupProbe", MyPage.root.currentPopup.name);
        MyPage.RootPopDown("NotOpen");
        Assert.Single(MyPage.root.popups);

        MyPage.RootSwitchTo("PageC");
        Assert.Empty(MyPage.root.popups);
        Assert.False(popup.activeSelf);
        // The two enters come from the first popup and from the lift back on top, with no exit
        // while PopupB covered it. The exit comes from the switch closing it.
        Assert.Equal(new[] { "PopupProbe enter", "PopupProbe enter", "PopupProbe exit" }, PageProbe.log);
        Assert.Equal(new[] { "PageB", "PopupProbe", "PopupB", "PopupProbe", "PopupProbe", "PageC" }, fronts);

        // No popup left: popping down does nothing.
        MyPage.RootPopDown();
        Assert.Equal("PageC", MyPage.root.currentPage.name);
    }
}
