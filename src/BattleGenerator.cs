/*
 * Builds randomized enemy formations and starts a PVP battle against one without a real opponent.
 * GenerateRandomFormationCards fills the grid from the center column outward in each row. It draws
 * enabled cards from GameManager's master deck whose weighted stats fall near a target, and pads
 * the remaining slots with empty placeholder cards. InitFakePVPBattle copies such a formation into
 * GameManager's opponent formation by grid position, then drives the PVP, map, loading and battle
 * UI managers into the in-battle state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleGenerator : Singleton<BattleGenerator>
{

	public Card[] GenerateRandomFormationCards (int cardCount = 15, int averageStatPerCard = 200, float statBuffer = 0.6f, FactionType factionFilter = FactionType.None)
	{

		int formationCount = GameManager.Instance.formationRows * GameManager.Instance.formationColumns;
		// cardCount may not exceed the grid's slot count; a larger request logs an error and
		// returns null.
		if (cardCount > formationCount)
		{
			Debug.LogError("BattleGenerator Error. Cannot generate a formation more than 15 enemies");
			return null;
		}
		
		Card[] toBattleCards = new Card[formationCount];
		
		float leftOverStats = averageStatPerCard * cardCount;
		bool foundCard = false;
		
		// statBuffer sets the accepted band around the target: 200 with 0.6 accepts weighted stats
		// from 80 to 320.
		float minStat = 1f-statBuffer;
		float maxStat = 1f+statBuffer;
		
		int sign = 1;
		int[] orderPositions = new int[formationCount];
		
		// Builds the fill order: orderPositions[k] is the row-major slot filled k-th. With 5
		// columns and center column 2, columns 0-4 give val 0,1,1,2,2 with alternating signs, so
		// each row is filled at 2,1,3,0,4, offset by 5 per row.
		for (int row = 0; row < GameManager.Instance.formationRows; row++)
		{
			for (int column = 0; column < GameManager.Instance.formationColumns; column++)
			{
				int val = Mathf.CeilToInt( (float)column/2f);
				int curPosIndex = row*GameManager.Instance.formationColumns+column;
				orderPositions[curPosIndex] = (GameManager.Instance.formationColumns*row) + GameManager.Instance.formationCenterColumn + val*sign;
				sign = -sign;
			}
			sign = 1;
		}
		
		
		Card closestCard = new Card();
		for (int i = 0; i < toBattleCards.Length; i++)
		{
			foundCard = false;
			// Slots past cardCount become placeholders with cardID -1 and CardType None; because
			// of the fill order, 7 cards in a 3x5 grid fill all of row 0 plus columns 2 and 1 of
			// row 1.
			if (i >= cardCount)
			{
				toBattleCards[orderPositions[i]] = new Card();
				toBattleCards[orderPositions[i]].cardID = -1; //placeholder card representing dead empty unit
				toBattleCards[orderPositions[i]].cardType = CardType.None;
			}
			else
			{
				// Once we find a card it is added to the array
				int breakout = 500;
				toBattleCards[orderPositions[i]] = new Card ();
				do
				{
					int randomIndex = UnityEngine.Random.Range(0, GameManager.Instance.masterCharacterDeck.Length);
					Card tmpCard = GameManager.Instance.masterCharacterDeck[randomIndex];
					
					// Disabled cards are redrawn without spending a try, so only rejected enabled
					// cards count toward the 500.
					if (tmpCard.isEnabled)
					{
						float rangeMult = 1;
						// Medium-range cards in any row after the first count their attack 1.5
						// times: attack 60 and defense 100 weigh 190 instead of 160.
						if (tmpCard.range == RangeType.Medium && orderPositions[i] >= GameManager.Instance.formationColumns)
						{
							rangeMult = 1.5f;
						}

						Debug.Log (averageStatPerCard + " vs " + ((tmpCard.attack*rangeMult) + tmpCard.defense) + " Range: " + tmpCard.range);

						if ((tmpCard.attack*rangeMult) + tmpCard.defense <= averageStatPerCard*maxStat
						    && (tmpCard.attack*rangeMult) + tmpCard.defense >= averageStatPerCard*minStat)
						{
							leftOverStats = leftOverStats - ((tmpCard.attack*rangeMult) + tmpCard.defense);
							foundCard = true;
							toBattleCards[orderPositions[i]] = tmpCard;
							Debug.Log("Card added " + randomIndex);
						}
						else
						{
							breakout--;
							
							// Rejected cards are compared with the nearest miss so far by distance
							// from the target. closestCard carries over between slots and is
							// reseeded with a random deck card after each fallback.
							int closestDistance = Mathf.RoundToInt(Mathf.Abs(averageStatPerCard - ((tmpCard.attack*rangeMult) + tmpCard.defense)));
							float closestRangeMult = 1;
							if (closestCard.range == RangeType.Medium && orderPositions[i] >= GameManager.Instance.formationColumns)
							{
								closestRangeMult = 1.5f;
							}
							int tmpDistance = Mathf.RoundToInt(Mathf.Abs(averageStatPerCard - ((closestCard.attack*closestRangeMult) + closestCard.defense)));
							if (closestDistance < tmpDistance)
							{
								closestCard = tmpCard;
							}
							
							// After 500 rejected draws the nearest miss fills the slot even though
							// it lies outside the band.
							if (breakout <= 0)
							{
								toBattleCards[orderPositions[i]] = closestCard;
								
								closestCard = GameManager.Instance.masterCharacterDeck[UnityEngine.Random.Range(0, GameManager.Instance.masterCharacterDeck.Length)];
								
								Debug.Log("Card NEAREST to stat added: " + closestCard);
								breakout = 500;
								foundCard= true;
							}
						}
						
					}
					
				} while (!foundCard && breakout > 0);
			}
			
		}
		
		return toBattleCards;
		
	}


	public void InitFakePVPBattle()
	{
		PVPOpponent opp;
		opp = new PVPOpponent();
		opp.formation = GenerateRandomFormationCards(15, 200, 0.6f, FactionType.None); //Generating a random set of cards
		Singleton<PVPCreatureScreenUIManager>.Instance.PlayerSelected(opp, null);
		Singleton<BattleManager>.Instance.currentPVPCreaturePiece = 4; //4 For winning creature (just in case)


		//BattleManager Functions
		SingletonPersistent<GameManager>.Instance.opponentFormation.Clear();
		
		// The generator's array is indexed row*columns+column, so this row-major walk maps each
		// card, placeholders included, back to its grid position.
		int cardSlotIndex = 0;
		for (int row = 0; row < GameManager.Instance.formationRows; row++)
		{
			for (int column = 0; column < GameManager.Instance.formationColumns; column++)
			{
				GridPosition oppPos = new GridPosition (row, column);
				SingletonPersistent<GameManager>.Instance.opponentFormation.Add(oppPos, opp.formation[cardSlotIndex]);
				cardSlotIndex++;
			}
		}

		// The loading screen, PVP creature screen and map are switched before the battle type is
		// set and the battle UI prepared; BeginBattleMusic itself does nothing in a tutorial
		// scene.
		Singleton<LoadingScreenUIManager>.Instance.Loading (true);
		Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureScreen (false, 0);
		Singleton<MapManager>.Instance.ShowMap (false);
		Singleton<BattleManager>.Instance.currentBattleType = BattleType.PVPCreatureBattle;
		
		Singleton<BattleUIManager>.Instance.PVPOpponentStartBattle ();
		Singleton<BattleUIManager>.Instance.PrepareBattle ();
		Singleton<Battle3DUIManager>.Instance.PrepareBattle ();
		SingletonPersistent<AudioManager>.Instance.BeginBattleMusic ();
		Singleton<BattleUIManager>.Instance.UpdateBattleUI (BattleUIManager.BattleUIState.InBatte);
		// PVPOpponentStartBattle starts the battle once the cards have appeared.
	}

	/// <summary>
	/// Waits 0.1 seconds, then checks each frame until Battle3DUIManager reports the cards have
	/// stopped appearing, and only then calls StartBattle.
	/// </summary>
	IEnumerator BeginFakePVPBattle()
	{
		yield return new WaitForSeconds(0.1f);

		while (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			yield return null;
		}

		Singleton<BattleManager>.Instance.StartBattle ();
	}
}
