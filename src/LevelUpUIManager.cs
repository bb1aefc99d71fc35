/*
 * Shows or hides the level-up layer. Showing plays the level-up sound, shows HUD feedback bubbles
 * using the current quest's energy cost, and writes the player's level. Hiding resets the HUD bars
 * and then runs the stored completion callback once.
 */
using UnityEngine;

using UnityEngine.UI;
using System;


public class LevelUpUIManager : Singleton<LevelUpUIManager> {

	public GameObject levelUpLayer;

	public Text levelText;
	public Text energyText;
	public Text capText;

	private Action onCompleteLevelUp;
	
	public void ShowLevelUpScreen(bool show, Action onComplete = null)
	{
		// A null callback keeps any earlier one, so the callback given when showing survives the
		// hide call from ContinueButtonClicked, which passes null.
		if (onComplete != null)
		{
			onCompleteLevelUp = onComplete;
		}

		levelUpLayer.SetActive(show);

        if(show)
        {
			SingletonPersistent<AudioManager>.Instance.playerLevelUp.Play();
			Singleton<HUDUIManager>.Instance.DisplayFeedbackBubbles(SingletonPersistent<GameManager>.Instance.quests[ SingletonPersistent<GameManager>.Instance.playerStats.currentQuest ].QuestEnergyCost, SingletonPersistent<GameManager>.Instance.quests[ SingletonPersistent<GameManager>.Instance.playerStats.currentQuest ].QuestEnergyCost, null);
            levelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();
		}
        else
        {
			//Force reset HUD
			Singleton<HUDUIManager>.Instance.ResetCircularBars(null);

			if(onCompleteLevelUp!= null)
			{
				onCompleteLevelUp();
				// Cleared after running so a later hide does not fire it again.
				onCompleteLevelUp = null;
			}
        }
    }

    public void ContinueButtonClicked()
    {
        ShowLevelUpScreen(false, null);
    }
}
