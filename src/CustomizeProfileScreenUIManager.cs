/*
 * Lets the player choose an avatar and edit their name. On show it builds two lists in step,
 * sprites and card IDs at matching indexes. The first entry is the Facebook picture (ID -1) when
 * one is loaded, followed by each character card in the current character deck. The entry matching
 * the stored settings is preselected. Next and previous cycle through the entries and update both
 * this panel and the HUD avatar. On hide, a changed choice is saved and sent to analytics, then
 * both lists are emptied. A tutorial path builds the same lists and writes the choice straight
 * into the player stats.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CustomizeProfileScreenUIManager : Singleton<CustomizeProfileScreenUIManager>
{
	public GameObject 				customizeProfilePanel;
	public InputField 				nameInputField;
	public Image					playerProfileImage;
	public GameObject				facebookSection;

	/// <summary>
	/// Runs in step with availableCardIds: index i in both lists describes the same avatar choice.
	/// </summary>
	List<Sprite>					availableProfileImages;
	List<int>						availableCardIds;
	int								selectedImageIndex;
	/// <summary>
	/// Set by cycling or by a Facebook login; hiding the panel saves the avatar only while this is
	/// true.
	/// </summary>
	bool							imageChanged;

	void Start()
	{
		imageChanged 				= false;
		selectedImageIndex			= 0;
		availableProfileImages		= new List<Sprite>();
		availableCardIds 			= new List<int>();
	}
	
	public void ShowCustomizeProfileScreenPanel(bool show)
	{
		customizeProfilePanel.SetActive(show);	
		
		if(show)
		{
			imageChanged = false;
			
			facebookSection.SetActive(!SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn());
			BuildAvailableProfileImagesList();
			UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);	
			
			nameInputField.text			= SingletonPersistent<GameManager>.Instance.playerStats.playerName;	
		}
		else
		{
			if(imageChanged)
			{
				imageChanged = false;
			
				// Index 0 means the Facebook picture only when logged in with a loaded image; then
				// the current leader ID is passed with true, otherwise the picked card's ID is
				// passed with false.
				if(selectedImageIndex == 0 && SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn() && SingletonPersistent<SocialManager>.Instance.profileImage != null)
				{
					SingletonPersistent<AnalyticsManager>.Instance.SendEvent("edit_profile_avatar", "Prev CardID " + SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID.ToString(), "Changed to Facebook image");
					SingletonPersistent<GameManager>.Instance.ChangePlayerLeaderCardID(SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID, true);
				}
				else
				{
					SingletonPersistent<AnalyticsManager>.Instance.SendEvent("edit_profile_avatar", "Prev CardID " + SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID.ToString(), "New CardID " + availableCardIds[selectedImageIndex].ToString());
					SingletonPersistent<GameManager>.Instance.ChangePlayerLeaderCardID(availableCardIds[selectedImageIndex], false);
				}
			}
			
			availableProfileImages.Clear();
			availableCardIds.Clear();
		}
	}
	
	/// <summary>
	/// Rebuilds both lists from scratch, adding the Facebook entry first so it takes index 0, and
	/// ends with the loading screen off, which FacebookButtonPressed turned on.
	/// </summary>
	void BuildAvailableProfileImagesList()
	{
		availableProfileImages.Clear();
		availableCardIds.Clear();
		
		Debug.Log("building profile images list, FB logged in: " + SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn());
		if(SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn() 
		&& SingletonPersistent<SocialManager>.Instance.profileImage != null)
		{
			Debug.Log("building profile images list, FB logged in and profile image loaded");
			// Wraps the whole Facebook texture in a sprite, with its pivot at the top-right
			// corner.
			Sprite fbSprite = Sprite.Create(SingletonPersistent<SocialManager>.Instance.profileImage, 
												new Rect(0, 0, SingletonPersistent<SocialManager>.Instance.profileImage.width, SingletonPersistent<SocialManager>.Instance.profileImage.height), 
												new Vector2(1, 1));
			availableProfileImages.Add(fbSprite);
			availableCardIds.Add(-1);
			
			if(SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage)
			{
				selectedImageIndex = 0;
				UpdatePlayerProfileImage(availableProfileImages[0]);
			}
		}
		
		// Skips empty slots and non-character cards. For example, a deck of [character 12, null,
		// spell, character 7] with Facebook gives IDs [-1, 12, 7], and a leader ID of 7 without
		// the Facebook flag selects index 2.
		for(int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++)
		{
			if(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i] == null
			|| SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardType != CardType.Character)
			{
				continue;
			}
			
			// cardSprites is indexed by card ID, not by deck position.
			availableProfileImages.Add(SingletonPersistent<GameManager>.Instance.cardSprites[SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID]);
			availableCardIds.Add(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID);
			
			if(!SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage 
			&& SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID == SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID)
			{
				selectedImageIndex = availableProfileImages.Count-1;
			}
		}
		            
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
	}
	
	void UpdatePlayerProfileImage(Sprite mySprite)
	{
		playerProfileImage.sprite = mySprite;
		Singleton<HUDUIManager>.Instance.SetPlayerAvatar(mySprite);	
	}
	public void NextButtonPressed()
	{
		CycleProfileImage(1);
	}
	
	public void PrevButtonPressed()
	{
		CycleProfileImage(-1);
	}

	/// <summary>
	/// Wraps at both ends: with 3 entries, index 2 plus 1 becomes 0, and 0 minus 1 becomes 2.
	/// </summary>
	void CycleProfileImage(int iterator)
	{
		imageChanged = true;
		
		selectedImageIndex += iterator;
		
		if(selectedImageIndex >= availableProfileImages.Count)
		{
			selectedImageIndex = 0;
		}
		else if(selectedImageIndex <= -1)
		{
			selectedImageIndex = availableProfileImages.Count-1;
		}
		
		UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);
	}
	public void FacebookButtonPressed()
	{
		if(SingletonPersistent<SocialManager>.Instance.isFBInitialized())
		{
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);
			SingletonPersistent<SocialManager>.Instance.CallFBLogin(FBConnectedSuccess, FBConnectedFail);
		}
	}
	
	/// <summary>
	/// Once logged in, the rebuilt list has the Facebook picture at index 0 when it has loaded.
	/// That entry is selected and marked as changed, so closing the panel saves it.
	/// </summary>
	public void FBConnectedSuccess()
	{
		facebookSection.SetActive(false);
		BuildAvailableProfileImagesList();
		selectedImageIndex			= 0;
		UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);
		SingletonPersistent<GameManager>.Instance.ConnectFacebookIDToPlayer();
		imageChanged = true;
	}
	
	public void FBConnectedFail()
	{
	}
	
	public void BackButtonPressed()
	{
		ShowCustomizeProfileScreenPanel(false);
	}
	
	/// <summary>
	/// Compares the passed name with the stored one, but checks and saves the input field's text. A
	/// length outside 4 to 20 shows a message and keeps the old name.
	/// </summary>
	public void PlayerNameEditEnd(string newName)
	{
		if(newName != SingletonPersistent<GameManager>.Instance.playerStats.playerName)
		{
			if(nameInputField.text.Length < 4 || nameInputField.text.Length > 20)
			{	
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Your name can only have a length of 4-20 characters", true);
				return;
			}
			
			Debug.Log("Player selected name: " + nameInputField.text);
			SingletonPersistent<AnalyticsManager>.Instance.SendEvent("edit_profile_name", SingletonPersistent<GameManager>.Instance.playerStats.playerName, "Is now: " + nameInputField.text);
			SingletonPersistent<GameManager>.Instance.ChangePlayerName(nameInputField.text);
		}
	}
	

	public void TutorialShowCustomizeProfileScreen()
	{	
		availableProfileImages		= new List<Sprite>();
		availableCardIds 			= new List<int>();
		
		BuildAvailableProfileImagesList();
		UpdatePlayerProfileImage(availableProfileImages[selectedImageIndex]);	
		
		nameInputField.text			= SingletonPersistent<GameManager>.Instance.playerStats.playerName;
	}
	
	/// <summary>
	/// Uses the same index-0 rule as hiding the panel, but writes the stats fields directly before
	/// ending the tutorial.
	/// </summary>
	public void TutorialEnterButtonPressed()
	{
		if(selectedImageIndex == 0 && SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn() && SingletonPersistent<SocialManager>.Instance.profileImage != null)
		{
			SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = true;
		}
		else
		{
			SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = false;
			SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID = availableCardIds[selectedImageIndex];
		}
		
		Singleton<TutorialManager>.Instance.TutorialOfficiallyComplete();
	}
	
	
	

	public void UpdatePlayerName()
	{
		nameInputField.text			= SingletonPersistent<GameManager>.Instance.playerStats.playerName;
	}
	


	
}
