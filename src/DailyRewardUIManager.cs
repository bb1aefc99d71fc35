/*
 * Shows the daily reward screen, with one grid item per reward in the set. The item at the
 * player's position in the set is highlighted, and its amount and card pack name go into the
 * reward text. The next button, or Escape while the panel is active, works in two steps tracked by
 * receivedDailyReward. The first press sets the card pack to open, sends analytics, requests the
 * reward and shows loading. The second press moves on to event results if there are any, or home
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyRewardUIManager : Singleton<DailyRewardUIManager>
{
    [Header("Panels")]
    public GameObject 				rewardPanel;
	public GridLayoutGroup			rewardLayoutGroup;
	
	[Header("Reward Stuff")]
	public Text						rewardText;
	public GameObject				dailyRewardItemPrefab;
	List<GameObject>				dailyRewardsItemList;
	
	[Header("Next Button")]
	public Button 	 				nextButton;
	
	/// <summary>
	/// False until the first next press. While it is false, the highlighted item is labelled Today,
	/// and Tomorrow otherwise.
	/// </summary>
	bool							receivedDailyReward;

	void LateUpdate()
	{
		// Android back button - listen for esc key
		if(Input.GetKeyDown(KeyCode.Escape) && IsDailyRewardActive())
		{
			DailyRewardScreenNextButtonPressed();
		}
	}
	
	public bool IsDailyRewardActive()
	{
		return rewardPanel.activeSelf;
	}
	
	public void ShowDailyRewardPanel(bool show, Reward[] rewards)
	{
		rewardPanel.SetActive(show);
		
		if(show)
		{
			PopulateDailyRewardScreen(rewards);
			Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		}
		else
		{
			// Hiding destroys every item spawned by the last show, so the grid does not keep old
			// entries.
			foreach(GameObject item in dailyRewardsItemList)
			{
				Destroy(item);
			}
			
			dailyRewardsItemList.Clear();
		}
	}

	void PopulateDailyRewardScreen(Reward[] dailyRewardItems)
	{
		dailyRewardsItemList			= new List<GameObject>();
		
		for(int i = 0; i < dailyRewardItems.Length; i++)
		{
			GameObject rewardItem		= Instantiate(dailyRewardItemPrefab) as GameObject;
			rewardItem.transform.SetParent(rewardLayoutGroup.transform, false);

			string rewardImageLocation  = string.Empty;
			// Only CardPack rewards set an image path; every other reward type falls through with
			// the path left empty.
			switch(dailyRewardItems[i].rewardType)
			{
				case RewardType.NewStackCard:
				break;
				
				case RewardType.NewCharacterCard:
				break;
				
				case RewardType.NewCreatureCard:
				break;
				
				case RewardType.NewCreaturePiece:
				break;
				
				case RewardType.Coins:
				break;
				
				case RewardType.Gems:
				break;
				
				case RewardType.XP:
				break;
				
				case RewardType.CardPack:
				rewardImageLocation = SingletonPersistent<GameManager>.Instance.availableCardPacks[ dailyRewardItems[i].rewardID ].thumbnailImageLoc;
				break;
				
				case RewardType.Ticket:
				break;
			}
			
			Image rewardImage = rewardItem.transform.Find("RewardImage").GetComponent<Image>();
			rewardImage.sprite = Resources.Load<Sprite>("Store/" + rewardImageLocation);
			
			string day		 = string.Empty;
			
			if(!receivedDailyReward)
			{
				day = "Today";
			}
			else
			{
				day = "Tomorrow";
			}
			
			// Only the item whose index equals dailyRewardCountInSet gets the header, the summary
			// text and a white tint; for example, a count of 2 highlights the third item. An
			// amount of 3 produces "3 " plus the pack name plus "s!".
			if(i == SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet)
			{
				int rewardAmount 											= dailyRewardItems[i].amount;
				rewardItem.transform.Find("HeaderText").GetComponent<Text>().text 	= day;
				rewardText.text												= rewardAmount.ToString() + " " + SingletonPersistent<GameManager>.Instance.availableCardPacks[ dailyRewardItems[i].rewardID ].name + (rewardAmount <= 1 ? string.Empty : "s") + "!";
				rewardImage.color											= Color.white;
			}
			
			dailyRewardsItemList.Add(rewardItem);
		}
	}

	
	public void DailyRewardScreenNextButtonPressed()
	{
		if(!receivedDailyReward)
		{
			receivedDailyReward = true;
			// Picks the pack from dailyRewards at the current count in the set, the same index the
			// highlighted item used.
			Singleton<CardPackOpeningManager>.Instance.lastCardPackOpened = SingletonPersistent<GameManager>.Instance.availableCardPacks[ SingletonPersistent<GameManager>.Instance.dailyRewards[SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet].rewardID ];
			SingletonPersistent<AnalyticsManager>.Instance.SendEvent("daily_reward_received", SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet.ToString(), SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCount.ToString());
			SingletonPersistent<GameManager>.Instance.RequestOpenDailyReward();
			
			// Read after the open request, so it uses whatever count is set at that point; a value
			// of 8 updates the Local9 achievement.
			if(SingletonPersistent<GameManager>.Instance.playerStats.dailyRewardCountInSet == 8)
			{
				SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.Local9);
			}
			
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		}
		else
		{
			receivedDailyReward = false;
			
			if(SingletonPersistent<GameManager>.Instance.currentEventResults != null
			&& SingletonPersistent<GameManager>.Instance.currentEventResults.Length > 0)
			{
                Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventResult);
			}
			else
			{
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
			}
		}
	}
}
