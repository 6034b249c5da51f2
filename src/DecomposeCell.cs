using UnityEngine;

public class DecomposeCell : MonoBehaviour
{
    public IconBase info_icon;
    public UILabel essence_txt;
    public string id;  // id是实体的唯一标识符

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    public void Init(ItemInfo item, int essence) 
    {
        this.id = item.id;
        this.gameObject.SetActive(true);
        info_icon.SetItemInfo(item);
        // The essence amount is shown with the "(s)" marker.
        essence_txt.text = string.Format("(s){0}", essence);
    }
}
