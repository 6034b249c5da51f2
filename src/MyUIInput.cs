using UnityEngine;

public class MyUIInput : UIInput
{
	private string exceptChars = string.Empty;

	public void SetExcept(string chars)
	{
		exceptChars = chars;
	}

	public void Start()
	{
		base.Start();
		EventDelegate.Add(base.onChange, OnChange);
	}

	/// <summary>
	/// Runs on every edit. Markup and characters the label's font cannot draw become '*' (the chars
	/// passed to SetExcept are kept), then sensitive words are masked.
	/// </summary>
	private void OnChange()
	{
		string legalString = MyUtils.GetLegalString(base.value, base.label.bitmapFont, banNoGlyph: true, exceptChars);
		base.value = Utility.ReplaceSensitiveWords(legalString);
	}

	private void OnSubmit()
	{
	}
}
