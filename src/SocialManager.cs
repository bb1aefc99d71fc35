/*
 * Wraps the Facebook SDK: initialization on Awake, login with read permissions, link sharing and
 * fetching the profile picture. The picture is cached as a PNG in the persistent data path and
 * reloaded at startup. FBLoginCallback invokes the stored login success or failure action once and
 * clears it. On success it requests the profile with friends, retrying once, and the picture. The
 * picture is fetched in two steps, a Graph request that returns its URL and then a WWW download.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

using Facebook.MiniJSON;

public class SocialManager : SingletonPersistent<SocialManager>
{
    private delegate void LoadPictureCallback(Texture texture);

    [HideInInspector]
    public Texture2D profileImage;
    private string fbProfileImagePath;
    /// <summary>
    /// Used both for the cached texture's size and for the requested picture URL.
    /// </summary>
    private Vector2 fbProfileImageSize = new Vector2(120f, 120f);

    private NetworkController currentNetworkController;

    private Action onCompleteFBLoginSuccess;
    private Action onCompleteFBLoginFailed;

    /// <summary>
    /// Reset on each successful login, so the profile request is retried at most once per login.
    /// </summary>
    private bool fbApiRetried;


    void Awake()
    {

        currentNetworkController = FindObjectOfType<NetworkController>();

        fbProfileImagePath = Application.persistentDataPath + "/profile.png";

        if (File.Exists(fbProfileImagePath))
        {
            byte[] imageBytes = File.ReadAllBytes(fbProfileImagePath);

            profileImage = new Texture2D((int)fbProfileImageSize.x, (int)fbProfileImageSize.y);

            // LoadImage resizes the texture to the stored PNG, so the initial 120 by 120 size is
            // only a placeholder.
            profileImage.LoadImage(imageBytes);


        }

       

        // Initialization is asynchronous, and OnFBInitComplete runs when it finishes.
        Facebook.Unity.FB.Init(OnFBInitComplete, OnHideUnity);
    }

    public bool IsFBLoggedIn()
    {
        return Facebook.Unity.FB.IsLoggedIn;
    }

    public string GetFBUserID()
    {
        // Needs a current access token, which exists only for a logged-in user.
        return Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
    }

    public bool isFBInitialized()
    {
        return Facebook.Unity.FB.IsInitialized;
    }

    private void OnFBInitComplete()
    {
        Debug.Log("FB.Init completed: Is user logged in? " + Facebook.Unity.FB.IsLoggedIn);

        Facebook.Unity.FB.ActivateApp();
    }

    private void OnHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

    public void CallFBLogin(Action onSuccess = null, Action onFail = null)
    {
        // Before the SDK is initialized the call does nothing, and neither callback is invoked. A
        // null argument keeps any previously stored callback.
        if (Facebook.Unity.FB.IsInitialized)
        {
            if (onSuccess != null)
            {
                this.onCompleteFBLoginSuccess = onSuccess;
            }

            if (onFail != null)
            {
                this.onCompleteFBLoginFailed = onFail;
            }

            Singleton<LoadingScreenUIManager>.Instance.Loading(true);

            List<string> permissions = new List<string>();
            permissions.Add("public_profile");
            permissions.Add("email");
            permissions.Add("user_friends");

            Facebook.Unity.FB.LogInWithReadPermissions(
                                            permissions,
                                            FBLoginCallback);
        }

    }

    public void ShareCard(Card cardDrawn)
    {
        string title = "I just found {CARD_NAME} in Afterland.";
        // Builds the title by replacing the placeholder with the card's name.
        title = title.Replace("{CARD_NAME}", cardDrawn.cardName);

        string description = "Find me in Afterland on iOS. \n#findmeinafterland";

        // Set proper link to game
        string linkURL = "https://itunes.apple.com/ca/app/afterland/idYOUR_APP_ID?mt=8";

        description = "Find me in Afterland on GooglePlay. \n#findmeinafterland";
        linkURL = "https://play.google.com/store/apps/details?id=com.dalvidor.afterland";

        Debug.Log(title);

        if (Facebook.Unity.FB.IsInitialized)
        {
            var link = "http://r.playerio.com/r/YOUR_GAME_ID/" + cardDrawn.fileName + ".png";

            Facebook.Unity.FB.ShareLink(
                new System.Uri(linkURL),
                title,
                description,
                new System.Uri(link),
                ShareCardCallback);

            Debug.Log("Uploading picture...");


            // The analytics event is sent once the share request is issued, not when its result
            // arrives.
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("facebook_share");
        }
    }

    public void ShareCardCallback(Facebook.Unity.IShareResult result)
    {
        // A cancelled share is logged on the same path as an error.
        if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("ShareLink Error: " + result.Error);
        }
        else if (!String.IsNullOrEmpty(result.PostId))
        {
            Debug.Log(result.PostId);
        }
        else
        {
            Debug.Log("ShareLink success!");
            Debug.Log(result.RawResult);
        }

        Debug.Log(GetFBUserID());
    }

    void FBLoginCallback(Facebook.Unity.IResult result)
    {
        string myScore = string.Empty;

        // An error, or no error with the user still not logged in, counts as a failure: the
        // loading screen is hidden and the failure action fires once.
        if (result.Error != null)
        {
            myScore = "Error Response:\n" + result.Error;

            Singleton<LoadingScreenUIManager>.Instance.Loading(false);

            if (this.onCompleteFBLoginFailed != null)
            {
                onCompleteFBLoginFailed.Invoke();
                onCompleteFBLoginFailed = null;
            }

        }
        else if (!Facebook.Unity.FB.IsLoggedIn)
        {
            myScore = "Login cancelled by Player";

            Singleton<LoadingScreenUIManager>.Instance.Loading(false);

            if (this.onCompleteFBLoginFailed != null)
            {
                onCompleteFBLoginFailed.Invoke();
                onCompleteFBLoginFailed = null;
            }
        }
        else
        {
            myScore = "Login was successful!";

            if (this.onCompleteFBLoginSuccess != null)
            {
                onCompleteFBLoginSuccess.Invoke();
                onCompleteFBLoginSuccess = null;
            }

            //Update API call for getting list of user friends and current app friends
            fbApiRetried = false;
            // Requests the user's ID and first name and up to 100 friends' first names and IDs.
            Facebook.Unity.FB.API("/me?fields=id,first_name,friends.limit(100).fields(first_name,id)", Facebook.Unity.HttpMethod.GET, FBAPICallback);

            FBLoadPictureAPI(FBUtils.GetPictureURL("me", (int)fbProfileImageSize.x, (int)fbProfileImageSize.y), FBPictureCallback);

        }

        Debug.Log(myScore);
    }

    private void FBAPICallback(Facebook.Unity.IResult result)
    {
        Debug.Log("APICallback");
        // Retries once after an error.
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            // Let's just try again
            if (!fbApiRetried)
            {
                fbApiRetried = true;
                Facebook.Unity.FB.API("/me?fields=id,first_name,friends.limit(100).fields(first_name,id)", Facebook.Unity.HttpMethod.GET, FBAPICallback);
            }
            return;
        }

        Dictionary<string, string> profile = FBUtils.DeserializeJSONProfile(result.RawResult);
    }

    private void FBPictureCallback(Texture texture)
    {
        Debug.Log("MyPictureCallback");

        // A null texture starts another picture request.
        if (texture == null)
        {
            FBLoadPictureAPI(FBUtils.GetPictureURL("me", (int)fbProfileImageSize.x, (int)fbProfileImageSize.y), FBPictureCallback);
            return;
        }

        this.profileImage = (Texture2D)texture;



        var byteArray = this.profileImage.EncodeToPNG();

        // Overwrites the cached file that Awake reads back on the next launch.
        File.WriteAllBytes(fbProfileImagePath, byteArray);

        Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfileImage(profileImage);

        SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = true;

        PlayMakerFSM.BroadcastEvent("LoadCustomizeAvatar");
    }

    private IEnumerator FBLoadPictureEnumerator(string url, LoadPictureCallback callback)
    {
        WWW www = new WWW(url);
        yield return www;
        // On a download error the callback is never called.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error);
            yield break;
        }
        callback(www.texture);
    }

    private void FBLoadPictureAPI(string url, LoadPictureCallback callback)
    {
        Facebook.Unity.FB.API(url, Facebook.Unity.HttpMethod.GET, delegate (Facebook.Unity.IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }

            // The Graph response holds JSON, from which FBUtils extracts the image URL before the
            // download starts.
            string photoURL = FBUtils.DeserializePictureURLString(result.RawResult);
            Debug.Log("FB IMAGE URL: " + photoURL);
            StartCoroutine(FBLoadPictureEnumerator(photoURL, callback));
            return;
        });
    }

    private void FBLoadPictureURL(string url, LoadPictureCallback callback)
    {
        StartCoroutine(FBLoadPictureEnumerator(url, callback));
    }


    public void FacebookConnectResult(bool success)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        // On success stores the connection type and the Facebook user ID in PlayerPrefs, and Save
        // writes them to disk.
        if (success)
        {
            PlayerPrefs.SetString("connect", "facebook");
            PlayerPrefs.SetString("token", GetFBUserID());
            PlayerPrefs.Save();

            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mFBConnected");
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mFBConnectError");
        }
    }
}
