/*
 * Shows one room slot as an AI, an empty slot (id 0) or a human player, setting the label, the
 * head and background sprites and the background size.
 */
using UnityEngine;

public class RoomPlayer : MonoBehaviour
{
	public UISprite	    icon;
	public UISprite	    icon_bg;
	public UILabel      label;

	public int          id;
	public bool         ai;

    public int          _index;
	
	void Awake()
	{
	}

	void Update()
	{
	}

    public void Show(int index, ServerRoomPlayer player)
    {
		_index = index;
		ai = player.ai;
		id = player.id;

        bool isShowButton = false;

		// AI is checked before id, so an AI entry is drawn as AI whatever its id. It uses a
		// localized name and a fixed troop sprite.
		if(ai)
		{
            label.text = Localization.Get(player.name);
            icon.spriteName = string.Format("troop_{0}_circle", 1001);
            icon_bg.spriteName = "player_head_bg";
            icon_bg.width = 86;
            icon_bg.height = 80;
            isShowButton = Singleton<MatchingData>.Instance.isMaster;
        }
        else if(player.id == 0)
        {
            label.text = string.Empty;
			icon.spriteName = string.Empty;
			// Empty slots use a 90x90 placeholder background; filled heads use 86x80.
			icon_bg.spriteName = "player_null";
            icon_bg.width = 90;
            icon_bg.height = 90;
            isShowButton = Singleton<MatchingData>.Instance.isMaster;
        }
        else
        {
			label.text = player.name;
            icon.spriteName = string.Format("troop_{0}_circle", player.hero.id);
			icon_bg.spriteName = "player_head_bg";
            icon_bg.width = 86;
            icon_bg.height = 80;
            isShowButton = false;
        }
    }
}
