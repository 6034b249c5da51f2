/*
 * Sets depth once at Start and skips the per-frame depth update.
 */
using UnityEngine;

public class StaticMapObj : MapObj
{
    protected override void Start()
    {
        base.Start();

        SetPosition();
    }

    protected override void LateUpdate()
    {

    }
}
