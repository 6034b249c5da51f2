/*
 * Shows up to icons.Length rewards from a '#'-separated list of "name|count" entries and blanks
 * the rest, so a null or empty string clears every icon.
 */
using UnityEngine;

public class RewardCom : MonoBehaviour
{
	public IconBase[] icons;

	/// <summary>
	/// Counts leading active icons and stops at the first inactive one; for example, active,
	/// active, inactive, active gives 2.
	/// </summary>
	public int count
	{
		get
		{
			int c = 0;

			for(int i = 0; i < icons.Length; i++)
			{
				if(icons[i].gameObject.activeSelf)
				{
					c++;
				}
				else
				{
					break;
				}
			}

			return c;
		}
	}

	public void SetReward(string rewardInfo)
	{
		int index = 0;

		if(!string.IsNullOrEmpty(rewardInfo))
		{
			string[] rewards = rewardInfo.Split(new char[]{'#'});

			for(int i = 0; i < rewards.Length; i++)
			{
				// Entries beyond the icon count are skipped.
				if(index >= icons.Length)
				{
					continue;
				}

				string[] pair = rewards[i].Split(new char[]{'|'});
				int num = 1;
				// TryParse writes 0 on failure, so the initial 1 does not survive an unparsable
				// count. For example, "troop|1005" passes 1005 as the icon info with a count of 1.
				int.TryParse(pair[1], out num);

				if(pair[0].Equals("troop"))
				{
					icons[index++].SetIconInfo((object)num, 1, IconBase.Shape.Square);
				}
				else
				{
					icons[index++].SetIconInfo(pair[0], num, IconBase.Shape.Square);
				}
			}
		}

		for(int i = index; i < icons.Length; i++)
		{
			icons[i].SetEmpty();
		}
	}
}
