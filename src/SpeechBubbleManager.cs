using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// The one speech bubble of the tutorial, the home screen and the journey hints. It stands on the
/// anchor it is given, follows it, and opens away from the corner its tail is in. It closes when
/// the anchor's screen goes away.
/// </summary>
public class SpeechBubbleManager : Singleton<SpeechBubbleManager>
{
	public GameObject speechBubblePanel;
	public RectTransform bubbleRect;
	public Text bubbleText;
	/// <summary>
	/// Active exactly while a bubble is up, so callers read its activeSelf.
	/// </summary>
	public Image bubbleTail;

	private Transform currentAnchor;
	private bool hideOnPress;

	void LateUpdate()
	{
		if (!bubbleTail.gameObject.activeSelf)
		{
			return;
		}
		if (currentAnchor == null || !currentAnchor.gameObject.activeInHierarchy)
		{
			HideSpeechBubble();
			return;
		}
		bubbleRect.position = currentAnchor.position;
	}

	/// <summary>
	/// term is an I2 term. With hideWhenPressed false a tap on the bubble leaves it up, and only its
	/// anchor going away or HideSpeechBubble closes it.
	/// </summary>
	public void ShowSpeechBubble(bool show, string term, Transform anchor, SpeechBubbleOrientation orientation, bool hideWhenPressed = true)
	{
		if (!show)
		{
			HideSpeechBubble();
			return;
		}

		currentAnchor = anchor;
		hideOnPress = hideWhenPressed;
		bubbleText.text = ScriptLocalization.Get(term);

		bool top = orientation == SpeechBubbleOrientation.topLeft || orientation == SpeechBubbleOrientation.topRight;
		bool right = orientation == SpeechBubbleOrientation.topRight || orientation == SpeechBubbleOrientation.bottomRight;
		// The tail's corner is the pivot, so a bottom tail opens the bubble upward and a right tail
		// opens it to the left; the tail is mirrored into that corner.
		bubbleRect.pivot = new Vector2(right ? 1f : 0f, top ? 1f : 0f);
		bubbleTail.transform.localScale = new Vector3(right ? -1f : 1f, top ? -1f : 1f, 1f);
		bubbleRect.position = anchor.position;

		speechBubblePanel.SetActive(true);
		bubbleTail.gameObject.SetActive(true);
	}

	public void HideSpeechBubble()
	{
		speechBubblePanel.SetActive(false);
		bubbleTail.gameObject.SetActive(false);
		currentAnchor = null;
	}

	/// <summary>
	/// UI BUTTON
	/// </summary>
	public void BubblePressed()
	{
		if (hideOnPress)
		{
			HideSpeechBubble();
		}
	}
}
