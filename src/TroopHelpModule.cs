/*
 * Sorts every visible non-hero entity into a grid of type cells. The population picks the row
 * array (below 2, exactly 2, above 2) and the anti type picks the column. Hidden entities appear
 * only if the player owns them. The grid is rebuilt only when the number of visible entities
 * differs from the last rebuild.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class TroopHelpModule : MonoBehaviour
{
	public TroopTypeCell[] Level1TypeCells;
	public TroopTypeCell[] Level2TypeCells;
	public TroopTypeCell[] Level3TypeCells;

	public UILabel[] titleLabels;

	/// <summary>
	/// Count from the last rebuild. Because it starts at 0, a first call with no visible troops
	/// builds nothing.
	/// </summary>
	int troopNum = 0;

	public void Refresh()
	{
		for (int i = 0; i < titleLabels.Length; i++)
		{
			titleLabels[i].text = Localization.Format("evolve-display",i+1);
		}

		int len = Grid.eneityInfos.Length;

		int actual_num = 0;
		foreach (var info in Grid.eneityInfos)
		{
			if (!info.IsHero())
			{
				if (!info.hidden
					|| Singleton<PlayerData>.Instance.HasTroop(info.id))
				{
					actual_num++;
				}
			}
		}
		if (troopNum == actual_num)
		{
			return;
		}
		troopNum = actual_num;
		// clear
		for (int i = 0; i < Level1TypeCells.Length; i++)
		{
			// All three arrays are indexed by Level1TypeCells' length here and in the refresh
			// loop, so they must be at least that long.
			Level1TypeCells[i].ClearList();
			Level2TypeCells[i].ClearList();
			Level3TypeCells[i].ClearList();
		}
		//push
		for (int i = 0; i < len; i++)
		{
			var info = Grid.eneityInfos[i];
			if (info.IsHero())
			{
				continue;
			}
			if (info.hidden
				&& !Singleton<PlayerData>.Instance.HasTroop(info.id))
			{
				continue;
			}
			// choose which kind of type cell
			TroopTypeCell[] typecells;
			if ((int)info.population < 2)
			{
				typecells = Level1TypeCells;
			}
			else if ((int)info.population == 2)
			{
				typecells = Level2TypeCells;
			}
			else
			{
				typecells = Level3TypeCells;
			}

			// antiType counts from 1, so type 1 fills column 0, and it must not exceed the array
			// length.
			TroopTypeCell cell = typecells[(int)info.antiType - 1];
			cell.PushTroopID(info.id);
		}

		// refresh
		for (int i = 0; i < Level1TypeCells.Length; i++)
		{
			Level1TypeCells[i].Refresh();
			Level2TypeCells[i].Refresh();
			Level3TypeCells[i].Refresh();
		}
	}
}
