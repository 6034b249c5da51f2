/*
 * Gives the object a one-off random rotation at Start, each axis drawn between minus and plus its
 * limit.
 */
using System;
using UnityEngine;

[Serializable]
public partial class SM_randomRotation : MonoBehaviour
{
    public SM_randomRotation() => rotationMaxY = 360;
    public void Start() {
        float xRot = UnityEngine.Random.Range (-rotationMaxX, rotationMaxX);
        float yRot = UnityEngine.Random.Range (-rotationMaxY, rotationMaxY);
        float zRot = UnityEngine.Random.Range (-rotationMaxZ, rotationMaxZ);
        // Rotate turns the object from its current rotation rather than replacing it.
        transform.Rotate (xRot, yRot, zRot);     
    }
    public void Main() {
        
    }
}
