using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of everything placed on the battlefield (troops, attacks, effects). The logic position is
/// _x/_y on the ground plus the height z; _fixedX/_fixedY hold the same position in fixed point
/// (thousandths), which the hit tests use so every client agrees.
/// </summary>
public class Entity : MonoBehaviour
{
    public float _x;
    public float _y;
    public float z;
    public int _fixedX;
    public int _fixedY;

    public float scale = 1f;
    public tk2dSpriteAnimator anim;
    public tk2dSprite sprite;
    [NonSerialized]
    public tk2dSprite spr_shadow;
    [NonSerialized]
    public Transform haloTrans;

    public bool isGround;           // drawn on the ground, behind standing objects
    public bool isOver;             // drawn over every standing object
    public bool autoSyncPos = true; // LateUpdate moves the transform to the logic position

    float _faceDirection = 1f;
    Dictionary<string, Transform> _binds = new Dictionary<string, Transform>();

    public float x
    {
        get { return _x; }
        set { _x = value; _fixedX = MyUtils.FloatToFixed(value); }
    }

    public float y
    {
        get { return _y; }
        set { _y = value; _fixedY = MyUtils.FloatToFixed(value); }
    }

    public int fixedX
    {
        get { return _fixedX; }
        set { _fixedX = value; _x = MyUtils.FixedToFloat(value); }
    }

    public int fixedY
    {
        get { return _fixedY; }
        set { _fixedY = value; _y = MyUtils.FixedToFloat(value); }
    }

    /// <summary>
    /// Negative faces right (the sprite is mirrored), zero or positive faces left.
    /// </summary>
    public virtual float faceDirection
    {
        get { return _faceDirection; }
        set
        {
            _faceDirection = value < 0 ? -1f : 1f;
            if (sprite != null)
            {
                sprite.scale = new Vector3(_faceDirection * scale, scale, 1);
            }
            SetFacadeDirection(value);
        }
    }

    public float alpha
    {
        get { return sprite != null ? sprite.color.a : 1f; }
        set
        {
            if (sprite != null)
            {
                Color c = sprite.color;
                c.a = value;
                sprite.color = c;
            }
        }
    }

    /// <summary>
    /// True when no clip plays: the last one-shot clip has ended, or none was ever started.
    /// </summary>
    public bool isAnimOver
    {
        get { return anim == null || anim.CurrentClip == null || !anim.Playing; }
    }

    protected virtual void Awake()
    {
        if (anim == null)
        {
            anim = GetComponent<tk2dSpriteAnimator>();
        }
        if (anim != null)
        {
            anim.AnimationEventTriggered += OnAnimationEventTriggered;
        }
        if (sprite == null)
        {
            sprite = GetComponent<tk2dSprite>();
        }
    }

    protected virtual void LateUpdate()
    {
        if (autoSyncPos)
        {
            SetPosition();
        }
    }

    /// <summary>
    /// Screen y is the ground y lifted by the height; depth follows ground y, so lower objects draw
    /// in front.
    /// </summary>
    public void SetPosition()
    {
        float depth = _y * 0.01f;
        if (isGround)
        {
            depth += 40f;
        }
        else if (isOver)
        {
            depth -= 40f;
        }
        transform.position = new Vector3(_x, _y + z, depth);
    }

    /// <summary>
    /// Plays a clip of the current library; a clip already playing goes on.
    /// </summary>
    public void play(string name)
    {
        if (anim != null && anim.Library != null)
        {
            anim.Play(name);
        }
    }

    /// <summary>
    /// Sound events play their sound; subclasses handle their own events.
    /// </summary>
    public virtual void OnAnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
    {
        string eventInfo = clip.frames[frame].eventInfo;
        if (eventInfo.Contains("Sounds/sfx/"))
        {
            SoundManager.PlaySFX(eventInfo);
        }
    }

    public virtual void destroyGameObject()
    {
        RecycleOrDestroy(gameObject);
    }

    #region bound objects
    public bool HasBind(string key)
    {
        return _binds.ContainsKey(key);
    }

    /// <summary>
    /// Hangs obj under this entity at offset; it follows the entity and turns with it. A key
    /// already bound is replaced.
    /// </summary>
    public void BindObject(string key, Transform obj, Vector3 offset)
    {
        UnbindObject(key);
        obj.SetParent(transform, false);
        obj.localPosition = offset;
        _binds[key] = obj;
        _faceBound(obj, _faceDirection);
    }

    public void UnbindObject(string key)
    {
        Transform obj;
        if (_binds.TryGetValue(key, out obj))
        {
            _binds.Remove(key);
            if (obj != null)
            {
                RecycleOrDestroy(obj.gameObject);
            }
        }
    }

    /// <summary>
    /// Turns every bound object to the given direction.
    /// </summary>
    public void SetFacadeDirection(float direction)
    {
        foreach (Transform obj in _binds.Values)
        {
            if (obj != null)
            {
                _faceBound(obj, direction);
            }
        }
    }

    /// <summary>
    /// Removes every bound object.
    /// </summary>
    public void UnbindFacade()
    {
        foreach (Transform obj in _binds.Values)
        {
            if (obj != null)
            {
                RecycleOrDestroy(obj.gameObject);
            }
        }
        _binds.Clear();
    }

    static void _faceBound(Transform obj, float direction)
    {
        Vector3 s = obj.localScale;
        s.x = direction < 0 ? -Mathf.Abs(s.x) : Mathf.Abs(s.x);
        obj.localScale = s;
    }
    #endregion

    /// <summary>
    /// An object of a GameObjectPool pool goes back to it (kept under the engine, so that destroying
    /// its old parent does not destroy it); any other is destroyed.
    /// </summary>
    protected static void RecycleOrDestroy(GameObject go)
    {
        if (GameObjectPool.IsLoaded(go.name))
        {
            go.transform.SetParent(DFE.instance.transform, false);
            GameObjectPool.Recycle(go);
        }
        else
        {
            Destroy(go);
        }
    }
}
