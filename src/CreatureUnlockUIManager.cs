/*
 * Shows and hides a panel announcing a newly unlocked creature card, filling in its name and a
 * 512-size image loaded from Resources. The close callback is stored in a field and only
 * overwritten by a non-null argument, so a hide call without one still runs the callback given
 * when the panel was shown. That callback runs once and is then cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class CreatureUnlockUIManager : Singleton<CreatureUnlockUIManager>
{
	public GameObject 			creatureUnlockPanel;
	public Image				creatureImage;
	public Text					creatureLevel;
	public Text					creatureName;
	public Button 				deckBuilderButton;
	
	private Action				onCloseScreen;
	
	
	public void ShowCreatureUnlockPanel(bool show, Card creature = null, Action onComplete = null)
	{
		if(onComplete != null)
		{
			onCloseScreen = onComplete;
		}
		
		// When no card is passed on show, falls back to the game manager's pending unlocked
		// creature and returns without touching the panel if there is none.
		if(creature == null)
		{
			if(show)
			{
				if(SingletonPersistent<GameManager>.Instance.newCreatureUnlocked != null)
				{
					creature = SingletonPersistent<GameManager>.Instance.newCreatureUnlocked;
				}
				else
				{
					return;
				}
			}
		}

		creatureUnlockPanel.SetActive(show);
		
		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(show);	
		if(show)
		{			
			creatureName.text 	= creature.cardName;
			creatureImage.sprite= Resources.Load<Sprite>("CardImages/" + creature.fileName + "_512");
		}
		else
		{
			creatureUnlockPanel.SetActive(false);
			
			Resources.UnloadAsset(creatureImage.sprite);
			
			if(onCloseScreen != null)
			{
				onCloseScreen();
				onCloseScreen = null;
			}
		}
	}
	
	public void CreatureUnlockBackButtonPressed()
	{
		Singleton<UIManager>.Instance.ReturnToPreviousUIState();		
	}
	
	public void DeckBuilderButtonPressed()
	{
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder);		
		
		StartCoroutine(SetDeckBuilderToCreatureTab());
	}
	
	/// <summary>
	/// Defers the tab selection to the end of the frame in which the switch to the deck builder
	/// state was requested.
	/// </summary>
	IEnumerator SetDeckBuilderToCreatureTab()
	{
		yield return new WaitForEndOfFrame();
		Singleton<DeckBuilderUIManager>.Instance.CreaturesTabPressed();
	}
}
