using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite animation libraries by name (a troop's name, "VFX", "Shadow", ...), loaded once from
/// Resources/Animations and kept. A troop whose library is missing plays emptyLib: the clips the
/// battle plays on troops, with blank frames, so that every state times its clips as it would.
/// </summary>
public static class AnimationLibrary
{
    private const string PATH = "Animations/";

    /// <summary>
    /// The troop clips: name, frame count, frames per second, and whether the clip loops.
    /// </summary>
    private static readonly object[][] TROOP_CLIPS = new object[][]
    {
        new object[] { "idle", 8, 10f, true },
        new object[] { "idle2", 8, 10f, true },
        new object[] { "walk", 8, 12f, true },
        new object[] { "attack", 6, 12f, false },
        new object[] { "dead", 8, 12f, false },
        new object[] { "revive", 8, 12f, false },
        new object[] { "attention", 12, 12f, false },
        new object[] { "skill", 10, 12f, false },
        new object[] { "skill_in", 6, 12f, false },
        new object[] { "skill_loop", 8, 12f, true },
        new object[] { "skill_out", 6, 12f, false },
        new object[] { "jump_start", 4, 12f, false },
        new object[] { "jump_air_up", 4, 12f, true },
        new object[] { "jump_land", 4, 12f, false },
        new object[] { "takeOff", 6, 12f, false },
        new object[] { "air", 4, 12f, true },
        new object[] { "land", 4, 12f, false },
        new object[] { "noTarget", 8, 12f, false },
    };

    private static Dictionary<string, tk2dSpriteAnimation> _libs = new Dictionary<string, tk2dSpriteAnimation>();
    private static tk2dSpriteAnimation _emptyLib;

    public static tk2dSpriteAnimation emptyLib
    {
        get
        {
            if (_emptyLib == null)
            {
                GameObject holder = new GameObject("AnimationLibrary.emptyLib");
                holder.SetActive(false);
                _emptyLib = holder.AddComponent<tk2dSpriteAnimation>();
                List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
                foreach (object[] c in TROOP_CLIPS)
                {
                    tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
                    clip.name = (string)c[0];
                    clip.frames = new tk2dSpriteAnimationFrame[(int)c[1]];
                    for (int i = 0; i < clip.frames.Length; i++)
                    {
                        clip.frames[i] = new tk2dSpriteAnimationFrame();
                    }
                    clip.fps = (float)c[2];
                    clip.wrapMode = (bool)c[3] ? tk2dSpriteAnimationClip.WrapMode.Loop : tk2dSpriteAnimationClip.WrapMode.Once;
                    clips.Add(clip);
                }
                _emptyLib.clips = clips.ToArray();
            }
            return _emptyLib;
        }
    }

    /// <summary>
    /// Hands the named library to callback and returns true, or returns false when there is no
    /// such library (callback is then never called).
    /// </summary>
    public static bool LoadAnimationLibrary(string name, Action<tk2dSpriteAnimation> callback)
    {
        tk2dSpriteAnimation lib;
        if (!_libs.TryGetValue(name, out lib))
        {
            lib = Resources.Load<tk2dSpriteAnimation>(PATH + name);
            _libs[name] = lib;
        }
        if (lib == null)
        {
            return false;
        }
        callback(lib);
        return true;
    }
}
