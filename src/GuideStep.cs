/*
 * Holds one guide step's pages and settings; ActivatePage shows only the page at currPage and
 * hides the rest, so an out-of-range index hides them all.
 */
using UnityEngine;

[System.Serializable]
public struct GuideStep
{
    public GuidedDeckBuilderStep deckBuilderStep;
    public GameObject[] pages;
    public bool clickToProceed;

    public void ActivatePage(int currPage)
    {
        for (int i = 0; i < pages.Length; i++)
        {
            if (i == currPage)
            {
                pages[i].SetActive(true);
            }
            else
            {
                pages[i].SetActive(false);
            }
        }
    }
}
