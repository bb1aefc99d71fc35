using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// The FAQ page of the help options. Home and the deck builder each open it on their own section;
/// the back button or the Android back key closes it over the screen it was opened from.
/// </summary>
public class HelpFAQUIManager : Singleton<HelpFAQUIManager>
{
    public GameObject helpFAQPanel;
    public Text faqText;

    [Header("I2 Terms")]
    public string homeFAQTerm = "mFAQHome";
    public string deckBuilderFAQTerm = "mFAQDeckBuilder";

    void LateUpdate()
    {
        if (helpFAQPanel.activeSelf &&
            SingletonPersistent<GameManager>.Instance.IsMainGameplayScene &&
            Input.GetKeyDown(KeyCode.Escape))
        {
            HelpFAQBackButtonPressed();
        }
    }

    /// <summary>
    /// faqTerm is the I2 term of the section to show.
    /// </summary>
    public void ShowHelpFAQScreen(bool show, string faqTerm)
    {
        helpFAQPanel.SetActive(show);
        if (show)
        {
            faqText.text = ScriptLocalization.Get(faqTerm);
        }
    }

    public void HomeScreenFAQButtonPressed()
    {
        ShowHelpFAQScreen(true, homeFAQTerm);
    }

    public void DeckBuilderFAQButtonPressed()
    {
        ShowHelpFAQScreen(true, deckBuilderFAQTerm);
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void HelpFAQBackButtonPressed()
    {
        ShowHelpFAQScreen(false, string.Empty);
    }
}
