/*
 * Runs the event screens: a reward panel listing daily or weekly tiers with a countdown and PvP
 * opponents, a ranking panel with daily and weekly ranks, and a leaderboard panel. Button handlers
 * ask GameManager for rank or opponent data and pass one of the ...FromOnComplete methods as the
 * callback. Those callbacks hide the loading screen and build the UI from the state GameManager
 * holds. PopulateEventRewardsPanel sets secondsToEventOver and timeToEventOver, which Update then
 * counts down each frame for whichever panel is active. Spawned reward and opponent rows are kept
 * in lists so the Clear methods can destroy them before a rebuild or when the screen is left.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Scene singleton; the event screen is reached through
/// Singleton&lt;EventScreenUIManager&gt;.Instance, the same way this class reaches the other UI
/// managers.
/// </summary>
public class EventScreenUIManager : Singleton<EventScreenUIManager>
{
    [Header("Panels")]
    public GameObject rankingPanel;
    public GameObject rewardPanel;
    public GameObject leaderboardPanel;

    [Header("Ranking Panel")]
    public Text dailyRank;
    public Text dailyScore;
    public Text dailyTier;
    public Text dailyTierRanks;
    public Text dailyReward1Text;
    public Image dailyReward1Image;
    public Text dailyReward2Text;
    public Image dailyReward2Image;
    public Text dailyEndsInText;

    public Text weeklyRank;
    public Text weeklyScore;
    public Text weeklyTier;
    public Text weeklyTierRanks;
    public Text weeklyReward1Text;
    public Image weeklyReward1Image;
    public Text weeklyReward2Text;
    public Image weeklyReward2Image;
    public Text weeklyEndsInText;

    [Header("Reward List Panel")]
    public GridLayoutGroup eventRewardInfoLayoutGroup;
    public GameObject eventRewardItemPrefab;   
    public ScrollRect rewardPanelScrollRect;
    public Text eventNameText;
    public Text timeCounterHoursText;
    public Text timeCounterMinutesText;
    public Text timeCounterSecondsText;
    public Text timeLeftText;
    public Text playerScoreText;
    /// <summary>
    /// Reward rows spawned by PopulateRewardScreen; null until the first build, which
    /// ClearRewardList tolerates.
    /// </summary>
    private List<GameObject> eventRewardsItemsList;
    public Text playerTierText;
    public Text highScoreText;
    public Text nextUpdateText;

    public GameObject eventPlayerItemPrefab;
    public GridLayoutGroup eventPlayerGrid;
    public ScrollRect eventPlayerScrollRect;
    /// <summary>
    /// Opponent rows spawned by PopulateRewardsScreenPlayersList; ClearPlayersList destroys them
    /// when the reward panel is hidden.
    /// </summary>
    private List<GameObject> eventPlayerList;

    /// <summary>
    /// Leaderboard rows and their components, created in Start; the two lists grow in step, one
    /// entry per spawned prefab.
    /// </summary>
    private List<GameObject> leaderboardEntryObjects;
    private List<LeaderboardEntryItem> leaderboardEntries;
    public GameObject leaderboardEntryPrefab;
    public GameObject leaderboardEntryGrid;

    [Header("Bottom Buttons")]
    public Image dailyButtonImage;
    public Sprite dailyButtonOn;
    public Sprite dailyButtonOff;
    public Text dailyButtonText;

    public Image weeklyButtonImage;
    public Sprite weeklyButtonOn;
    public Sprite weeklyButtonOff;
    public Text weeklyButtonText;
	
    /// <summary>
    /// Remaining seconds of the current event, shared by both panel countdowns in Update.
    /// PopulateEventRewardsPanel sets it and Update subtracts frame time, so it can drop slightly
    /// below zero before the completed branch takes over.
    /// </summary>
    public double secondsToEventOver;
    /// <summary>
    /// Whole-second view of secondsToEventOver, rebuilt each frame for the h/m/s fields; the int
    /// cast drops the fractional part.
    /// </summary>
    private TimeSpan timeToEventOver;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;
    public float vertNormPos = 1.0f;
    [Header("Leaderboard Screen")]
    public int entryDisplayLimit = 5;

	// Use this for initialization
	void Start ()
    {
        // The lists are created here, so PopulateTestEntries must not run before Start.
        leaderboardEntryObjects = new List<GameObject>();
        leaderboardEntries = new List<LeaderboardEntryItem>();
        PopulateTestEntries();
    }
	
    /// <summary>
    /// Fills the leaderboard grid with five generated entries: ranks 1 to 5, names built from the
    /// index, a random leaderCardID in 0–99 (the int overload of Random.Range excludes 100), and
    /// scores falling by 1000 from 10000, so rank 5 shows 6000.
    /// </summary>
    public void PopulateTestEntries()
    {
        for (int i = 0; i < 5; i++)
        {
            GameObject entryObject = Instantiate(leaderboardEntryPrefab) as GameObject;
            entryObject.transform.SetParent(leaderboardEntryGrid.transform);
            // SetParent keeps the world transform by default, which rescales the row by the grid's
            // scale; resetting localScale undoes that.
            entryObject.transform.localScale = Vector3.one;
            leaderboardEntryObjects.Add(entryObject);
            LeaderboardEntryItem entryItem = entryObject.GetComponent<LeaderboardEntryItem>();
            Player newPlayer = new Player();
            newPlayer.playerName = "This is " + i;
            newPlayer.leaderCardID = UnityEngine.Random.Range(0, 100);
            entryItem.PopulateLeaderboardEntry(i + 1, newPlayer, 10000 - (i * 1000));
            leaderboardEntries.Add(entryItem);
        }
    }

	// Update is called once per frame
	void Update ()
    {
        //Do Event Reward screen clock stuff
        if (rewardPanel.activeSelf)
        {
            // The fields show the value computed on the previous frame, and then the countdown
            // advances. Days are left out of the h/m/s fields and go into timeLeftText instead:
            // 90061 seconds shows 01:01:01, with "1" plus the days label.
            if (secondsToEventOver > 0)
            {
                timeCounterHoursText.text = timeToEventOver.Hours.ToString("00");
                timeCounterMinutesText.text = timeToEventOver.Minutes.ToString("00");
                timeCounterSecondsText.text = timeToEventOver.Seconds.ToString("00");

                secondsToEventOver -= Time.deltaTime;
                timeToEventOver = new TimeSpan(0, 0, (int)secondsToEventOver);

                // Picks the coarsest unit that has at least one whole step; only the day case puts
                // a count in front of the label.
                if (timeToEventOver.TotalDays >= 1)
                {
                    timeLeftText.text = timeToEventOver.Days.ToString() + " " + I2.Loc.ScriptLocalization.Get("hDaysRemain");
                }
                else if (timeToEventOver.TotalHours >= 1)
                {
                    timeLeftText.text = I2.Loc.ScriptLocalization.Get("hHoursRemain");
                }
                else if (timeToEventOver.TotalMinutes >= 1)
                {
                    timeLeftText.text = I2.Loc.ScriptLocalization.Get("hMinutesRemain");
                }
                else
                {
                    timeLeftText.text = I2.Loc.ScriptLocalization.Get("hSecondsRemain");
                }

            }
            else
            {
                // Reached once the countdown is zero or below; the fields stay at zero until
                // PopulateEventRewardsPanel resets secondsToEventOver.
                timeCounterHoursText.text = "00";
                timeCounterMinutesText.text = "00";
                timeCounterSecondsText.text = "00";
                timeLeftText.text = I2.Loc.ScriptLocalization.Get("hEventComplete");
            }
        }
        //Do Ranking screen clock stuff 
        else if (rankingPanel.activeSelf)
        {
            // The reward panel is checked first, so if both panels are active only its countdown
            // runs, and the counter is never decremented twice in one frame.
            if (secondsToEventOver > 0)
            {
                // Formatted before the decrement, so this text lags one frame behind the counter,
                // as in the reward branch.
                dailyEndsInText.text = "(Ends in " + timeToEventOver.Hours.ToString("00") + "h " + timeToEventOver.Minutes.ToString("00") + "m " + timeToEventOver.Seconds.ToString("00") + "s)";
                secondsToEventOver -= Time.deltaTime;
                timeToEventOver = new TimeSpan(0, 0, (int)secondsToEventOver);                
            }
            else
            {
                dailyEndsInText.text = I2.Loc.ScriptLocalization.Get("hEventComplete");
            }

            // Weekly countdown: whole days left until Sunday, found from UTC shifted back 7 hours
            // and joined with the daily h/m/s. Example: Wednesday gives "4d ", so with 05:10:00
            // left today the text reads "(Ends in 4d 05h 10m 00s)". Sunday falls to the default
            // case and shows no day part.
            string numDays = string.Empty;
            DateTime dateTime = new DateTime();
            dateTime = DateTime.UtcNow;
            DateTime newTime = dateTime.AddHours(-7);
            DayOfWeek dt = (newTime).DayOfWeek;
            switch (dt)
            {
                case DayOfWeek.Monday:
                    numDays = "6d ";
                    break;
                case DayOfWeek.Tuesday:
                    numDays = "5d ";
                    break;
                case DayOfWeek.Wednesday:
                    numDays = "4d ";
                    break;
                case DayOfWeek.Thursday:
                    numDays = "3d ";
                    break;
                case DayOfWeek.Friday:
                    numDays = "2d ";
                    break;
                case DayOfWeek.Saturday:
                    numDays = "1d ";
                    break;
                default:
                    break;
            }

            weeklyEndsInText.text = "(Ends in " + numDays + timeToEventOver.Hours.ToString("00") + "h " + timeToEventOver.Minutes.ToString("00") + "m " + timeToEventOver.Seconds.ToString("00") + "s)";
        }        
	}

    /// <summary>
    /// Unity reports the Android hardware back button as KeyCode.Escape. Here it leaves the reward
    /// or ranking panel, only in the main gameplay scene, and sends an analytics event first.
    /// </summary>
    void LateUpdate()
    {
        if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (rewardPanel.activeSelf || rankingPanel.activeSelf)
                {
                    SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_event_screen_android_phys_back");
                    EventScreenBackButtonPressed();
                }
            }
        }
    }

    /// <summary>
    /// Paired with OnDisable, so a disabled screen does not react to connection changes and the
    /// static event keeps no stale handler.
    /// </summary>
    void OnEnable()
    {
        GameManager.onIsConnected += ConnectionStatusChanged;
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    /// <summary>
    /// On losing the connection the open panel goes back to Home; the ranking panel is checked
    /// first, and the reward path also clears the reward rows. Reconnecting does nothing here.
    /// </summary>
    void ConnectionStatusChanged(bool isConnected)
    {
        if (!isConnected)
        {
            if (rankingPanel.activeSelf)
            {
                EventScreenBackButtonPressed();
            }
            else if (rewardPanel.activeSelf)
            {
                RewardEventScreenBackButtonPressed();
            }
        }
    }

    /// <summary>
    /// GameManager callback: hides the loading screen and then builds the reward panel from the
    /// daily rank data just fetched, the same as ShowDailyEventPanelFromOnComplete.
    /// </summary>
    public void ShowEventRewardsPanelFromOnComplete()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        PopulateEventRewardsPanel(EventTypes.Daily);
    }

    public void ShowDailyEventPanelFromOnComplete()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        PopulateEventRewardsPanel(EventTypes.Daily);
    }

    public void ShowWeeklyEventPanelFromOnComplete()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        PopulateEventRewardsPanel(EventTypes.Weekly);
    }

    /// <summary>
    /// Callback of DownloadPVPOpponents; reads the opponents GameManager stored and spawns a row
    /// for each.
    /// </summary>
    public void PopulateEventOpponentsListFromOnComplete()
    {
        PopulateRewardsScreenPlayersList(SingletonPersistent<GameManager>.Instance.currentPVPOpponents);
    }

    /// <summary>
    /// Showing activates the panel at once, refreshes PvP energy on the HUD and starts two
    /// requests, the daily rank and the opponent list, whose callbacks fill the panel. Hiding
    /// destroys the opponent rows.
    /// </summary>
    public void ShowEventRewardsListPanel(bool show, EventTypes _eventType)
    {
        rewardPanel.SetActive(show);
        if (show)
        {
            Singleton<HUDUIManager>.Instance.RefreshPVPEnergy();
            SingletonPersistent<GameManager>.Instance.RequestPlayerRank(EventTypes.Daily, ShowEventRewardsPanelFromOnComplete);
            SingletonPersistent<GameManager>.Instance.DownloadPVPOpponents(PopulateEventOpponentsListFromOnComplete);
        }
        else
        {
            ClearPlayersList();
        }
    }

    /// <summary>
    /// Fills the header for the chosen event and switches the Daily/Weekly tab sprites and colours.
    /// It then computes the countdown and the next-sort text before building the tier rows. A tier
    /// of 0 means no tier, and a player count of 0 shows "None" as the high score.
    /// </summary>
    private void PopulateEventRewardsPanel(EventTypes _eventType)
    {
        switch (_eventType)
        {
            case EventTypes.Daily:
                eventNameText.text = "Daily Event";
                playerScoreText.text = SingletonPersistent<GameManager>.Instance.playerStats.dailyEventScore.ToString();
                if (SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier == 0)
                {
                    playerTierText.text = "No Tier";
                }
                else
                {
                    playerTierText.text = SingletonPersistent<GameManager>.Instance.GetEventReward(EventTypes.Daily, SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier).displayName;
                }
                if (SingletonPersistent<GameManager>.Instance.dailyTotalEventPlayers > 0)
                {
                    highScoreText.text = SingletonPersistent<GameManager>.Instance.dailyEventFirstPlacePlayerName + ": " + SingletonPersistent<GameManager>.Instance.dailyEventFirstPlaceScore.ToString();
                }
                else
                {
                    highScoreText.text = "None";
                }
                dailyButtonImage.sprite = dailyButtonOn;
                dailyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOnStateColor;
                weeklyButtonImage.sprite = weeklyButtonOff;
                weeklyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOffStateColor;
                timeLeftText.text = I2.Loc.ScriptLocalization.Get("hHoursRemain");
                break;
            case EventTypes.Weekly:
                eventNameText.text = "Weekly Event";
                playerScoreText.text = SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventScore.ToString();
                if (SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier == 0)
                {
                    playerTierText.text = "No Tier";
                }
                else
                {
                    playerTierText.text = SingletonPersistent<GameManager>.Instance.GetEventReward(EventTypes.Weekly, SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier).displayName;
                }
                if (SingletonPersistent<GameManager>.Instance.weeklyTotalEventPlayers > 0)
                {
                    highScoreText.text = SingletonPersistent<GameManager>.Instance.weeklyEventFirstPlacePlayerName + ": " + SingletonPersistent<GameManager>.Instance.weeklyEventFirstPlaceScore.ToString();
                }
                else
                {
                    highScoreText.text = "None";
                }
                dailyButtonImage.sprite = dailyButtonOff;
                dailyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOffStateColor;
                weeklyButtonImage.sprite = weeklyButtonOn;
                weeklyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOnStateColor;  
                break;
            default:
                break;
        }
        secondsToEventOver = 0;
        DateTime dateTime = new DateTime();
        dateTime = DateTime.UtcNow;
        // Event days are measured in UTC shifted by GameManager.eventTimeOffset hours, and a day
        // ends at 23:59:59 of that shifted date.
        DateTime currentTime = dateTime.AddHours(SingletonPersistent<GameManager>.Instance.eventTimeOffset);
        // calculate time till event is over
        DateTime endTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 23, 59, 59);
        
        // Weekly events end on Sunday: each weekday adds the days left until Sunday, and Sunday
        // keeps today's end. Example: Thursday 20:00 gives Sunday 23:59:59, which leaves 3 days 3h
        // 59m 59s.
        if (_eventType == EventTypes.Weekly)
        {
            DayOfWeek dt = endTime.DayOfWeek;
            switch (dt)
            {
                case DayOfWeek.Monday:
                    endTime = endTime.AddDays(6);
                    break;
                case DayOfWeek.Tuesday:
                    endTime = endTime.AddDays(5);
                    break;
                case DayOfWeek.Wednesday:
                    endTime = endTime.AddDays(4);
                    break;
                case DayOfWeek.Thursday:
                    endTime = endTime.AddDays(3);
                    break;
                case DayOfWeek.Friday:
                    endTime = endTime.AddDays(2);
                    break;
                case DayOfWeek.Saturday:
                    endTime = endTime.AddDays(1);
                    break;
                default:
                    break;
            }
            timeLeftText.text = I2.Loc.ScriptLocalization.Get("hDaysRemain");
        }

        
        // Starting value that Update counts down from.
        timeToEventOver = endTime - currentTime;
        secondsToEventOver = timeToEventOver.TotalSeconds;
        // Sorting happens eventSortingInterval minutes after lastEventSort. Inside that window the
        // text counts down to lastEventSort plus the interval plus one minute, showing only the
        // Minutes part of the span.
        if (DateTime.Compare(DateTime.UtcNow, SingletonPersistent<GameManager>.Instance.lastEventSort.AddMinutes(SingletonPersistent<GameManager>.Instance.eventSortingInterval)) < 0)
        {
            DateTime lastSort =  SingletonPersistent<GameManager>.Instance.lastEventSort.AddMinutes(SingletonPersistent<GameManager>.Instance.eventSortingInterval + 1);
            TimeSpan timeTillSortUpdates = lastSort - DateTime.UtcNow;
            nextUpdateText.text = "in " + timeTillSortUpdates.Minutes.ToString() + "m";
        }
        else
        {
            // Past the window, the next update is taken as the next multiple of the interval
            // within the hour. With interval 15 at minute 37, 37 % 15 = 7 and |7 − 15| = 8, giving
            // "in 8m"; at minute 45 the result is 15.
            int diffMinutes = DateTime.UtcNow.Minute % SingletonPersistent<GameManager>.Instance.eventSortingInterval;
            diffMinutes = Mathf.Abs(diffMinutes - SingletonPersistent<GameManager>.Instance.eventSortingInterval);
            nextUpdateText.text = "in " + diffMinutes.ToString() + "m";
        }

        PopulateRewardScreen(_eventType);
    }

    /// <summary>
    /// Spawns one row per opponent under the grid, with SetParent(false) so each row keeps the
    /// prefab's local layout. Each call puts a new list in eventPlayerList.
    /// </summary>
    private void PopulateRewardsScreenPlayersList(PVPOpponent[] players)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        eventPlayerList = new List<GameObject>();        
        for (int i = 0; i < players.Length; i++)
        {
            GameObject eventPlayerItem = Instantiate(eventPlayerItemPrefab) as GameObject;
            eventPlayerItem.transform.SetParent(eventPlayerGrid.transform, false);
            PVPPlayerEntryItem entryItem = eventPlayerItem.GetComponent<PVPPlayerEntryItem>();
            entryItem.AssignPlayer(players[i]);
            eventPlayerList.Add(eventPlayerItem);
        }
    }

    /// <summary>
    /// Rebuilds the tier rows: clears the old rows, then for each reward of the event type fills
    /// threshold, holder name, tier, percent and reward visuals. The LowestScoreByTier and
    /// LowestUsersByTier lookups are indexed by the reward's tier number and are read only when the
    /// event has players.
    /// </summary>
    private void PopulateRewardScreen(EventTypes _eventType)
    {
        ClearRewardList();

        List<EventReward> eventRewards = SingletonPersistent<GameManager>.Instance.GetEventRewardsByEventType(_eventType);
        eventRewardsItemsList = new List<GameObject>();
        long startTest = System.DateTime.Now.Ticks;
        for (int i = 0; i < eventRewards.Count; i++)
        {
            GameObject clone = Instantiate(eventRewardItemPrefab) as GameObject;
            clone.transform.SetParent(eventRewardInfoLayoutGroup.transform, false);

            EventRewardListItem eventrewardItem = clone.GetComponent<EventRewardListItem>();

            bool bPlayerItem = false;

            switch (_eventType)
            {
                case EventTypes.Daily:
                    if (SingletonPersistent<GameManager>.Instance.dailyTotalEventPlayers > 0)
                    {
                        eventrewardItem.pointsTillNextTierText.text = SingletonPersistent<GameManager>.Instance.dailyLowestScoreByTier[eventRewards[i].tier].ToString();
                        if (eventRewards[i].tier == SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier)
                        {
                            bPlayerItem = true;
                        }
                        eventrewardItem.nameText.text = SingletonPersistent<GameManager>.Instance.dailyLowestUsersByTier[eventRewards[i].tier];
                    }
                    else
                    {
                        eventrewardItem.pointsTillNextTierText.text = "0";
                        eventrewardItem.nameText.text = string.Empty;
                    }
                    break;
                case EventTypes.Weekly:
                    if (SingletonPersistent<GameManager>.Instance.weeklyTotalEventPlayers > 0)
                    {
                        eventrewardItem.pointsTillNextTierText.text = SingletonPersistent<GameManager>.Instance.weeklyLowestScoreByTier[eventRewards[i].tier].ToString();
                        if (eventRewards[i].tier == SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier)
                        {
                            bPlayerItem = true;
                        }
                        eventrewardItem.nameText.text = SingletonPersistent<GameManager>.Instance.weeklyLowestUsersByTier[eventRewards[i].tier];
                    }
                    else
                    {
                        eventrewardItem.pointsTillNextTierText.text = "0";
                        eventrewardItem.nameText.text = string.Empty;
                    }
                    
                    break;
                default:
                    break;
            }

            // The row for the player's own tier shows the marker and the player's name in place of
            // the lowest holder's name.
            if (bPlayerItem)
            {
                eventrewardItem.currentTierImage.enabled = true;
                eventrewardItem.nameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
            }
            else
            {
                eventrewardItem.currentTierImage.enabled = false;
            }            
            eventrewardItem.tierText.text = eventRewards[i].tier.ToString();
            // A percent of 0 marks the top tier, labelled as top player; other tiers read as "Top
            // N%".
            if (eventRewards[i].percent == 0)
            {
                eventrewardItem.percentText.text = I2.Loc.ScriptLocalization.Get("hTopPlayer");
            }
            else
            {
                eventrewardItem.percentText.text = I2.Loc.ScriptLocalization.Get("hTop") + " " + eventRewards[i].percent.ToString() + "%";
            }

            SetRewardTextAndImage(eventRewards[i], _eventType, eventrewardItem);

            eventRewardsItemsList.Add(clone);
        }

        // Scrolls so the player's tier is in view: tier t of n rows maps to (t−1)/(n−1). Tier 3 of
        // 5 gives 0.5, tier 1 the left end and tier n the right end.
        int viewPositionIndex = 0;
        if (_eventType == EventTypes.Daily)
        {
            viewPositionIndex = SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier;
        }
        else
        {
            viewPositionIndex = SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier;
        }
        rewardPanelScrollRect.horizontalNormalizedPosition = (viewPositionIndex - 1f) / (eventRewards.Count - 1f);

    }

    /// <summary>
    /// Writes one rank block into the Text and Image fields passed in, so the same code serves both
    /// the daily and the weekly half of the ranking panel. With no players every field is blanked.
    /// Otherwise the tier's reward decides which reward widgets show, and a rank of 0 or less shows
    /// "---" with no score.
    /// </summary>
    public void SetRankingText(EventTypes _eventType, int _totalEventPlayers, int playersRank, int _playersTierNumber, int _playersScore, Text _tierText, Text _rankText, Text _scoreText, Text _reward1Text, Text _reward2Text, Image _reward1Image, Image _reward2Image)
    {
        if (_totalEventPlayers > 0)
        {
            if (_playersTierNumber != 0)
            {
                _tierText.text = _playersTierNumber.ToString();
            }
            else
            {
                _tierText.text = string.Empty;
            }
            EventReward tempReward = SingletonPersistent<GameManager>.Instance.GetEventReward(_eventType, _playersTierNumber);
            _reward1Text.enabled = _reward2Text.enabled = tempReward != null;
            _reward1Image.gameObject.SetActive(tempReward != null);
            _reward2Image.gameObject.SetActive(tempReward != null);
            if (tempReward != null)
            {
                _reward1Text.text = tempReward.ticketValue.ToString();
                // Ticket colours are indexed by the TicketType value; TicketType.None is mapped to
                // slot 5 of ticketTextColors.
                int ticketIndex = (int)tempReward.ticketType;
                if (tempReward.ticketType == TicketType.None)
                {
                    ticketIndex = 5;
                }
                _reward1Text.color = Singleton<UIManager>.Instance.ticketTextColors[ticketIndex];
                _reward1Image.color = Singleton<UIManager>.Instance.ticketTextColors[ticketIndex];
                // The second reward shows fishheads if any, else candy, else it is hidden;
                // fishheads win when both are set.
                if (tempReward.fishheadValue != 0)
                {
                    _reward2Text.text = tempReward.fishheadValue.ToString();
                }
                else if (tempReward.candyValue != 0)
                {
                    _reward2Text.text = tempReward.candyValue.ToString();
                }
                else
                {
                    _reward2Text.enabled = false;
                    _reward2Image.gameObject.SetActive(false);
                }
            }
            if (playersRank > 0)
            {
                _rankText.text = playersRank.ToString();
                _scoreText.text = _playersScore.ToString();
            }
            else
            {
                _rankText.text = "---";
                _scoreText.text = string.Empty;
            }
        }
        else
        {
            _tierText.text = "N/A";
            _reward1Text.enabled = _reward2Text.enabled = false;
            _rankText.text = "---";
            _scoreText.text = string.Empty;
            _reward1Image.gameObject.SetActive(false);
            _reward2Image.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps a player's percentage position to a tier. Rank 1 is forced to 100, then the first
    /// reward for which percentage ≥ 100 − percent wins, so the list order from
    /// GetEventRewardsByEventType decides overlaps. Example: 92 fails a 5% reward (needs 95) and
    /// matches a 10% reward (needs 90). No match returns 0, the no-tier value.
    /// </summary>
    private int SetTierNumbers(float _playersTierPercentage, int _eventRank, EventTypes _eventType)
    {
        
        if (_eventRank == 1)
        {
            _playersTierPercentage = 100;
        }

        List<EventReward> eventRewards = SingletonPersistent<GameManager>.Instance.GetEventRewardsByEventType(_eventType);
        for (int i = 0; i < eventRewards.Count; i++)
        {
            if (_playersTierPercentage >= 100 - eventRewards[i].percent)
            {
                return eventRewards[i].tier;
            }
        }
        return 0;
    }

    /// <summary>
    /// Applies a reward's ticket count, ticket-type colours and sprite, and second reward to one
    /// reward row; a null reward leaves the row untouched.
    /// </summary>
    public void SetRewardTextAndImage(EventReward _eventRewardItem, EventTypes _eventType, EventRewardListItem _listItem)
    {
        if (_eventRewardItem != null)
        {
            // Zero and counts 1 to 10 use localization keys; any other count is printed as digits.
            string ticketText = I2.Loc.ScriptLocalization.Get("mZero");
            if (_eventRewardItem.ticketValue != 0)
            {
                switch (_eventRewardItem.ticketValue)
                {
                    case 1:
                        ticketText = I2.Loc.ScriptLocalization.Get("mOne");
                        break;
                    case 2:
                        ticketText = I2.Loc.ScriptLocalization.Get("mTwo");
                        break;
                    case 3:
                        ticketText = I2.Loc.ScriptLocalization.Get("mThree");
                        break;
                    case 4:
                        ticketText = I2.Loc.ScriptLocalization.Get("mFour");
                        break;
                    case 5:
                        ticketText = I2.Loc.ScriptLocalization.Get("mFive");
                        break;
                    case 6:
                        ticketText = I2.Loc.ScriptLocalization.Get("mSix");
                        break;
                    case 7:
                        ticketText = I2.Loc.ScriptLocalization.Get("mSeven");
                        break;
                    case 8:
                        ticketText = I2.Loc.ScriptLocalization.Get("mEight");
                        break;
                    case 9:
                        ticketText = I2.Loc.ScriptLocalization.Get("mNine");
                        break;
                    case 10:
                        ticketText = I2.Loc.ScriptLocalization.Get("mTen");
                        break;
                    default:
                        ticketText = _eventRewardItem.ticketValue.ToString();
                        break;
                }
            }
            _listItem.reward1Text.text = ticketText;

            // Same None-to-slot-5 mapping as SetRankingText, here also indexing the shadow colours
            // and the row's ticketSprites.
            int ticketIndex = (int)_eventRewardItem.ticketType;
            if (_eventRewardItem.ticketType == TicketType.None)
            {
                ticketIndex = 5;
            }
            _listItem.pointsIcon.color = Singleton<UIManager>.Instance.ticketTextColors[ticketIndex];
            _listItem.reward1Text.color = Singleton<UIManager>.Instance.ticketTextColors[ticketIndex];
            _listItem.reward1TextShadow.effectColor = Singleton<UIManager>.Instance.ticketTextShadowColors[ticketIndex];
            _listItem.ticketImage.sprite = _listItem.ticketSprites[ticketIndex];
            _listItem.reward2Text.color = Singleton<UIManager>.Instance.ticketTextColors[ticketIndex];
            _listItem.reward2TextShadow.effectColor = Singleton<UIManager>.Instance.ticketTextShadowColors[ticketIndex];
            _listItem.pointsTillNextTierText.color = Singleton<UIManager>.Instance.ticketTextColors[ticketIndex];
            _listItem.pointsTillNextTierShadow.effectColor = Singleton<UIManager>.Instance.ticketTextShadowColors[ticketIndex];

            if (_eventRewardItem.fishheadValue != 0)
            {
                _listItem.reward2Text.text = _eventRewardItem.fishheadValue.ToString();
            }
            else if (_eventRewardItem.candyValue != 0)
            {
                _listItem.reward2Text.text = _eventRewardItem.candyValue.ToString();
            }
            else
            {
                _listItem.reward2Text.enabled = false;
            }
        }
    }

    /// <summary>
    /// Only toggles the panel; its rows come from Start, so showing it fetches nothing.
    /// </summary>
    public void ShowLeaderboardScreen(bool show)
    {
        leaderboardPanel.SetActive(show);
        if (show)
        {
            
        }
    }
    /// <summary>
    /// Destroys the spawned reward rows and empties the list, so the next PopulateRewardScreen
    /// starts from zero.
    /// </summary>
    private void ClearRewardList()
    {
        if (eventRewardsItemsList != null && eventRewardsItemsList.Count > 0)
        {
            foreach (GameObject reward in eventRewardsItemsList)
            {
                Destroy(reward);
            }

            eventRewardsItemsList.Clear();
        }
    }

    /// <summary>
    /// Besides destroying the rows, resets GameManager's stored opponents to an empty array, but
    /// only when rows existed.
    /// </summary>
    private void ClearPlayersList()
    {
        if (eventPlayerList != null && eventPlayerList.Count > 0)
        {
            foreach (GameObject playerItem in eventPlayerList)
            {
                Destroy(playerItem);
            }

            eventPlayerList.Clear();
            SingletonPersistent<GameManager>.Instance.currentPVPOpponents = new PVPOpponent[0];
        }
    }

    /// <summary>
    /// Clears the reward rows before switching to Home.
    /// </summary>
    public void RewardEventScreenBackButtonPressed()
    {
        ClearRewardList();
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
    }

    public void LeaderboardEventScreenBackButtonPressed()
    {
        leaderboardPanel.SetActive(false);
    }

    public void EventScreenBackButtonPressed()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
    }

    /// <summary>
    /// Checks in order a non-empty opponent key, enough PvP energy for the event cost, then a valid
    /// formation. Low energy opens the refill screen and an invalid formation shows a message. A
    /// battle tip is fetched before the energy check.
    /// </summary>
    public void EventBattleButtonPressed(PVPPlayerEntryItem button, PVPOpponent selectedOpponent)
    {
        if (!string.IsNullOrEmpty(selectedOpponent.key))
        {
            Singleton<BattleUIManager>.Instance.GetBattleTip();
            if (SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy >= SingletonPersistent<GameManager>.Instance.pvpEventBattleEnergyCost)
            {                
                if (SingletonPersistent<GameManager>.Instance.IsPlayerFormationValid())
                {
                    StartCoroutine(StartPVPBattle(button, selectedOpponent));
                }
                else
                {
                    Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoDeckFormation");
                }
            }
            else
            {
                Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true);
            }
        }
        else
        {
            Debug.LogWarning("No opponent to battle, select another creature piece");
        }
    }

    /// <summary>
    /// Input stays disabled during the 0.4-second button flash, so taps in that time are ignored.
    /// Then loading is shown, currentPVPCreaturePiece is reset to -1 and GameManager is asked for
    /// the opponent's details.
    /// </summary>
    IEnumerator StartPVPBattle(PVPPlayerEntryItem button, PVPOpponent selectedOpponent)
    {
        Singleton<UIManager>.Instance.DisableInput();
        button.FlashButton();
        yield return new WaitForSeconds(0.4f);

        Singleton<UIManager>.Instance.EnableInput();
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);

        Singleton<BattleManager>.Instance.currentPVPCreaturePiece = -1;
        SingletonPersistent<GameManager>.Instance.RequestPVPDetails(selectedOpponent);
    }

    /// <summary>
    /// Shows the loading screen and requests the daily rank; the callback hides it and rebuilds the
    /// panel for that event.
    /// </summary>
    public void DailyButtonPressed()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        SingletonPersistent<GameManager>.Instance.RequestPlayerRank(EventTypes.Daily, ShowDailyEventPanelFromOnComplete);
    }

    public void WeeklyButtonPressed()
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        SingletonPersistent<GameManager>.Instance.RequestPlayerRank(EventTypes.Weekly, ShowWeeklyEventPanelFromOnComplete);
    }

    public void LeaderboardButtonPressed()
    {
        ShowLeaderboardScreen(true);     
    }

    public void RewardButtonPressed()
    {
        DailyButtonPressed();
    }

    /// <summary>
    /// Goes through Home first, then to the PvP creature screen.
    /// </summary>
    public void BattleButtonPressed()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true);
    }

    public void HelpButtonPressed()
    {
        Singleton<HelpBoxUIManager>.Instance.EventRewardScreenHelpBoxButtonPressed();
    }
}
