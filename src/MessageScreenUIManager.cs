/*
 * Shows a text message panel that hides itself after a timeout based on the message's length.
 * Localized variants look up the text by key before showing it. Pressing the panel hides it.
 */
using UnityEngine;

using UnityEngine.UI;


public class MessageScreenUIManager : Singleton<MessageScreenUIManager>
{
	public GameObject messagePanel;
	public Text messageText;
	private float messagePanelTimer = 0f;
	private float messagePanelTimeoutLimit = 20f;

	void Update()
	{
		if (messagePanel.activeSelf)
		{
			// The timer runs only while the panel is active; ShowMessagePanel resets it on each
			// show.
			messagePanelTimer += Time.deltaTime;

			if (messagePanelTimer > messagePanelTimeoutLimit)
			{
				ShowMessagePanel(false, string.Empty);
			}
		}
	}

	public void ShowMessagePanel(bool show, string message, bool autoHide = true)
	{
		messagePanel.SetActive(show);
		messageText.text = message;

		if (show)
		{
			messagePanelTimer = 0f;

			if (autoHide)
			{
				// About 12 characters per second with a 2-second floor. For example, 60 characters
				// give 5 seconds and 12 characters give 2 seconds.
				messagePanelTimeoutLimit = Mathf.Max(2f, message.Length / 12f);
			}
			else
			{
				// Large enough that the panel in practice stays until pressed or hidden by code.
				messagePanelTimeoutLimit = 1000000f;
			}
		}
	}

	public void ShowMessagePanelLocalized(bool show, string key, bool autoHide = true)
	{
		ShowMessagePanel(show, I2.Loc.ScriptLocalization.Get(key, false), autoHide);
	}

	public void ShowMessagePanelLocalizedPlusNameAtFront(bool show, string name, string key, bool autoHide = true)
	{
		// The name is joined directly to the text, with no separator added.
		ShowMessagePanel(show, name + I2.Loc.ScriptLocalization.Get(key, false), autoHide);
	}

	public void MessagePanelPressed()
	{
		ShowMessagePanel(false, string.Empty);
	}
}
