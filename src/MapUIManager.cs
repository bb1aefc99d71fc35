/*
 * Controls the map screen panel and its back button, sets up pagination dots for the creature
 * count, and launches PVP. The PVP button always sends an analytics event. It then opens the PVP
 * creature screen for the creature last set through SetPvpCreature, but only when the character
 * deck is non-empty and the player is connected and authenticated.
 */
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;

public class MapUIManager : Singleton<MapUIManager>
{
	public GameObject mapPanel;
	public GameObject mapMainCamera;
	public PaginationDotView pagination;

    public RectTransform lockIcon;

    [Header("PVP Button Details")]
    public Text pvpButtonCreatureText;
    public Image pvpButtonCreatureImage;
    public Image pvpButtonCreatureEyeImage;
    public Image[] pvpButtonKeys;

    /// <summary>
    /// Stays 0 until SetPvpCreature is called.
    /// </summary>
    private int selectedCreatureID = 0;

	void Awake () {

		// Falls back to MapManager's camera when none is set in the inspector.
		if (mapMainCamera == null)
		{
			mapMainCamera = Singleton<MapManager>.Instance.camTransform.gameObject;
		}
	}

	public void ShowMapScreen(bool show)
	{
		mapPanel.SetActive(show);
	}

	public void BackButtonPressed()
	{
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true, null);
	}

    public void InitPagination(int creatureCount)
    {
        pagination.InitWithDotCount(creatureCount);
    }

    public void PVPBattleButtonPressed()
    {
		// Sent before the checks below, so it is recorded even when the screen does not open.
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_pvp_creatures_screen", 1);

		// A null or empty deck returns silently, with no message shown.
		if (SingletonPersistent<GameManager>.Instance.currentCharacterDeck == null || SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length == 0)
        {
            return;
        }

        if (SingletonPersistent<GameManager>.Instance.ConnectedToServer && SingletonPersistent<GameManager>.Instance.UserAuthenticated)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true, selectedCreatureID);
        }
    }

    public void SetPvpCreature(int creatureID)
    {
        selectedCreatureID = creatureID;
    }
}
