/*
 * Hosts one popup that switches between a match-type picker and a matchmaking wait screen, with a
 * season rewards panel shared by both. SetMode shows one child module and hides the other. The
 * season panel is filled only on the first SetMode after the mode returns to NOT_INIT, which
 * OnDisable does each time the popup closes. The exit button unlists from matchmaking when in
 * READY, then pops the root page.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
public class BattleAndReadyWin : MonoBehaviour {
    private static BattleAndReadyWin _instance;

    public static BattleAndReadyWin instance
    {
        get
        {
            // Looked up through HUD on first access, then cached in the static field.
            if (_instance == null)
            {
                _instance = HUD.instance.FindObject<BattleAndReadyWin>();
            }
            return _instance;
        }
    }

    public UIButton bntExit;
    
    public BattleModule moduleBattle;
    public ReadyModule moduleReady;
    public SeasonBonusModule moduleSeason;

    public enum Mode
    {
        NOT_INIT = -1,
        BATTLE,
        READY,
    }

    private Mode _mode = Mode.NOT_INIT;
    public Mode mode
    {
        get { return _mode; }
    }
    void Awake()
    {
        bntExit.onClick.Add(new EventDelegate(OnClickExit));
    }

    void OnEnter()
    {
        _mode = Mode.NOT_INIT;
    }

    void OnDisable()
    {
        _mode = Mode.NOT_INIT;
    }
    public void SetMode(Mode mode,params object[] p)
    {
        // Asking for the current mode again does nothing, so the modules are not re-shown. READY
        // expects p[0] to be a bool passed on as the 1v1 flag; a missing or non-bool argument
        // throws.
        if (mode == _mode) return;
        if (_mode == Mode.NOT_INIT)
        { 
            moduleSeason.Initial(Singleton<PlayerData>.Instance.score);
        }
        _mode = mode;
        if (_mode == Mode.BATTLE)
        {
            moduleBattle.Show();
            moduleReady.Hide();
        }
        else if (_mode == Mode.READY)
        {
            moduleBattle.Hide();
            moduleReady.Show((bool)p[0]);
        }
    }
    void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (_mode == Mode.READY)
            moduleReady.OnClose();
        MyPage.RootPopDown(string.Empty);
    }
}
