/*
 * A deck-builder card slot that hands its selection to the evolve screen manager and shows an
 * overlay whenever it is not selected.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class EvolveCardSlotItem : DeckBuilderDeckCardItem {
	
	public bool canEvolve;

	public GameObject unselectedFill;
	
	public void SelectCardForEvolving(){
		Singleton<EvolveScreenUIManager>.Instance.EvolveCardEntrySelected(this);
	}

	public void SetSelected(bool selected){
		if(selected){
			unselectedFill.SetActive(false);
		}else{
			unselectedFill.SetActive(true);
		}
	}

}
