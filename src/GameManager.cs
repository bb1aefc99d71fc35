/*
 * Holds the game's shared runtime state (master card data, the player's decks and stats, both
 * battle formations, energy timers and event standings) and sits between the UI managers and the
 * NetworkController. Request methods forward to the controller, and the matching response methods
 * store what comes back and move the UI on. Start builds empty formations and a default player,
 * then connects. DownloadMasterData fires twelve requests whose handlers each call
 * DataSetDownloaded, and the completion of the last one routes to login, tutorial or faction
 * selection. Player data handlers must fill the current decks before PlayerFormationDownloaded
 * indexes into them, and the helper methods at the end hold the stat, cost, sorting and tier
 * formulas that other screens read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;
using UnityEngine.UI;
using Facebook.Unity;
using HutongGames.PlayMaker;

/// <summary>
/// Other classes reach this object through SingletonPersistent&lt;GameManager&gt;.Instance, and
/// several helpers below also go through that accessor instead of using their own fields directly,
/// so they read whichever instance the singleton holds.
/// </summary>
public class GameManager : SingletonPersistent<GameManager>
{
    [Header("UI and Canvas")]
    public CanvasScaler canvasScaler;

    /// <summary>
    /// The sprite arrays are searched by name when master decks arrive. Character and stack sprites
    /// must be named fileName + "_140", collection sprites fileName + "_Shadow_140", and creature
    /// sprites must start with the creature's fileName, contain "_140" and end in one level digit.
    /// </summary>
    [Header("Card Images")]
    public Sprite[] smallCardImages;
    public Sprite[] smallStackCardImages;
    public Sprite[] smallCreatureImages;
    public Sprite[] smallCollectionCardImages;

    public Sprite[] creatureKeyImages;

    //These cards will be updated from the server
    [HideInInspector]
    public PlayerFormationCard[] playerFormationCards;
    /// <summary>
    /// Keyed by GridPosition(row, col). Start fills all formationRows x formationColumns cells with
    /// CardType.None cards, and PlayerFormationDownloaded later replaces the whole dictionary with
    /// one built by BuildFormation.
    /// </summary>
    public Dictionary<GridPosition, Card> playerFormation;
    /// <summary>
    /// Cleared and refilled by BuildOpponentFormation, QuestDetailsReceived, PVPDetailsReceived or
    /// CreatePlaceholderOpponentFormation. Empty cells can hold a null (placeholder) or a card with
    /// CardType.None (quest formations), so readers must handle both.
    /// </summary>
    public Dictionary<GridPosition, Card> opponentFormation;

    public Quest[] quests;
    public PlayerLevel[] playerLevels;
    [HideInInspector]
    public int currentFormationDeckCost;
    [HideInInspector]
    public int[] achievementInGameRewardsGottenOrNot;//Tie for keeping track of each achievement status at server level

    [Header("Build and Versioning")]
    public string gameVersion;
    public TestGroup currentTestGroup;
    public bool isBeta;

    [Header("Common Icons")]
    public Sprite[] rangeIconSprites;
    public Sprite[] factionIconSprites;
    public Sprite[] creatureShapeSprites;
    public Sprite[] creatureHeartLevelSprites;
    public Sprite[] romanNumeralSprites;
    public bool quickBattleModePvp;
    public bool useOnlyShortRangeAttacks;

    [Header("Other Settings")]
    public bool useDevelopmentServer;
    public ServerType currentServer;
    public bool loadTutorial;

    #region Player Variables
    [HideInInspector]
    public Player playerStats;

    [HideInInspector]
    public int preLevelUpPlayerQuestEnergy;
    [HideInInspector]
    public int preLevelUpPlayerMaxQuestEnergy;
    [HideInInspector]
    public int preLevelUpPlayerXP;
    [HideInInspector]
    public int preLevelUpPlayerMaxXP;

    //These cards are the full deck and are not changed
    [HideInInspector]
    public Card[] masterCharacterDeck;
    [HideInInspector]
    public Card[] masterStackCardDeck;
    [HideInInspector]
    public Card[] masterCreatureDeck;

    //these cards will be set by player data from the server
    [HideInInspector]
    public Card[] currentCharacterDeck;
    [HideInInspector]
    public Card[] currentStackCardDeck;
    [HideInInspector]
    public Card[] currentCreatureDeck;

    //these cards will be set at runtime from the master deck
    [HideInInspector]
    public Dictionary<int, Card> masterCharacterDeckByCardID;
    [HideInInspector]
    public Dictionary<int, Card> masterStackCardDeckByCardID;
    [HideInInspector]
    public Dictionary<int, Card> masterCreatureDeckByCardID;

    /// <summary>
    /// A flat list of slots for every quest. BuildOpponentFormation picks the slots whose
    /// formationID equals the quest ID and places them in list order, so slot order decides grid
    /// position.
    /// </summary>
    [HideInInspector]
    public FormationSlot[] questFormations;

    //these cards are set for quests by the server so battle happens the same on every client
    [HideInInspector]
    public Card[] currentQuestFormation;

    [HideInInspector]
    public Ability[] availableAbilities;
    [HideInInspector]
    public PVPOpponent[] currentPVPOpponents;
    [HideInInspector]
    public CardPack[] availableCardPacks;
    [HideInInspector]
    public Reward[] dailyRewards;
    [HideInInspector]
    public EventReward[] eventRewards;

    [HideInInspector]
    public BattleRewards currentBattleRewards;
    [HideInInspector]
    public bool playerLeveledUpThisBattle;

    [HideInInspector]
    public int[,] leaderCardIDs; //Female, Male

    //Used to check if formation dialogue needs to show at home screen on first level
    [HideInInspector]
    public bool firstRun;

    //Used to set first leader card id for the first run dialogue box on home screen
    [HideInInspector]
    public int firstLeaderCardID;

    public Dictionary<int, Sprite> cardSprites;
    public Dictionary<int, Sprite> stackCardSprites;
    /// <summary>
    /// Indexed [cardID, level - 1] with a second dimension of 5, so creature card IDs must be below
    /// masterCreatureDeck.Length and sprite level digits must be 1 to 5.
    /// </summary>
    public Sprite[,] creatureSprites;
    public Dictionary<int, Sprite> collectionSprites;
    /// <summary>
    /// Maps a stolen creature piece ID to the player who stole it. A repeat report for the same
    /// piece overwrites the entry, and GetKeyStealersCountByCreatureID counts the keys that fall in
    /// one creature's piece range.
    /// </summary>
    public Dictionary<int, KeyStealer> keyStealers;

    public delegate void ConnectionStatusUpdated(bool isConnected);
    /// <summary>
    /// Raised with false from LostConnection, and only while the main gameplay scene is loaded.
    /// Listeners must tolerate it firing before the reconnect attempt that follows it.
    /// </summary>
    public static event ConnectionStatusUpdated onIsConnected;

    NetworkController currentNetworkController;
    #endregion

    /// <summary>
    /// The progress counter for master data. DownloadMasterData resets it to zero and sets the
    /// total to twelve, and each dataset handler advances it through DataSetDownloaded.
    /// </summary>
    int numberOfDataSetsDownloaded;
    int totalNumberOfDataSets;

    public TextAsset namesTextFile;
    /// <summary>
    /// Filled by ReadNamesFromTSV from the second column of the names file, split by the third
    /// column's value, and consumed by CreateRandomPlayerName.
    /// </summary>
    List<string> nameAdjectivesList;
    List<string> nameNounsList;

    //Constants (can be changed for testing if required)
    [HideInInspector]
    public int formationRows = 3;
    [HideInInspector]
    public int formationColumns = 5;
    [HideInInspector]
    public int formationCenterColumn = 2;
    [HideInInspector]
    public int battleMediumAttackRange = 3;
    [HideInInspector]
    public int battleLongAttackRange = 4;
    [HideInInspector]
    public int stackCardMaxQuantity = 30;
    [HideInInspector]
    public int stackCardHealthPerCard = 10;
    [HideInInspector]
    public int abilityPercentMaxValue = 100;
    /// <summary>
    /// Kept as a float because PvP energy is a float in playerStats. ExitGameTasks,
    /// SetEnergyRefillTimes and PlayerTimedEnergyRefillReceived all measure the missing energy
    /// against this cap.
    /// </summary>
    [HideInInspector]
    public float maxPvPEnergy = 10;
    [HideInInspector]
    public int maxCardEvolution = 4;
    [HideInInspector]
    public float evolutionStatMultiplier = 0.07f;
    [HideInInspector]
    public int evolutionHealthGain = 250;
    [HideInInspector]
    public int startingQuestEnergy = 15;
    [HideInInspector]
    public int energyGainPerLevel = 2;
    [HideInInspector]
    public int energyGainPerAlly = 1;
    [HideInInspector]
    public int questRewardCoinsMultiplierMin = 50;
    [HideInInspector]
    public int questRewardCoinsMultiplierMax = 80;
    [HideInInspector]
    public int questRewardStackCardChance = 50; //n% chance will be stack card
    [HideInInspector]
    public int questRewardCreaturePieceChance = 10; //n% chance will be a creature piece (could be key)
    [HideInInspector]
    public int pvpCreatureBattleEnergyCost = 3;
    [HideInInspector]
    public int pvpEventBattleEnergyCost = 2;
    [HideInInspector]
    public int piecesPerCreature = 5;
    [HideInInspector]
    public int energyRubyCost = 100;
    [HideInInspector]
    public int pvpEnergyMinutesToRefill = 15;
    /// <summary>
    /// The refill formulas multiply missing energy by this value and by 60. With a setting of 1,
    /// five missing quest energy gives 5 * 1 * 60 = 300 seconds until full.
    /// </summary>
    [HideInInspector]
    public int questEnergyMinutesToRefill = 1;
    [HideInInspector]
    public int creatureDurabilityMinutesToRefill = 10;
    [HideInInspector]
    public int creatureWakeCostPerMinute = 2;
    [HideInInspector]
    public int nameMaxLength = 20;
    [HideInInspector]
    public int maxKeyCount = 2;
    [HideInInspector]
    public int unlimitedKeysAtLevel = 5;
    /// <summary>
    /// Hours added to UTC before the daily reward dates are compared in CompleteLoginGameSetup.
    /// With -7, 05:00 UTC is read as 22:00 of the previous day, so the reward day changes at 07:00
    /// UTC.
    /// </summary>
    [HideInInspector]
    public int dailyRewardTimeZoneOffset = -7;
    [HideInInspector]
    public int eventTimeOffset = -7;
    [HideInInspector]
    public int eventSortingInterval = 30; //Minutes
    /// <summary>
    /// Five entries, the same length as the pointsEarnedByRarity default, though that array is
    /// replaced wholesale by the server's in PVPBattlePointsEarnedResponse.
    /// </summary>
    [HideInInspector]
    public int[] basePointsPerRarity = new int[] { 50, 70, 200, 500, 100 };
    [HideInInspector]
    public int basePointsPerStackCard = 10;
    [HideInInspector]
    public int adViewDailyLimit = 20;

    [HideInInspector]
    public bool useAnalyticsFB = true;
    [HideInInspector]
    public bool useAnalyticsDeltaDNA = true;
    [HideInInspector]
    public bool useAnalyticsAmplitude = true;
    [HideInInspector]
    public bool useAnalyticsGoogle = true;
    [HideInInspector]
    public bool useAppLovin = true;
    [HideInInspector]
    public bool useGooglePlay = true;
    [HideInInspector]
    public bool useEveryPlay = true;

    [Header("Colors")]
    //Colors
    public Color[] factionColors = new Color[] { new Color(.2745098f,.3568627f,.5764706f, 1), new Color(.5725491f,.2274509f,.2274509f, 1), new Color(.3411765f,.4352941f,.282353f, 1) };
    public Color[] brighterFactionColors = new Color[] { new Color(.5686275f, .6745098f, .9490196f, 1), new Color(1f, .2980392f, .2823529f, 1), new Color(.6470588f, .7294118f, .4823529f, 1) };
    public Color[] creatureKeyColors = new Color[] { new Color(1, .8352941f, .827451f, 1), new Color(.5882353f, .8666667f, .5960785f, 1), new Color(.3333334f, .4509804f, .7294118f, 1), new Color(.5215687f, .4431373f, .6627451f, 1), new Color(1, .3960784f, .3960784f, 1),new Color(.906f,.73f,.121f,1f) };
    public Color confirmButtonTextColor = new Color(.9451f, .92941f, .87843f);
    public static Color stackCardColor = new Color(.8f,.8f,.8f,1f);
    public static Color creatureCardColor = new Color(.691f, .707f, .742f, 1.0f);

    [Header("Timing")]
    //card effects
    public float cardDeathFadeTime = .2f; //Initial time is .5 but fading in/out takes twice as long
    public float cardDeathFlashTime = .2f;
    public float cardMoveTime = .3f;
    public float battleFormationUpdateDelay = .5f; //Pause before updating formation on battle screen
    public float formationPreBumpDelay = 1.0f;
    public float formationBumpMoveTime = .3f;
    public float formationBumpDistance = 10.0f;
    public float abilityEffectTime = 1f;
    public float projectileMoveTime = .5f;
    public float timeBetweenAttacks = .1f;
    public float timeBetweenKills = .1f;
    public int battleRoundsPerAnimation = 10;
    public float pathCameraMoveTime = 2f;
    public float rewardTopCardMoveSpeedMultiplier = 2.0f;

    public bool quickBattleModeQuest = true;
    public int quickBattleModePvpThreshold = 10;

    [Header("Battle Settings")]
    public bool serverBattle = true;
    public bool useAbilities = true;
    public bool pauseAfterEachRound = true;

    public string developmentServerIP = "192.168.0.200";

    #region Local Variables
    /// <summary>
    /// The column separator that ReadNamesFromTSV uses to split each row of the names file.
    /// </summary>
    string delimiter = "\t";
    #endregion

    /// <summary>
    /// Overwritten as a group by PVPBattlePointsEarnedResponse. The rarity array takes the server's
    /// length, not the five set here.
    /// </summary>
    [HideInInspector]
    public int[] pointsEarnedByRarity = new int[5];
    [HideInInspector]
    public int pointsEarnedFromStackCards;
    [HideInInspector]
    public int pointsEarnedFromCreatures;
    [HideInInspector]
    public int pointsEarnedFromSurvivingCards;

    #region Event Vars
    [HideInInspector]
    public int dailyTotalEventPlayers;
    [HideInInspector]
    public int weeklyTotalEventPlayers;
    [HideInInspector]
    public int dailyEventFirstPlaceScore;
    [HideInInspector]
    public int weeklyEventFirstPlaceScore;
    [HideInInspector]
    public string dailyEventFirstPlacePlayerName = string.Empty;
    [HideInInspector]
    public string weeklyEventFirstPlacePlayerName = string.Empty;
    [HideInInspector]
    public EventResult[] currentEventResults;
    [HideInInspector]
    public int[] dailyLowestScoreByTier;
    [HideInInspector]
    public int[] dailyLowestRankByTier;
    [HideInInspector]
    public string[] dailyLowestUsersByTier;
    [HideInInspector]
    public int[] weeklyLowestScoreByTier;
    [HideInInspector]
    public int[] weeklyLowestRankByTier;
    [HideInInspector]
    public string[] weeklyLowestUsersByTier;
    
    [HideInInspector]
    public PVPOpponent[] dailyCurrentTierPlayers;
    [HideInInspector]
    public PVPOpponent[] weeklyCurrentTierPlayers;
    #endregion

    [HideInInspector]
    public DateTime lastEventSort;

    #region Energy Vars
    /// <summary>
    /// Seconds until the pool is full, not until the next point arrives. It is set by
    /// SetEnergyRefillTimes or PlayerTimedEnergyRefillReceived and counted down toward zero in
    /// Update.
    /// </summary>
    [HideInInspector]
    public float secondsUntilQuestEnergyRefill;
    [HideInInspector]
    public float secondsUntilPVPEnergyRefill;
    #endregion

    /// <summary>
    /// One-shot callbacks: each is invoked once by its matching result handler and then set to
    /// null, so a second result with no new request calls nothing.
    /// </summary>
    Action onRankDownloadComplete;
    Action onPVPOpponentsDownloadComplete;

    /// <summary>
    /// Analytics checks
    /// </summary>
    public string googlePushNotifyID = "(null)";

    /// <summary>
    ///  Things to watch for EveryPlay
    /// </summary>
    [HideInInspector]
    public bool hasBoughtStandardShelfCardPack = false;
    [HideInInspector]
    public bool isRecording4or5StarCardOpening = false;

    #region Helper Properties
    /// <summary>
    /// Reads the controller found in Start, so these properties throw a null reference if used
    /// before Start has run.
    /// </summary>
    public bool ConnectedToServer
    {
        get
        {
            return currentNetworkController.isConnected();
        }
    }

    public bool UserAuthenticated
    {
        get
        {
            return currentNetworkController.isAuthenticated;
        }
    }

    /// <summary>
    /// Compares the loaded scene's build index with the GameScenes enum values, so the enum order
    /// must match the build settings order.
    /// </summary>
    public bool IsMainGameplayScene
    {
        get
        {
            return Application.loadedLevel == (int)GameScenes.Main;
        }
    }

    public bool IsTutorialScene
    {
        get
        {
            return Application.loadedLevel == (int)GameScenes.Tutorial;
        }
    }
    #endregion

    #region newCreaturesUnlocked
    Card _newCreatureUnlocked;

    /// <summary>
    /// Set by CreatureCardCompleted and cleared by ShowCreatureUnlocked or ClearCreatureUnlocked,
    /// both of which also ask the server to resync creature pieces.
    /// </summary>
    public Card newCreatureUnlocked
    {
        get { return _newCreatureUnlocked; }
        set { _newCreatureUnlocked = value; }
    }
    #endregion

    /// <summary>
    /// The order matters here. The network controller is found before anything uses it, the names
    /// file is parsed before a random name is made, and the formation dictionaries and player stats
    /// exist before the connection starts, whose responses write into them.
    /// </summary>
    void Start()
    {
        // Found first because push registration, ConnectToDatabase and every request method below
        // go through this controller.
        currentNetworkController = FindObjectOfType<NetworkController>();

        DontDestroyOnLoad(this);
        Application.targetFrameRate = 60;

        Singleton<LoadingScreenUIManager>.Instance.Init();

        //Handling notifications
        SA_Singleton<AndroidNotificationManager>.instance.CancelAllLocalNotifications();

        SA_Singleton<GoogleCloudMessageService>.instance.RgisterDevice();
        SA_Singleton<GoogleCloudMessageService>.instance.InitPushNotifications();
        // GCM registration reports back through these two string events: success stores the
        // registration ID and sends it to the server, failure only logs.
        SA_Singleton<GoogleCloudMessageService>.instance.addEventListener("cloud_message_service_registration_failed", AndroidPushIDFailed);
        SA_Singleton<GoogleCloudMessageService>.instance.addEventListener("cloud_message_service_registration_recived", AndroidPushIDReceived);

        // On first launch the journey trigger starts at 1 and the deck builder trigger at 0.
        // OnLevelWasLoaded sets the journey trigger back to 0 when the main scene loads after the
        // tutorial.
        if (!PlayerPrefs.HasKey("SeenTriggerOneJourney"))
        {
            PlayerPrefs.SetInt("SeenTriggerOneJourney", 1);
            PlayerPrefs.Save();
        }

        if (!PlayerPrefs.HasKey("SeenTriggerTwoDeckbuilder"))
        {
            PlayerPrefs.SetInt("SeenTriggerTwoDeckbuilder", 0);
            PlayerPrefs.Save();
        }

        newCreatureUnlocked = null;

        // Must run before CreateRandomPlayerName below. Otherwise both word lists are null and the
        // default player name comes back as an empty string.
        ReadNamesFromTSV();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        //Create empty places for player formation
        playerFormation = new Dictionary<GridPosition, Card>();
        opponentFormation = new Dictionary<GridPosition, Card>();
        // Fills 15 cells (3 rows x 5 columns), each with its own new Card of CardType.None so that
        // no two cells share an object. opponentFormation is only created here and stays empty.
        for (int row = 0; row < formationRows; row++)
        {
            for (int col = 0; col < formationColumns; col++)
            {
                GridPosition pos = new GridPosition(row, col);

                Card emptyCard = new Card();
                emptyCard.cardType = CardType.None;

                playerFormation.Add(pos, emptyCard);
            }
        }

        //Instantiate dictionaries
        masterCharacterDeckByCardID = new Dictionary<int, Card>();
        masterStackCardDeckByCardID = new Dictionary<int, Card>();
        masterCreatureDeckByCardID = new Dictionary<int, Card>();

        // Placeholder stats used until PlayerStatsDownloaded and the other player handlers
        // overwrite them after login: level 1, full PvP energy, no pieces and two tickets at index
        // 0.
        playerStats = new Player();
        playerStats.currentLevel = 1;
        playerStats.currentPvPEnergy = maxPvPEnergy;

        playerStats.creaturePieces = new List<int>();

        playerStats.leaderCardID = 30;

        playerStats.playerName = CreateRandomPlayerName();

        playerStats.currentTickets = new int[3]; // Bronze, Silver, Gold
        playerStats.currentTickets[0] = 2; // The starting amount is 2 bronze tickets
        playerStats.currentTickets[1] = 0;
        playerStats.currentTickets[2] = 0;

        // Analytics failure is caught so that startup continues, but later SendEvent calls still
        // go to the same AnalyticsManager instance.
        try
        {
            SingletonPersistent<AnalyticsManager>.Instance.Initialize();
        }
        catch
        {
            Debug.LogWarning("Unable to initialize Analytics");
        }

        // When offline no connection is attempted. The message panel is the only result, and
        // DownloadMasterData is never reached from here.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            ConnectToDatabase();
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoConnection", true);
        }

        Social.localUser.Authenticate(ProcessAuthentication);

        // A missing key reads as 1, so recording is on by default and off only after
        // ChangeEveryPlayRecordSetting(false) has stored 0.
        if(PlayerPrefs.GetInt("useEveryPlay", 1) == 0)
        {
            useEveryPlay = false;
        }
        else
        {
            useEveryPlay = true;
        }

        // Created at the end of Start, so a stolen-key report that arrived before this line would
        // find the dictionary null.
        keyStealers = new Dictionary<int, KeyStealer>();
    }

    void Update()
    {
        // Both countdowns fall by frame time and are clamped at zero. For example 300 seconds at
        // 60 frames per second reaches 0 after about 18000 frames and then stays there.
        secondsUntilPVPEnergyRefill = Mathf.Max(0, secondsUntilPVPEnergyRefill - Time.deltaTime);
        secondsUntilQuestEnergyRefill = Mathf.Max(0, secondsUntilQuestEnergyRefill - Time.deltaTime);
    }

    #region Android Handling
    void AndroidPushIDReceived()
    {
        // The registration ID is copied before RegisterPushEndpoint is called, because the
        // controller reads googlePushNotifyID when it registers with the server.
        googlePushNotifyID = SA_Singleton<GoogleCloudMessageService>.instance.registrationId;

        //Register push with server
        currentNetworkController.RegisterPushEndpoint();
    }

    void AndroidPushIDFailed()
    {
        Debug.LogError("Could not register for Android GCM service.");
    }

    /// <summary>
    /// Pausing schedules local notifications for pending refills, and resuming cancels them so they
    /// do not fire while the game is open.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            ExitGameTasks();
        }
        else
        {
            SA_Singleton<AndroidNotificationManager>.instance.CancelAllLocalNotifications();
        }
    }

    /// <summary>
    /// Schedules one PvP notification when energy is below the cap, plus one notification per
    /// creature with no durability left. It reads currentCreatureDeck, so it assumes the player's
    /// decks have been downloaded.
    /// </summary>
    public void ExitGameTasks()
    {
        if (playerStats.currentPvPEnergy < maxPvPEnergy)
        {
            string title = "Afterland";
            string message = I2.Loc.ScriptLocalization.Get("mPushPVPEnergyRefilled");
            // Delay = missing energy * refill minutes * 60 + 60. With 7 of 10 energy and 15
            // minutes per point: 3 * 900 + 60 = 2760 seconds.
            SA_Singleton<AndroidNotificationManager>.instance.ScheduleLocalNotification(title, message, (int)(((maxPvPEnergy - playerStats.currentPvPEnergy) * (pvpEnergyMinutesToRefill * 60)) + 60));
        }

        for (int i = 0; i < currentCreatureDeck.Length; i++)
        {
            if (currentCreatureDeck[i].creatureDurability <= 0)
            {
                string title = "Afterland";
                string message = I2.Loc.ScriptLocalization.Get("mPushCreatureRecharge");
                TimeSpan timeOffline = DateTime.UtcNow - currentCreatureDeck[i].sleep;
                // A creature needs deckCost * creatureDurabilityMinutesToRefill minutes from its
                // sleep time. With deckCost 3 that is 1800 seconds, so after 600 seconds offline
                // it gives 1200, plus the 60 added below.
                int secondsUntilRecharged = currentCreatureDeck[i].deckCost * creatureDurabilityMinutesToRefill * 60 - (int)timeOffline.TotalSeconds;
                SA_Singleton<AndroidNotificationManager>.instance.ScheduleLocalNotification(title, message, secondsUntilRecharged + 60);
            }
        }
    }
    #endregion

    /// <summary>
    /// Fills the opponent grid with random cards from the player's own character deck when no quest
    /// ID is given. Rows 0 and 1 are always filled, and each cell in row 2 is empty half the time.
    /// </summary>
    public void CreatePlaceholderOpponentFormation()
    {
        opponentFormation.Clear();
        for (int row = 0; row < formationRows; row++)
        {
            for (int col = 0; col < formationColumns; col++)
            {
                GridPosition pos = new GridPosition(row, col);
                // place cards in first two rows, randomly in third
                if (row < 2)
                {
                    // The int overload of Random.Range excludes its maximum, so every index is
                    // valid. The same Card object can land in several cells and is shared with the
                    // player's deck.
                    opponentFormation.Add(pos, currentCharacterDeck[UnityEngine.Random.Range(0, currentCharacterDeck.Length)]);
                }
                else
                {
                    // Random.Range(0, 2) returns 0 or 1, so each third-row cell is null with an
                    // even chance.
                    if (UnityEngine.Random.Range(0, 2) > 0)
                    {
                        opponentFormation.Add(pos, null);
                    }
                    else
                    {
                        opponentFormation.Add(pos, currentCharacterDeck[UnityEngine.Random.Range(0, currentCharacterDeck.Length)]);
                    }
                }
            }
        }
    }

    public void IncorrectVersion()
    {
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mIncorrectVersion", false);
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent(AnalyticsEvent.incorrect_game_version, gameVersion);
    }

    /// <summary>
    /// A match on the server continues through LoginPlayer, and no match goes to
    /// FacebookPlayerDoesNotExistOnServer.
    /// </summary>
    public void CheckIfFacebookPlayerExistsOnServer()
    {
        currentNetworkController.CheckIfPlayerExistsWithFacebookID(SingletonPersistent<SocialManager>.Instance.GetFBUserID(), LoginPlayer, FacebookPlayerDoesNotExistOnServer);
    }

    public void FacebookPlayerDoesNotExistOnServer()
    {
        // Storing connect and token means the next completed master data download finds a
        // non-empty token in DataSetDownloaded and calls LoginPlayer instead of showing faction
        // selection.
        PlayerPrefs.SetString("connect", "facebook");
        PlayerPrefs.SetString("token", Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
        PlayerPrefs.Save();
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoFBMatchOnServer", true);
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
    }

    public void ConnectFacebookIDToPlayer()
    {
        currentNetworkController.AddFacebookID(SingletonPersistent<SocialManager>.Instance.GetFBUserID());
    }

    /// <summary>
    /// Clears firstRun, so the formation dialogue that the home screen shows on a first run is
    /// skipped for returning players. The faction overload below leaves firstRun as it is.
    /// </summary>
    public void LoginPlayer()
    {
        firstRun = false;

        currentNetworkController.Authenticate();
    }

    public void LoginPlayer(FactionType faction)
    {
        currentNetworkController.AuthenticateWithFaction(faction);
    }

    public void LostConnection(string error)
    {
        // Outside the main gameplay scene a lost connection is ignored here. ServerConnectFailure
        // below reconnects in every scene.
        if (IsMainGameplayScene)
        {
            if (onIsConnected != null)
                onIsConnected(false);
            ConnectToDatabase();
        }
    }

    public void ServerConnectFailure(string error)
    {
        ConnectToDatabase();
    }

    public void ConnectToDatabase()
    {
        Debug.Log("Starting network connection");
        currentNetworkController.ConnectToDatabase();
    }

    #region Download master data

    /// <summary>
    /// Resets the counter and sends twelve requests. Each of the twelve dataset handlers below
    /// calls DataSetDownloaded once, so the total must change whenever a request is added here or
    /// removed.
    /// </summary>
    public void DownloadMasterData()
    {
        //total datasets (12 now with store)
        totalNumberOfDataSets = 12;
        numberOfDataSetsDownloaded = 0;

        //Character cards
        currentNetworkController.GetCharacterCardsData();

        //BattleFormations
        DownloadBattleFormations();

        //Abilities
        DownloadAbilities();

        //Stack cards
        DownloadStackCards();

        //Minions
        DownloadCreatures();

        //Level data
        DownloadQuests();

        //Player level stats
        DownloadPlayerLevels();

        //Card packs
        DownloadCardPacks();

        //Shop products
        DownloadStoreProducts();

        //Leader card ID's
        currentNetworkController.GetLeaderCardIDs();

        //Daily Rewards
        currentNetworkController.GetDailyRewards();

        currentNetworkController.GetEventRewardsData();
    }

    void DataSetDownloaded()
    {
        //Analytics per load event
        SingletonPersistent<AnalyticsManager>.Instance.SendEventDLDataSets(AnalyticsEvent.data_sets_downloaded, 1, numberOfDataSetsDownloaded, totalNumberOfDataSets);

        numberOfDataSetsDownloaded++;
        Debug.Log("Dataset " + numberOfDataSetsDownloaded + "/" + totalNumberOfDataSets + " downloaded");
        // The >= check means a completion after the twelfth runs this block again, until
        // DownloadMasterData resets the counter.
        if (numberOfDataSetsDownloaded >= totalNumberOfDataSets)
        {
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent(AnalyticsEvent.load_time, (int)Time.timeSinceLevelLoad);

            try
            {
                PlayMakerGlobals.Instance.Variables.FindFsmBool(PlaymakerEvent.NetworkConnected).Value = true;
            }
            catch
            {
                Debug.LogError("Playmaker NetworkConnected error");
            }

            //Build collectionSpriteDictionary
            BuildCollectionSpriteDictionary();

            //If first time running, let user choose their faction first
            Debug.Log("Loaded level: "+Application.loadedLevel.ToString());
            if (!IsTutorialScene)
            {
                Debug.Log("Current Level: " + Application.loadedLevelName);
                // A saved token means an account already exists, so login goes straight on.
                // Without a token this is a first run, which either resumes an unfinished tutorial
                // or asks the player for a faction.
                if (PlayerPrefs.GetString("token", string.Empty) != string.Empty)
                {
                    LoginPlayer();
                }
                else
                {
                    firstRun = true;

                    Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);

                    if (isBeta)
                    {
                        Singleton<SplashScreenUIManager>.Instance.ShowBetaPanel(true);
                    }
                    // Both tutorial keys must exist to resume. The player is given
                    // FactionType.Mayhem and the stored leader card, and the tutorial scene loads
                    // asynchronously.
                    if (PlayerPrefs.HasKey("tutorialProgress") && PlayerPrefs.HasKey("tutorialLeaderCardID"))
                    {
                        Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(true);
                        playerStats.playerFaction = FactionType.Mayhem;
                        playerStats.leaderCardID = PlayerPrefs.GetInt("tutorialLeaderCardID");
                        StartCoroutine(LoadLevelAsync());
                    }
                    else
                    {
                        Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(true);
                    }
                }
            }
        }
    }

    public void DownloadStoreProducts()
    {
        currentNetworkController.GetStoreProducts();
    }

    public void DownloadBattleFormations()
    {
        currentNetworkController.GetPVEData(true, 0);
    }

    public void DownloadAbilities()
    {
        currentNetworkController.GetAbilitiesData();
    }

    public void DownloadStackCards()
    {
        currentNetworkController.GetStackCardsData();
    }

    public void DownloadCreatures()
    {
        currentNetworkController.GetCreatureData();
    }

    public void DownloadQuests()
    {
        currentNetworkController.GetQuestData();
    }

    public void DownloadPlayerLevels()
    {
        currentNetworkController.GetPlayerLevelStats();
    }

    public void DownloadCardPacks()
    {
        currentNetworkController.GetCardPacksData();
    }

    public void DownloadPVPOpponents(System.Action onComplete = null)
    {
        DownloadPVPOpponents(-1, onComplete);
    }

    /// <summary>
    /// The callback is stored before the connection check. When offline no request is sent, so the
    /// callback waits for the next PVPOpponentsRetrieved or is replaced by the next call. The
    /// overload without an ID passes -1.
    /// </summary>
    public void DownloadPVPOpponents(int creaturePieceID, System.Action onComplete = null)
    {
        onPVPOpponentsDownloadComplete = onComplete;
        if (currentNetworkController.isConnected())
        {
            currentNetworkController.FindPVPOpponents(creaturePieceID);
        }
    }

    public void RequestPVPDetails(PVPOpponent opponent)
    {
        // Sends nothing when disconnected, and PVPDetailsReceived is then not triggered by this
        // call.
        if (currentNetworkController.isConnected())
        {
            currentNetworkController.RequestPVPDetails(opponent.key);
        }
    }
    #endregion

    #region Response and Request handlers

    #region Download master data responses
    /// <summary>
    /// Each master data handler stores its array and then counts itself through DataSetDownloaded.
    /// Those handlers differ only in the loading text and sprite tables they also update.
    /// </summary>
    public void StoreProductsDownloaded(StoreProduct[] products)
    {
        SingletonPersistent<IAPManager>.Instance.storeProducts = products;
        DataSetDownloaded();
    }

    public void DailyRewardsDownloaded(Reward[] rewards)
    {
        dailyRewards = rewards;
        DataSetDownloaded();
    }


    //Character cards download
    public void MasterCharacterCardDataDownloaded(Card[] retrievedCards)
    {
        //Set master level card deck
        masterCharacterDeck = retrievedCards;
        // The table is cleared before it is refilled, so a second download replaces old IDs
        // instead of colliding with them. The sprite table is rebuilt afterwards from the new
        // deck.
        masterCharacterDeckByCardID.Clear();
        foreach (var card in masterCharacterDeck)
        {
            masterCharacterDeckByCardID.Add(card.cardID, card);
        }

        BuildCharacterCardSpriteDictionary();

        //Notify UI Splash Screen
        Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadCards", "mDownloadAlternateLie");
        DataSetDownloaded();
    }

    public void BattleFormationDataDownloaded(FormationSlot[] slotList)
    {
        questFormations = slotList;

        //Notify UI Splash Screen
        Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadFormations", "mDownloadAlternateTrust");
        DataSetDownloaded();
    }

    public void AbilitiesDownloaded(Ability[] abilityList)
    {
        availableAbilities = abilityList;

        //Notify UI Splash Screen
        Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadAbilities", "mDownloadAlternateAbilities");
        DataSetDownloaded();
    }

    public void MasterStackCardDataDownloaded(Card[] stackCards)
    {
        masterStackCardDeck = stackCards;
        masterStackCardDeckByCardID.Clear();
        foreach (var card in masterStackCardDeck)
        {
            masterStackCardDeckByCardID.Add(card.cardID, card);
        }

        //Notify UI Splash Screen
        Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadStack", "mDownloadAlternateNotReally");

        BuildStackCardSpriteDictionary();

        DataSetDownloaded();
    }

    public void MasterCreatureCardDataDownloaded(Card[] creatures)
    {
        masterCreatureDeck = creatures;
        masterCreatureDeckByCardID.Clear();
        foreach (var card in masterCreatureDeck)
        {
            masterCreatureDeckByCardID.Add(card.cardID, card);
        }

        //Notify UI Splash Screen
        Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadCreatures", "mDownloadAlternateWaiting");

        BuildCreatureSpriteDictionary();
        DataSetDownloaded();
    }

    public void QuestsDataDownloaded(Quest[] levelList)
    {
        //Update quest levels list
        quests = levelList;

        DataSetDownloaded();

        //Notify MapManager quest data has been set and map can be set up
        Singleton<MapManager>.Instance.Initialize();
    }

    public void PlayerLevelStatsDownloaded(PlayerLevel[] levelList)
    {
        //Update PlayerLevel list
        playerLevels = levelList;

        DataSetDownloaded();
    }

    public void CardPacksDataDownloaded(CardPack[] packs)
    {
        availableCardPacks = packs;
        DataSetDownloaded();
    }

    public void LeaderCardIDsDownloaded(int[,] leadercards)
    {
        leaderCardIDs = leadercards;
        DataSetDownloaded();
    }
    public void EventRewardsDownloaded(EventReward[] rewards)
    {
        eventRewards = rewards;
        DataSetDownloaded();
    }

    #endregion

    #region Player related download responses

    /// <summary>
    /// Turns the server's formation list of deck indexes into a grid of actual cards. The three
    /// current decks must already be downloaded, because each entry indexes into the deck matching
    /// its card type.
    /// </summary>
    public void PlayerFormationDownloaded(PlayerFormationCard[] formation)
    {
        playerFormationCards = formation;

        Card[] formationCards = new Card[formation.Length];
        for (int i = 0; i < formation.Length; i++)
        {
            // An index beyond its deck falls back to a new None card with a warning, so the grid
            // keeps one entry per formation slot.
            switch (formation[i].cardType)
            {
                case CardType.Character:
                    if (formation[i].cardIndex < currentCharacterDeck.Length)
                        formationCards[i] = currentCharacterDeck[formation[i].cardIndex];
                    else
                    {
                        formationCards[i] = new Card();
                        formationCards[i].cardType = CardType.None;
                        Debug.LogWarning("Not enough cards in player's character deck to match index of this formation card " + formation[i].cardIndex);
                    }
                    break;
                case CardType.Creature:
                    if (formation[i].cardIndex < currentCreatureDeck.Length)
                        formationCards[i] = currentCreatureDeck[formation[i].cardIndex];
                    else
                    {
                        formationCards[i] = new Card();
                        formationCards[i].cardType = CardType.None;
                        Debug.LogWarning("Not enough cards in player's creature deck to match index of this formation card " + formation[i].cardIndex);
                    }
                    break;
                case CardType.StackCard:
                    if (formation[i].cardIndex < currentStackCardDeck.Length)
                        formationCards[i] = currentStackCardDeck[formation[i].cardIndex];
                    else
                    {
                        formationCards[i] = new Card();
                        formationCards[i].cardType = CardType.None;
                        Debug.LogWarning("Not enough cards in player's stack deck to match index of this formation card " + formation[i].cardIndex);
                    }
                    break;
                case CardType.None:
                    formationCards[i] = new Card();
                    formationCards[i].cardType = CardType.None;
                    break;
                // CreaturePart and unknown types leave the array entry null, so these cells hold
                // null in the built grid.
                case CardType.CreaturePart:
                default:
                    //PVP sequence will set opponent cards
                    break;
            }
        }
        // BuildFormation fills rows of formationColumns cells, so the server list is expected to
        // have a multiple of five entries.
        playerFormation = BuildFormation(formationCards);
    }

    public void PlayerCharacterCardDeckDownloaded(Card[] deck)
    {
        currentCharacterDeck = deck;
    }

    public void PlayerCreatureCardDeckDownloaded(Card[] deck)
    {
        currentCreatureDeck = deck;
    }

    public void PlayerStackCardDeckDownloaded(Card[] deck)
    {
        currentStackCardDeck = deck;
    }

    public void PlayerPVPCreatureSlotsDownloaded(int[] pvpSlots)
    {
        playerStats.pvpCreatureSlots = pvpSlots;
    }

    /// <summary>
    /// Refill timers are set from the stats just downloaded. Logging in from the tutorial scene
    /// loads the main scene, where OnLevelWasLoaded finishes the setup; otherwise setup completes
    /// right away.
    /// </summary>
    public void PlayerLoggedInAndDownloaded()
    {
        Debug.Log("Current Level: " + Application.loadedLevelName);
        SetEnergyRefillTimes();
        if (SingletonPersistent<GameManager>.Instance.IsTutorialScene)
        {
            LoadMainGameplayScene();
        }
        else
        {
            CompleteLoginGameSetup();
        }
    }

    public void LoadMainGameplayScene()
    {
        Application.LoadLevel((int)GameScenes.Main);
    }

    /// <summary>
    /// Closes the loading and splash panels, refreshes the HUD, the map and the home info, and then
    /// picks the first screen: the daily reward, then event results, then home.
    /// </summary>
    void CompleteLoginGameSetup()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        Singleton<HomeScreenUIManager>.Instance.LoggedIntoAccount();
        Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadReady", "mDownloadAlternateDrinksMe");
        Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);
        Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(false);
        // A missing LoginCount starts at 3. The block below then adds 1 on every login until
        // AppRated exists, so a first login ends at 4.
        if (!PlayerPrefs.HasKey("LoginCount"))
        {
            PlayerPrefs.SetInt("LoginCount", 3);
            PlayerPrefs.Save();
        }

        if (PlayerPrefs.HasKey("LoginCount") && !PlayerPrefs.HasKey("AppRated"))
        {
            int count = (int)PlayerPrefs.GetInt("LoginCount");
            count += 1;
            PlayerPrefs.SetInt("LoginCount", count);
            PlayerPrefs.Save();
        }

        //Once Complete
        Singleton<HUDUIManager>.Instance.RefreshHUD();
        Singleton<MapManager>.Instance.UpdateQuestPathProgress();
        Singleton<MapManager>.Instance.UpdateQuestNodeProgress();
        Singleton<MapManager>.Instance.ShowMap(false);
        Singleton<HomeScreenUIManager>.Instance.UpdatePlayerHomeInfo();

        SingletonPersistent<AnalyticsManager>.Instance.UpdateSuperProperty(playerStats.playerDBKey, playerStats.dateStarted);

        //Check for any daily rewards to open now (if lastopened is not today)
        if (playerStats.dailyRewardCountInSet < dailyRewards.Length)
        {
            bool dailyRewardShown = false;

            //Lets compare the time zone
            DateTime dtNow = DateTime.UtcNow;
            // Both tests use the offset time. It must be later than the last opening and fall on a
            // different calendar date, so a reward opened earlier on the same shifted day is not
            // offered again.
            if (DateTime.Compare(dtNow.AddHours(dailyRewardTimeZoneOffset), playerStats.dailyRewardLastOpened) > 0)
            {
                DateTime dt = DateTime.UtcNow;
                if (dt.AddHours(dailyRewardTimeZoneOffset).Date != playerStats.dailyRewardLastOpened.Date)
                {
                    //Show Daily Reward
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DailyReward);
                    dailyRewardShown = true;
                }
            }

            if (!dailyRewardShown)
            {
                //Check for any events to show
                //event plays happend since last login, show event results first
                if (currentEventResults != null && currentEventResults.Length > 0)
                {
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventResult);
                }
                else
                {
                    //Show Home Screen without Menu
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true, null);
                }
            }
        }
        //Check for any events to show
        //event plays happend since last login, show event results first
        else if (currentEventResults != null && currentEventResults.Length > 0)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventResult);
        }
        else
        {
            //Show Home Screen without Menu
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true, null);
        }

        // Achievement setup is skipped only when NoToGooglePlayLogin has been stored as non-zero.
        if (PlayerPrefs.GetInt("NoToGooglePlayLogin", 0) == 0)
        {
            SingletonPersistent<AchievementManager>.Instance.InitializeAchievementManager();
        }
       
        SingletonPersistent<EveryPlayManager>.Instance.Initialize();
    }

    public void NewPlayerAccountCreated()
    {
        Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        //analytics event tracking for player created
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent(AnalyticsEvent.new_player_account_created);
    }

    void OnLevelWasLoaded(int level)
    {
        // Reaching the main scene outside the startup path means the player came from the
        // tutorial, so the map and login setup run here and the new-account analytics event is
        // sent.
        if (IsMainGameplayScene)
        {
            if (!StartupManager.IsStartup)
            {
                PlayerPrefs.SetInt("SeenTriggerOneJourney", 0); // Reset TutorialOneDuringJourney for New User
                PlayerPrefs.Save();
                Singleton<MapManager>.Instance.Initialize();
                CompleteLoginGameSetup();
                NewPlayerAccountCreated();
            }
        }
    }

    public void ChangePlayerName(string newName)
    {
        // The name changes locally before the server confirms. PlayerNameChanceReceived then
        // stores whatever name the server returns and refreshes the home info.
        playerStats.playerName = newName;
        currentNetworkController.ChangePlayerNameRequest(newName);
    }

    public void PlayerNameChanceReceived(string newName)
    {
        playerStats.playerName = newName;
        Singleton<HomeScreenUIManager>.Instance.UpdatePlayerHomeInfo();
    }

    public void SelectNewPlayerFaction(FactionType faction)
    {
        currentNetworkController.SendPlayerFactionRequest(faction);
    }

    public void PlayerFactionReceived()
    {
        //Set faction UI images
        Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();

        //Faction Selection is confirmed so turn off loading screen
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
    }

    //This method will be called after all dataset have been downloaded to set up the game
    public void PlayerStatsDownloaded(string playerName, int leaderCardID, int currentQuest, int cardsKilled, int questEnergy, float pvpEnergy, int coins, int gems, int level, int xp, bool tutorialCompleted, bool useFBProfile, DateTime lastLogin, int lifetimeSpend, int lifetimePurchases, DateTime dateStarted,
        int dailyRewardCount, int dailyRewardCountInSet, DateTime dailyRewardLastOpened, string customerServiceID, int dailyScore, int weeklyScore, int adviews,int[] _achievementsInGameRewards)
    {
        // Copies the server's stats into playerStats. SetEnergyRefillTimes runs after both energy
        // values are set, and the home profile is refreshed only when a leader card is set.
        playerStats.playerName = playerName;
        playerStats.leaderCardID = leaderCardID; ;
        playerStats.currentQuest = currentQuest;
        playerStats.currentAreaCardsKilled = cardsKilled;
        playerStats.currentQuestEnergy = questEnergy;
        playerStats.currentPvPEnergy = pvpEnergy;
        SetEnergyRefillTimes();
        playerStats.currentCoins = coins;
        playerStats.currentGems = gems;
        playerStats.currentLevel = level;
        playerStats.currentExperience = xp;
        playerStats.tutorialComplete = tutorialCompleted;
        playerStats.useFBProfileImage = useFBProfile;
        playerStats.lastLogin = lastLogin;

        playerStats.lifetimeSpendValue = lifetimeSpend;
        playerStats.lifetimePurchaseNumber = lifetimePurchases;
        playerStats.dateStarted = dateStarted;
        playerStats.dailyRewardCount = dailyRewardCount;
        playerStats.dailyRewardCountInSet = dailyRewardCountInSet;
        playerStats.dailyRewardLastOpened = dailyRewardLastOpened;
        playerStats.customerServiceID = customerServiceID;
        playerStats.dailyEventScore = dailyScore;
        playerStats.weeklyEventScore = weeklyScore;

        //For now calculate the max quest energy based on the level and alliescount
        playerStats.maxQuestEnergy = GetMaxEnergy(playerStats.currentLevel, 0);

        playerStats.adViews = adviews; //ad views status 
        playerStats.achievementInGameRewardsGottenOrNot = _achievementsInGameRewards;
        
        // A leaderCardID of -1 means no leader card yet, so the profile UI is left alone.
        if (leaderCardID != -1)
            Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();

        //Notify Map Manager to update map
        Singleton<MapManager>.Instance.PlayerStatsDownloaded();
    }

    public void PlayerCardPackTicketsDownloaded(int[] tickets)
    {
        playerStats.currentTickets = tickets;
    }

    public void PlayerCreaturePiecesDownloaded(int[] pieces)
    {
        // A null array keeps the existing piece list. Otherwise the list is replaced, not appended
        // to, so duplicate piece IDs from the server stay as separate entries.
        if (pieces == null)
        {
            Debug.LogWarning("downloaded creature pieces not formatted correctly");
            return;
        }

        playerStats.creaturePieces = new List<int>();
        foreach (var item in pieces)
        {
            playerStats.creaturePieces.Add(item);
        }
    }

    public void PlayerCurrentQuestFormationDownloaded(Card[] formation)
    {
        currentQuestFormation = formation;
    }

    public void PlayerCardPacksOpenedDownloaded(int[] packs)
    {
        playerStats.cardPacksOpened = packs;
    }

    public void PlayerEventResultsDownloaded(EventResult[] results)
    {
        currentEventResults = results;
    }

    #endregion

    #region PVP event responses
    /// <summary>
    /// Stores the opponents, then runs the one-shot callback that DownloadPVPOpponents stored and
    /// clears it.
    /// </summary>
    public void PVPOpponentsRetrieved(PVPOpponent[] opponents)
    {
        currentPVPOpponents = opponents;

        Debug.Log("PVP oppopnents downlaoded");
        if (onPVPOpponentsDownloadComplete != null)
        {
            onPVPOpponentsDownloadComplete();
            onPVPOpponentsDownloadComplete = null;
        }
    }

    public void PVPDetailsReceived(bool canStart, PVPOpponent opponent)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        if (canStart)
        {
            // The grid is rebuilt row by row from the opponent's flat formation. For 15 cards,
            // CeilToInt(15 / 5) = 3 rows of 5.
            opponentFormation.Clear();
            int index = 0;
            for (int row = 0, range = Mathf.CeilToInt((float)opponent.formation.Length / (float)formationColumns); row < range; row++)
            {
                for (int col = 0; col < formationColumns; col++)
                {
                    GridPosition pos = new GridPosition(row, col);
                    opponentFormation.Add(pos, opponent.formation[index]);
                    index++;
                }
            }
            // The battle type follows the piece that BattleManager is fighting for: -1 means an
            // event battle, any other value a creature battle.
            if (Singleton<BattleManager>.Instance.currentPVPCreaturePiece == -1)
            {
                Singleton<BattleManager>.Instance.currentBattleType = BattleType.PVPEventBattle;
            }
            else
            {
                Singleton<BattleManager>.Instance.currentBattleType = BattleType.PVPCreatureBattle;
            }
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPBattle);
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Unable to start match, try another key", true);
            Debug.LogWarning("Cannot start match");
        }
    }
    #endregion
    #endregion
    /// <summary>
    /// Links each master character card to the sprite named fileName + "_140". Cards with no
    /// matching sprite are left out, and two sprites with the same name would make Add throw.
    /// </summary>
    void BuildCharacterCardSpriteDictionary()
    {
        if (masterCharacterDeck == null || masterCharacterDeck.Length == 0)
            return;

        cardSprites = new Dictionary<int, Sprite>();
        for (int i = 0; i < masterCharacterDeck.Length; i++)
        {
            foreach (var item in smallCardImages)
            {
                if (item.name == masterCharacterDeck[i].fileName + "_140")
                {
                    cardSprites.Add(masterCharacterDeck[i].cardID, item);
                }
            }
        }
    }

    void BuildStackCardSpriteDictionary()
    {
        if (masterStackCardDeck == null || masterStackCardDeck.Length == 0)
            return;

        stackCardSprites = new Dictionary<int, Sprite>();
        for (int i = 0; i < masterStackCardDeck.Length; i++)
        {
            foreach (var item in smallStackCardImages)
            {
                if (item.name == masterStackCardDeck[i].fileName + "_140")
                {
                    stackCardSprites.Add(masterStackCardDeck[i].cardID, item);
                }
            }
        }
    }

    /// <summary>
    /// The sprite array is rebuilt at the master deck's length. Each sprite whose name starts with
    /// the creature's fileName is checked for a level digit at the end and for "_140" before it is
    /// stored.
    /// </summary>
    void BuildCreatureSpriteDictionary()
    {
        if (masterCreatureDeck == null || masterCreatureDeck.Length == 0)
            return;

        creatureSprites = new Sprite[masterCreatureDeck.Length, 5];
        for (int i = 0; i < masterCreatureDeck.Length; i++)
        {
            foreach (Sprite s in smallCreatureImages)
            {
                if (s.name.StartsWith(masterCreatureDeck[i].fileName))
                {
                    int level = 1;
                    // Only the last character is parsed. A name ending in "_140_3" stores level 3
                    // at column 2, and a name ending in a letter is logged and skipped.
                    if (int.TryParse(s.name[s.name.Length - 1].ToString(), out level))
                    {
                        if (s.name.Contains("_140"))
                            creatureSprites[masterCreatureDeck[i].cardID, level - 1] = s;
                    }
                    else
                        Debug.LogWarning("Cannot parse level of creature card " + s.name);
                }
            }
        }
    }

    /// <summary>
    /// Returns early when no collection sprites are assigned, which leaves collectionSprites null.
    /// It reads masterCharacterDeck directly, so it must run after that deck has arrived.
    /// </summary>
    public void BuildCollectionSpriteDictionary()
    {
        if (smallCollectionCardImages == null || smallCollectionCardImages.Length == 0)
            return;

        collectionSprites = new Dictionary<int, Sprite>();
        for (int i = 0; i < masterCharacterDeck.Length; i++)
        {
            foreach (var item in smallCollectionCardImages)
            {
                if (item.name == masterCharacterDeck[i].fileName + "_Shadow_140")
                {
                    collectionSprites.Add(masterCharacterDeck[i].cardID, item);
                }
            }
        }
    }

    /// <summary>
    /// Builds the opponent grid for a quest: either the server's saved formation for the current
    /// quest or the slots from questFormations, each turned into a copy of its master card. A
    /// negative quest ID uses the random placeholder instead.
    /// </summary>
    public void BuildOpponentFormation(int questID)
    {
        opponentFormation.Clear();
        if (questID >= 0)
        {
            int formationIndex = 0; //This will be used to check how many cards of outcomes there are and to enter formation
            // Sized for a full 15-cell grid, with cells left null when the quest has fewer slots.
            // The copy loop below reads outcome.cardType, so every cell must hold a card.
            Card[] outcomes = new Card[formationRows * formationColumns];

            //Quests on current level come with pre-determined formation
            if (questID == playerStats.currentQuest && currentQuestFormation != null && currentQuestFormation.Length > 0 && playerStats.currentAreaCardsKilled > 0)
                outcomes = currentQuestFormation;
            else //Find quest in list
            {
                formationIndex = 0;
                for (int i = 0; i < questFormations.Length; i++)
                {
                    FormationSlot slot = questFormations[i];
                    // Matching slots are copied in list order into new Card objects, so later stat
                    // changes in battle do not touch the master decks.
                    if (slot.formationID == questID)
                    {
                        //Using card variable because retrieving card from master would just get reference to object and stat updates would happen for master deckbuilder
                        Card slotCard = new Card(); //Create card and add properties
                        slotCard.cardID = slot.slotCardID;
                        slotCard.cardType = (CardType)slot.slotCardType;
                        slotCard.stackCardQuantity = slot.slotCardQuantity;
                        slotCard.level = slot.slotCardLevel;
                        //Save card to formation at index

                        outcomes[formationIndex] = slotCard;
                        formationIndex++;
                    }
                }
            }

            //Find card prefabs
            formationIndex = 0;
            // Each outcome becomes a field card. It starts as a bare card with the outcome's type
            // and level and is replaced by a copy of the master card when the ID resolves.
            Card[] field = new Card[formationRows * formationColumns];
            for (int i = 0; i < field.Length; i++)
            {
                Card outcome = outcomes[i];
                Card fieldCard = new Card();
                fieldCard.cardType = outcome.cardType;
                fieldCard.level = outcome.level;

                // A cardID of -1 keeps the bare card, which carries only type and level, so the
                // cell stays an empty slot.
                if (outcome.cardID != -1)
                {
                    switch (fieldCard.cardType)
                    {
                        case CardType.Character:
                            if (masterCharacterDeckByCardID.ContainsKey(outcome.cardID))
                                fieldCard = new Card(masterCharacterDeckByCardID[outcome.cardID]);
                            else
                                Debug.LogWarning("Card ID " + outcome.cardID + " in slot " + i + " in formation " + questID + " is incorrect");
                            break;
                        case CardType.Creature:
                            if (masterCreatureDeckByCardID.ContainsKey(outcome.cardID))
                                fieldCard = new Card(masterCreatureDeckByCardID[outcome.cardID]);
                            else
                                Debug.LogWarning("Card ID " + outcome.cardID + " in slot " + i + " in formation " + questID + " is incorrect");
                            break;
                        case CardType.StackCard:
                            if (masterStackCardDeckByCardID.ContainsKey(outcome.cardID))
                            {
                                fieldCard = new Card(masterStackCardDeckByCardID[outcome.cardID]);
                                // The master copy of a stack card is reset to the quantity from
                                // the formation slot, because the quantity belongs to the quest,
                                // not to the card.
                                fieldCard.stackCardQuantity = outcome.stackCardQuantity;
                            }
                            else
                                Debug.LogWarning("Card ID " + outcome.cardID + " in slot " + i + " in formation " + questID + " is incorrect");
                            break;
                        default:
                            break;
                    }
                    // The outcome's level replaces the master level in every branch, including
                    // when the ID was not found.
                    fieldCard.level = outcome.level;
                }

                field[formationIndex] = fieldCard;
                formationIndex++;
            }

            //Set opponents formation
            opponentFormation = BuildFormation(field);
            // BuildFormation adds one cell per card, so fewer than 15 entries means the field
            // array was short.
            if (opponentFormation.Count < formationRows * formationColumns)
                Debug.LogError("Incorrect card cound in formation " + questID);
        }
        else
            CreatePlaceholderOpponentFormation();
    }

    public void RequestQuestDetails(int questID)
    {
        currentNetworkController.RequestQuestDetails(questID);
    }

    /// <summary>
    /// Replaces the opponent grid with the server's formation, then starts the quest battle. quests
    /// is indexed by questID, so quest IDs must match their array positions.
    /// </summary>
    public void QuestDetailsReceived(Card[] formation, int questID)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        opponentFormation = BuildFormation(formation);

        if (opponentFormation.Count < formationRows * formationColumns)
            Debug.LogError("Incorrect card cound in quest " + questID);

        Singleton<BattleManager>.Instance.SetupQuestBattle(quests[questID]);
    }

    #region Methods
    /// <summary>
    /// Lays a flat card array into rows of formationColumns. For 15 cards that is CeilToInt(15 / 5)
    /// = 3 rows, with index 7 landing at row 1, column 2.
    /// </summary>
    Dictionary<GridPosition, Card> BuildFormation(Card[] cards)
    {
        Dictionary<GridPosition, Card> formation = new Dictionary<GridPosition, Card>();

        int index = 0;
        for (int row = 0, range = Mathf.CeilToInt((float)cards.Length / (float)formationColumns); row < range; row++)
        {
            for (int col = 0; col < formationColumns; col++)
            {
                GridPosition pos = new GridPosition(row, col);
                formation.Add(pos, cards[index]);
                index++;
            }
        }

        return formation;
    }

    /// <summary>
    /// Counts the non-PvP quests that share area, land and region with the quest at index
    /// levelToCheck, including that quest itself unless it is PvP.
    /// </summary>
    public int FindTotalStepsInThisArea(int levelToCheck)
    {
        int totalSteps = 0;
        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.quests.Length; i++)
        {
            if (SingletonPersistent<GameManager>.Instance.quests[i].QuestArea == SingletonPersistent<GameManager>.Instance.quests[levelToCheck].QuestArea
                && SingletonPersistent<GameManager>.Instance.quests[i].QuestLand == SingletonPersistent<GameManager>.Instance.quests[levelToCheck].QuestLand
                && SingletonPersistent<GameManager>.Instance.quests[i].QuestRegion == SingletonPersistent<GameManager>.Instance.quests[levelToCheck].QuestRegion
                && !SingletonPersistent<GameManager>.Instance.quests[i].QuestIsPVP)
            {
                totalSteps++;
            }
        }

        return totalSteps;
    }

    /// <summary>
    /// The server copy is updated only when connected, but playerFormationCards is replaced either
    /// way, so IsPlayerFormationValid reads the new layout at once.
    /// </summary>
    public void SavePlayerFormation(PlayerFormationCard[] formation)
    {
        if (currentNetworkController.isConnected())
        {
            currentNetworkController.UpdateFormationList(formation);
        }
        //Always update local cards
        playerFormationCards = formation;
    }

    //Server sends card outcomes. They are not generated locally here
    public void BattleResultResponse(List<BattleStepDetails> battleSteps, bool leveledUp)
    {
        // The level-up flag is stored before the battle playback starts, so screens shown at the
        // end of the steps can read it.
        playerLeveledUpThisBattle = leveledUp;
        Singleton<BattleManager>.Instance.StartServerBattle(battleSteps);
    }

    public void PVPBattlePointsEarnedResponse(int[] pointsRarity, int pointsStack, int pointsCreature, int pointsSurvived)
    {
        pointsEarnedByRarity = pointsRarity;
        pointsEarnedFromStackCards = pointsStack;
        pointsEarnedFromCreatures = pointsCreature;
        pointsEarnedFromSurvivingCards = pointsSurvived;
    }

    public void RequestStartBattle(BattleType battleType, int questID)
    {
        currentNetworkController.StartBattle(battleType, questID);
    }

    /// <summary>
    /// Sent back when the server refuses a battle for lack of energy. The refill screen opens and
    /// the battle button is restored so the player can try again.
    /// </summary>
    public void StartBattleResultNoEnergy()
    {
        //Right now only quest and event pvp battles use energy
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true);

        //reset battle menu (so button comes back
        Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.ReadyToBattle);
    }

    public void StartBattleEmptyFormation()
    {
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoCardFormation", true);
    }

    //Hit battle next
    public void RequestContinueBattle()
    {
        currentNetworkController.ContinueBattle();
    }

    public void ContinueBattleResult(bool success)
    {
        // Only a failure is acted on: it shows the energy message and backs out of the battle.
        // Success leaves the battle running as it is.
        if (!success)
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotEnoughEnergy", true);
            Singleton<BattleUIManager>.Instance.BattleBackButtonPressed();
        }
    }

    public void RequestEnergyPurchase(BattleType battle)
    {
        // The two flags tell the server which pool to refill: quest energy for quest battles, PvP
        // energy for every other battle type.
        if (battle == BattleType.QuestBattle)
        {
            currentNetworkController.PurchaseEnergy(true, false);
        }
        else
        {
            currentNetworkController.PurchaseEnergy(false, true);
        }
    }

    public void EnergyPurchaseResult(bool success)
    {
        // The previous screen comes back whether or not the purchase succeeded. Only a success
        // refreshes the HUD and the refill timers.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        Singleton<UIManager>.Instance.ReturnToPreviousUIState();
        if (success)
        {
            Singleton<HUDUIManager>.Instance.RefreshHUD();
            SetEnergyRefillTimes();
        }
    }

    public void RequestIAPPurchase(string productID, string receipt)
    {
        //Handle all IAP results (cards, coins, gems, energy refills) all in one Shop screen ui manager
        //secure request with receipt (calls google/apple play to compare, if result, completes purchase on server and rewards player
        currentNetworkController.IAPPurchaseRequest(productID, receipt);
    }

    #region Card upgrading und selling
    public void RequestCardEnhance(Card cardToEnhance, int finalLevel)
    {
        //Request server to enhance card
        currentNetworkController.EnhanceCard(cardToEnhance.deckIndex, cardToEnhance.cardType, finalLevel);
    }

    public void CardEnhanceResponse(bool success)
    {
        // The older enhance screen, when it sent the request, shows its own result.
        if (Singleton<EnhanceScreenUIManager>.Instance.setEnhanceLevelPanel.activeInHierarchy)
            Singleton<EnhanceScreenUIManager>.Instance.EnhanceResultReceived(success);
        else
            Singleton<FullScreenUpgradeableUIManager>.Instance.EnhanceResultReceived(success);
    }

    public void RequestCardSell(Card[] cardsToSell)
    {
        currentNetworkController.SellCards(cardsToSell);
    }

    public void CardSellResponse(bool success)
    {
        Singleton<SellScreenUIManager>.Instance.SellResultReceived(success);
    }

    public void RequestCardEvolve(Card card1, Card card2)
    {
        // Both cards are identified by deckIndex. The server decides the result, and
        // ProcessEvolution is only the local formula.
        currentNetworkController.EvolveCard(card1.deckIndex, card2.deckIndex);
    }

    public void CardEvolveResponse(bool success)
    {
        // A success is shown by whichever screen is open: the evolve preview when it is active,
        // otherwise the full-screen upgrade view. A failure only shows a message.
        if (success && Singleton<EvolveScreenUIManager>.Instance.evolvePreviewPanel.activeInHierarchy)
            Singleton<EvolveScreenUIManager>.Instance.EvolveResultReceived(success);
        else if (success)
            Singleton<FullScreenUpgradeableUIManager>.Instance.EvolveResultReceived(success);
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Cannot evolve card. Check with server.", true);
            Debug.Log("Cannot evolve card, check with server");
        }
    }
    #endregion

    public void RequestOpenCardPack(int packID)
    {
        // When recording is on, the pack ID sets hasBoughtStandardShelfCardPack: true for 0 to 2,
        // 9 and 10, false for 3 to 8 and any other ID. OpenCardPackResult later reads this flag.
        if (useEveryPlay)
        {
            switch (packID)
            {
                case 0:
                case 1:
                case 2:
                    hasBoughtStandardShelfCardPack = true;
                    break;
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    hasBoughtStandardShelfCardPack = false;
                    break;
                case 9:
                    hasBoughtStandardShelfCardPack = true;
                    break;
                case 10:
                    hasBoughtStandardShelfCardPack = true;
                    break;
                default:
                    hasBoughtStandardShelfCardPack = false;
                    break;
            }
        }

        currentNetworkController.OpenCardPack(packID);
    }

    public void OpenCardPackResult(bool success, int[] cardIDs)
    {
        if (success)
        {
            //Get cards based on received IDs and send to CardPack scene
            Card[] openPack = new Card[cardIDs.Length];
            for (int i = 0; i < cardIDs.Length; i++)
            {
                // Each received ID is looked up in the master character table and copied, so an ID
                // missing from that table throws KeyNotFoundException.
                Card receivedCard = new Card(SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[cardIDs[i]]);
                openPack[i] = receivedCard;
                // Recording of the opening is flagged only for rarity 4 or higher drawn from a
                // pack that set hasBoughtStandardShelfCardPack.
                if (hasBoughtStandardShelfCardPack && receivedCard.rarity >= 4)
                    isRecording4or5StarCardOpening = true;
                Debug.Log("New card received: " + openPack[i].cardID + " rarity: "+openPack[i].rarity);
                //stats for card pack openings
                SingletonPersistent<AnalyticsManager>.Instance.SendEvent(AnalyticsEvent.card_pack_opened, "New received cardID "+openPack[i].cardID, ((i +1).ToString() + " of "+openPack.Length+" received"));
            }

            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.CardPackOpen, false, false, openPack);
        }
    }

    public void PlayerTimedEnergyRefillReceived(bool isQuestEnergy, float energyTotal)
    {
        if (isQuestEnergy)
        {
            // The same formula as SetEnergyRefillTimes but fed the server's new total. The HUD
            // bars are only redrawn while the home panel is active.
            secondsUntilQuestEnergyRefill = (GetMaxEnergy(playerStats.currentLevel, 0) - energyTotal) * questEnergyMinutesToRefill * 60;
            playerStats.currentQuestEnergy = (int)energyTotal;
        }
        else
        {
            secondsUntilPVPEnergyRefill = (maxPvPEnergy - energyTotal) * pvpEnergyMinutesToRefill * 60;
            playerStats.currentPvPEnergy = energyTotal;
        }
        if (Singleton<HomeScreenUIManager>.Instance.homePanel.activeSelf)
        {
            Singleton<HUDUIManager>.Instance.TimedEnergyRefill();
        }
    }

    public void CreatureCardCompleted(int creatureID)
    {
        // Indexes masterCreatureDeck by the creature ID, so creature IDs must equal their
        // positions in the master array.
        newCreatureUnlocked = masterCreatureDeck[creatureID];

        Debug.Log("Creature card unlock received from server");
    }

    public void ShowCreatureUnlocked(System.Action onComplete = null)
    {
        // A pending creature takes priority: achievements are updated, the unlock screen is shown
        // and the pending value is cleared. onComplete runs only when nothing is pending.
        if (newCreatureUnlocked != null)
        {
            switch (newCreatureUnlocked.cardID)
            {
                case (int)Creatures.Livid:
                    SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.FreeLivid);
                    break;
                case (int)Creatures.Larium:
                    SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.FreeLarium);
                    break;
                case (int)Creatures.Lotex:
                    SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.FreeLotus);
                    break;
            }
            Debug.Log("Showing Creature Unlock for creature :" + newCreatureUnlocked.cardID + " " + newCreatureUnlocked.cardName);
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.CreatureUnlocked);
            newCreatureUnlocked = null;
            currentNetworkController.UpdatePlayersCreaturePieces();

        }
        else if (onComplete != null)
        {
            onComplete.Invoke();
            onComplete = null;
        }
    }

    public void ClearCreatureUnlocked()
    {
        newCreatureUnlocked = null;
        currentNetworkController.UpdatePlayersCreaturePieces();
    }

    public void CreatureDurabilityRecharged(int creatureIndex)
    {
        // Durability refills to the card's level, so a level 3 creature is recharged to 3.
        if (currentCreatureDeck.Length > creatureIndex)
        {
            currentCreatureDeck[creatureIndex].creatureDurability = currentCreatureDeck[creatureIndex].level;
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mCreatureRecharged", true);
        }
        else
            Debug.LogError("Creature card does not exist in deck for it to be recharged");
    }

    public void CreatureKeyStolen(int keyID, string thiefUserName, string thiefUserID)
    {
        int keyIndex = GetCreaturePieceIndexFromPieceID(keyID);

        KeyStealer keyStealer = default(KeyStealer);
        keyStealer.stealerName = thiefUserName;
        keyStealer.stealerUserID = thiefUserID;
        // A key ID reported stolen again before being shown keeps only its latest stealer.
        SingletonPersistent<GameManager>.Instance.keyStealers[keyID] = keyStealer;
        Singleton<HomeScreenUIManager>.Instance.UpdateJourneyNotification();

        playerStats.creaturePieces.Remove(keyID);
    }

    public void SendFeedback(string email, string message)
    {
        currentNetworkController.SendFeedback(email, message);
    }

    public void SendFeedbackResult()
    {
        Singleton<HomeScreenUIManager>.Instance.ShowSettingsPanel(false);
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Feedback sent, thank you!", true);
    }

    public void ChangePlayerLeaderCardID(int newCardID, bool useFB)
    {
        // With the profile image option on, the leader card ID stays as it was, and the server
        // receives the unchanged ID with useFB set.
        if (!useFB)
        {
            playerStats.leaderCardID = newCardID;
        }
        playerStats.useFBProfileImage = useFB;
        //Save changes to server
        currentNetworkController.ChangeLeaderCardID(playerStats.leaderCardID, playerStats.useFBProfileImage);
    }

    public void RequestOpenDailyReward()
    {
        currentNetworkController.OpenDailyRewardRequest();
    }

    public void ChangePlayerLeaderCardIDResult()
    {
    }

    public void RequestCreatureWake(Card creatureToWake)
    {
        // The loading overlay stays up until CreatureWakeResult, which hides it for both outcomes.
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        currentNetworkController.RequestCreatureWake(creatureToWake);
    }

    public void CreatureWakeResult(bool success, int creatureID)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        if (success)
        {
            //Update durability
            for (int i = 0; i < currentCreatureDeck.Length; i++)
            {
                if (currentCreatureDeck[i] != null)
                {
                    if (currentCreatureDeck[i].cardID == creatureID)
                    {
                        currentCreatureDeck[i].creatureDurability = currentCreatureDeck[i].level;
                        break;
                    }
                }
            }
        }

        Singleton<DeckBuilderUIManager>.Instance.CreatureWakeResult(success);
    }
    public void RequestAdViewReward()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        currentNetworkController.RequestAdViewReward();
    }
    public void AdViewResult(bool success)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        // Both messages come from fixed strings in this method, not from server data.
        if (success)
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Ad Reward Approved: Got 1 Fishhead!", true);
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "You may have gotten your limit of 20 Fishheads for the day.", true);
        }
    }


    public void RequestAchievementReward(AchievementsInGame _achievementID)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        currentNetworkController.RequestAchievementReward(_achievementID);
    }
    public void AchievementResult(bool _success,int _rewardType = 0, int _amount = 0,int _rewardID =0)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        if (_success)
        {
            string rewardMessage = string.Empty;
            // Only reward types 5 and 6 build a message, from the amount and a localized label.
            // The other types fall through with an empty message.
            switch (_rewardType)
            {
                case 1:
                    //Every win
                    break;
                case 2:
                    //every duel won
                    break;
                case 3:
                    //every quest won
                    break;
                case 4:
                    //every cpo
                    break;
                case 5:
                    rewardMessage = _amount.ToString() + " " + I2.Loc.ScriptLocalization.Get("mfCandiesEx");
                    break;
                case 6:
                    rewardMessage = _amount.ToString() + " " + I2.Loc.ScriptLocalization.Get("mfFishheadsEx");
                    break;
                case 7:
                    //card
                    break;
                case 8:
                    //Creature
                    break;
                case 9:
                    //CPO
                    break;
            }

            Singleton<DeckBuilderUIManager>.Instance.ToggleGuidePanel();//Close/Open to show the changes regarding collected or not :/
            Singleton<DeckBuilderUIManager>.Instance.ToggleGuidePanel();
            Singleton<DeckBuilderUIManager>.Instance.ShowFishHeadWonWindow();
        }
        else
        {
            Debug.Log("Error with giving achievement reward");
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Connection timed out, please restart the game.", true);
        }
        
    }

    public void RequestPlayerRank(EventTypes typeOfEvent, System.Action onComplete = null)
    {
        // A null callback does not clear an earlier one, so a pending callback survives a call
        // made without one and runs on the next result.
        if (onComplete != null)
        {
            onRankDownloadComplete = onComplete;
        }
        currentNetworkController.RequestPlayerRank(typeOfEvent);
    }

    /// <summary>
    /// Stores rank, totals and the per-tier lowest scores, ranks and users for the daily or weekly
    /// event, then derives the player's tier. The one-shot callback runs last.
    /// </summary>
    public void PlayerRankResult(EventTypes typeOfEvent, int rank, int totalPlayers, int[] scoresByTier, int[] ranksByTier, string[] usersByTier)
    {
        if (typeOfEvent == EventTypes.Daily)
        {
            playerStats.dailyEventRank = rank;
            dailyTotalEventPlayers = totalPlayers;
            dailyLowestScoreByTier = scoresByTier;
            dailyLowestRankByTier = ranksByTier;
            dailyLowestUsersByTier = usersByTier;

            // A rank or player count of zero means the player has no place in the event, so the
            // tier is 0 and no division by zero happens.
            if (playerStats.dailyEventRank == 0 || dailyTotalEventPlayers == 0)
            {
                playerStats.dailyEventTier = 0;
            }
            else
            {
                // Percent of players ranked below. Rank 20 of 200 gives (180 / 200) * 100 = 90,
                // which GetTierNumber matches against the reward thresholds.
                float playerTierPercent = ((float)(dailyTotalEventPlayers - playerStats.dailyEventRank) / (float)dailyTotalEventPlayers) * 100f;
                playerStats.dailyEventTier = GetTierNumber(playerTierPercent, playerStats.dailyEventRank,EventTypes.Daily);
            }
        }
        else if (typeOfEvent == EventTypes.Weekly)
        {
            playerStats.weeklyEventRank = rank;
            weeklyTotalEventPlayers = totalPlayers;
            weeklyLowestScoreByTier = scoresByTier;
            weeklyLowestRankByTier = ranksByTier;
            weeklyLowestUsersByTier = usersByTier;

            if (playerStats.weeklyEventRank == 0 || weeklyTotalEventPlayers == 0)
            {
                playerStats.weeklyEventTier = 0;
            }
            else
            {
                float playerTierPercent = ((float)(weeklyTotalEventPlayers - playerStats.weeklyEventRank) / (float)weeklyTotalEventPlayers) * 100f;
                playerStats.weeklyEventTier = GetTierNumber(playerTierPercent, playerStats.weeklyEventRank, EventTypes.Weekly);
            }
        }

        if (onRankDownloadComplete != null)
        {
            onRankDownloadComplete();
            onRankDownloadComplete = null;
        }
    }

    public void LastEventSortResult(DateTime lastsort)
    {
        lastEventSort = lastsort;
    }

    public void SetEnergyRefillTimes()
    {
        // Time until full equals missing energy times minutes per point. PvP at 7 of 10 with 15
        // minutes gives 3 * 15 * 60 = 2700 seconds; quest energy uses the level's cap from
        // GetMaxEnergy.
        secondsUntilPVPEnergyRefill = (maxPvPEnergy - playerStats.currentPvPEnergy) * pvpEnergyMinutesToRefill * 60;
        secondsUntilQuestEnergyRefill = (GetMaxEnergy(playerStats.currentLevel, 0) - playerStats.currentQuestEnergy) * questEnergyMinutesToRefill * 60;
    }

    //Get price based on level differential
    public int ComputeEnhanceCost(int initialLevel, int finalLevel)
    {
        int price = 0;
        // Each level step is priced by the band it starts in, and levels from 60 up add nothing.
        // From 1 to 12: nine steps at 75 (675) and two at 150 (300), so 975.
        int i = initialLevel;
        for (; i < 10 && i < finalLevel; ++i)
            price += 75;
        for (; i < 20 && i < finalLevel; ++i)
            price += 150;
        for (; i < 30 && i < finalLevel; ++i)
            price += 225;
        for (; i < 40 && i < finalLevel; ++i)
            price += 350;
        for (; i < 50 && i < finalLevel; ++i)
            price += 700;
        for (; i < 60 && i < finalLevel; ++i)
            price += 1400;

        return price;
    }

    /// <summary>
    /// Max level grows by ten per rarity step: rarity 1 gives 20, rarity 3 gives 40.
    /// </summary>
    public int GetCardMaxLevel(int rarity)
    {
        return (rarity * 10 + 10);
    }

    public int ComputeSellPrice(Card c)
    {
        // Rarity 3, deck cost 4, level 12: (3 - 1) * 150 + 4 * 15 + 975 / 2 = 300 + 60 + 487 =
        // 847, since the halving is integer division.
        return (c.rarity - 1) * 150 + c.deckCost * 15 + (ComputeEnhanceCost(1, c.level) / 2);
    }

    /// <summary>
    /// Builds a level 1 copy of card1's master card with evolution one above the higher of the two
    /// inputs. The bonuses come from both cards' current stats. It returns null when card1's ID is
    /// not in the master deck.
    /// </summary>
    public Card ProcessEvolution(Card card1, Card card2)
    {
        Card evolvedCard = new Card();
        bool found = false;
        int evolutionCount = 1;
        foreach (var item in masterCharacterDeck)
        {
            if (item.cardID == card1.cardID)
            {
                evolvedCard = new Card(item);
                found = true;
                break;
            }
        }

        if (!found)
            return null;

        if (card1.evolution < card2.evolution)
            evolutionCount = card2.evolution;
        else
            evolutionCount = card1.evolution;

        //Formula accommodates calculation by leveling and rarity, so we can minimize the exploitation or increasesing by
        //downgrade/upgrade to exploit the bonus stat gain
        int card1Attack = ComputeStatByLevel(card1.attack, card1.attackMax, card1.level, card1.rarity);
        int card2Attack = ComputeStatByLevel(card2.attack, card2.attackMax, card2.level, card2.rarity);
        int card1Defense = ComputeStatByLevel(card1.defense, card1.defenseMax, card1.level, card1.rarity);
        int card2Defense = ComputeStatByLevel(card2.defense, card2.defenseMax, card2.level, card2.rarity);

        // Each card adds its rounded stat plus bonus times 0.07: 300 gives 21 and 200 gives 14, so
        // 35. Math.Round rounds halves to even, so 17.5 becomes 18 and 16.5 becomes 16.
        evolvedCard.attackBonus = ((int)Math.Round(((card1Attack + card1.attackBonus) * evolutionStatMultiplier)))
            + ((int)Math.Round(((card2Attack + card2.attackBonus) * evolutionStatMultiplier)));
        evolvedCard.defenseBonus = ((int)Math.Round(((card1Defense + card1.defenseBonus) * evolutionStatMultiplier)))
            + ((int)Math.Round(((card2Defense + card2.defenseBonus) * evolutionStatMultiplier)));
        evolvedCard.evolution = evolutionCount + 1; ;
        evolvedCard.level = 1; //goes back to level 1

        return evolvedCard;
    }
    #endregion

    /// <summary>
    /// Picks a rarity by cumulative weights, then a random card of that rarity. With weights 50,
    /// 30, 15, 4, 1 the roll is 0 to 99: below 50 gives 1, below 80 gives 2, below 95 gives 3, 99
    /// gives 5.
    /// </summary>
    public Card ProcessCardPackDraw(CardPack c)
    {
        #region Pack Draw
        int maxWeight = c.weight1 + c.weight2 + c.weight3 + c.weight4 + c.weight5;
        int randomRarity = UnityEngine.Random.Range(0, maxWeight);
        int rarity = 0;
        if (randomRarity >= c.weight1 + c.weight2 + c.weight3 + c.weight4)
        {
            rarity = 5;

        }
        else if (randomRarity >= c.weight1 + c.weight2 + c.weight3)
        {
            rarity = 4;

        }
        else if (randomRarity >= c.weight1 + c.weight2)
        {
            rarity = 3;

        }
        else if (randomRarity >= c.weight1)
        {
            rarity = 2;

        }
        else if (randomRarity < c.weight1)
        {
            rarity = 1;

        }
        #endregion
        return DrawCardByRarity(rarity);

    }

    public Card DrawCardByRarity(int rarity)
    {
        // The pick is uniform among the master character cards that have exactly this rarity, so
        // every such card is equally likely.
        List<Card> cardsByRarity = new List<Card>();
        foreach (Card c in masterCharacterDeck)
        {
            if (c.rarity == rarity)
            {
                cardsByRarity.Add(c);
            }
        }

        int randomPicker = UnityEngine.Random.Range(0, cardsByRarity.Count);
        if (cardsByRarity.Count == 0)
        {
            Debug.Log("ERROR at GameManager. No card with that rarity. Someone went terribly wrong");
        }
        else
        {
            Debug.Log("You got " + rarity + "star! " + cardsByRarity[randomPicker].cardName + "of Faction " + cardsByRarity[randomPicker].faction);
        }

        return cardsByRarity[randomPicker];
    }

    public string CreateRandomPlayerName()
    {
        string randomizedName = string.Empty;
        // Both lists must be non-empty. Otherwise the result is an empty string, which Start
        // assigns as the default player name.
        if (nameAdjectivesList != null && nameAdjectivesList.Count > 0 &&
            nameNounsList != null && nameNounsList.Count > 0)
        {
            randomizedName = nameAdjectivesList[UnityEngine.Random.Range(0, nameAdjectivesList.Count)]
                + " " + nameNounsList[UnityEngine.Random.Range(0, nameNounsList.Count)];
        }
        else
            Debug.LogError("Something wrong with names list");

        return randomizedName;
    }

    private void ReadNamesFromTSV()
    {
        nameAdjectivesList = new List<string>();
        nameNounsList = new List<string>();

        //Do some error checking to make sure it has been placed
        if (namesTextFile == null)
        {
            Debug.Log("Can't locate namesTextFile. Please confirm it is attached to GameManager");
            return;
        }

        //Based on: http://wiki.unity3d.com/index.php?title=ReadTabDelimited
        try
        {
            //Split into rows
            string Data_Text = namesTextFile.text;
            // Splits into rows on both line ending styles. Row 0 is treated as a header and
            // skipped.
            string[] Data_Rows = Data_Text.Split(new string[] { "\n", "\r\n" }, System.StringSplitOptions.None);

            //Start at 1 so you don't get the header row
            for (int i = 1; i < Data_Rows.Length; i++)
            {
                //Split each row into columns: second column is the word, third column is its kind (0 adjective, 1 noun)
                string[] Data_Columns = Data_Rows[i].Split(new string[] { delimiter }, System.StringSplitOptions.None);

                // Column 1 holds the word and column 2 its kind. A row with fewer than three
                // columns throws, and the catch below logs it and ends parsing with the words
                // already added.
                if (Data_Columns[2].ToString() == "0")
                {
                    nameAdjectivesList.Add(Data_Columns[1].ToString());
                }
                else if (Data_Columns[2].ToString() == "1")
                {
                    nameNounsList.Add(Data_Columns[1].ToString());
                }
            }
        }
        catch (Exception e)
        {
            //Let the user know what went wrong
            Debug.Log("Something went wrong with parsing the names text file. Possibly an unrecognized character..." + e);
            return;
        }
    }

    /// <summary>
    /// cardPacksOpened holds one pack ID per opening, so the count is how many times the given pack
    /// was opened.
    /// </summary>
    public int GetPlayerCardPacksOpened(int packIndex)
    {
        int count = 0;
        for (int i = 0; i < playerStats.cardPacksOpened.Length; i++)
        {
            if (playerStats.cardPacksOpened[i] == packIndex)
                ++count;
        }
        return count;
    }

    public int GetMaxEnergy(int playerLevel, int alliesCount)
    {
        //Based on current level and ally card count
        return playerLevels[playerLevel].baseEnergy + (energyGainPerAlly * alliesCount);
    }

    #region Deckbulding Helper Methods
    public int GetDeckCostOfStack(int stackCount)
    {
        // Stacks start at cost 1. Cards 1 to 10 add nothing, 11 to 15 add 1 each, 16 to 20 add 2
        // each, and so on: 12 cards cost 1 + 1 + 1 = 3.
        int deckCost = 1;
        for (int i = 1; stackCount >= i; i++)
        {
            int deckCostIncrease = Mathf.Max(0, ((i - 1) / 5) - 1);
            deckCost += deckCostIncrease;
        }
        return deckCost;
    }

    public int GetMaxDeckCapacity(int level)
    {
        return playerLevels[level].maxDeckCost;
    }

    public int GetCardDefenseByLevel(Card card)
    {
        int defense = 0;
        // Character and stack cards scale linearly to their max stat, creatures by 10% per level,
        // and any other type returns 0.
        if (card.cardType == CardType.Character || card.cardType == CardType.StackCard)
        {
            defense = ComputeStatByLevel(card.defense, card.defenseMax, card.level, card.rarity);
        }
        else if (card.cardType == CardType.Creature)
        {
            defense = ComputeCreatureStatByLevel(card.defense, card.level);
        }
        return defense;
    }

    public int GetCardAttackByLevel(Card card)
    {
        int attack = 0;
        if (card.cardType == CardType.Character || card.cardType == CardType.StackCard)
        {
            attack = ComputeStatByLevel(card.attack, card.attackMax, card.level, card.rarity);
        }
        else if (card.cardType == CardType.Creature)
        {
            attack = ComputeCreatureStatByLevel(card.attack, card.level);
        }
        return attack;
    }

    public int ComputeStatByLevel(int baseStat, int maxStat, int currentLevel, int rarity)
    {
        // Linear from base at level 1 to max at the rarity's max level, then truncated. Base 100,
        // max 500, rarity 1, level 11: 100 + 400 / 19 * 10 = 310.5, so 310.
        return (int)((baseStat + (((float)maxStat - (float)baseStat) / (GetCardMaxLevel(rarity) - 1)) * (currentLevel - 1)));
    }

    public int ComputeCreatureStatByLevel(int baseStat, int level)
    {
        // Each level past 1 adds 10% of the base: base 200 at level 3 gives 200 * 1.2 = 240.
        return (int)Math.Round((baseStat * (1 + (.1 * (level - 1)))));
    }

    public int GetPlayerCreaturePieceCount(int pieceIndex, int creatureID)
    {
        int count = 0;
        // The creature is looked up by ID, so a missing ID throws. Duplicate pieces in the
        // player's list each count, so owning the same piece twice returns 2.
        Card c = masterCreatureDeckByCardID[creatureID];//Use this to find the IDs of the pieces for this creature ID
        for (int i = 0; i < playerStats.creaturePieces.Count; i++)
        {
            if (c.creaturePieces[pieceIndex] == playerStats.creaturePieces[i])
            {
                count++;
            }
        }

        return count;
    }

    public string GetCreatureNameFromPieceID(int pieceID)
    {
        Card c = GetCreatureCardFromPieceID(pieceID);
        if (c != null)
        {
            return c.cardName;
        }
        else
            return "Creature";
    }

    /// <summary>
    /// Returns the piece's position within its creature's piece list. An unknown piece also returns
    /// 0, which cannot be told apart from the first piece.
    /// </summary>
    public int GetCreaturePieceIndexFromPieceID(int pieceID)
    {
        int pieceIndex = 0;
        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length; i++)
        {
            for (int j = 0; j < SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces.Length; j++)
            {
                if (SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces[j] == pieceID)
                {
                    pieceIndex = j;
                    return pieceIndex;
                }
            }
        }
        return pieceIndex;
    }

    /// <summary>
    /// Searches every master creature's piece list and returns the first creature containing the
    /// ID, or null.
    /// </summary>
    public Card GetCreatureCardFromPieceID(int pieceID)
    {
        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length; i++)
        {
            for (int j = 0; j < SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces.Length; j++)
            {
                if (SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces[j] == pieceID)
                {
                    return SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i];
                }
            }
        }
        return null;
    }

    public Card GetCreatureCardFromPlayerDeck(int creatureID)
    {
        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++)
        {
            if (SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == creatureID)
            {
                return SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i];
            }
        }
        return null;
    }

    public string ConvertNumberToRomanNumeral(int number)
    {
        // Only 1 to 5 have numerals, and every other number returns an empty string.
        switch (number)
        {
            case 1:
                return "I";
            case 2:
                return "II";
            case 3:
                return "III";
            case 4:
                return "IV";
            case 5:
                return "V";
            default:
                return string.Empty;
        }
    }

    public Sprite GetRomanNumeralSprite(int index)
    {
        // Out-of-range indexes are clamped: with five sprites, index 7 returns the last one and -1
        // returns the first.
        return romanNumeralSprites[Mathf.Clamp(index, 0, romanNumeralSprites.Length - 1)];
    }

    /// <summary>
    /// False when the piece belongs to no creature or the player's deck has no card with that
    /// creature's ID.
    /// </summary>
    public bool IsCreatureOwnedFromPieceID(int pieceID)
    {
        bool isOwned = false;
        Card creatureCard = GetCreatureCardFromPieceID(pieceID);
        if (creatureCard != null)
        {
            for (int i = 0; i < currentCreatureDeck.Length; i++)
            {
                if (currentCreatureDeck[i].cardID == creatureCard.cardID)
                {
                    isOwned = true;
                    break;
                }
            }
        }

        return isOwned;
    }

    /// <summary>
    /// Sets LoginCount to 1 so the next login starts counting from there, then logs in with the
    /// faction chosen during the tutorial.
    /// </summary>
    public void TutorialCompleted()
    {
        Debug.Log("tutorial completed");
        //Set for second session event
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent(AnalyticsEvent.first_session_step, "tutorialComplete");
        PlayerPrefs.SetInt("LoginCount", 1);
        PlayerPrefs.Save();
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        LoginPlayer(playerStats.playerFaction);
    }

    public bool IsPlayerFormationValid()
    {
        bool isValid = false;
        // Valid as soon as one slot holds a card that is neither None nor CreaturePart.
        foreach (var item in playerFormationCards)
        {
            if (item.cardType != CardType.None && item.cardType != CardType.CreaturePart)
            {
                isValid = true;
                break;
            }
        }

        return isValid;
    }

    public float GetStackCardVisibility(int stackCardQuantity)
    {
        // Opacity rises from 0.3 at zero cards to 1.0 at ten or more: 5 cards give 0.3 + 0.5 * 0.7
        // = 0.65.
        return 0.3f + Mathf.Min(10f, (float)stackCardQuantity) / 10f * 0.7f;
    }

    public List<EventReward> GetEventRewardsByEventType(EventTypes targetEventType)
    {
        List<EventReward> rewardsToReturn = new List<EventReward>();

        for (int i = 0; i < eventRewards.Length; i++)
        {
            if (targetEventType == eventRewards[i].eventType)
            {
                rewardsToReturn.Add(eventRewards[i]);
            }
        }
        return rewardsToReturn;
    }

    public EventReward GetEventReward(EventTypes targetEventType, int tierNumber)
    {
        Debug.Log(targetEventType.ToString() + "," + tierNumber);
        // A tier of -1 returns null at once. Otherwise the first reward matching both event type
        // and tier is returned, or null when none matches.
        if (tierNumber == -1)
            return null;

        for (int i = 0; i < eventRewards.Length; i++)
        {
            if ((targetEventType == eventRewards[i].eventType) && (tierNumber == eventRewards[i].tier))
            {
                return eventRewards[i];
            }
        }
        return null;
    }

    public int GetTierNumber(float _playersTierPercentage, int _eventRank,EventTypes _eventType)
    {
        // First place counts as 100%. Rewards are checked in list order, and the first with 100 -
        // percent at or below the player's percentage gives the tier: 90% passes a reward with
        // percent 10. No match returns 0.
        if (_eventRank == 1)
        {
            _playersTierPercentage = 100;
        }
        List<EventReward> thisEventTypeReward = GetEventRewardsByEventType(_eventType);
        for (int i = 0; i < thisEventTypeReward.Count; i++)
        {
            if (_playersTierPercentage >= (100 - thisEventTypeReward[i].percent))
            {
                return thisEventTypeReward[i].tier;
            }
        }

        return 0;
    }

    public int GetKeyStealersCountByCreatureID(int creatureID)
    {
        // Assumes each creature's pieces are numbered in one consecutive block: creature 2 with 5
        // pieces per creature checks IDs 10 to 14.
        int firstCreaturePiece = creatureID * GameManager.Instance.piecesPerCreature;
        int lastCreaturePiece = (creatureID + 1) * GameManager.Instance.piecesPerCreature - 1;
        int keyStealerCount = 0;
        for (int i = firstCreaturePiece; i <= lastCreaturePiece; i++)
        {
            if (keyStealers.ContainsKey(i))
            {
                keyStealerCount++;
            }
        }
        return keyStealerCount;
    }

    /// <summary>
    /// Sorts a filtered copy without None cards. Descending order is done by multiplying the key by
    /// -1 and sorting ascending. An unlisted sort type returns the same array, unfiltered.
    /// </summary>
    public Card[] SortCardArray(Card[] cards, SortType sortType, SortOrder sortOrder = SortOrder.Descending)
    {
        Card[] cardsToReturn = cards;
        int order = 1;

        if (sortOrder == SortOrder.Descending)
        {
            order = -1;
        }
        else
        {
            order = 1;
        }

        if (sortType == SortType.Level)
        {
            // With order -1, levels 5, 9, 2 become keys -5, -9, -2 and sort as 9, 5, 2. Ties put
            // the higher rarity first.
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.level * order).ThenByDescending(x => x.rarity).ToArray();
        }
        else if (sortType == SortType.Rarity)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.rarity * order).ThenByDescending(x => x.deckCost).ToArray();
        }
        else if (sortType == SortType.Attack)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (GetCardAttackByLevel(x) + x.attackBonus) * order).ToArray() ;
        }
        else if (sortType == SortType.Defense)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (GetCardDefenseByLevel(x) + x.defenseBonus) * order).ToArray();
        }
        else if (sortType == SortType.DeckCost)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.deckCost * order).ThenByDescending(x => x.rarity).ToArray();
        }
        else if (sortType == SortType.RangeShort)
        {
            // RangeShort sorts descending by the signed key, so it gives the reverse range order
            // of RangeMedium for the same sort order.
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderByDescending(x => (int)x.range * order).ThenByDescending(x => x.rarity).ThenBy(x => x.level).ToArray();
        }
        else if (sortType == SortType.RangeMedium)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (int)x.range * order).ThenByDescending(x => x.rarity).ThenBy(x => x.level).ToArray();
        }
        else if (sortType == SortType.Faction)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (int)x.faction * order).ThenByDescending(x => x.rarity).ThenByDescending(x => x.level).ToArray();
        }
        else if (sortType == SortType.Family)
        {
            cardsToReturn = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (int)x.family * order).ThenByDescending(x => x.rarity).ThenByDescending(x => x.level).ToArray();
        }
        return cardsToReturn;

        #endregion
    }
    /// <summary>
    /// Each debug method sends one LobbyRequest code through DebugRequest and changes no local
    /// state itself.
    /// </summary>
    public void DebugGivePlayerAllCards()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugGiveAllCards);
    }

    public void DebugRefillEnergy()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugRefillEnergy);
    }

    public void DebugGive50KCoins()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugGive50KCoins);
    }

    public void DebugGive100Gems()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugGive100Gems);
    }

    public void DebugResetAccount()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugResetAccount);
    }

    public void DebugCreateTestAccounts()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugCreateTestAccounts);
    }

    public void DebugGive5CreatureKeys()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugGive5CreatureKeys);
    }

    public void DebugCreateFakeScores()
    {
        currentNetworkController.DebugRequest(LobbyRequest.DebugCreateFakeScores);
    }

    public bool IsPlayerLoggedIn()
    {
        return currentNetworkController.isAuthenticated;
    }

    /// <summary>
    /// The splash screen starts tracking right after the load begins. The coroutine then waits for
    /// the load to finish before logging.
    /// </summary>
    IEnumerator LoadLevelAsync()
    {
        AsyncOperation async = Application.LoadLevelAsync((int)GameScenes.Tutorial);
        Singleton<SplashScreenUIManager>.Instance.UpdateWhileAsyncLevelLoad();
        yield return async;
        Debug.Log("Loading complete");
    }

    void ProcessAuthentication(bool success)
    {
        // On success the achievements are loaded and ProcessLoadedAchievements runs. A failure
        // only logs.
        if (success)
        {
            Debug.Log("Authenticated, checking achievements");

            // Request loaded achievements, and register a callback to process them
            Social.LoadAchievements(ProcessLoadedAchievements);
        }
        else
        {
            Debug.Log("Failed to authenticate");
        }
    }

    void ProcessLoadedAchievements(UnityEngine.SocialPlatforms.IAchievement[] achievements)
    {
        if (achievements.Length == 0)
        {
            Debug.Log("Error: no achievements found");
        }
        else
        {
            Debug.Log("Got " + achievements.Length + " achievements");
        }

        // Report achievement progress
        Social.ReportProgress("Achievement01", 100.0f, (bool result) =>
        {
            if (result)
            {
                Debug.Log("Successfully reported achievement progress");
            }
            else
            {
                Debug.Log("Failed to report achievement");
            }
        });
    }

    public void ChangeEveryPlayRecordSetting(bool _toUse)
    {
        useEveryPlay = _toUse;
        // Start reads this value with a default of 1, so storing 0 keeps recording off on later
        // launches.
        PlayerPrefs.SetInt("useEveryPlay", (_toUse) ? 1 : 0);
    }

    public void ResetEveryPlayPackOpeningVariables()
    {
        hasBoughtStandardShelfCardPack = false;
        isRecording4or5StarCardOpening = false;
    }

    public bool DoesPlayerHaveCreature(int _id)
    {
        // Matches by cardID against the player's current creature deck, so this must run after
        // that deck has downloaded.
        foreach (var item in currentCreatureDeck)
        {
            if(item.cardID == _id)
            {
                return true;
            }
        }

        return false;
    }
}
