/*
 * Writes a family's "N of M collected" text from the player's deck against the master deck. For
 * Aristocrats the Roadies family is added to both counts, and for Urban the Muerto family is. This
 * matches the pages that show those families' cards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using I2.Loc;

public class CollectionFamilyInfoTab : MonoBehaviour
{
    public FamilyType familyType;
    public Text cardCountText;

    public void UpdateCountText() {
        // Owned cards count once per distinct cardName and only when their type is Character, so
        // duplicate copies count once.
        int currentCountForFamily = (from x in SingletonPersistent<GameManager>.Instance.currentCharacterDeck
            where x.family == familyType
            where x.cardType == CardType.Character
            select x.cardName).Distinct().Count();
        // The maximum counts distinct master-deck Card entries in the family, with no type filter.
        int maxCountForFamily = (from x in SingletonPersistent<GameManager>.Instance.masterCharacterDeck
            where x.family == familyType
            select x).Distinct().Count();

        if(familyType == FamilyType.Aristocrats) {
            currentCountForFamily += (from x in SingletonPersistent<GameManager>.Instance.currentCharacterDeck
                                     where x.family == FamilyType.Roadies
                                     select x.cardName).Distinct().Count();
            maxCountForFamily += (from x in SingletonPersistent<GameManager>.Instance.masterCharacterDeck
                                    where x.family == FamilyType.Roadies
                                    select x).Distinct().Count();
        }
        
        if(familyType == FamilyType.Urban) {
            currentCountForFamily += (from x in SingletonPersistent<GameManager>.Instance.currentCharacterDeck
                                     where x.family == FamilyType.Muerto
                                     select x.cardName).Distinct().Count();
            maxCountForFamily += (from x in SingletonPersistent<GameManager>.Instance.masterCharacterDeck
                                    where x.family == FamilyType.Muerto
                                    select x).Distinct().Count();
        }

        // The text is built as "<current> <hOf> <max> <hCollected>" from localization keys, for
        // example "3 <hOf> 12 <hCollected>".
        cardCountText.text = currentCountForFamily.ToString() + " " + ScriptLocalization.Get("hOf") + " " + maxCountForFamily.ToString() + " " + ScriptLocalization.Get("hCollected");
    }
}
