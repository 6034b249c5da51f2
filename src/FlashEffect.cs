using UnityEngine;

/// <summary>
/// Tints a troop's sprite toward a colour over inTime and back over outTime (the sprite's resting
/// tint is black, which adds nothing). A flash of lower priority than one still running is
/// dropped.
/// </summary>
public class FlashEffect : MonoBehaviour
{
    private Troop _troop;
    private float _inTime;
    private float _outTime;
    private float _timer;
    private Color _color;
    private int _priority;

    public static void Init(Troop troop, float inTime, float outTime, float r, float g, float b, int priority)
    {
        FlashEffect flash = troop.GetComponent<FlashEffect>();
        if (flash == null)
        {
            flash = troop.gameObject.AddComponent<FlashEffect>();
        }
        else if (flash.enabled && flash._priority > priority)
        {
            return;
        }
        flash._troop = troop;
        flash._inTime = inTime;
        flash._outTime = outTime;
        flash._color = new Color(r, g, b, 1f);
        flash._priority = priority;
        flash._timer = 0f;
        flash.enabled = true;
    }

    void Update()
    {
        if (_troop.sprite == null)
        {
            enabled = false;
            return;
        }
        _timer += Time.deltaTime;
        float k = _timer < _inTime ? _timer / _inTime : 1f - (_timer - _inTime) / _outTime;
        Color c = Color.Lerp(Color.black, _color, Mathf.Clamp01(k));
        c.a = _troop.sprite.color.a;
        _troop.sprite.color = c;
        if (_timer >= _inTime + _outTime)
        {
            enabled = false;
        }
    }
}
