// Stand-in for 2D Toolkit's tk2dSpriteAnimator: see README.md.
using System;
using UnityEngine;

/// <summary>
/// Plays clips of its Library on the tk2dSprite of its object: each Update moves the clip on by
/// Time.deltaTime * TimeScale at the clip's fps, shows each frame reached through the sprite's
/// spriteId and raises AnimationEventTriggered for each frame reached that carries an event (the
/// starting frame's on the first Update). A Loop clip starts again after its last frame; a Once
/// clip stops on it.
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField] tk2dSpriteAnimation library;

    tk2dSprite sprite;
    tk2dSpriteAnimationClip currentClip;
    float clipTime;      // in frames since the clip's first frame
    int nextFrame;       // the first frame not yet reached (shown and its event raised)
    bool playing;
    int playCount;       // grows with each start, so an event handler that starts a clip ends the old one's frames

    /// <summary>(animator, clip, frame index) for a frame with triggerEvent set.</summary>
    public event Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

    public tk2dSpriteAnimation Library { get { return library; } set { library = value; } }
    public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }
    /// <summary>Frames per second of the clip being played.</summary>
    public float ClipFps { get; private set; }
    /// <summary>Multiplies the speed of play.</summary>
    public float TimeScale { get; set; } = 1f;
    /// <summary>Whether a clip is playing: false once a Once clip has stopped on its last frame.</summary>
    public bool Playing { get { return playing; } }

    public tk2dSprite Sprite
    {
        get
        {
            if (sprite == null) sprite = GetComponent<tk2dSprite>();
            return sprite;
        }
    }

    /// <summary>Plays the named clip from its start; the clip already playing goes on.</summary>
    public void Play(string name)
    {
        tk2dSpriteAnimationClip clip = FindClip(name);
        if (clip == null || (clip == currentClip && playing)) return;
        Begin(clip, 0f);
    }

    /// <summary>Plays the named clip from clipStartTime seconds into it.</summary>
    public void PlayFrom(string name, float clipStartTime)
    {
        tk2dSpriteAnimationClip clip = FindClip(name);
        if (clip == null) return;
        Begin(clip, clipStartTime * clip.fps);
    }

    tk2dSpriteAnimationClip FindClip(string name)
    {
        tk2dSpriteAnimationClip clip = library == null ? null : library.GetClipByName(name);
        if (clip == null) Debug.LogWarning("tk2dSpriteAnimator " + this.name + ": no clip named '" + name + "' in its library");
        return clip;
    }

    void Begin(tk2dSpriteAnimationClip clip, float frameTime)
    {
        playCount++;
        currentClip = clip;
        ClipFps = clip.fps;
        clipTime = Math.Max(0f, frameTime);
        nextFrame = (int)clipTime;
        playing = clip.frames.Length > 0;
        if (!playing) return;
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once) nextFrame = Math.Min(nextFrame, clip.frames.Length - 1);
        else
        {
            nextFrame %= clip.frames.Length;
            clipTime %= clip.frames.Length;
        }
        Show(nextFrame);
    }

    void Show(int index)
    {
        if (Sprite != null) Sprite.spriteId = currentClip.frames[index].spriteId;
    }

    void Update()
    {
        if (!playing) return;
        tk2dSpriteAnimationClip clip = currentClip;
        int count = clip.frames.Length;
        bool once = clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once;
        clipTime += Time.deltaTime * TimeScale * ClipFps;
        int last = (int)Math.Floor(clipTime);
        if (once && last >= count)
        {
            // The last frame has had its time: the clip stops on it.
            last = count - 1;
            playing = false;
        }
        int play = playCount;
        for (; nextFrame <= last; nextFrame++)
        {
            int index = nextFrame % count;
            Show(index);
            if (clip.frames[index].triggerEvent && AnimationEventTriggered != null)
            {
                AnimationEventTriggered(this, clip, index);
                if (play != playCount || this == null) return;
            }
        }
        if (!once && nextFrame >= count)
        {
            // Only the position within the loop matters.
            int loops = nextFrame / count;
            nextFrame -= loops * count;
            clipTime -= loops * count;
        }
    }
}
