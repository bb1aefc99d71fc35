/*
 * Spawns a language-specific text effect prefab as a child of this object, and destroys it on
 * request. SpawnTextFx checks the current I2 Localization language name by substring in a fixed
 * order. A language whose prefab is unassigned is skipped, and the English prefab is the fallback.
 */
using UnityEngine;

public class TextFxLocalizer : MonoBehaviour {
    public GameObject textFxEnglish;
    public GameObject textFxFrench;
    public GameObject textFxSpanish;
    public GameObject textFxPortuguese;
    public GameObject textFxSwedish;
    public GameObject textFxGerman;
    public GameObject textFxJapanese;
    private GameObject mySpawnedTextFx;
    private Transform myTransform;

    void Awake()
    {
        myTransform = transform;
    }

    public void SpawnTextFx()
    {
        string currentLoc = I2.Loc.LocalizationManager.CurrentLanguage;
        // Matching uses Contains, so a name such as "English (United States)" still counts as
        // English. The first match in this order wins, and German also matches on "Deutsch".
        if (I2.Loc.LocalizationManager.HasLanguage(currentLoc))
        {
            if (currentLoc.Contains("English") && textFxEnglish != null)
            {
                mySpawnedTextFx = Instantiate(textFxEnglish);
            }
            else if (currentLoc.Contains("French") && textFxFrench != null)
            {
                mySpawnedTextFx = Instantiate(textFxFrench);
            }
            else if (currentLoc.Contains("Spanish") && textFxSpanish != null)
            {
                mySpawnedTextFx = Instantiate(textFxSpanish);
            }
            else if (currentLoc.Contains("Portuguese") && textFxPortuguese != null)
            {
                mySpawnedTextFx = Instantiate(textFxPortuguese);
            }
            else if (currentLoc.Contains("Swedish") && textFxSwedish != null)
            {
                mySpawnedTextFx = Instantiate(textFxSwedish);
            }
            else if ((currentLoc.Contains("German") || currentLoc.Contains("Deutsch")) && textFxGerman != null)
            {
                mySpawnedTextFx = Instantiate(textFxGerman);
            }
            else if(currentLoc.Contains("Japanese") && textFxJapanese != null)
            {
                mySpawnedTextFx = Instantiate(textFxJapanese);
            }
            else if(textFxEnglish != null)
            {
                mySpawnedTextFx = Instantiate(textFxEnglish);
            }
        }
        else 
        {
            // An unknown language name falls back to English as well.
            Debug.Log("No language found. Default to English");

            if (textFxEnglish != null)
            {
                mySpawnedTextFx = Instantiate(textFxEnglish);
            }
        }

        if(mySpawnedTextFx == null)
        {
            Debug.LogError("ERROR! No default English TextFx found for this page! ");
        }
        else
        {
            Transform t = mySpawnedTextFx.transform;
            // SetParent keeps the world position, so the local scale and position are reset
            // afterwards to sit the effect exactly on this object.
            t.SetParent(myTransform);
            t.localScale = Vector3.one;
            t.localPosition = Vector3.zero;
        }
    }

    public void DespawnTextFx()
    {
        // Only the most recent spawn is tracked, so only that one is destroyed.
        Destroy(mySpawnedTextFx);
    }
}
