/*
 * Runs the home screen of the main gameplay scene. It fills the version label, badges and player
 * info from the persistent GameManager, and turns button presses into UI state changes, analytics
 * events and calls on other singleton managers. It also toggles its own side panels. Escape
 * handling is split across two phases of a frame: Update opens the quit prompt only when no side
 * panel is open, and LateUpdate then closes an open panel, so one press never does both.
 * ShowHomeScreen is the way back to home, and is also run when GameManager reports a lost
 * connection. PlayerPrefs keys record one-time prompts and the dev-server choice across sessions.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class HomeScreenUIManager : Singleton<HomeScreenUIManager>
{
	/// <summary>
	/// Root of the home buttons; Update checks that it is active before treating Escape as a quit
	/// request, and ShowRateAppScreen hides it while the rate prompt is up.
	/// </summary>
	public GameObject homePanel;
	/// <summary>
	/// Filled with localized text through UpdateConnectionStatus, for example the lost-connection
	/// message.
	/// </summary>
	public Text connectionStatus;
	public Text gameVersionText;
    /// <summary>
    /// Set from the logged-in player's stats in LoggedIntoAccount.
    /// </summary>
    public Text customerServiceID;

	[Header("Player Profile")]
	public Image leaderCardImage;
	public Text playerLevelText;
	public Text playerNameText;

	[Header("Debug Panel")]
	public GameObject debugPanel;
	public GameObject debugCreateTestAccountsButton;

    [Header("Credits Panel")]
    public GameObject creditsPanel;

	[Header("Settings Panel")]
	public GameObject settingsPanel;
	public GameObject settingsAchievementButton;

	[Header("Google Play Panel")]
	public GameObject googlePlayPanel;

	[Header("Languages Panel")]
	public GameObject languagesPanel;

	[Header("Home Buttons")]
	public GameObject cardPackButton;
	public GameObject deckBuilderButton;
    public Transform deckBuilderSpeechBubbleAnchor;
	public GameObject collectionsButton;
	public GameObject settingsButton;
	public GameObject googlePlayButton;
	public GameObject iosGameCenterButton;

	/// <summary>
	/// Badge over the card pack button, shown with the summed ticket count by
	/// UpdateTicketMiniNotification and hidden at zero.
	/// </summary>
	public GameObject cardPackTicketNotification;
	public Text cardPackTicketNotificationText;

	/// <summary>
	/// Badge over the journey button; its number is the count of keyStealers entries, set in
	/// UpdateJourneyNotification.
	/// </summary>
	public GameObject journeyNotification;
	public Text journeyNotificationText;

    /// <summary>
    /// Tutorial markers turned on by StartTriggerOnePartOne and StartTriggerTwoDeckBuilder while
    /// their PlayerPrefs flag is unset, and turned off through the matching Set...ToDisabled
    /// methods.
    /// </summary>
    public GameObject journeyTriggerOneNotification;
    public GameObject deckbuilderTriggerTwoNotification;

	[Header("Feedback")]
	public GameObject feedbackPanel;
	/// <summary>
	/// The text "EMAIL" doubles as this field's reset value, and SendFeedbackButtonPressed rejects
	/// it as an address.
	/// </summary>
	public InputField feedbackEmailField;
	public InputField feedbackMessageField;

    [Header("For EveryPlay")]
    public Button everyPlayRecordOptionButton;
    public Text everyPlayRecordOptionButtonText;
    public GameObject everyPlayPanel;

    [Header("Rate My App")]
    public GameObject rateMyAppPanel;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;

    [Header("Other")]
    public GameObject helpOptionsPanel;
    /// <summary>
    /// Resized and moved according to screen aspect each time HelpOptionsButtonPressed runs.
    /// </summary>
    public RectTransform helpOptionPanelRectTransform;
    public GameObject helpButtonSpeechBubbleAnchor;

    /// <summary>
    /// Sizes for the help options panel: the wide one is used at camera aspect up to 0.565, the
    /// narrow one above that.
    /// </summary>
    Vector2 helpOptionsWidthPhone = new Vector2(750, 275);
    Vector2 helpOptionsWidthTablet = new Vector2(440, 275);
    Vector2 pivotBottomRight = new Vector2(1,0);
    Vector2 pivotMiddleCenter = new Vector2(0.5f,0.5f);

    /// <summary>
    /// Local positions for the help options panel, picked by aspect: phone up to 0.565, the first
    /// tablet position up to 0.67, the second above.
    /// </summary>
    Vector2 helpOptionsPositionPhone = new Vector2(0, -511);
    Vector2 helpOptionsPositionTablet23 = new Vector2(170, -465);
    Vector2 helpOptionsPositionTablet34 = new Vector2(225, -465);

	void Start()
	{
		googlePlayButton.SetActive(false);
		iosGameCenterButton.SetActive(false);

        // Each trigger checks its own PlayerPrefs flag, so calling both on every start shows only
        // the markers that were never cleared.
        StartTriggerOnePartOne();
        StartTriggerTwoDeckBuilder();

        // this should be set to not active at all times in the final game
        if(debugCreateTestAccountsButton != null)
        {   
            debugCreateTestAccountsButton.SetActive(false);
        }

		// The label is rebuilt from the version string and then suffixed, so a staging build with
		// the dev server flag on reads "<version>-Staging-Dev".
		gameVersionText.text = SingletonPersistent<GameManager>.Instance.gameVersion;

		// make sure we're displaying the right server
		if(SingletonPersistent<GameManager>.Instance.currentServer == ServerType.Staging)
		{
			gameVersionText.text += "-Staging";
		}
		
		if(SingletonPersistent<GameManager>.Instance.useDevelopmentServer)
		{
			gameVersionText.text += "-Dev";
		}

		googlePlayButton.SetActive(true);
	}

	void OnEnable()
	{
		// Subscribing here and removing in OnDisable keeps a disabled manager from being called
		// and stops re-enabling from adding a second handler.
		GameManager.onIsConnected += ConnectionStatusChanged;
	}

	void OnDisable()
	{
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	/// <summary>
	/// Escape asks to quit only on the home panel, with the store closed and no settings, credits
	/// or feedback panel open. Those panels are closed in LateUpdate, which runs after Update in
	/// the same frame, so the press that closes a panel cannot also open the quit prompt.
	/// </summary>
	void Update()
	{
		// check for android back button for homescreen
        if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene  &&
		   Input.GetKeyDown(KeyCode.Escape) 					&& 
		   homePanel.activeSelf == true  					&&
		   Singleton<StoreScreenUIManager>.Instance.IsStoreActive() == false)
		{
			if(settingsPanel.activeSelf == false &&
			   creditsPanel.activeSelf == false  &&
			   feedbackPanel.activeSelf == false)
			{
                Singleton<QuitConfirmScreenUIManager>.Instance.ShowQuitConfirm(true);
			}
		}
	}

    /// <summary>
    /// Closes one open panel per Escape press, checked in this order: settings (only when credits
    /// and feedback are both closed), then credits, then feedback. Running after Update lets Update
    /// still see the panel open and skip the quit prompt for that press.
    /// </summary>
    void LateUpdate()
    {
        // check for android back button for homescreen
        if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene &&
           Input.GetKeyDown(KeyCode.Escape))
        {
            if(settingsPanel.activeSelf == true && creditsPanel.activeSelf == false && feedbackPanel.activeSelf == false)
            {
                SettingsButtonPressed();
            }
            else if(creditsPanel.activeSelf)
            {
                CreditsButtonPressed();
            }
            else if(feedbackPanel.activeSelf == true) 
            {
                CancelFeedbackButtonPressed();
            }
            
        }
    }

	/// <summary>
	/// Only a lost connection is handled: it brings the home screen back and shows the localized
	/// lost-connection text. A true value does nothing.
	/// </summary>
	void ConnectionStatusChanged(bool isConnected)
	{
		if(isConnected == false)
		{
			ShowHomeScreen(true);
			UpdateConnectionStatus("mLostConnection");
		}
	}

	public void ConnectButtonPressed()
	{
		SingletonPersistent<GameManager>.Instance.ConnectToDatabase();
	}

	public void LoginButtonPressed()
	{
		SingletonPersistent<GameManager>.Instance.LoginPlayer();
	}

	public void FeedbackButtonPressed()
	{
		feedbackPanel.SetActive(true);
	}

	public void SendFeedbackButtonPressed()
	{
		// An address is accepted only if it is not a placeholder text, not empty, and contains
		// "@": "EMAIL" or "name" fail, "a@b" passes. After sending, only the message field is
		// reset, so the email stays filled.
		if(
            feedbackEmailField.text == "EMAIL" || 
            feedbackEmailField.text == "Enter Email" || 
            feedbackEmailField.text == string.Empty ||
            !feedbackEmailField.text.Contains("@"))
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Please enter a valid email address", true);
		}
		else
		{
			SingletonPersistent<GameManager>.Instance.SendFeedback(feedbackEmailField.text, feedbackMessageField.text);
			feedbackPanel.SetActive(false);
			feedbackMessageField.text = "Enter feedback...";
		}
	}

	/// <summary>
	/// Resets both fields to their placeholder texts before closing. LateUpdate also calls this
	/// when Escape is pressed with feedback open.
	/// </summary>
	public void CancelFeedbackButtonPressed()
	{
		feedbackEmailField.text = "EMAIL";
		feedbackMessageField.text = "Enter feedback...";
		feedbackPanel.SetActive(false);
	}

	public void ConnectToFacebookButtonPressed()
	{
		// Nothing happens, and no loading screen is shown, until the social manager reports it is
		// initialized. After that, GameManager.ConnectFacebookIDToPlayer is passed in as the login
		// callback.
		if(SingletonPersistent<SocialManager>.Instance.isFBInitialized())
		{
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);
			SingletonPersistent<SocialManager>.Instance.CallFBLogin(SingletonPersistent<GameManager>.Instance.ConnectFacebookIDToPlayer);
		}
	}

	public void DeckBuilderButtonPressed()
	{
        // The event is sent before the deck check, so it is logged even when a null or empty deck
        // keeps the deck builder from opening.
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_formation_screen", 1);

		if(SingletonPersistent<GameManager>.Instance.currentCharacterDeck == null || SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length == 0)
		{
			return;
		}

		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder);
	}

	public void LoggedIntoAccount()
	{
		// Only in the main gameplay scene is the support ID copied from playerStats; elsewhere the
		// label is left as it is.
		if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
		{
			customerServiceID.text = SingletonPersistent<GameManager>.Instance.playerStats.customerServiceID;
		}
	}

	public void ShowHomeScreen(bool show)
	{
		// Runs as a coroutine because the background zoom can hold the HUD hidden for a delay
		// before homePanel changes.
		StartCoroutine(ShowHomeScreenAnim(show));
	}

	IEnumerator ShowHomeScreenAnim(bool show)
	{
		Singleton<HomeScreenBackgroundManager>.Instance.ShowHomeScreenBackground(show);

		// When the background zooms, the HUD and avatar are hidden for delayBeforeBattleStart
		// seconds and brought back before homePanel is switched.
		if(Singleton<HomeScreenBackgroundManager>.Instance.ZoomIntoHome())
		{
			Singleton<HUDUIManager>.Instance.ShowHUD(false);
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);

			yield return new WaitForSeconds(Singleton<HomeScreenBackgroundManager>.Instance.delayBeforeBattleStart);

			Singleton<HUDUIManager>.Instance.ShowHUD(true);
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);
		}

		homePanel.SetActive(show);

		// Showing home refreshes level, name and both badges from current GameManager data, then
		// offers the one-time help bubble.
		if(show)
		{
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);
			Singleton<HUDUIManager>.Instance.ShowHUD(true);
			
			UpdatePlayerHomeInfo();
			UpdateTicketMiniNotification();
			UpdateJourneyNotification();
            UpdateHelpSpeechBubble();

			// Rate prompt rules: a LoginCount key must exist and no AppRated key. At LoginCount 3
			// nothing happens; at 4 or more, AppRated is written and saved before the prompt
			// opens, so it appears once whatever the player answers.
			if(PlayerPrefs.HasKey("LoginCount") &&
			   !PlayerPrefs.HasKey("AppRated"))
			{
				int loginCount = PlayerPrefs.GetInt("LoginCount");

				if(loginCount >= 4)
				{
					PlayerPrefs.SetInt("AppRated", 1);
                    PlayerPrefs.Save();

					Singleton<HomeScreenUIManager>.Instance.ShowRateAppScreen(true);
					Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);
					Singleton<HUDUIManager>.Instance.ShowHUD(false);
				}
			}
		}
	}

    public void UpdateHelpSpeechBubble()
    {
        // The flag is saved before the bubble is shown, so the help bubble appears only while
        // SeenHelpBubble has never been set. HelpOptionsButtonPressed dismisses it when help is
        // used.
        if(!PlayerPrefs.HasKey("SeenHelpBubble"))
        {
            PlayerPrefs.SetInt("SeenHelpBubble", 1);
            PlayerPrefs.Save();

            Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble(true, "mHaveQuestionsHelpButton", helpButtonSpeechBubbleAnchor.transform, SpeechBubbleOrientation.bottomRight);
        }

    }

    public void StartTriggerOnePartOne()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so a fresh install shows the journey
        // marker and starts the tutorial step on the creature screen. Any nonzero flag skips both.
        if(PlayerPrefs.GetInt("SeenTriggerOneJourney") == 0)
        {
            journeyTriggerOneNotification.SetActive(true);
            Singleton<PVPCreatureScreenUIManager>.Instance.ContinueTriggerOnePartOne();
        }
    }

    public void SetJourneyTriggerOneNotificationToDisabled()
    {
        journeyTriggerOneNotification.SetActive(false);
    }
    
    public void StartTriggerTwoDeckBuilder()
    {
        // Same rule as StartTriggerOnePartOne, with its own flag, starting the deck builder
        // tutorial step.
        if( PlayerPrefs.GetInt("SeenTriggerTwoDeckbuilder") == 0)
        {
            deckbuilderTriggerTwoNotification.SetActive(true);
            Singleton<DeckBuilderUIManager>.Instance.ContinueTriggerTwo();
        }
    }

    public void SetDeckbuilderTriggerTwoNotificationToDisabled()
    {
        deckbuilderTriggerTwoNotification.SetActive(false);
    }

	public void UpdateConnectionStatus(string key)
	{
        // key is a localization term, looked up in the current language on each call.
        connectionStatus.text = ScriptLocalization.Get(key);
	}

	public void CollectionButtonPressed()
	{
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_collection_screen", 1);
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Collection);
	}

	public void CardPacksButtonPressed()
	{
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_shop_screen", 1);
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCardPacks, true);
	}

	public void SettingsButtonPressed()
	{
		// Toggles the panel. The event is sent on both open and close, including when LateUpdate
		// closes the panel on Escape.
		ShowSettingsPanel(!settingsPanel.activeSelf);
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_settings_screen");
	}

	public void GooglePlayButtonPressed()
	{
		GooglePlayAchievementsButtonPressed();
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_google_play_screen");
	}

	public void IOSGameCenterButtonPressed()
	{
		SingletonPersistent<AchievementManager>.Instance.ShowAchievementUI();
	}

	public void ShowGooglePlayPanel(bool show)
	{
		googlePlayPanel.SetActive(show);
	}

	public void GooglePlayAchievementsButtonPressed()
	{
        // Starts a Google Play connection if none is initialized, then asks for the achievements
        // UI without waiting in this method.
        if(!SA_Singleton<GooglePlayConnection>.instance.isInitialized)
        {
            SA_Singleton<GooglePlayConnection>.instance.connect();
        }

        SingletonPersistent<AchievementManager>.Instance.ShowAchievementUI();
	}

	public void GooglePlaySignInButtonPressed()
	{
        SingletonPersistent<AchievementManager>.Instance.SignIntoGooglePlay();
	}

	public void GooglePlaySignOutButtonPressed()
	{
        SingletonPersistent<AchievementManager>.Instance.SignOutOfGooglePlay();
	}

	public void GooglePlaySignOutAndResetButtonPressed()
	{

	}

	public void HockeyappFeedbackButtonPressed()
	{
		AndroidJavaClass currentPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivityObject = currentPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass hockeyapp = new AndroidJavaClass("net.hockeyapp.unity.HockeyUnityPlugin");
		hockeyapp.CallStatic ("startFeedbackForm", "YOUR_HOCKEYAPP_APP_ID", currentActivityObject);
	}

	public void ShowSettingsPanel(bool show)
	{
		settingsPanel.SetActive(show);
	}

    public void CreditsButtonPressed()
    {
        ShowCreditsPanel(!creditsPanel.activeSelf);
    }

    public void ShowCreditsPanel(bool show)
    {
        creditsPanel.SetActive(show);
    }

	public void UpdateTicketMiniNotification()
	{
        // check to see if the player has to open any packs
        int totalTicketsReceived = 0;
        // Sums every entry of currentTickets: for example [2, 0, 1] puts 3 on the badge, and a
        // total of 0 hides it.
        for(int i = 0; i < SingletonPersistent<GameManager>.Instance.playerStats.currentTickets.Length; i++)
        {
            totalTicketsReceived += SingletonPersistent<GameManager>.Instance.playerStats.currentTickets[i];
        }
        
        if(totalTicketsReceived > 0)
        {
            cardPackTicketNotification.SetActive(true);
            cardPackTicketNotificationText.text = totalTicketsReceived.ToString();
        }
        else
        {
            cardPackTicketNotification.SetActive(false);
        }
	}

	/// <summary>
	/// The badge counts keyStealers entries, not what they hold: two entries show 2, and none hides
	/// the badge.
	/// </summary>
	public void UpdateJourneyNotification()
	{
		// check to see if the player has finished a quest path yet
		int totalCreaturesCanRescue = SingletonPersistent<GameManager>.Instance.keyStealers.Keys.Count;

		if(totalCreaturesCanRescue > 0)
		{
			journeyNotification.SetActive(true);
			journeyNotificationText.text = totalCreaturesCanRescue.ToString();
		}
		else
		{
			journeyNotification.SetActive(false);
		}
	}

	public void UpdatePlayerHomeInfo()
	{
		playerLevelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();
		playerNameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName.ToString();
	}

	public void UpdatePlayerProfile()
	{
		// The leader card sprite is used when there is no social profile image or the player has
		// turned its use off; otherwise the social image is used. Either one goes to the HUD
		// avatar, then the customize-profile screen refreshes the name.
		if( SingletonPersistent<SocialManager>.Instance.profileImage == null || !SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage)
		{
			UpdatePlayerProfileImage(SingletonPersistent<GameManager>.Instance.cardSprites[SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID]);
		}
		else
		{
			UpdatePlayerProfileImage(SingletonPersistent<SocialManager>.Instance.profileImage);
		}
		Singleton<CustomizeProfileScreenUIManager>.Instance.UpdatePlayerName();
	}

	public void UpdatePlayerProfileImage(Texture2D texture)
	{
		// Wraps the whole texture in a new sprite on each call. The pivot (1, 1) is normalized, so
		// it is the top-right corner.
		Sprite mySprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(1f, 1f));
		Singleton<HUDUIManager>.Instance.SetPlayerAvatar(mySprite);
	}

	public void UpdatePlayerProfileImage(Sprite mySprite)
	{
		Singleton<HUDUIManager>.Instance.SetPlayerAvatar(mySprite);
	}

	public void ToggleMusicButtonPressed()
	{
		SingletonPersistent<AudioManager>.Instance.ToggleMusic();
	}

	public void SetLanguage(string newLanguage)
	{
		// An unknown language name is ignored, and the current language stays in place.
		if(LocalizationManager.HasLanguage(newLanguage))
		{
			LocalizationManager.CurrentLanguage = newLanguage;
		}
	}

	public void PathButtonPressed()
	{
		// Indexes quests by the player's currentQuest, so currentQuest must lie within the quests
		// array. The quest's creature ID picks which creature's path opens.
		Quest nextQuestToComplete = SingletonPersistent<GameManager>.Instance.quests[SingletonPersistent<GameManager>.Instance.playerStats.currentQuest];
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.QuestPath, true, true, nextQuestToComplete.QuestCreatureID);
	}

	public void RankingButtonPressed()
	{
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventRanking, true);
	}

	public void DebugButtonPressed()
	{
		ShowDebugPanel(!debugPanel.activeSelf);
	}

	public void ShowDebugPanel(bool show)
	{
		debugPanel.SetActive(show);
	}

	public void DebugGiveAllCardsButtonPressed()
	{
		SingletonPersistent<GameManager>.Instance.DebugGivePlayerAllCards();
	}

	public void DebugRefillEnergyButtonPressed()
	{
		SingletonPersistent<GameManager>.Instance.DebugRefillEnergy();
	}

	public void DebugGive50KCoinsButtonPressed()
	{
		SingletonPersistent<GameManager>.Instance.DebugGive50KCoins();
	}

	public void DebugGive20GemsButtonPressed()
	{
		SingletonPersistent<GameManager>.Instance.DebugGive100Gems();
	}

    public void DebugResetAccount()
    {
        SingletonPersistent<GameManager>.Instance.DebugResetAccount();
    }

    public void DebugCreateTestAccounts()
    {
        SingletonPersistent<GameManager>.Instance.DebugCreateTestAccounts();
    }

	public void DebugGive5CreatureKeys()
	{
		SingletonPersistent<GameManager>.Instance.DebugGive5CreatureKeys();
	}

	public void DebugCreateFakeScores()
	{
		SingletonPersistent<GameManager>.Instance.DebugCreateFakeScores();
	}

	public void UseDevelopmentServerToggled(bool useDev)
	{
		Debug.Log("Dev Server Toggle: " + useDev);

		// The choice is applied in memory and stored as "dev" = 1 or 0, saved at once. A localized
		// restart message is then shown and the debug panel closed.
		SingletonPersistent<GameManager>.Instance.useDevelopmentServer = useDev;

		int useDevelopmentServer = 0;
		if(useDev)
		{
			useDevelopmentServer = 1;
		}
		PlayerPrefs.SetInt("dev", useDevelopmentServer);
		PlayerPrefs.Save();

		Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mRestartToServerChange", true);
		ShowDebugPanel(false);
	}

    public void ShowEveryPlayPanel()
    {
        // The record toggle is shown only where recording is supported, labeled from the current
        // useEveryPlay value. The panel opens either way.
        if(SingletonPersistent<EveryPlayManager>.Instance.IsRecordingSupported())
        {
            everyPlayRecordOptionButton.gameObject.SetActive(true);

            if(SingletonPersistent<GameManager>.Instance.useEveryPlay)
            {
                everyPlayRecordOptionButtonText.text = ScriptLocalization.Get("bRecordDuelsOn");
            }
            else
            {
                everyPlayRecordOptionButtonText.text = ScriptLocalization.Get("bRecordDuelsOff");
            }
        }
        else
        {
            everyPlayRecordOptionButton.gameObject.SetActive(false);
        }

        everyPlayPanel.SetActive(true);
    }

    public void EveryPlayCommunityButtonPressed()
    {
        SingletonPersistent<EveryPlayManager>.Instance.ShowEveryPlayInterface();
    }

    public void EveryPlayRecordDuelSettingButtonPressed()
    {
        // Flips the setting and reruns ShowEveryPlayPanel, which refreshes the toggle's label.
        SingletonPersistent<GameManager>.Instance.ChangeEveryPlayRecordSetting(!SingletonPersistent<GameManager>.Instance.useEveryPlay);
        ShowEveryPlayPanel();
    }

    public void EveryPlaySettingsPanelBackButtonPressed()
    {
        everyPlayPanel.SetActive(false);
    }


    public void ShowRateAppScreen(bool show)
    {
        // The rate panel and the home screen are exclusive: showing the panel hides the HUD,
        // avatar HUD and homePanel, and hiding it brings all three back.
        rateMyAppPanel.SetActive(show);
        Singleton<HUDUIManager>.Instance.ShowHUD(!show);
        Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(!show);
        homePanel.SetActive(!show);
    }

    public void RateMyAppYesPressed()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.examplestudio.afterland");
        // The AppRated flag was already written when the prompt opened, so closing it here needs
        // no further bookkeeping.
        ShowRateAppScreen(false);
    }

    public void RateMyAppNoPressed()
    {
        ShowRateAppScreen(false);
    }

    public void AchievementsButtonPressed()
    {
        SingletonPersistent<AchievementManager>.Instance.ShowAchievementUI();
    }

    public void LanguagesButtonPressed()
    {
        languagesPanel.SetActive(true);
    }

    public void LanguagesBackButtonPressed()
    {
        languagesPanel.SetActive(false);
    }

    public void AfterlandWikiButtonPressed()
    {
        Application.OpenURL("http://afterland.wikia.com/");
    }

    public void EasyStoreButtonPressed()
    {
        Application.OpenURL("https://www.etsy.com/ca/shop/ExampleStudioShop");
    }

    public void HelpButtonPressed()
    {
        // One press both toggles the help options panel and opens the home help box.
        HelpOptionsButtonPressed();

        Singleton<HelpBoxUIManager>.Instance.HomeScreenHelpBoxButtonPressed();
    }

    public void HelpOptionsButtonPressed()
    {
        // An open speech bubble, such as the first-time help bubble, is dismissed first.
        if(Singleton<SpeechBubbleManager>.Instance.bubbleTail.gameObject.activeSelf)
        {
            Singleton<SpeechBubbleManager>.Instance.BubblePressed();
        }

        // Camera.aspect is width divided by height, so taller portrait screens give smaller
        // values. 1080x1920 gives 0.5625 and takes the phone layout, 640x960 gives about 0.667 and
        // takes the first tablet position, and 1536x2048 gives 0.75 and takes the second.
        if(Camera.main.aspect <= 0.565f)
        {
            helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthPhone;
            helpOptionPanelRectTransform.localPosition = helpOptionsPositionPhone;
        }
        else if(Camera.main.aspect <= 0.67f)
        {
            helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
            helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet23;
        }
        else
        {
            helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
            helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet34;
        }

        // The layout is applied again on every press, including the press that closes the panel.
        helpOptionsPanel.SetActive(!helpOptionsPanel.activeSelf);
    }

    public void HelpFAQButtonPressed()
    {
        Singleton<HelpFAQUIManager>.Instance.HomeScreenFAQButtonPressed();
    }
}
