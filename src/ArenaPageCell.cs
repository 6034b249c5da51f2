/*
 * Selectable arena tab cell: the static selectCell, shared by all cells, holds the highlighted
 * one, and clicking a different cell swaps the highlight sprites and notifies ARENA_SELECT with
 * this cell's config.
 */
using UnityEngine;

public class ArenaPageCell : MonoBehaviour
{
    public UILabel name_txt;
    public UISprite bg_spr;

    public static ArenaPageCell selectCell;
    ArenaConfig _config;

    /// <summary>
    /// The cell passed must not be null; the previous selection, if any, is reset to the plain
    /// sprite first.
    /// </summary>
    public static void SetSelectCell( ArenaPageCell cell )
    {
        if( selectCell != null )
        {
            selectCell.bg_spr.spriteName = "btn_1";
        }

        selectCell = cell;
        selectCell.bg_spr.spriteName = "btn_1_orange";
    }

    void Start()
    {
        UIEventListener.Get(gameObject).onClick = OnClickSelf;
    }

    void Update()
    {

    }

    public void Initial( ArenaConfig config )
    {
        _config = config;
        name_txt.text = config.id.ToString();
    }

    public void OnClickSelf( GameObject go )
    {
        if( selectCell != this )
        {
          SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            SetSelectCell(this);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.ARENA_SELECT, new object[] { _config });
        }
    }
}
