/*
 * Shows or hides the quit panel and, on confirmation, runs GameManager's exit tasks and quits.
 */
using UnityEngine;

public class QuitConfirmScreenUIManager : Singleton<QuitConfirmScreenUIManager> {

	public GameObject quitConfirmPanel;

	public void ShowQuitConfirm(bool show) {
		quitConfirmPanel.SetActive (show);
	}

	public void QuitYesButtonPressed() {
		// Exit tasks run before Application.Quit, which does nothing in the editor.
		SingletonPersistent<GameManager>.Instance.ExitGameTasks ();
		Application.Quit();
	}

	public void QuitNoButtonPressed() {
		ShowQuitConfirm(false);
	}
	
}
