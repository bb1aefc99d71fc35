/*
 * Holds the menu panel and one notification object per menu entry: home, quests, inbox, card
 * packs, sell, enhance, evolve, formations, collections, dens, help and settings. The button
 * handler methods are the targets for those entries' UI events and contain no logic in this class.
 * Start and Update are likewise empty.
 */
using UnityEngine;
using UnityEngine.Internal;

using UnityEngine.UI;

public class MenuScreenUIManager : Singleton<MenuScreenUIManager>
{

    public GameObject menuPanel;

    void Start()
    {

    }

    void Update()
    {

    }

    public void MenuScreenHomeButtonPressed()
    {

    }

    public void MenuScreenQuestsButtonPressed()
    {

    }

    public void MenuScreenInboxButtonPressed()
    {

    }

    public void MenuScreenCardPacksButtonPressed()
    {

    }

    public void MenuScreenSellButtonPressed()
    {

    }

    public void MenuScreenEnhanceButtonPressed()
    {

    }

    public void MenuScreenEvolveButtonPressed()
    {

    }

    public void MenuScreenFormationsButtonPressed()
    {

    }

    public void MenuScreenCollectionsButtonPressed()
    {

    }

    public void MenuScreenDensButtonPressed()
    {

    }

    public void MenuScreenHelpButtonPressed()
    {

    }

    public void MenuScreenSettingsButtonPressed()
    {

    }

    public void MenuScreenBackButtonPressed()
    {
        
    }

    /// <summary>
    /// Nothing in this class shows or hides these objects; they pair by name with the handlers
    /// above.
    /// </summary>
    public GameObject notifHome;
    public GameObject notifQuests;
    public GameObject notifInbox;
    public GameObject notifCardPacks;
    public GameObject notifSell;
    public GameObject notifEnhance;
    public GameObject notifEvolve;
    public GameObject notifFormations;
    public GameObject notifCollections;
    public GameObject notifDens;
    public GameObject notifHelp; 
    public GameObject notifSettings;
}
