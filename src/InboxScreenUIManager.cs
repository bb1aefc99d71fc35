/*
 * Holds the inbox panel and slot prefab references and the handlers that the inbox screen's
 * buttons call.
 */
using UnityEngine;
using UnityEngine.UI;

public class InboxScreenUIManager : Singleton<InboxScreenUIManager>
{
	public GameObject inboxPanel;
	public GameObject inboxSlotPrefab;

	public void InboxScreenReceiveAllButtonPressed()
	{
	}

	public void InboxScreenMenuButtonPressed()
	{
	}

	public void InboxScreenBackButtonPressed()
	{
	}
}
