/*
 * Fills one opponent row in a PVP list and sends its battle buttons to the creature-screen or
 * event-screen manager. AssignPlayer copies the opponent's sprite, level, name, score and rank
 * into the UI and keeps the opponent for the click handlers, so it must run before a battle button
 * is pressed. Both click handlers start a duel recording when GameManager's useEveryPlay is set.
 * FlashButton fades a half-transparent overlay out over a third of a second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;

public class PVPPlayerEntryItem : MonoBehaviour {

	public Image background;
	public Image bigCircleBackdropImage;
	public Image smallCircleBackdropImage;
	private bool isSelected;
	public Text levelText;
	public Image playerLeaderImage;
	public Text scoreText;
	public Text rankText;

	public Image colorOverlay;

	public PVPOpponent myOpponentStats;
	public Text myPlayerName;

	private float selectedScaleSize = 1.05f;
	private Color selectedColor = new Color(202.0f / 255.0f, 192.0f / 255.0f, 159.0f / 255.0f, 1.0f );
	private Color unSelectedColor = new Color(108.0f / 255.0f, 104.0f / 255.0f, 91.0f / 255.0f);

	public void AssignPlayer(PVPOpponent opponent) {
		myOpponentStats = opponent;
		// The sprite is replaced only when cardSprites has the leader card's key; otherwise the
		// previous sprite stays.
		if (SingletonPersistent<GameManager >.Instance.cardSprites.ContainsKey (opponent.leaderCardID)) {
			playerLeaderImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites [opponent.leaderCardID];		
		}
		// The localized "mLevel" text is followed by a space and the level, e.g. level 7 ends in "
		// 7".
		levelText.text = ScriptLocalization.Get ("mLevel") + " " + opponent.level;
		myPlayerName.text = opponent.username;

		// Score and rank texts are optional on a row, so each is filled only when assigned.
		if (scoreText != null) {
			scoreText.text = " " + opponent.score;
		}
		if (rankText != null) {
			rankText.text = opponent.rank.ToString();
		}

		// if this opponent is the user then highlight it more
		if (opponent.key == SingletonPersistent<GameManager>.Instance.playerStats.playerDBKey) {
			// Other rows keep whatever background color they already have.
			background.color = new Color(47.0f / 255.0f, 38.0f / 255.0f, 48.0f / 255.0f, 0.8f);
		}
	}

	public void AssignRandomCharacter() {
		// The int overload of Random.Range excludes 108, so the key is one of 0 through 107.
		playerLeaderImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites [UnityEngine.Random.Range(0, 108)];		
	}

	public void SetSelected(bool selected) {		
		isSelected = selected;
	}

	public void OnPlayerCreatureBattleClicked() {
		// The opponent and row are handed to the manager before the button press is reported.
		Singleton<PVPCreatureScreenUIManager>.Instance.PlayerSelected (myOpponentStats, this);
		Singleton<PVPCreatureScreenUIManager>.Instance.PVPCreatureBattleButtonPressed ();
		if (SingletonPersistent<GameManager>.Instance.useEveryPlay) {
			Singleton<BattleUIManager>.Instance.TurnOffEveryPlayButtons ();
			SingletonPersistent<EveryPlayManager>.Instance.StartDuelRecording ();
		}

	}

	public void OnPlayerEventBattleClicked() {
		Singleton<EventScreenUIManager>.Instance.EventBattleButtonPressed (this, myOpponentStats);
		if (SingletonPersistent<GameManager>.Instance.useEveryPlay) {
			Singleton<BattleUIManager>.Instance.TurnOffEveryPlayButtons ();
			SingletonPersistent<EveryPlayManager>.Instance.StartDuelRecording ();
		}
	}

	public void FlashButton() {
		Color c = colorOverlay.color;
		c.a = 0.5f;
		StartCoroutine (FlashAnim (c, 0.333f));
	}

	private IEnumerator FlashAnim(Color color, float duration) {
		colorOverlay.gameObject.SetActive (true);
		colorOverlay.color = color;
		float start = color.a;
		// Alpha falls linearly from its start to 0: with start 0.5 and duration 0.333, it is 0.25
		// at t = 0.1665.
		for (float t = 0f; t < duration; t += Time.deltaTime) {
			color.a = Mathf.Lerp(start, 0f, t / duration);
			colorOverlay.color = color;
			yield return null;
		}
		colorOverlay.gameObject.SetActive (false);
	}
}
