/*
 * Shows the particle prefab for one halo level under this transform and keeps it drawing inside
 * the UI. Display loads the prefab by path, moves its renderers to the default sorting layer with
 * an order offset, and when a clip component is set replaces known additive shaders with clipping
 * versions so the panel can cut them off. The materials it makes are kept in materialList and
 * destroyed by Clear with the instance. The isPause flag and view-ordering notifications control
 * whether the particles play and whether the instance is visible.
 */
using System.Collections.Generic;
using UnityEngine;

public class HaloDisplay : MonoBehaviour {
    public ClipParticle clip;

    string lastPath;
    Transform curHalo;
    bool _pause;

    /// <summary>
    /// Acts only when the value changes and pauses or plays the instance's ParticleVector if it has
    /// one; the flag also applies to halos displayed later.
    /// </summary>
    public bool isPause{
        set{
            if (_pause != value) {
                _pause = value;
                ParticleVector particleVector = curHalo.GetComponent<ParticleVector> ();
                if (particleVector != null) {
                    if (_pause)
                        particleVector.Pause ();
                    else
                        particleVector.Play ();
                }
            }
        }
    }

    void Awake(){
        lastPath = string.Empty;
    }
	void OnEnable () {
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
	}
	void OnDisable () {
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
	}
    /// <summary>
    /// Destroys the materials made by Display as well as the instance, and resets lastPath so the
    /// next Display call reloads.
    /// </summary>
    public void Clear(){
        lastPath = string.Empty;
        foreach (Material material in materialList) {
            Destroy (material);
        }
        materialList.Clear ();
        if (curHalo != null) {
            Destroy (curHalo.gameObject);
            curHalo = null;
        }
        if (clip != null) {
            clip.Reset ();
        }
    }
    /// <summary>
    /// Asking for the path already shown does nothing; an empty path just clears. Only renderers
    /// whose shared material uses one of the listed additive shaders get a new clipping material,
    /// built with the same render queue and main texture.
    /// </summary>
    public void Display(string path, int layerOffset = 0){
        if (path.Equals (lastPath))
            return;
        Clear ();
        lastPath = path;
        if (string.IsNullOrEmpty (path))
            return;
        curHalo = GameObjectPool.Instantiate (path, this.transform, Vector3.zero).transform;
        ParticleSystemRenderer[] renderers = curHalo.GetComponentsInChildren<ParticleSystemRenderer> ();

        Shader newShader = Shader.Find ("Custom/Particles/Additive Clip");

        foreach (ParticleSystemRenderer renderer in renderers) {
            renderer.sortingLayerName = "Default";
            renderer.sortingLayerID = 0;
            renderer.sortingOrder += layerOffset;
            if (clip != null && renderer.sharedMaterial != null) {
                if (renderer.sharedMaterial.shader.name.Equals ("Mobile/Particles/Additive") || renderer.sharedMaterial.shader.name.Equals ("Particles/Additive")) {
                    Material newMat = new Material (newShader);
                    newMat.renderQueue = renderer.sharedMaterial.renderQueue;
                    newMat.mainTexture = renderer.sharedMaterial.mainTexture;
                    renderer.material = newMat;
                    materialList.Add (newMat);
                } else if (renderer.sharedMaterial.shader.name.Equals ("cgwell/Additive Mask")) {
                    Material newMat = new Material (Shader.Find ("Custom/Additive Mask Clip"));
                    newMat.SetTexture ("_Mask", renderer.sharedMaterial.GetTexture ("_Mask"));
                    newMat.renderQueue = renderer.sharedMaterial.renderQueue;
                    newMat.mainTexture = renderer.sharedMaterial.mainTexture;
                    renderer.material = newMat;
                    materialList.Add (newMat);
                }
            }
        }
        if (clip != null) {
            UIPanel panel = this.GetComponentInParent<UIPanel> ();
            clip.Initial (panel, renderers);
        }

        ParticleVector particleVector = curHalo.GetComponent<ParticleVector> ();
        if (particleVector != null) {
            particleVector.Play ();
            if (_pause)
                particleVector.Pause ();
        }

        // Layer 5 is Unity's built-in UI layer, set on the instance and all its children so UI
        // cameras render it.
        curHalo.gameObject.layer = 5;
        NGUITools.SetChildLayer (curHalo.transform, 5);
    }
    /// <summary>
    /// Hides the halo while this view's UI root is not on top or the "Formation" tab is open;
    /// showing it again restarts playback and then reapplies the pause flag.
    /// </summary>
    void onViewBring2Front(Notification no){
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
            return;
        if (curHalo == null)
            return;
        string topViewName = no.GetInfo (0) as string;
        string topViewTab = no.GetInfo (1) as string;
        Transform uiRoot = MyUtils.FindUIRootNode (HUD.instance.transform, this.transform);
        if (uiRoot.name.Equals (topViewName) && !topViewTab.Equals("Formation")) {
            curHalo.gameObject.SetActive (true);
            ParticleVector particleVector = curHalo.GetComponent<ParticleVector> ();
            if (particleVector != null) {
                particleVector.Play ();
                if (_pause)
                    particleVector.Pause ();
            }
        } else {
            curHalo.gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Materials made in Display, owned here and destroyed in Clear.
    /// </summary>
    List<Material> materialList = new List<Material> ();
}
