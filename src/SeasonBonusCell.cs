/*
 * Fills a season reward row with a rank or rank-range text, then a bonus text built from the
 * key/value pairs that Grid.GetDic returns.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeasonBonusCell : MonoBehaviour
{
	public UILabel	desc_txt;
	public UILabel	bonus_txt;

	void Start()
	{

	}

	void Update()
	{

	}

	public void Init(int rank, string bonus)
	{
		desc_txt.text = Localization.Format("season-rank", rank);
		InitBonus(bonus);
	}

	public void Init(int rank1, int rank2, string bonus)
	{
		desc_txt.text = Localization.Format("season-rank-range", rank1, rank2);
		InitBonus(bonus);
	}

	void InitBonus(string bonus)
	{
		// Key "t" is a title whose value is appended to "title" to form the localization key (t=3
		// → "title3"). Other pairs become "(key)value", joined without separators in dictionary
		// enumeration order.
		Dictionary<string, int> props = Grid.GetDic(bonus);
		
		string str = string.Empty;

		foreach(KeyValuePair<string, int> item in props)
		{
			if (item.Key == "t")
			{
                string tName = Localization.Get("title" + item.Value);
				str += string.Format("{0}[{1}]", Localization.Get("title"), tName);
			}
			else
			{
				str += string.Format("({0}){1}", item.Key, item.Value);
			}
		}
		bonus_txt.text = str;
	}
}
