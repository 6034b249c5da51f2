/*
 * On every enable, restores full alpha, scales the emoji up from zero in 0.3 s, and slides it to x
 * = 350. It then fades both sprites after 1 s and recycles the object to the pool when the
 * background fade finishes.
 */
using UnityEngine;

public class EmojiMsg : MonoBehaviour {
    public UISprite sprite;
    public UISprite bg;

    void OnEnable()
    {
        sprite.alpha = 1;
        bg.alpha = 1;
        transform.localScale = Vector3.zero;
        TweenScale.Begin(gameObject, 0.3f, Vector3.one);
        TweenPosition.Begin(gameObject, 1.5f, new Vector3(350, transform.localPosition.y, 0));
        TweenAlpha tween = TweenAlpha.Begin(bg.gameObject, 0.3f, 0, 0);
        tween.delay = 1;
        tween.AddOnFinished(() => GameObjectPool.Recycle(gameObject));
        TweenAlpha.Begin(sprite.gameObject, 0.3f, 0, 0).delay = 1;
    }
}
