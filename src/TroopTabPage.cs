/*
 * Runs the troop page's four tabs, named by TabID, and its formation button, which shows only on
 * the TROOP and GLYPHS tabs. The button toggles the formation panel and is moved under the panel
 * while it is shown, and back beside the tab group when hidden; a FORMATION_CHANGE_VISIBLE
 * notification makes the same move. Its title names the first used formation and marks it changed
 * when the current hero, troops or glyphs differ from it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TroopTabPage : TabPageBase
{
public enum TabID
{
TROOP,
GLYPHS,
EQUIPMENT,
HALO,
};

ExploreTabWin exploreTab;
List<int> _tempIntList = new List<int>();

public UIButton btnFormation;

public FormationPan panFormation;

public UILabel lbl_formation;
public UILabel lbl_formation_name;

protected override string GetTabById(int tabID)
{
// Tab names are the enum names, e.g. 1 gives "GLYPHS".
return ((TabID)tabID).ToString();
}

protected override int RefreshTabButtonVisibility()
{
  return -1;
}

protected override void Awake() {
    base.Awake();
    // tab_views is indexed by TabID; the cast gives null if that view isn't an ExploreTabWin,
    // which OnEnable and OnClickExit check for.
    exploreTab = tab_views[(int)TabID.EQUIPMENT] as ExploreTabWin;
    tab_group.BanParticleInSubview("HeroInfoTab");

    btnFormation.onClick.Clear();
    btnFormation.onClick.Add( new EventDelegate(OnClickFormation));
}

protected override void OnEnter()
{
base.OnEnter();
}

    protected override void OnLocalize() {
        base.OnLocalize();
        if (gameObject.activeInHierarchy) {
            RefreshFormationTitle();
            if (panFormation.isShown) {
                panFormation.OnLocalize();
            }
        }
    }

void OnEnable()
{
// Every listener added here is removed in OnDisable; any new subscription needs its matching
// removal there.
Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FORMATION_CHANGE_VISIBLE, OnNotifyFormationPanel);
Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnNotifyFormationChanged);
Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_CHANGE, OnNotifyFormationChanged);
Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SELECT_CHANGED, OnNotifyFormationChanged);
Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FORMATION_CHANGED, OnNotifyFormationChanged);

    if (exploreTab == null) return;
    string resName = "explore_big_icon.png";
    // A cached icon reaches exploreTab.OnResourceLoaded at once with true; otherwise the same
    // callback runs when the async load finishes.
    if (ResourceCacheManager.Instance.IsCached(resName)) {
        exploreTab.OnResourceLoaded(true, resName);
    } else {
        ResourceCacheManager.Instance.CacheResAsync(resName, ResourceType.STATIC_ASSET, exploreTab.OnResourceLoaded);
    }
}

    void OnDisable()
{
Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FORMATION_CHANGE_VISIBLE, OnNotifyFormationPanel);
Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnNotifyFormationChanged);
Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_CHANGE, OnNotifyFormationChanged);
Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SELECT_CHANGED, OnNotifyFormationChanged);
Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FORMATION_CHANGED, OnNotifyFormationChanged);
}


public void SetCurTab(TabID id)
{
// The tab is switched only if it differs; button visibility is also set here because OnClickTab
// isn't called when the tab is already current.
if (tab_group.CrtID != (int)id) {
   tab_group.SetDefaultValue((int)id);
   OnClickTab((int)id);
}

    bool visible = (int)id == (int)TabID.TROOP || id == TroopTabPage.TabID.GLYPHS;
    btnFormation.gameObject.SetActive(visible);
    if (visible) {
        RefreshFormationTitle();
    }
}

protected override void OnClickTab(int tabID)
{
base.OnClickTab(tabID);

    bool visible = tabID == (int)TabID.TROOP || tabID == (int)TabID.GLYPHS;
    btnFormation.gameObject.SetActive( visible );
    if ( visible )
    {
        RefreshFormationTitle();
    }
}

protected override void OnClickExit()
{
  SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
    MyPage.RootSwitchBack();
    if (exploreTab != null) {
      exploreTab.OnLeavePage();
    }
    // After switching back, lower-priority static assets are released and unused assets unloaded.
    ResourceCacheManager.Instance.ReleaseCachedLowerPriority(ResourceType.STATIC_ASSET);
    Resources.UnloadUnusedAssets();
}

private void OnClickFormation()
{
    // The button is deactivated while it is reparented and reactivated afterwards; it goes under
    // the panel when the panel opens and back under the tab group's parent when it closes.
    btnFormation.gameObject.SetActive(false);

    if ( panFormation.isShown )
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        panFormation.Hide();

        btnFormation.transform.parent = tab_group.transform.parent;
    }
    else
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        panFormation.Show();
        btnFormation.transform.parent = panFormation.transform;
    }

    btnFormation.gameObject.SetActive(true);
}

private void OnNotifyFormationPanel( Notification no )
{
    // Info slot 0 must be a bool telling whether the panel is shown; the move matches
    // OnClickFormation but doesn't toggle the panel.
    bool show = (bool)no.GetInfo(0);
    btnFormation.gameObject.SetActive(false);

    if ( show )
    {
        btnFormation.transform.parent = panFormation.transform;
    }
    else
    {
        btnFormation.transform.parent = tab_group.transform.parent;
    }

    btnFormation.gameObject.SetActive(true);
}

private void OnNotifyFormationChanged( Notification no)
{
    RefreshFormationTitle();
}

private void RefreshFormationTitle()
{
    Formation formation = null;
    int index = 0;
    // Only the first formation flagged used counts; its index gives the default name, e.g. index 0
    // shows the plan text followed by 1.
    for (int i = 0; i < Singleton<PlayerData>.Instance.formation.Count; ++i)
    {
        Formation f = Singleton<PlayerData>.Instance.formation[i];
        if ( f.used )
        {
            formation = f;
            index = i;
            break;
        }
    }

    if ( null == formation )
    {
        lbl_formation.text = Localization.Get("btn-player-formation");
        lbl_formation_name.text = string.Empty;
    }
    else
    {
        lbl_formation.text = Localization.Get("btn-player-formation") + "\n";
        string name = string.IsNullOrEmpty(formation.name) ? string.Format("{0} {1}", Localization.Get("formation-plan-txt"), index + 1) : formation.name;
        if ( IsTheFormation( formation ))
        {
            lbl_formation_name.text = name;
        }
        else
        {
            lbl_formation_name.text = string.Format("{0}({1})", name, Localization.Get("changed"));
        }
    }
}

    private bool IsTheFormation(Formation formation) {
        // Matches only a non-empty formation with the current hero and with troops and first glyph
        // set equal to the current ones; troops compare as a set of equal length, glyphs as a
        // multiset that ignores values of 0 or less.
        if (formation.isEmpty) return false;
        if (formation.hero != Singleton<PlayerData>.Instance.currentHero) return false;
        // These lengths include empty glyph slots, so both lists must have the same slot count.
        if (formation.glyphs.Count != Singleton<PlayerData>.Instance.glyphsList[0].Count) return false;
        if (formation.troops.Count != Singleton<PlayerData>.Instance.troopSelected.Length) return false;
        foreach (int id in Singleton<PlayerData>.Instance.troopSelected) {
            if (!formation.troops.Contains(id)) return false;
        }
        // _tempIntList is shared across calls, so it is cleared first; each current glyph removes
        // one match. Example: formation [3,0,5] and current [5,3,0] leave it empty, so they match.
        _tempIntList.Clear();
        foreach (int glyphIDInFormation in formation.glyphs) {
            if (glyphIDInFormation <= 0) continue;
            _tempIntList.Add(glyphIDInFormation);
        }
        foreach (int glyph in Singleton<PlayerData>.Instance.glyphsList[0]) {
            if (glyph <= 0) continue;
            int index = _tempIntList.IndexOf(glyph);
            if (index < 0) return false;
            _tempIntList.RemoveAt(index);
        }
        if(_tempIntList.Count > 0) return false;
        return true; 
    }
}
