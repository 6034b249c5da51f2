using UnityEngine;

/// <summary>
/// The current hero playing its animation in place on the lobby, the halo screens and the reward
/// window.
/// </summary>
public class LobbyHeroAnim : MonoBehaviour
{
    public enum View
    {
        Lobby,
        Halo,
        Reward,
    }

    public tk2dSpriteAnimator anim;
    public MeshRenderer render;

    int heroID;
    View view;
    bool _isClip;

    /// <summary>
    /// True while the hero sits in a scrolling panel and must be cut off at its edges.
    /// </summary>
    public bool isClip
    {
        get { return _isClip; }
        set
        {
            _isClip = value;
            render.sharedMaterial = new Material(Shader.Find(value ? "tk2d/BlendVertexColorClip" : "tk2d/BlendVertexColor"));
        }
    }

    /// <summary>The sorting order the hero is drawn with.</summary>
    public int zOrder
    {
        get { return render.sortingOrder; }
    }

    public void SetHeroID(int heroID, View view = View.Lobby)
    {
        this.view = view;
        if (heroID == this.heroID)
        {
            Play();
            return;
        }
        this.heroID = heroID;
        EnetityInfo info = Grid.GetEnetityInfoByID(heroID);
        bool isFind = AnimationLibrary.LoadAnimationLibrary(info.name, (tk2dSpriteAnimation lib) =>
        {
            anim.Library = lib;
            Play();
        });
        if (!isFind)
        {
            anim.Library = AnimationLibrary.emptyLib;
        }
    }

    // The reward window shows the hero casting; elsewhere it stands idle.
    void Play()
    {
        anim.Play(view == View.Reward ? "skill" : "idle");
    }

    public void Pause()
    {
        anim.TimeScale = 0f;
    }

    public void Resume()
    {
        anim.TimeScale = 1f;
    }

    public void SetZOrder(int order)
    {
        render.sortingOrder = order;
    }
}
