using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of tab buttons (spr_tab_array, titles in lbl_title_array) of which one is selected. A click
/// on a tab selects it and calls the click callback; a banned tab calls the banned callback instead.
/// </summary>
public class LeaderboardTabGroup : MonoBehaviour
{
    static readonly Color SELECTED = Color.white;
    static readonly Color UNSELECTED = new Color(0.67f, 0.67f, 0.67f);

    public UISprite[] spr_tab_array;
    public UILabel[] lbl_title_array;

    Action<int> onClick;
    Action<int> onBanned;
    readonly HashSet<int> banned = new HashSet<int>();
    // Subviews in front of which the group's particles are hidden.
    readonly List<string> particleBannedViews = new List<string>();
    int crtID = -1;

    public int CrtID
    {
        get { return crtID; }
    }

    void Awake()
    {
        for (int i = 0; i < spr_tab_array.Length; i++)
        {
            int id = i;
            UIEventListener.Get(spr_tab_array[i].gameObject).onClick += go => OnClickTab(id);
        }
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    public void SetCallback(Action<int> onClick, Action<int> onBanned = null)
    {
        this.onClick = onClick;
        this.onBanned = onBanned;
    }

    /// <summary>Selects the tab without calling the click callback.</summary>
    public void SetDefaultValue(int id)
    {
        crtID = id;
        for (int i = 0; i < spr_tab_array.Length; i++)
        {
            spr_tab_array[i].color = i == id ? SELECTED : UNSELECTED;
        }
    }

    void OnClickTab(int id)
    {
        if (banned.Contains(id))
        {
            if (onBanned != null) onBanned(id);
            return;
        }
        SetDefaultValue(id);
        if (onClick != null) onClick(id);
    }

    public void BanTab(int id)
    {
        banned.Add(id);
    }

    public void UnbanTab(int id)
    {
        banned.Remove(id);
    }

    public void ClearBanFlag()
    {
        banned.Clear();
    }

    public void BanParticleInSubview(string subview)
    {
        particleBannedViews.Add(subview);
    }

    void OnViewBringToFront(Notification no)
    {
        bool show = !particleBannedViews.Contains(no.GetInfo(1) as string);
        foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>(true))
        {
            particle.gameObject.SetActive(show);
        }
    }
}
