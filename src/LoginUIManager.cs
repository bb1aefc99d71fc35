/*
 * Handles the name-entry login layer. The placeholder text is cleared while the field is empty and
 * restored to "Input name..." when typing ends with nothing entered. A successful network process
 * hides both the login layer and the faction selection panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginUIManager : Singleton<LoginUIManager>
{
    public InputField nameInputField;
    public Text placeholderText;
	public GameObject loginLayer;

	public void ShowLoginScreen(bool show)
	{
		loginLayer.SetActive(show);
	}

    public void DontShowPlaceHolderOnEmpty()
    {
        if (nameInputField.text.Length == 0)
        {
            placeholderText.text = string.Empty;
        }
    }

    public void ProcessDoneTyping()
    {
        if (nameInputField.text.Length == 0)
        {
            placeholderText.text = "Input name...";
        }
    }

    public void LoginButtonPressed()
    {
        // Only logs the name; no lookup is started from here.
        Debug.Log("Searching DB for player named " + nameInputField.text);
    }
	
	public void NetworkProcessSuccess()
	{
		ShowLoginScreen(false);
		
		Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(false);
	}

    public void BackButtonPressed()
    {
        ShowLoginScreen(false);
    }
}
