using UnityEngine;

/// <summary>
/// Destroys its object destroyTime seconds after it was added.
/// </summary>
public class AutoDestroy : MonoBehaviour
{
    public float destroyTime = 1f;

    void Update()
    {
        destroyTime -= Time.deltaTime;
        if (destroyTime <= 0f)
        {
            Destroy(gameObject);
            enabled = false;
        }
    }
}
