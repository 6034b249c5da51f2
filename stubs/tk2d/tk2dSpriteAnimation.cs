// Stand-in for 2D Toolkit's sprite animation library, clip and frame: see README.md.
using System;
using UnityEngine;

/// <summary>An animation library: the clips a sprite animator can play, found by name.</summary>
public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    /// <summary>The first clip of that name, or null.</summary>
    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        foreach (tk2dSpriteAnimationClip clip in clips)
            if (clip != null && clip.name == name) return clip;
        return null;
    }
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    /// <summary>Loop starts again after the last frame; Once stops on it.</summary>
    public enum WrapMode { Loop, Once }

    public string name = "";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Loop;
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public int spriteId;
    /// <summary>Whether reaching this frame raises the animator's AnimationEventTriggered.</summary>
    public bool triggerEvent;
    public string eventInfo = "";
    public float eventFloat;
}
