/*
 * Fills the guild skill scroll list with one cell per configured skill, in config order. Each cell
 * shows the guild's level in that skill, or 0 if the guild has none.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClanSkillWin : TabSubviewBase
{
	public UIScrollView scroll;
	public ClanSkillCell skillCell;
	private UIPanel panel;
	private ListContainer<ClanSkillCell> cell_container;

	private void Awake ()
	{
		this.panel = scroll.GetComponent<UIPanel> ();
		cell_container = new ListContainer<ClanSkillCell> (skillCell, true);
	}

	private void OnDisable ()
	{
	}

	public override void Refresh ()
	{
		RefreshSkillView ();
	}

	void RefreshSkillView ()
	{
		cell_container.Reset ();
		// Cells are stacked downward 99 units apart, starting 10 units below the panel's top edge.
		panel.Update ();//带入最新的panel.height
		float yTop = panel.height * 0.5f - 10;

		GuildSkillConfig[] configs = Grid.GetAllGuildSkill ();
		List<GuildSkill> skillList = GuildData.Instance.skillList;
		for (int i = 0; i < configs.Length; i++) {
			int lv = 0;
			// Matches the guild's learned skill by id; unmatched configs fall through with level
			// 0.
			GuildSkill data = skillList.Find ((GuildSkill m) => {
				return m.id == configs [i].id;
			});
			if (data != null) {
				lv = data.lv;
			}
			ClanSkillCell cell = cell_container.GetObject ();
			cell_container.MoveNext ();
			cell.Initial (configs [i], lv);
			cell.gameObject.SetActive (true);
			// E.g. panel height 400 gives yTop 190, so the third cell (i = 2) sits at y = -8.
			cell.transform.localPosition = new Vector3 (0, yTop - i * 99, 0);
		}
		this.scroll.panel.ResetAnchors ();
		this.scroll.panel.UpdateAnchors ();
		scroll.ResetPosition ();
	}
}
