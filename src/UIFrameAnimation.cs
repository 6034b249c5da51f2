/*
 * Animates a UISprite by naming it namePrefix followed by a frame number that counts from 1 up to
 * frameCount and then wraps, at fps frames per second.
 */
using UnityEngine;

public class UIFrameAnimation : MonoBehaviour {
	public string namePrefix;
	public int frameCount;
	public int fps;

	UISprite sprite;
	float frameTime;
	float timer;
	int frameID;

	void Awake() {
		sprite = GetComponent<UISprite>();

		// With fps 10 each frame lasts 0.1 seconds; fps must be non-zero.
		frameTime = 1f / fps;
		timer = 0;
		frameID = 1;

		sprite.spriteName = string.Format("{0}{1}", namePrefix, frameID);
	}

	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		if (timer > frameTime) {
			// Subtracting instead of resetting carries leftover time into the next frame, and at
			// most one frame advances per Update.
			timer -= frameTime;

			frameID ++;
			frameID = frameID > frameCount ? 1 : frameID;
            sprite.spriteName = string.Format("{0}{1}", namePrefix, frameID);
		}
	}
}
