/*
 * Colours a row of stage dots from the faction's colour pair in GameManager, lighting the first
 * evoNumber dots and dimming the rest; hiding only deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EvolutionDotManager : MonoBehaviour {
	
	FactionType myFaction;
	int evolutionNumber = 0;
	
	public List<Image> stageDots = new List<Image>();
	
	public Color inactiveColor = Color.blue;
	public Color activeColor = Color.cyan;
	
	
	public void SetColors(FactionType faction, int evoNumber){
		
		gameObject.SetActive(true);
		
		myFaction = faction;		
		evolutionNumber = evoNumber;
		
		inactiveColor = SingletonPersistent<GameManager>.Instance.factionColors[(int)myFaction];
		activeColor = SingletonPersistent<GameManager>.Instance.brighterFactionColors[(int)myFaction];
		
		for (int i = stageDots.Count - 1; i >= 0; i--)
		{
			// Dot i is lit when evoNumber is at least i+1. For example, with evoNumber 2 and four
			// dots, dots 0 and 1 become bright and dots 2 and 3 stay dim.
			if (evolutionNumber >= i+1)
			{
				stageDots[i].color = activeColor;
			}
			else {
				stageDots[i].color = inactiveColor;
			}
		}
	}
	
	public void HideEvolutionDots(){
		gameObject.SetActive(false);
	}
}
