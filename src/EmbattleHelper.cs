using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State of the formation editor: whether a tap removes a placed troop, and the areas of the field
/// where troops may be placed.
/// </summary>
public static class EmbattleHelper
{
    /// <summary>How near a tap must fall to a placed troop to remove it.</summary>
    public const float TAP_RADIUS = 0.3f;

    public static bool RemoveTroopMode = false;

    private static List<Rect> _ranges = new List<Rect>();

    public static void ClearEmbattleRange()
    {
        _ranges.Clear();
    }

    public static void PushEmbattleRange(float left, float right, float down, float up)
    {
        _ranges.Add(new Rect(left, down, right - left, up - down));
    }

    /// <summary>
    /// A tap on the field at a world point while the formation is edited. In remove mode it removes
    /// the player's placed troop there and gives back its cost and population; else it places the
    /// selected troop there, when the point lies in a range and the money and population left cover
    /// it. Whether the formation changed.
    /// </summary>
    public static bool Tap(Vector2 point)
    {
        PlayerSyncData self = PlayerSyncData.self;
        if (self == null || !DFE.instance.editMode)
        {
            return false;
        }
        List<Troop> team = DFE.instance.teamA;
        if (RemoveTroopMode)
        {
            Troop placed = null;
            float nearest = TAP_RADIUS;
            foreach (Troop troop in team)
            {
                float distance = Vector2.Distance(point, new Vector2(troop._x, troop._y));
                if (!troop.isBoss && troop.playerID == self.playerUserId && distance <= nearest)
                {
                    placed = troop;
                    nearest = distance;
                }
            }
            if (placed == null)
            {
                return false;
            }
            EnetityInfo info = Grid.GetEnetityInfoByID((int)placed.troopId);
            self.money += (int)info.cost;
            self.population += (int)info.population;
            team.Remove(placed);
            placed.reset();
            Object.Destroy(placed.gameObject);
            return true;
        }

        if (self.selectedId < 0 || !_ranges.Exists(r => r.Contains(point)))
        {
            return false;
        }
        EnetityInfo ei = Grid.GetEnetityInfoByID(self.selectedId);
        if (self.money < (int)ei.cost || self.population < (int)ei.population)
        {
            return false;
        }
        int netId = 0;
        foreach (Troop troop in team)
        {
            netId = Mathf.Max(netId, troop.netId + 1);
        }
        Troop created = DFE.instance.CreateUnit(self, netId, self.selectedId, 1);
        created.x = point.x;
        created.y = point.y;
        created.SetInitPosition(created._x, created._y);
        created.faceDirection = -1f;
        self.money -= (int)ei.cost;
        self.population -= (int)ei.population;
        return true;
    }
}
