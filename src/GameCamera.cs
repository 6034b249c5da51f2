using UnityEngine;

/// <summary>
/// The battle camera. Each frame it heads for a goal: a skill's look-at point while a skill of the
/// watched player holds it, else targetPosition while lockTime runs, else (with follow) the front
/// troop of the watched side, else targetPosition. logic_position is where it is; the transform
/// adds the shake. Zoom is in pixels per metre (PPM). Nothing is drawn.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public const float DEFAULT_PPM = 200f;
    private const float FOLLOW_K = 0.06f;

    private static GameCamera _instance;

    public static GameCamera instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GameCamera>();
            }
            return _instance;
        }
    }

    public Camera uiCamera;
    public bool follow = true;
    /// <summary>Seat of the player watched when the local player is not in the battle.</summary>
    public int followPos = 1;
    public float lockTime;
    public Vector3 targetPosition;
    public Vector3 logic_position;

    private float _basePPM = DEFAULT_PPM;
    private float _ppm = DEFAULT_PPM;
    private int _skillPlayer = -1;
    private bool _skillLook;
    private Vector3 _skillPosition;
    private float _skillK;

    private float _shakeTime;
    private float _shakeInterval;
    private float _shakeTimer;
    private Vector3 _shakeAmplitude;
    private Vector3 _shakeOffset;

    public float PPM
    {
        get { return _ppm; }
    }

    /// <summary>
    /// Whether the watched player stands on the left side.
    /// </summary>
    public bool isLeft
    {
        get
        {
            PlayerSyncData watched = Watched();
            return watched != null ? watched.isLeft : followPos == 1 || followPos == 3;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Back to the start of a battle: no lock, no skill hold, no shake, the base zoom.
    /// </summary>
    public void Reset()
    {
        lockTime = 0f;
        _skillPlayer = -1;
        _skillLook = false;
        _shakeTime = 0f;
        _shakeOffset = Vector3.zero;
        _basePPM = DEFAULT_PPM;
        ApplyPPM(DEFAULT_PPM);
    }

    public void SetPPM(float ppm)
    {
        _basePPM = ppm;
        if (_skillPlayer < 0)
        {
            ApplyPPM(ppm);
        }
    }

    /// <summary>
    /// A skill of the watched player zooms the camera until SkillUnlockCamera; others are ignored.
    /// </summary>
    public void SkillSetPPM(int playerID, float ppm)
    {
        if (!IsWatched(playerID))
        {
            return;
        }
        _skillPlayer = playerID;
        ApplyPPM(ppm);
    }

    /// <summary>
    /// A skill of the watched player draws the camera toward pos, k of the way each frame.
    /// </summary>
    public void SkillLookAt(int playerID, Vector3 pos, float k)
    {
        if (!IsWatched(playerID))
        {
            return;
        }
        _skillPlayer = playerID;
        _skillLook = true;
        _skillPosition = new Vector3(pos.x, pos.y, logic_position.z);
        _skillK = k;
    }

    public void SkillUnlockCamera(int playerID)
    {
        if (playerID == _skillPlayer)
        {
            SkillForceUnlockCamera();
        }
    }

    public void SkillForceUnlockCamera()
    {
        _skillPlayer = -1;
        _skillLook = false;
        ApplyPPM(_basePPM);
    }

    /// <summary>
    /// Shakes for time seconds, moving to a new random offset within amplitude every interval.
    /// </summary>
    public void InitShake(float time, Vector3 amplitude, float interval)
    {
        _shakeTime = time;
        _shakeAmplitude = amplitude;
        _shakeInterval = interval;
        _shakeTimer = 0f;
    }

    /// <summary>
    /// Looks at a spot (the last fall of a battle) and holds there.
    /// </summary>
    public void LookCare(Vector3 pos)
    {
        SkillForceUnlockCamera();
        targetPosition = new Vector3(pos.x, pos.y, logic_position.z);
        lockTime = float.MaxValue;
    }

    /// <summary>
    /// A tap on the field at a world point (a touch that no widget takes): it edits the formation
    /// while one is prepared.
    /// </summary>
    void OnTap(Vector3 worldPoint)
    {
        EmbattleHelper.Tap(worldPoint);
    }

    /// <summary>
    /// A position of the UI world (a widget's transform.position) in the UI root's space, moved by
    /// offset.
    /// </summary>
    public Vector3 GetUIPosition(Vector3 position, Vector3 offset = default(Vector3))
    {
        if (UIRoot.list.Count > 0)
        {
            position = UIRoot.list[0].transform.InverseTransformPoint(position);
        }
        return position + offset;
    }

    void LateUpdate()
    {
        Vector3 goal = targetPosition;
        float k = FOLLOW_K;
        if (_skillLook)
        {
            goal = _skillPosition;
            k = _skillK;
        }
        else if (lockTime > 0f)
        {
            lockTime -= Time.deltaTime;
            k = 1f;
        }
        else if (follow)
        {
            goal = FollowGoal();
        }
        goal.z = logic_position.z;
        logic_position = Vector3.Lerp(logic_position, goal, Mathf.Clamp01(k));

        if (_shakeTime > 0f)
        {
            _shakeTime -= Time.deltaTime;
            _shakeTimer -= Time.deltaTime;
            if (_shakeTime <= 0f)
            {
                _shakeOffset = Vector3.zero;
            }
            else if (_shakeTimer <= 0f)
            {
                _shakeTimer = _shakeInterval;
                _shakeOffset = new Vector3(Random.Range(-_shakeAmplitude.x, _shakeAmplitude.x),
                    Random.Range(-_shakeAmplitude.y, _shakeAmplitude.y), 0f);
            }
        }
        transform.position = logic_position + _shakeOffset;
    }

    /// <summary>
    /// The front troop of the watched side, or its hero's spot while it has none.
    /// </summary>
    private Vector3 FollowGoal()
    {
        PlayerSyncData watched = Watched();
        if (watched == null || DFE.instance == null || !DFE.instance.gameRunning)
        {
            return targetPosition;
        }
        Troop front = MyUtils.FindFirstTroop(watched.isLeft);
        return front != null ? new Vector3(front._x, front._y, 0f) : watched.position;
    }

    private PlayerSyncData Watched()
    {
        if (DFE.instance == null)
        {
            return null;
        }
        PlayerSyncData self = PlayerSyncData.self;
        return self != null ? self : DFE.instance.GetPlayerSyncDataByPos(followPos);
    }

    private bool IsWatched(int playerID)
    {
        PlayerSyncData watched = Watched();
        return watched != null && watched.playerUserId == playerID;
    }

    /// <summary>
    /// The zoom sets the orthographic size of a camera on this object: half the screen height in
    /// metres.
    /// </summary>
    private void ApplyPPM(float ppm)
    {
        _ppm = ppm;
        Camera cam = GetComponent<Camera>();
        if (cam != null)
        {
            cam.orthographicSize = Screen.height * 0.5f / ppm;
        }
    }
}
