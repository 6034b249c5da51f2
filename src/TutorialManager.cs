using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the tutorials. A TUTORIAL_CHECK (with a CONDITION_* flag, normal by default) starts the
/// first unfinished tutorial that it triggers, unless one is playing; the tutorial's TUTORIAL_FINISH
/// ends it and, when its flag is set, records it as finished. Finished tutorials are kept per player.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public const int CONDITION_NORMAL = 1;
    public const int CONDITION_PING = 2;
    public const int CONDITION_BATTLE = 4;
    public const int CONDITION_IN_GAME = 8;

    static TutorialManager _instance;

    public static TutorialManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TutorialManager>();
            }
            return _instance;
        }
    }

    // In the order they are offered.
    readonly List<ITutorial> tutorials = new List<ITutorial>
    {
        new TutorialNewbieForce2v2(),
        new TutorialGuide(),
        new TutorialLevelUpActivity(),
        new TutorialBattleArray(),
        new TutorialBuyTroop(),
        new TutorialSelectServer(),
        new TutorialBattle(1001, (int)DFE.RoomType.Tutorial_1),
        new TutorialBattle(1002, (int)DFE.RoomType.Tutorial_2),
    };

    ITutorial current;

    /// <summary>The playing tutorial's id, -1 when none plays.</summary>
    public int TutorialID
    {
        get { return current != null ? current.GetTutorialID() : -1; }
    }

    public bool InTutorial
    {
        get { return current != null; }
    }

    void Awake()
    {
        _instance = this;
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_CHECK, OnTutorialCheck);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_FINISH, OnTutorialFinish);
    }

    void OnDestroy()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_CHECK, OnTutorialCheck);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_FINISH, OnTutorialFinish);
    }

    void Update()
    {
        if (current != null)
        {
            current.Update();
        }
    }

    // The player's finished tutorial ids, comma-separated.
    string RecordKey
    {
        get { return string.Format("{0}_tutorial_finished", Singleton<PlayerData>.Instance.id); }
    }

    public bool IsTutorialFinished(int id)
    {
        return PlayerPrefs.GetString(RecordKey).Split(',').Contains(id.ToString());
    }

    public void ForceRecordTutorialFinish(int id)
    {
        if (!IsTutorialFinished(id))
        {
            PlayerPrefs.SetString(RecordKey, PlayerPrefs.GetString(RecordKey) + id + ",");
        }
    }

    public ITutorial FindTutorial(int id)
    {
        return tutorials.Find(t => t.GetTutorialID() == id);
    }

    public ITutorial GetUnfinishedTutorial(int condition)
    {
        return tutorials.Find(t => !IsTutorialFinished(t.GetTutorialID()) && t.IsTriggered(condition));
    }

    /// <summary>Makes t the playing tutorial; the caller plays it.</summary>
    public void SwitchTutorial(ITutorial t)
    {
        current = t;
    }

    /// <summary>The skip button: the playing tutorial skips to its end.</summary>
    public void Skip()
    {
        if (current != null)
        {
            current.Skip();
        }
    }

    /// <summary>Stops the playing tutorial, leaving its records as they are.</summary>
    public void Reset()
    {
        if (current != null)
        {
            ITutorial t = current;
            current = null;
            t.Reset();
        }
    }

    void OnTutorialCheck(Notification no)
    {
        if (InTutorial) return;
        int condition = no.GetInfo(0) is int c ? c : CONDITION_NORMAL;
        ITutorial t = GetUnfinishedTutorial(condition);
        if (t != null)
        {
            current = t;
            t.Play();
        }
    }

    void OnTutorialFinish(Notification no)
    {
        if (current != null && no.GetInfo(0) is bool record && record)
        {
            ForceRecordTutorialFinish(current.GetTutorialID());
        }
        current = null;
    }
}
