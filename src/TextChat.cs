using UnityEngine;

/// <summary>
/// Scrolling chat lines of a room: each message is one line of the text list.
/// </summary>
public class TextChat : MonoBehaviour
{
    public UITextList textList;

    public void MsgOutput(string msg)
    {
        textList.Add(msg);
    }

    public void Clear()
    {
        textList.Clear();
    }
}
