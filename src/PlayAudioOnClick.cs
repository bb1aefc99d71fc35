/*
 * Plays the named audio effect whenever the Button on the same object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PlayAudioOnClick : MonoBehaviour {

	[AudioEffect]
	public string effectName;

	/// <summary>
	/// The listener is registered in Awake.
	/// </summary>
	void Awake() {
		Button button = GetComponent<Button> ();
		if (button != null) {
			button.onClick.AddListener (OnClick);
		}
	}

	private void OnClick() {
		// An empty name plays nothing.
		if (!string.IsNullOrEmpty (effectName)) {
			SingletonPersistent<AudioManager>.Instance.PlayAudioEffect (effectName);
		}
	}
}
