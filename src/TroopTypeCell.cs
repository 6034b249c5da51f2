using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the troop help grid: the troops of one counter type and tier, in a row of icons.
/// Owned troops show bright, the others grey.
/// </summary>
public class TroopTypeCell : MonoBehaviour
{
    public TroopIcon icon_temp;
    public float spacing = 90f;

    private List<int> troopIds = new List<int>();
    private ListContainer<TroopIcon> container;
    private Vector3 startPos;

    public void ClearList()
    {
        troopIds.Clear();
    }

    public void PushTroopID(int id)
    {
        troopIds.Add(id);
    }

    public void Refresh()
    {
        if (container == null)
        {
            startPos = icon_temp.transform.localPosition;
            container = new ListContainer<TroopIcon>(icon_temp, true);
        }
        container.Reset();
        for (int i = 0; i < troopIds.Count; i++)
        {
            TroopIcon icon = container.GetObject();
            container.MoveNext();
            icon.SetTroopID(troopIds[i], Singleton<PlayerData>.Instance.HasTroop(troopIds[i]));
            icon.transform.localPosition = startPos + new Vector3(i * spacing, 0f, 0f);
        }
        container.UnifyRest(MyUtils.MoveAway);
    }
}
