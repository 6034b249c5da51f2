/*
 * Each frame moves the size 20% of the remaining distance toward 76 pixels and applies it to the
 * sprite, truncated; for example 0 → 15.2 → 27.36.
 */
using UnityEngine;

public class ScaleSelf : MonoBehaviour
{
	UISprite spt;
	public float size;
	
	void Start ()
	{
		spt = GetComponent<UISprite> ();
	}
	
	void Update ()
	{
		size += (76f - size) * 0.2f;
		spt.height = (int)size;
		spt.width = (int)size;
	}
}
