/*
 * Holds only serialized references to a reward slot's frame sprite, icon sprite and collected
 * label.
 */
using UnityEngine;

public class CheckReward : MonoBehaviour {
    public UISprite frameSpr;
    public UISprite iconSpr;
    public UILabel gotLab;
}
