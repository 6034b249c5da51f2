/*
 * Holds three public floats, one for each axis, set in the Inspector.
 */
using System;
using UnityEngine;

public partial class SM_randomRotation : MonoBehaviour
{
    public float rotationMaxX;
    public float rotationMaxY;
    public float rotationMaxZ;
}
