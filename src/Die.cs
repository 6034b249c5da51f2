using UnityEngine;

/// <summary>
/// Added to a troop that has died: once its death clip has played, the troop fades out over
/// FADE_TIME and is taken off the field.
/// </summary>
public class Die : MonoBehaviour
{
    private const float FADE_TIME = 0.5f;

    private Troop _troop;
    private float _fadeTimer = -1f;

    void Awake()
    {
        _troop = GetComponent<Troop>();
    }

    void Update()
    {
        if (_fadeTimer < 0f)
        {
            if (_troop.isAnimOver)
            {
                _fadeTimer = FADE_TIME;
            }
            return;
        }
        _fadeTimer -= Time.deltaTime;
        _troop.alpha = Mathf.Clamp01(_fadeTimer / FADE_TIME);
        if (_fadeTimer <= 0f)
        {
            DestroyImmediate(this);
            _troop.destroyGameObject();
        }
    }
}
