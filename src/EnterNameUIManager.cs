/*
 * Name entry screen for the tutorial. It pre-fills the current player name and can fill in a
 * generated one. On confirm it validates the length, reports to analytics whether the generated
 * name was kept, stores the name and advances the cutscene.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterNameUIManager : Singleton<EnterNameUIManager> {
    public GameObject enterNamePanel;
    public InputField nameInputField;
    public Text placeholderText;

    string randomNameGenerated;

    public void ShowEnterNameScreen(bool show) {
        nameInputField.text = GameManager.Instance.playerStats.playerName;
        enterNamePanel.SetActive(show);
        // Forces the input field to redraw with the text set above.
        nameInputField.Rebuild(CanvasUpdate.LatePreRender);
    }

    public void PopulateFieldWithGeneratedName() {
        string tempString = GameManager.Instance.CreateRandomPlayerName();

        randomNameGenerated = tempString;

        nameInputField.text = tempString;
    }

    public void ConfirmButtonSelected() {
        // Accepts 4 to 20 characters inclusive; anything else shows a message and keeps the screen
        // open.
        if (nameInputField.text.Length < 4 || nameInputField.text.Length > 20) {
            MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNameChars");
            return;
        }
        Debug.Log("Player selected name: " + nameInputField.text);
        string eventName = PlayMakerGlobals.Instance.Variables.GetFsmString("tutorialEventName").Value;
        // Matches only if the field still holds the last generated name exactly.
        if (nameInputField.text == randomNameGenerated){
            PlayMakerGlobals.Instance.Variables.GetFsmBool("UsedRandomName").Value = true;
            TutorialManager.Instance.SendEventToAnalyticsWithString2(eventName, "continueWithStockName", randomNameGenerated);
            TutorialManager.Instance.SendEventToAnalyticsWithString3(eventName, "uniqueNameEntered", randomNameGenerated, nameInputField.text);
        } else{
            PlayMakerGlobals.Instance.Variables.GetFsmBool("UsedRandomName").Value = false;
            TutorialManager.Instance.SendEventToAnalyticsWithString3(eventName, "uniqueNameEntered", randomNameGenerated, nameInputField.text);
        }
        // The name is stored before hiding, because ShowEnterNameScreen copies the stored name
        // back into the field.
        GameManager.Instance.playerStats.playerName = nameInputField.text;
        ShowEnterNameScreen(false);
        CutsceneManager.Instance.DisplayNextDialogue();
        PlayMakerFSM.BroadcastEvent("NameEntered");
    }
}
