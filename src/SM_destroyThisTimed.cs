/*
 * Destroys its own game object a set number of seconds after Start, five by default.
 */
using System;
using UnityEngine;

[Serializable]
public partial class SM_destroyThisTimed : MonoBehaviour
{
    public SM_destroyThisTimed() => destroyTime = 5;
    public void Start() => UnityEngine.Object.Destroy(gameObject, destroyTime);
    public void Update() {

    }
    public void Main() {

    }
}
