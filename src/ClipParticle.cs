using UnityEngine;

/// <summary>
/// Keeps the particles of an effect shown inside a UI panel clipped to the panel: each frame the
/// panel's visible rectangle goes to the renderers' clip shaders as world-space _MinX/_MinY/
/// _MaxX/_MaxY.
/// </summary>
public class ClipParticle : MonoBehaviour
{
    private UIPanel _panel;
    private ParticleSystemRenderer[] _renderers;

    public void Initial(UIPanel panel, ParticleSystemRenderer[] renderers)
    {
        _panel = panel;
        _renderers = renderers;
        UpdateClip();
    }

    public void Reset()
    {
        _panel = null;
        _renderers = null;
    }

    void LateUpdate()
    {
        UpdateClip();
    }

    private void UpdateClip()
    {
        if (_panel == null || _renderers == null)
        {
            return;
        }
        // The clip range is a centre (x, y) and half sizes (z, w) in the panel's space.
        Vector4 clip = _panel.drawCallClipRange;
        Vector3 min = _panel.transform.TransformPoint(new Vector3(clip.x - clip.z, clip.y - clip.w, 0f));
        Vector3 max = _panel.transform.TransformPoint(new Vector3(clip.x + clip.z, clip.y + clip.w, 0f));
        foreach (ParticleSystemRenderer r in _renderers)
        {
            if (r == null || r.sharedMaterial == null)
            {
                continue;
            }
            r.sharedMaterial.SetFloat("_MinX", min.x);
            r.sharedMaterial.SetFloat("_MinY", min.y);
            r.sharedMaterial.SetFloat("_MaxX", max.x);
            r.sharedMaterial.SetFloat("_MaxY", max.y);
        }
    }
}
