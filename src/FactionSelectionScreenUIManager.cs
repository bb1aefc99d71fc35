/*
 * Runs the first-time faction pick and the Facebook login tab. Pressing one of three bottles locks
 * the buttons. DrinkingPoison then fills that bottle along drinkTime, and Fainting fades a black
 * blocker in over one second. StartNewGame stores the faction and a random leader card, then
 * either loads the tutorial scene or logs the player in. ComeTo fades a second blocker out. The
 * Facebook tab slides by its own height, scaled to the screen. The results panel shows the
 * player's name, faction icon and leader card.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.UI;

public class FactionSelectionScreenUIManager : Singleton<FactionSelectionScreenUIManager>
{
    [Header("Main Window Panels")]
    public GameObject factionSelectionPanel;
    public GameObject factionSelectionResultPanel;
    public GameObject facebookPanel;

    [Header("Card Received Panel")]
    public Text playerNameText;
    public Image leaderCardImage;
    public Image leaderCardRangeIcon;
    public Image playerFactionIcon;
    public Image starBackgroundFill;

    [Header("Poison Sprites")]
    public Image miseryPoison;
    public Image mayhemPoison;
    public Image mischiefPoison;

    public Image miseryPoisonShadow;
    public Image mayhemPoisonShadow;
    public Image mischiefPoisonShadow;

    [Header("Facebook Tab")]
    public GameObject facebookScreenBlocker;
    private Image facebookScreenBlockerImage;

    public GameObject facebookIcon;
    public GameObject facebookLoadBar;
    /// <summary>
    /// Set in Start to the Facebook panel's rect height; this is how far the tab slides.
    /// </summary>
    private float distanceToMove = 0;

    [Header("Fade out")]
    public GameObject introLoadingScreenBlocker;
    private Image introLoadingScreenBlockerImage;

    [Header("Timers")]
    public AnimationCurve drinkTime;
    public AnimationCurve facebookCrawlTime;

    /// <summary>
    /// Set for the whole slide, so the open and close buttons ignore presses until it finishes.
    /// </summary>
    private bool facebookTabIsAnimating;

    private FactionType factionChosen = FactionType.None;

    private bool factionClicked;     //prevents spamming the 3 faction buttons

    /// <summary>
    /// The chosen bottle's fill amount at the moment it is pressed; the drink curve scales this
    /// value down.
    /// </summary>
    private float startFill = 1f;

    void Start()
    {
        distanceToMove = facebookPanel.GetComponent<RectTransform>().rect.height;
        facebookScreenBlockerImage = facebookScreenBlocker.GetComponent<Image>();
        introLoadingScreenBlockerImage = introLoadingScreenBlocker.GetComponent<Image>();
    }

    IEnumerator DrinkingPoison()
    {
        // Runs until the time of drinkTime's last key, so the curve needs at least one key.
        for (float t = 0; t < drinkTime.keys[drinkTime.keys.Length - 1].time; t += Time.deltaTime)
        {
            float alpha = drinkTime.Evaluate(t);
            UpdatePoisonBars(alpha);
            yield return null;
        }
        // Once the drink finishes, the faint starts.
        StartCoroutine(Fainting());
        yield return null;
    }

    IEnumerator Fainting()
    {
        facebookScreenBlocker.SetActive(true);
        // The blocker's alpha equals the elapsed time, rising from 0 to 1 over one second.
        for (float t = 0, totalTime = 1; t < totalTime; t += Time.deltaTime)
        {
            float alpha = drinkTime.Evaluate(t);
            UpdateScreenFlicker(t);
            yield return null;
        }
        // ComeTo runs up to its first yield right away, turning on the intro blocker at full black
        // before StartNewGame shows the splash screen.
        StartCoroutine(ComeTo());
        StartNewGame();
        yield return null;
    }

    IEnumerator ComeTo()
    {
        introLoadingScreenBlocker.SetActive(true);
        // Counts down from 1 to 0, so the intro blocker fades out over about one second; then both
        // blockers are turned off.
        for (float t = 1, totalTime = 0; t > totalTime; t -= Time.deltaTime)
        {
            float alpha = drinkTime.Evaluate(t);
            UpdateIntroLoadingScreenFlicker(t);
            yield return null;
        }
        introLoadingScreenBlocker.SetActive(false);
        facebookScreenBlocker.SetActive(false);
        yield return null;
    }

    public void UpdateScreenFlicker(float alpha)
    {
        facebookScreenBlockerImage.color = new Color(0, 0, 0, alpha);
    }
    public void UpdateIntroLoadingScreenFlicker(float alpha)
    {
        introLoadingScreenBlockerImage.color = new Color(0, 0, 0, alpha);
    }

    IEnumerator ShowFacebookTab(bool show)
    {
        
        Vector3 startLocationOne = facebookPanel.transform.position;
        Vector3 startLocationTwo = facebookLoadBar.transform.position;
        facebookTabIsAnimating = true;
        int facebookTabDirection = -1;
        // Direction +1 slides the tab up to open it, and -1 slides it down to close it.
        if (show) { facebookTabDirection = 1; }

        float t = 0;
        bool animationComplete = false;
        while (!animationComplete)
        {
             
            // t is clamped to the last key's time, so the last frame lands exactly on the curve's
            // end value and the loop stops.
            if (t > facebookCrawlTime.keys[facebookCrawlTime.keys.Length - 1].time)
            {
                t = facebookCrawlTime.keys[facebookCrawlTime.keys.Length - 1].time;
                
                animationComplete = true;
            }
            // The offset is the curve value times the panel height times the screen's height
            // ratio. For example, with a curve value of 1, a 200-unit panel and a 2160-pixel
            // screen against a 1080 reference, the tab moves 400 units.
            facebookPanel.transform.position = startLocationOne + (facebookCrawlTime.Evaluate(t)) * (facebookTabDirection * Vector3.up) * distanceToMove * (Screen.height / SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution.y);
            
            t += Time.deltaTime;
            yield return null;
        }
        facebookTabIsAnimating = false;
        yield return null;
    }

    /// <summary>
    /// Drink time increases. Sprites increases.
    /// </summary>
    public void UpdatePoisonBars(float percentage)
    {
        // The fill is startFill times the curve value. For example, 0.8 times 0.5 gives 0.4. Only
        // the chosen bottle and its shadow change.
        float adjustedAlpha = startFill * percentage;
        if (factionChosen == FactionType.Misery)
        {
            miseryPoison.fillAmount = adjustedAlpha;
            miseryPoisonShadow.fillAmount = adjustedAlpha;
        }
        else if (factionChosen == FactionType.Mischief)
        {
            mischiefPoison.fillAmount = adjustedAlpha;
            mischiefPoisonShadow.fillAmount = adjustedAlpha;
        }
        else if (factionChosen == FactionType.Mayhem)
        {
            mayhemPoison.fillAmount = adjustedAlpha;
            mayhemPoisonShadow.fillAmount = adjustedAlpha;
        }
    }

    public void ShowFactionSelectionPanel(bool show)
    {
        factionSelectionPanel.SetActive(show);
    }

    public void ShowFactionSelectionResultsPanel(bool show)
    {
        factionSelectionResultPanel.SetActive(show);

        if (show)
        {
            // Showing this panel turns off the loading screen. Hiding it unloads the leader image
            // that was loaded from Resources.
            Singleton<LoadingScreenUIManager>.Instance.Loading(false);
            playerNameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
            playerFactionIcon.sprite = SingletonPersistent<GameManager>.Instance.factionIconSprites[(int)SingletonPersistent<GameManager>.Instance.playerStats.playerFaction];
            playerFactionIcon.SetNativeSize();

            // The leader card is looked up in the master deck by the player's stored leaderCardID;
            // its range icon comes from its range enum.
            int cardID = (int)SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID;
            Card leaderCard = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[cardID];
            leaderCardRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[cardID].range];
            leaderCardImage.sprite = Resources.Load<Sprite>("CardImages/" + SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[cardID].fileName + "_512");
            // Star background height is 160 plus 62 for each rarity above 1. For example, rarity 1
            // gives 160 and rarity 3 gives 284.
            starBackgroundFill.rectTransform.sizeDelta = new Vector2(starBackgroundFill.rectTransform.sizeDelta.x, 160 + ((leaderCard.rarity - 1) * 62));
        }
        else {
                     
            Resources.UnloadAsset(leaderCardImage.sprite);

        }
    }

    public void FactionButtonPressed(int factionID)
    {
        if (factionClicked) { return; }

        // IDs 0, 1 and 2 each record their bottle's fill and send an analytics event. Any other ID
        // keeps the previous startFill but still locks the buttons and starts drinking.
        if (factionID == 0)
        {
            startFill = miseryPoison.fillAmount;
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_faction_bottle_picked", "Misery Potion");
        }
        else if (factionID == 1)
        {
            startFill = mayhemPoison.fillAmount;
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_faction_bottle_picked", "Mayhem Potion");
        }
        else if (factionID == 2)
        {
            startFill = mischiefPoison.fillAmount;
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_faction_bottle_picked", "Mischief Potion");
        }

        // factionClicked is only ever set to true, so after the first press every later press
        // returns early.
        factionClicked = true;
        factionChosen = (FactionType)factionID;
        StartCoroutine(DrinkingPoison());
    }

    public void FacebookButtonClicked()
    {
        if (facebookTabIsAnimating) { return; }
        StartCoroutine(ShowFacebookTab(true));
        // The blocker is turned on or off at once, while the tab is still sliding.
        facebookScreenBlocker.SetActive(true);
    }

    public void HideFacebookTab()
    {
        if (facebookTabIsAnimating) { return; }
        StartCoroutine(ShowFacebookTab(false));
        facebookScreenBlocker.SetActive(false);
    }

    public void LoadGameFromFacebook()
    {
        Debug.Log("Loading Game from Facebook");
        // GameManager.CheckIfFacebookPlayerExistsOnServer is passed as the callback for the
        // Facebook login.
        SingletonPersistent<SocialManager>.Instance.CallFBLogin(SingletonPersistent<GameManager>.Instance.CheckIfFacebookPlayerExistsOnServer, null);
    }

    void StartNewGame()
    {
        Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(true);
        Debug.Log("START GAME WITH FACTION " + factionChosen);
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("Starting New Game");
        SingletonPersistent<GameManager>.Instance.playerStats.playerFaction = factionChosen;
        int totalLeaderOptions = SingletonPersistent<GameManager>.Instance.leaderCardIDs.GetLength(1);
        // Picks a leader from the faction's row of leaderCardIDs. The column is random, and
        // Random.Range with ints excludes its upper limit, so any column from 0 to
        // totalLeaderOptions minus 1 can come up.
        SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID = SingletonPersistent<GameManager>.Instance.leaderCardIDs[(int)factionChosen, Random.Range(0, totalLeaderOptions)];

        // The tutorial path starts intro music and loads a scene asynchronously; otherwise the
        // player is logged in with the chosen faction.
        if (SingletonPersistent<GameManager>.Instance.loadTutorial)
        {
            SingletonPersistent<AudioManager>.Instance.BeginIntroMusic(true);
            StartCoroutine (LoadLevelAsync ());
        }
        else {
            SingletonPersistent<GameManager>.Instance.LoginPlayer(factionChosen);
            
        }	
    }

    IEnumerator LoadLevelAsync ()
    {
        AsyncOperation async = Application.LoadLevelAsync (2);                  //begin loading the tutorial screen
        // The splash screen updates itself while the scene load runs.
        Singleton<SplashScreenUIManager>.Instance.UpdateWhileAsyncLevelLoad();

        yield return async;
        Debug.Log("Loading complete");
    }
}
