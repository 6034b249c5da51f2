using UnityEngine;

/// <summary>
/// Holds references for one wheel cell; it has no behaviour of its own.
/// </summary>
public class DailyChipItem : MonoBehaviour {
    public int index;
    public UISprite icon;
    public UISprite select;
    public UIButton button;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	    
	}
}
