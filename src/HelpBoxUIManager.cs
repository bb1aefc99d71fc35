/*
 * Runs the help overlay: each screen's button passes that screen's HelpBoxItemComponents array to
 * ShowHelpBoxScreen, which spawns one HelpBoxItem marker per entry at its anchor and destroys the
 * markers when the overlay closes. The markers share the text panel and size settings held here.
 * The deck builder and home buttons set a flag, so closing returns through that screen's
 * HelpOptionsButtonPressed. While enabled it listens for GameManager's connection event and sends
 * the UI Home on a disconnect, and in the main gameplay scene Escape closes the overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HelpBoxUIManager : Singleton<HelpBoxUIManager>
{
    [Header("Main")]
    public GameObject helpBoxPanel;
    public GameObject helpBoxHolder;

    public GameObject helpBoxTextPanel;
    public Text helpBoxText;
    public GameObject helpBoxPrefab;

    private List<GameObject> helpBoxesList;
    /// <summary>
    /// Set by the deck builder and home buttons and cleared by the back button, which checks them
    /// to decide where to return.
    /// </summary>
    private bool cameFromDeckBuilder;
    private bool cameFromHomeScreen;

    [Header("Settings")]
    public int addToBoxPos = 20;
    /// <summary>
    /// Each marker reads these once in its own Start.
    /// </summary>
    public float textBoxTall = 120f;
    public float textBox1LineHeight = 50f;
    public float textBox1WordWidth = 60f;

    void Start()
    {
    }

    void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled or destroyed manager stops receiving
        // the static event.
        GameManager.onIsConnected += ConnectionStatusChanged;
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    void Update()
    {
    }

    void LateUpdate()
    {
        // Escape counts as back only while the overlay is open and the main gameplay scene is
        // running.
        if (helpBoxPanel.activeSelf == true)
        {
            if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    HelpBoxScreenBackButtonPressed();
                }
            }
        }
    }

    void ConnectionStatusChanged(bool isConnected)
    {
        if (isConnected == false)
        {
            // Any disconnect sends the UI to Home; regaining the connection does nothing here.
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true, null);
            return;
        }
    }

    public void ShowHelpBoxScreen(bool show, HelpBoxItemComponents[] _helpBoxItems)
    {
        // Closing ignores the array, so null can be passed when hiding.
        helpBoxPanel.SetActive(show);
        if (show)
        {
            PopulateHelpBoxes(_helpBoxItems);
        }
        else
        {
            ClearHelpBoxList();
        }

    }

    private void PopulateHelpBoxes(HelpBoxItemComponents[] helpBoxItems)
    {
        // Each opening replaces the list, so ClearHelpBoxList destroys only markers from the
        // latest opening.
        helpBoxesList = new List<GameObject>();

        for (int i = 0; i < helpBoxItems.Length; i++)
        {
            GameObject newHelpBox;
            newHelpBox = UnityEngine.Object.Instantiate(helpBoxPrefab);
            // Parented with worldPositionStays false and then moved to the anchor's world
            // position, so the marker sits over its target whatever the holder's transform is.
            newHelpBox.transform.SetParent(helpBoxHolder.transform, false);
            newHelpBox.transform.position = helpBoxItems[i].objectToParentTo.transform.position;

            HelpBoxItem newHelpBoxItem;
            // The prefab must carry a HelpBoxItem; its three fields receive this entry's key,
            // position and shape.
            newHelpBoxItem = newHelpBox.GetComponent<HelpBoxItem>();
            newHelpBoxItem.textBoxContents = helpBoxItems[i].helpBoxTextKey;
            newHelpBoxItem.helpBoxTextPos = helpBoxItems[i].helpBoxTextPos;
            newHelpBoxItem.helpBoxTextShape = helpBoxItems[i].helpBoxTextShape;

            helpBoxesList.Add(newHelpBox);

        }
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void CollectionScreenHelpBoxButtonPressed()
    {
        ShowHelpBoxScreen(true, Singleton<CollectionsScreenUIManager>.Instance.helpBoxItems);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void SellScreenHelpBoxButtonPressed()
    {
        ShowHelpBoxScreen(true, Singleton<SellScreenUIManager>.Instance.helpBoxItems);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void DeckBuilderHelpBoxButtonPressed()
    {
        cameFromDeckBuilder = true;
        ShowHelpBoxScreen(true, Singleton<DeckBuilderUIManager>.Instance.helpBoxItems);

    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void StoreScreenHelpBoxButtonPressed()
    {
        ShowHelpBoxScreen(true, Singleton<StoreScreenUIManager>.Instance.helpBoxItems);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void PVPCreatureScreenHelpBoxButtonPressed()
    {
        ShowHelpBoxScreen(true, Singleton<PVPCreatureScreenUIManager>.Instance.pvpKeyHelpBoxItems);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void CreatureScreenHelpBoxButtonPressed()
    {
        ShowHelpBoxScreen(true, Singleton<PVPCreatureScreenUIManager>.Instance.helpBoxItems);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void EventRewardScreenHelpBoxButtonPressed()
    {
        ShowHelpBoxScreen(true, Singleton<EventScreenUIManager>.Instance.helpBoxItems);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void HomeScreenHelpBoxButtonPressed()
    {
        cameFromHomeScreen = true;
        ShowHelpBoxScreen(true, Singleton<HomeScreenUIManager>.Instance.helpBoxItems);

    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void HelpBoxTextPressed()
    {
        // Hides only the text, leaving the markers in place for another tap.
        helpBoxTextPanel.SetActive(false);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void HelpBoxScreenBackButtonPressed()
    {
        helpBoxPanel.SetActive(false);
        helpBoxTextPanel.SetActive(false);
        // Markers are destroyed before control returns to the deck builder or home screen.
        ClearHelpBoxList();

        // Make sure not to call ChangeState to Back to Deckbuilder, as this will mess up the DeckBuilder flow, and likely SegFault
        if (cameFromDeckBuilder)
        {
            Singleton<DeckBuilderUIManager>.Instance.HelpOptionsButtonPressed();
            cameFromDeckBuilder = false;
        }

        if (cameFromHomeScreen)
        {
            Singleton<HomeScreenUIManager>.Instance.HelpOptionsButtonPressed();
            cameFromHomeScreen = false;
        }
    }

    private void ClearHelpBoxList()
    {
        // The list is null until the first opening, so closing before then does nothing; Destroy
        // removes the markers at the end of the frame, and the list is then emptied.
        if (helpBoxesList != null)
        {
            if (helpBoxesList.Count > 0)
            {
                foreach (GameObject item in helpBoxesList)
                {
                    Destroy(item);
                }

                helpBoxesList.Clear();
            }
        }
    }
}
