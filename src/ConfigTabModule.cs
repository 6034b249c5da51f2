using UnityEngine;

/// <summary>
/// The options of the in-game settings popup: auto hints of enemy troops, and muting the chat of
/// the other players (online rooms only).
/// </summary>
public class ConfigTabModule : MonoBehaviour
{
    public UIToggle toggle_hint;
    public UIToggle toggle_mute;

    void Awake()
    {
        EventDelegate.Add(toggle_hint.onChange, OnHintChanged);
        EventDelegate.Add(toggle_mute.onChange, OnMuteChanged);
    }

    public void Refresh()
    {
        toggle_hint.Set(AutoHintManager.instance.autoHint, false);
        toggle_mute.gameObject.SetActive(!DFE.instance.IsSingleMode());
        toggle_mute.Set(IngamePage.Instance.silentUserIDs.Count > 0, false);
    }

    void OnHintChanged()
    {
        AutoHintManager.instance.autoHint = toggle_hint.value;
    }

    void OnMuteChanged()
    {
        var silent = IngamePage.Instance.silentUserIDs;
        silent.Clear();
        if (!toggle_mute.value)
        {
            return;
        }
        foreach (var id in DFE.instance.playerSyncDataDic.Keys)
        {
            if (id != Singleton<PlayerData>.Instance.id)
            {
                silent.Add(id);
            }
        }
    }
}
