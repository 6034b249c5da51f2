// Stand-in for the native plug-in bridge MobileNative (its native dialog): see README.md.
using System;
using UnityEngine;

/// <summary>A native dialog drawn with OnGUI: its title, message and buttons; a pressed button
/// closes it, then runs its action.</summary>
public class NativePrompt : MonoBehaviour
{
    string title, message;
    string[] buttons;
    Action[] actions;

    public static NativePrompt Show(string title, string message, string[] buttons, Action[] actions)
    {
        NativePrompt prompt = new GameObject("NativePrompt").AddComponent<NativePrompt>();
        prompt.title = title;
        prompt.message = message;
        prompt.buttons = buttons;
        prompt.actions = actions;
        return prompt;
    }

    void OnGUI()
    {
        if (!string.IsNullOrEmpty(title)) GUILayout.Label(title);
        GUILayout.Label(message);
        for (int i = 0; i < buttons.Length; i++)
        {
            if (string.IsNullOrEmpty(buttons[i]) || !GUILayout.Button(buttons[i])) continue;
            Destroy(gameObject);
            if (actions[i] != null) actions[i]();
            return;
        }
    }
}
