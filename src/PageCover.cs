/*
 * Sets this object's UISprite alpha to 0.6 whenever it is enabled.
 */
using UnityEngine;

public class PageCover : MonoBehaviour
{
	const float transparency = 0.6f;
	UISprite sprite;

	void Awake()
	{
		sprite = GetComponent<UISprite>();
	}

	void OnEnable()
	{
		sprite.alpha = transparency;
	}
}
