/*
 * Manages the key slots for one creature. AssignCreatureInfo stores the creature id and level,
 * then refreshes every slot from GameManager. Each slot gets the master card and the owned deck
 * card if there is one, its piece id, sprite and level colour, and a count of matching pieces the
 * player holds. Highlighting by piece id moves the shared selection spinner from
 * PVPCreatureScreenUIManager onto the matching slot and unhighlights the rest.
 */
using UnityEngine;

using UnityEngine.UI;

public class PVPCreatureKeysGroup : MonoBehaviour
{

    public Camera myCamera;

    public PVPCreatureKey[] myKeys;
    public Transform spinnerLayerParent;

    /// <summary>
    /// Stays -1 until AssignCreatureInfo is called.
    /// </summary>
    private int myCreatureID = -1;
    private int myCreatureLevel = 0;

    void FixedUpdate()
    {
    }


    public void AssignCreatureInfo(int creatureIndex, int creatureLevel)
    {
        myCreatureID = creatureIndex;
        myCreatureLevel = creatureLevel;

        UpdateKeysByAvailability();
    }


    public int GetMyCreatureID()
    {
        return myCreatureID;
    }

    public void PlaceSpinnerAt(int index)
    {
        myKeys[index].AttachSelectedSpinner( Singleton<PVPCreatureScreenUIManager>.Instance.selectedKeySpinner );
    }

    public void HighlightKey(int keyIndexToHighlight)
    {
        for (int i = 0; i < myKeys.Length; i++)
        {
            // Matches on piece id, not slot index; if two slots share an id, the single spinner
            // ends on the last one.
            if (myKeys[i].GetKeyId() == keyIndexToHighlight)
            {
                PlaceSpinnerAt(i);
                myKeys[i].HighlightKey(true);
            }
            else
            {
                myKeys[i].HighlightKey(false);
            }
        }
    }

    public void MarkKeyAsSelected(bool highlight, int index)
    {
        // Out-of-range indexes log a warning and change nothing.
        if (index < 0 || index >= myKeys.Length)
        {
            Debug.LogWarning("Key Index is out of range!");
            return;
        }
        myKeys[index].HighlightKey(highlight);
        
        // Unhighlighting leaves the spinner where it is.
        if(highlight)
            PlaceSpinnerAt(index);

    }

    private void UpdateKeysByAvailability()
	{
		bool ownsCard = false;
		Card ownedCard = null;

        for (int j = 0; j < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; j++)
        {
            // The first deck card with this id is used.
            if (SingletonPersistent<GameManager>.Instance.currentCreatureDeck[j].cardID == myCreatureID)
            {
                ownsCard = true;
                ownedCard = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[j];
                break;
            }
        }

		bool keyGain = false;

        for (int i = 0; i < myKeys.Length; i++)
        {
            myKeys[i].AssignCreature(SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[myCreatureID], ownedCard);
            // Slot i takes the master card's i-th piece, so the master card needs at least as many
            // pieces as there are slots.
            myKeys[i].AssignKeyId(SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[myCreatureID].creaturePieces[i]);
                
				myKeys[i].myKeyImage.sprite = SingletonPersistent<GameManager>.Instance.creatureKeyImages[myCreatureID];
                
				bool playerHasCreatureKey = false;
				int numKeys = 0;
				for (int j = 0; j < SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Count; j++)
				{
					// Duplicates count separately. For example, player pieces [7, 7, 3] give slot
					// piece 7 a count of 2.
					if (SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[myCreatureID].creaturePieces[i] == SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces[j])
					{
						playerHasCreatureKey = true;
						numKeys++;
					}
                }
			
				// Level 1 maps to colour 0, so the level must be at least 1.
				Color myKeyCol = SingletonPersistent<GameManager>.Instance.creatureKeyColors[myCreatureLevel-1];
				myKeys[i].SetKeySlot(playerHasCreatureKey, myKeyCol, numKeys);
        }
		
	}
}
