using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled animated sprite on the battlefield (hit sparks, icons, shadows, afterimages). It plays
/// one clip of a library and goes back to the pool when its time is up: a positive time in
/// seconds, a negative one when the clip has played through, or 0 to stay until DestroyObject.
/// </summary>
public class AnimObj : Entity
{
    private const string PREFAB = "Prefabs/AnimObj";

    private float _lifeTime;
    private float _alphaTime;
    private float _alphaTimer;
    private float _alphaFrom;
    private float _alphaTo;
    private List<UITweener> _tweens = new List<UITweener>();
    private List<AnimObj> _bodies = new List<AnimObj>();

    /// <summary>
    /// A free-standing one at (x, y) with height z.
    /// </summary>
    public static AnimObj Init(string lib, string wss, float x, float y, float z, float time)
    {
        AnimObj obj = Create(lib, wss, DFE.instance.transform, Vector3.zero, time);
        obj.x = x;
        obj.y = y;
        obj.z = z;
        obj.autoSyncPos = true;
        obj.SetPosition();
        return obj;
    }

    /// <summary>
    /// One carried by owner, at offset from it.
    /// </summary>
    public static AnimObj Init(string lib, string wss, Entity owner, Vector3 offset, float time)
    {
        AnimObj obj = Create(lib, wss, owner.transform, offset, time);
        obj.autoSyncPos = false;
        return obj;
    }

    private static AnimObj Create(string lib, string wss, Transform parent, Vector3 localPosition, float time)
    {
        AnimObj obj = GameObjectPool.Instantiate<AnimObj>(PREFAB, parent, localPosition);
        obj._lifeTime = time;
        obj._alphaTime = 0f;
        obj.isOver = false;
        obj.isGround = false;
        obj.scale = 1f;
        obj.faceDirection = 1f;
        obj.alpha = 1f;
        obj.anim.TimeScale = 1f;
        obj.anim.Library = null;
        AnimationLibrary.LoadAnimationLibrary(lib, delegate(tk2dSpriteAnimation library) {
            obj.anim.Library = library;
            obj.anim.PlayFrom(wss, 0f);
        });
        return obj;
    }

    /// <summary>
    /// Fades alpha from one value to another over time seconds.
    /// </summary>
    public void InitChangeAlpha(float time, float from, float to)
    {
        _alphaTime = time;
        _alphaTimer = 0f;
        _alphaFrom = from;
        _alphaTo = to;
        alpha = from;
    }

    /// <summary>
    /// An afterimage: the current frame held still, fading out from startAlpha over fadeTime.
    /// </summary>
    public void InitGhostShadow(float scale, float faceDirection, float fadeTime, float startAlpha)
    {
        this.scale = scale;
        this.faceDirection = faceDirection;
        anim.TimeScale = 0f;
        InitChangeAlpha(fadeTime, startAlpha, 0f);
    }

    /// <summary>
    /// A dragon: this head plays headWss, and bodyCount body parts playing bodyWss trail behind
    /// it, facing the same way.
    /// </summary>
    public void InitDragonBody(string headWss, string bodyWss, int bodyCount, float faceDirection)
    {
        this.faceDirection = faceDirection;
        play(headWss);
        for (int i = 1; i <= bodyCount; i++)
        {
            Vector3 offset = new Vector3(faceDirection * 0.2f * i, 0f, 0.001f * i);
            AnimObj body = Init("VFX", bodyWss, this, offset, 0f);
            body.faceDirection = faceDirection;
            _bodies.Add(body);
        }
    }

    /// <summary>
    /// A tween that moves this object; it stops when the object goes back to the pool.
    /// </summary>
    public void PushTween(UITweener tween)
    {
        _tweens.Add(tween);
    }

    public void DestroyObject()
    {
        foreach (UITweener tween in _tweens)
        {
            if (tween != null)
            {
                tween.enabled = false;
            }
        }
        _tweens.Clear();
        foreach (AnimObj body in _bodies)
        {
            body.DestroyObject();
        }
        _bodies.Clear();
        destroyGameObject();
    }

    void Update()
    {
        if (_alphaTime > 0f)
        {
            _alphaTimer += Time.deltaTime;
            alpha = Mathf.Lerp(_alphaFrom, _alphaTo, _alphaTimer / _alphaTime);
        }
        if (_lifeTime > 0f)
        {
            _lifeTime -= Time.deltaTime;
            if (_lifeTime <= 0f)
            {
                DestroyObject();
            }
        }
        else if (_lifeTime < 0f && isAnimOver)
        {
            DestroyObject();
        }
    }
}
