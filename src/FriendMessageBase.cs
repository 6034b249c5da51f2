/*
 * Base for friend chat entries, which fill from an object and return their height.
 */
using UnityEngine;

public abstract class FriendMessageBase : MonoBehaviour
{
    public abstract float Initial(object obj);
}
