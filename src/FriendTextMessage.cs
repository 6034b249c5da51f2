/*
 * Shows a string in one label and returns that label's height as the entry's height.
 */
using UnityEngine;

public class FriendTextMessage : FriendMessageBase
{
    public UILabel content_txt;

    public override float Initial(object obj)
    {
        string s = obj as string;

        content_txt.text = s;

        float height = content_txt.height;

        return height;
    }
}
