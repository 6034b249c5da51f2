using System;
using UnityEngine;

/// <summary>
/// Modal prompt with two values (for the password: the old one, then the new one); the caller gets
/// the window on submit, reads content_txt and content2_txt, and closes it.
/// </summary>
public class ModifyWin : MonoBehaviour
{
    public UILabel title_txt;
    public UIInput content_txt;
    public UIInput content2_txt;
    public UIButton btn_submit;
    public UIButton btn_close;

    private Action<ModifyWin> onSubmit;

    void Awake()
    {
        btn_submit.onClick.Add(new EventDelegate(Submit));
        btn_close.onClick.Add(new EventDelegate(Close));
    }

    private void Submit()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (onSubmit != null)
            onSubmit(this);
    }

    public void Close()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("ModifyWin");
    }

    public static ModifyWin Init(string title, string content, UIInput.InputType inputType, Action<ModifyWin> onSubmit)
    {
        ModifyWin win = MyPage.RootPopUp("ModifyWin").GetComponent<ModifyWin>();
        win.title_txt.text = title;
        win.content_txt.value = content;
        win.content2_txt.value = content;
        win.content_txt.inputType = inputType;
        win.content2_txt.inputType = inputType;
        win.onSubmit = onSubmit;
        return win;
    }
}
