/*
 * Drives dialogue-based cutscenes. PlayCutscene picks a CutsceneData entry by its Cutscene id.
 * Each DisplayNextDialogue call advances currentDialogue, instantiates that line's text-effect
 * prefab and, if the line names a CutsceneAnimation, runs the matching scripted step on the
 * character objects. A tap on the blocker first finishes any text effect still playing, and only
 * advances when none is. Past the last line, CloseCutscene destroys the text object and resets the
 * index to -1; for the introduction it also hides its panels and broadcasts a PlayMaker event. The
 * Horus hand sequence ends by broadcasting a PlayMaker event named DisplayNextDialogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Deriving from Singleton lets other code, including other managers, reach this component through
/// CutsceneManager.Instance.
/// </summary>
public class CutsceneManager : Singleton<CutsceneManager> {

	public GameObject cutscene3DParentObject;
	public GameObject textFXCamera;
	public GameObject backgroundFade;

	[Header("Layers")]
	public GameObject cutscenePanel;
	public Text dialogueText;
	public GameObject swirlingBackground;

	[Header("Characters")]

	public GameObject characterHorus;
	public GameObject characterHorusEyes;
	public GameObject characterHorusHand;
	public GameObject characterStar;
	public GameObject characterStarEyes;
    public Blur characterStarCameraBlur;
	public GameObject characterHandSymbol;
	public Image characterHandSymbolImage;
	public Image characterWhiteFlashImage;
    public Renderer characterLeadercard;
	public GameObject characterLeadercardReceivedPanel;
	public Image characterLeadercardImage;
	public Mask characterLeadercardImageMask;
	public Image characterLeadercardImageMaskImage;
	public Text characterLeadercardNameText;
	public GameObject characterFoundText;


    [Header("Account Created")]
	public GameObject accountCreatedPanel;
	public Text accountCreatedPlayerNameText;

	[Header("Cutscene Master List")]
	public CutsceneData[] cutscenes;

	[Header("Cutscene Audio")]
    public AudioClip handAudio;
	public AudioClip openEyesAudio;

	//Private -----------------------------------------

	private bool showTextFx;
	/// <summary>
	/// The live instance of the current line's text-effect prefab. Only one exists at a time,
	/// because ShowDialogue destroys the previous one before creating the next.
	/// </summary>
	private GameObject dialogueTextFxBuffer;
	private Cutscene activeCutscene = Cutscene.None;
	/// <summary>
	/// Index of the line last shown. At -1, the next DisplayNextDialogue call shows index 0.
	/// </summary>
	private int currentDialogue = -1;

	/// <summary>
	/// If no panel is assigned in the inspector, looks up a scene object named "CutsceneScreen" and
	/// uses its child "CutscenePanel". It only logs an error when the screen itself is absent.
	/// </summary>
	void Awake(){
		if(cutscenePanel == null){
			cutscenePanel = GameObject.Find("CutsceneScreen");
			if(cutscenePanel == null){
				Debug.LogError("Cutscene Panel is missing!");
			}else{
				cutscenePanel = cutscenePanel.transform.Find("CutscenePanel").gameObject;
			}
		}
	}

	public void ShowCutsceneUI(bool show){
		cutscenePanel.SetActive(show);
		cutscene3DParentObject.SetActive(show);
		// The text-effect camera is toggled only while showTextFx is set. Otherwise it keeps
		// whatever active state it already had.
		if(showTextFx){
		    textFXCamera.SetActive(show);
		}
	}

	public void DebugCutscene(){
		PlayCutscene(Cutscene.FTUE_Introduction);
	}

	//Public ----------------------------------------------
	public void PlayCutscene(Cutscene cutsceneToPlay){

		// Both fields must be set before ShowCutsceneUI and DisplayNextDialogue run, because those
		// calls read them.
		activeCutscene = cutsceneToPlay;

		if(cutsceneToPlay == Cutscene.FTUE_Introduction){
			showTextFx = true;
		}else{
			showTextFx = false;
		}

		ShowCutsceneUI(true);
		// With currentDialogue at -1, this shows the first line of the chosen cutscene.
		DisplayNextDialogue();
	}

	public void CloseCutscene(){
		// The leader-card sprite loaded by the ShowLeaderCard step is released here, when the
		// introduction ends.
		if(activeCutscene == Cutscene.FTUE_Introduction){
			Resources.UnloadAsset(characterLeadercardImage.sprite);
            characterLeadercardReceivedPanel.SetActive(false);
            accountCreatedPanel.SetActive(false);
			// Sends the event to every PlayMaker state machine, so any listening FSM can react to
			// the end of the introduction.
			PlayMakerFSM.BroadcastEvent("IntroCutsceneCompleted");
		}
		if(dialogueTextFxBuffer != null){
		    Destroy(dialogueTextFxBuffer);
		}
		activeCutscene = Cutscene.None; 
		currentDialogue = -1; // set to minus 1 since it increments the list by 1 when uh, Show cutscene is selected 
	}

	/// <summary>
	/// Taps do two jobs. If any text effect under the current dialogue object is still playing, the
	/// tap jumps all of them to their end state and the dialogue stays put. Only a tap when nothing
	/// is playing advances to the next line.
	/// </summary>
	public void CutsceneBlockerPressed(){
		bool cutsceneSkipped = false;

		if(dialogueTextFxBuffer != null){
			TextFx.LegacyContent.EffectManager[] effectManagers = dialogueTextFxBuffer.GetComponentsInChildren<TextFx.LegacyContent.EffectManager>();
			
			foreach (TextFx.LegacyContent.EffectManager effectManager in effectManagers)
			{
				if (effectManager.Playing)
				{
					cutsceneSkipped = true;
					// Finish playing the Text Effect.
					effectManager.SetEndState();
				}
			}
		}
		if(!cutsceneSkipped){
		    DisplayNextDialogue();
		}
	} 


	public void DisplayNextDialogue(){
		// The index is incremented before the lookup, so it still moves forward even when the
		// active cutscene has no entry and the method returns early.
		currentDialogue++;
		int cutsceneIndex = GetCutsceneIndexByID(activeCutscene);

		if(cutsceneIndex == -1){
			return;
		}
		
		// Example: a cutscene with 3 lines shows indices 0, 1 and 2; the fourth call yields 3 >= 3
		// and closes the cutscene instead.
		if(currentDialogue >= cutscenes[cutsceneIndex].dialogues.Length){
			CloseCutscene();
		}else{
			if(cutsceneIndex != -1){
				ShowDialogue( cutscenes[cutsceneIndex].dialogues[currentDialogue] );

				if(cutscenes[cutsceneIndex].dialogues[currentDialogue].anim != CutsceneAnimation.None){
					ShowCutsceneAnimation(cutscenes[cutsceneIndex].dialogues[currentDialogue].anim);
				}
			}
		}
	}

	/// <summary>
	/// Applies one scripted visual step of the introduction to the character objects. Values not in
	/// the switch do nothing.
	/// </summary>
	private void ShowCutsceneAnimation(CutsceneAnimation currentCutsceneStep){
		switch(currentCutsceneStep){
			case CutsceneAnimation.Introduction_ShowStar:
				characterStarCameraBlur.enabled=(true);
				characterHorus.SetActive(false);
				characterStar.SetActive(true);
				// Fades the star in from alpha 0 over 2.5 seconds, shown small and off to the
				// upper left. The ZoomInStar step then sets it to full scale near the center and
				// turns the blur off.
				iTween.FadeFrom(characterStar, 0, 2.5f);
				characterStar.transform.localPosition = new Vector3(-8.0f, 10.0f, 0);
				characterStar.transform.localScale = new Vector3(.35f, .35f, .35f);
				characterStarEyes.SetActive(true);

				break;
			case CutsceneAnimation.Introduction_ZoomInStar:
				characterStar.transform.localScale = Vector3.one;
				characterStar.transform.localPosition = new Vector3(0.0f, -0.1f, 0);
				characterStarCameraBlur.enabled=(false);
				break;
			case CutsceneAnimation.Introduction_ShowHorus:
				characterHorus.SetActive(true);
				characterHorusEyes.SetActive(false);
				characterHorusHand.SetActive(false);
				iTween.FadeFrom(characterHorus, 0, 1f);
				break;
			case CutsceneAnimation.Introduction_HorusHandSequence:
				// Runs over several seconds as a coroutine; see HorusHandSequence for the timing.
				StartCoroutine( HorusHandSequence());
				break;
			case CutsceneAnimation.Introduction_FadeOutHorus:
				// Both tweens share a 0.5 s delay and 1.5 s duration, so Horus fades out and
				// shrinks to 80% together.
				iTween.FadeTo(characterHorus, iTween.Hash( 
					"alpha", 0f, "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad
				));
				iTween.ScaleTo(characterHorus, iTween.Hash( 
					"scale", new Vector3(.8f, .8f, 1.0f), "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad
				));
				break;
			case CutsceneAnimation.Introduction_ShowEnterName:
				EnterNameUIManager.Instance.ShowEnterNameScreen(true);
				iTween.FadeTo(characterStar, iTween.Hash("alpha" , .43f, 
					"time", 1.5f, 
					"delay", 1.0f, 
					"easetype", iTween.EaseType.easeInOutQuad));
				characterHandSymbolImage.gameObject.SetActive(false);
				characterWhiteFlashImage.gameObject.SetActive(false);
				break;
			case CutsceneAnimation.Introduction_ShowLeaderCharacter:
				characterStar.SetActive(false);
				characterHandSymbol.SetActive(false);
				characterHandSymbolImage.gameObject.SetActive(false);
				characterWhiteFlashImage.gameObject.SetActive(false);
				// The range icon reads masterCharacterDeckByCardID, the same map ShowLeaderCard
				// below reads.
				TutorialManager.Instance.UpdateRangeIcon((int)GameManager.Instance.masterCharacterDeckByCardID[GameManager.Instance.playerStats.leaderCardID].range);
				break;
			case CutsceneAnimation.Introduction_ShowLeaderCard:
                // Releases the texture of the 3D leader-card renderer before hiding it. The 2D
                // received panel takes over from here.
                Resources.UnloadAsset(characterLeadercard.material.mainTexture);
                characterLeadercard.gameObject.SetActive(false);
				Card leaderCard = GameManager.Instance.masterCharacterDeckByCardID[GameManager.Instance.playerStats.leaderCardID];
				TutorialManager.Instance.UpdateRangeIcon((int)leaderCard.range);

                characterLeadercardReceivedPanel.SetActive(true);
				// The mask stays off while the card is first shown. ShowPlayerProfile turns it
				// back on.
				characterLeadercardImageMask.enabled = false;
				characterLeadercardImageMaskImage.enabled = false;
				
				// Loads the card art from Resources at "CardImages/<fileName>_512". For the
				// introduction, CloseCutscene unloads this sprite.
				characterLeadercardImage.sprite = Resources.Load <Sprite>("CardImages/"+leaderCard.fileName+"_512");
				characterLeadercardNameText.text = leaderCard.cardName;
				break;
			case CutsceneAnimation.Introduction_ShowPlayerProfile:
				characterLeadercardNameText.text = string.Empty;
				characterFoundText.SetActive(false);
				characterLeadercardImageMask.enabled = true;
				characterLeadercardImageMaskImage.enabled = true;
				accountCreatedPanel.SetActive(true);
				accountCreatedPlayerNameText.text = GameManager.Instance.playerStats.playerName;
				break;
		}
	}

	private void DelayedShowSmallHandIcon(){
		Destroy(dialogueTextFxBuffer);
	}

	/// <summary>
	/// Timeline from the start: the hand shows at 0 s. At 1 s a white flash fades out over 0.5 s,
	/// the hand symbol fades in over 1 s with its sound, and the hand hides. At 2 s the symbol
	/// fades out over 1 s. At 4 s Horus's eyes open and the star's eyes hide. At 6.5 s the FSM
	/// event is broadcast.
	/// </summary>
	IEnumerator HorusHandSequence(){
		characterHorusHand.SetActive(true);
		yield return new WaitForSeconds(1f);

		// The flash is reset to full white first, so each run starts fully visible before
		// CrossFadeAlpha fades it to 0.
		characterWhiteFlashImage.color = Color.white;
		characterWhiteFlashImage.CrossFadeAlpha(0.0f, 0.5f, true);

		characterHandSymbol.SetActive(true);
        AudioManager.Instance.PlaySoundEffect(handAudio);
        characterHandSymbolImage.CrossFadeAlpha(1.0f, 1f, true);

		characterHorusHand.SetActive(false);
        PlayMakerFSM.BroadcastEvent("HideParticles");
        yield return new WaitForSeconds(1f);
        characterHandSymbolImage.CrossFadeAlpha(0.0f, 1.0f, true);
        yield return new WaitForSeconds(2f);
        AudioManager.Instance.PlaySoundEffect(openEyesAudio);
        characterHorusEyes.SetActive(true);
		characterStarEyes.SetActive(false);

        yield return new WaitForSeconds(2.5f);
        PlayMakerFSM.BroadcastEvent("DisplayNextDialogue");
    }

	/// <summary>
	/// Sets the blur strength directly; it does not change whether the blur component is enabled.
	/// </summary>
	void ChangeStarBlur(float newValue){
		characterStarCameraBlur.blurSize = newValue;
	}

	void DisableStarBlur(){
		characterStarCameraBlur.enabled = (false);
		// Disables the blur first, then shows the next dialogue line.
		DisplayNextDialogue();
	}

	
	private void ShowDialogue(DialogueData data){
		switch(data.speaker){
			case NPCCutsceneSpeaker.None:
				break;
			case NPCCutsceneSpeaker.Star:
				break;
			default:
				break;
		} // End of switch
		// The old text object is removed before the new one is made. If data.textDialogue is null,
		// the line shows no text object at all.
		if(dialogueTextFxBuffer != null){
		    Destroy(dialogueTextFxBuffer);
		}

		if(data.textDialogue != null){
		    dialogueTextFxBuffer = (GameObject)Instantiate( data.textDialogue );
		}
	}

	
	/// <summary>
	/// Linear search that returns the first entry with a matching id, or -1 when none matches.
	/// </summary>
	private int GetCutsceneIndexByID(Cutscene c){
		for(int i = 0 ; i < cutscenes.Length ; i++){
			if(cutscenes[i].cutsceneId == c){
				return i;
			}
		}
		return  -1;
	}

	public void ConnectToFacebookButtonPressed(){
        Debug.Log("Connect with FB");
        // SavePlayersFacebookToken is passed as the callback that the login call is given.
        SingletonPersistent<SocialManager>.Instance.CallFBLogin(SavePlayersFacebookToken, null);
	}
	
	public void ConnectAsGuest(){
        Debug.Log("Connect as Guest");
		GameManager.Instance.TutorialCompleted();
	}

    public void SavePlayersFacebookToken(){
        // Stores the Facebook user id under "token" and marks the connection type as "facebook".
        // It then finishes through the same path as a guest.
        PlayerPrefs.SetString("token",SingletonPersistent<SocialManager>.Instance.GetFBUserID());
		PlayerPrefs.SetString("connect","facebook");
		PlayerPrefs.Save();
		ConnectAsGuest();
	}

	/// <summary>
	/// Runs the same steps as the ShowLeaderCard animation case, plus a victory sound at 0.3
	/// volume, without going through dialogue data.
	/// </summary>
	public void ShowCutsceneLeaderCard(){
		ShowCutsceneAnimation(CutsceneAnimation.Introduction_ShowLeaderCard);
		AudioManager.Instance.PlayAudioEffectWithVolume("eventBattleWin",0.3f);
        Debug.Log("Show cutscene leader card");
	}

	public void ShowCutsceneFacebook(){
		ShowCutsceneAnimation(CutsceneAnimation.Introduction_ShowPlayerProfile);
	} 

	public void ShowStarCameraBlur(bool show)
	{
		characterStarCameraBlur.enabled=(show);
	}

	public void StarTweenFadeFrom()
    {
        iTween.FadeFrom(characterStar, 0, 2.5f);
    }

	public void HorusTweenFadeFrom()
    {
        iTween.FadeFrom(characterHorus, 0, 1f);
    }
    public void BeginHorusHandSequence(){
        StartCoroutine( HorusHandSequence());
    }
    /// <summary>
    /// Same tweens as the FadeOutHorus animation case, callable directly.
    /// </summary>
    public void FadeOutHorus()
    {
        iTween.FadeTo(characterHorus, iTween.Hash(
                    "alpha", 0f, "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad
                ));
        iTween.ScaleTo(characterHorus, iTween.Hash(
                    "scale", new Vector3(.8f, .8f, 1.0f), "time", 1.5f, "delay", .5f, "easetype", iTween.EaseType.easeInOutQuad
                ));
    }

    public void ShowEnterNameUI(bool show)
    {
        EnterNameUIManager.Instance.ShowEnterNameScreen(show);
    }
}
