/*
 * Component that destroys itself immediately when OnAttackDestory is called.
 */
using UnityEngine;

public class AttackStateBase : MonoBehaviour {

    public AttackStateBase()
    { }

    public virtual void OnAttackDestory()
    {
        GameObject.DestroyImmediate(this);
    }
}
