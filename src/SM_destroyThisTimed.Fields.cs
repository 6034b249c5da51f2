/*
 * Holds one public float, destroyTime, that the Inspector can set.
 */
using System;
using UnityEngine;

public partial class SM_destroyThisTimed : MonoBehaviour
{
    public float destroyTime;
}
