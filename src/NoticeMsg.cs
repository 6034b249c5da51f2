/*
 * Scrolls the server's system notification right to left across a label, fetching a new one
 * whenever the previous one has scrolled away. While tutorial 100 is active the text is kept
 * empty. Tapping the label opens any link under the tap.
 */
using UnityEngine;

public class NoticeMsg : MonoBehaviour
{
	public float v;

	private UILabel label;

	private int minX;

	private int maxX = 650;

	private string text;

	private void Start()
	{
		label = GetComponent<UILabel>();
		label.text = string.Empty;
		// Scrolling ends once the label's right edge is past the left side; with maxX 650 and a
		// width of 300, minX is -950.
		minX = -(maxX + label.width);
		base.transform.localPosition = new Vector3(maxX, 0f, 0f);
		UIEventListener.Get(label.gameObject).onClick = OnClickURL;
	}

	private void Update()
	{
		if (TutorialManager.Instance.TutorialID == 100)
		{
			text = (label.text = string.Empty);
		}
		else if (string.IsNullOrEmpty(text))
		{
			label.text = (text = ServerData.GetSystemNotification());
			// minX is recomputed because the label's width changes with the new text.
			minX = -(maxX + label.width);
		}
		if (!string.IsNullOrEmpty(text))
		{
			base.transform.Translate(Vector3.left * v * Time.deltaTime);
			if (base.transform.localPosition.x < (float)minX)
			{
				label.text = (text = string.Empty);
				base.transform.localPosition = new Vector3(maxX, 0f, 0f);
			}
		}
	}

	private void OnClickURL(GameObject go)
	{
		string urlAtPosition = label.GetUrlAtPosition(UICamera.lastWorldPosition);
		Application.OpenURL(urlAtPosition);
	}
}
