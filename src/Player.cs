using System;
using System.Collections.Generic;

/// <summary>
/// Saved player state; it is Serializable so it can be persisted as a whole.
/// </summary>
[Serializable]
public class Player
{
	//Basic Player Info
	public string playerName;
	public FactionType playerFaction;
	public int currentQuest;
	public int currentAreaCardsKilled;

	public int currentLevel;
	public int currentExperience;
	public int currentQuestEnergy;
	public float currentPvPEnergy;
	public int currentCoins;
	public int currentGems;

	public int leaderCardID;
	public int[] currentTickets;
	public int[] pvpCreatureSlots;

	/// <summary>
	/// Kept private behind the creaturePieces property; it stays null until something assigns it.
	/// </summary>
	private List<int> _creaturePieces;

	//Optomization - Cacheable
	public int maxQuestEnergy;

	public bool tutorialComplete;

	//Database ID
	public string playerDBKey;

	// Card Packs Unlocked
	public int[] cardPacksOpened;

	// Persist whether player wants to use FB profile pics
	public bool useFBProfileImage;

	//Analytics variables, because we need them persistent
	public int lifetimeSpendValue;
	public int lifetimePurchaseNumber;
	public DateTime dateStarted;
	public DateTime lastLogin;

	//Daily Reward
	public int dailyRewardCount;
	public int dailyRewardCountInSet;
	public bool dailyRewardOpenedToday;
	public DateTime dailyRewardLastOpened;
	public string customerServiceID;

	// Player Event Scores
	public int dailyEventScore;
	public int dailyEventRank;
	public int dailyEventTier;
	public int weeklyEventScore;
	public int weeklyEventRank;
	public int weeklyEventTier;

	//Ad Views
	public int adViews;

	//Achievements
	public int[] achievementInGameRewardsGottenOrNot;

	public List<int> creaturePieces {get{return _creaturePieces;} set{_creaturePieces = value;}}

}
