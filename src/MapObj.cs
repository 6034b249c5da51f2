/*
 * Ties a map object's z to its y each LateUpdate or on a SetPosition call, with ground objects
 * placed 40 units further along z.
 */
using UnityEngine;

public class MapObj : MonoBehaviour
{
    public bool isGround;

    protected Transform selfTrans;

    protected virtual void Start()
    {
        selfTrans = transform;
    }

    protected virtual void LateUpdate()
    {
        SetPosition();
    }

    public void SetPosition()
    {
        Vector3 pos = selfTrans.position;
        if (isGround)
        {
            // For y = 10, a ground object gets z = 40.1 and any other object gets z = 0.1; z grows
            // as y grows.
            pos.z = pos.y * 0.01f + 40;
        }
        else
        {
            pos.z = pos.y * 0.01f;
        }
        selfTrans.position = pos;
    }
}
