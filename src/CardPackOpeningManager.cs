/*
 * Plays a 3D pack-opening sequence for a server pack result, then passes the received cards one at
 * a time to the results screen. CardPackResultReceived starts the OpenCardPackAnimation coroutine,
 * which stores the cards in cardsReceived, lays out and flies the card sprites, flips the first
 * card and calls DelayedShowCardResult; each later ShowNextCardWon call advances indexShown
 * through the same array. Awake caches the camera, light and first-sprite poses that every run
 * starts from and returns to, so cardSprites must hold at least one entry. lastCardPackOpened must
 * be set before a result arrives, or the sequence and the result screen are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardPackOpeningManager : Singleton<CardPackOpeningManager>
{
	public GameObject cardPackResultPanel;

    public GameObject cardPackOpeningHolder;
    public Transform[] cardPackOpeningPrefabs;
    public Transform[] cardPackOpeningPositions;
    public Renderer cardImage;
    public Light cardLight;
    public Transform cardCamera;
    public float cameraStartY;
    public float cameraZoomTime;
    public float lightFadeTime;
    public float pauseTimeBeforeReveal;

    public Transform cardsParent;
    [HideInInspector]
    public CardPack lastCardPackOpened;
    private Card[] cardsReceived;
    public List<Transform> cardSprites;
    public float cardFlyTime;
    public float cardFlyDelayTime;
    public Material cardFrontMat;
    public float cardRotateTime;

    private int indexShown;
    private Vector3 cameraStartPos;
    private Vector3 cameraEndPos;
    private float lightIntensity;

    private Vector3 firstCardPos;
    private Vector3 cameraCardViewPos;
    private Quaternion cardStartRot;
    private Quaternion cardEndRot;

    void Awake()
	{
		if (cardPackResultPanel == null)
		{
			cardPackResultPanel = Singleton<UpgradeResultsScreenUIManager>.Instance.resultsPanel;
			if(cardPackResultPanel == null)
			{
				Debug.LogError("Unable to find FullSizeCardPanel for CardPackOpeningManager");
			}
		}
        // The camera's scene position is where the zoom ends; the start pose copies it but
        // replaces Y with cameraStartY, so the zoom is a pure vertical move.
        cameraEndPos = cardCamera.localPosition;
        cameraStartPos = cameraEndPos;
        cameraStartPos.y = cameraStartY;
        // The scene intensity is kept as the target that TweenLight fades up to.
        lightIntensity = cardLight.intensity;
        firstCardPos = this.cardSprites[0].localPosition;
        cardStartRot = this.cardSprites[0].localRotation;
        // The end pose is the start pose turned 180 degrees about local Y, so the reveal rotation
        // flips the card over.
        cardEndRot = cardStartRot * Quaternion.Euler(0, 180, 0); 

        cardPackOpeningHolder.SetActive(false);
    }

	public void CardPacksBackButtonPressed()
	{
		Singleton<UIManager>.Instance.ReturnToPreviousUIState();
	}

    public void CardPackResultReceived(bool success, Card[] cardsReceivedFromServer)
    {
        if (SingletonPersistent<GameManager>.Instance.isRecording4or5StarCardOpening)
        {
            SingletonPersistent<EveryPlayManager>.Instance.StartPackOpeningRecording();
        }
        StartCoroutine(OpenCardPackAnimation(success, cardsReceivedFromServer));
    }

    private IEnumerator OpenCardPackAnimation(bool success, Card[] cardsReceivedFromServer)
    {
        // The loading screen is cleared before any early exit, so a failed or empty result does
        // not leave it showing.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        if (success)
        {
            if (cardsReceivedFromServer == null || cardsReceivedFromServer.Length == 0)
            {
                Debug.LogError("CardsReceivedFromServer is null or empty");
                yield break;
            }

            cardsReceived = cardsReceivedFromServer;

            foreach(Card cardID in cardsReceived)
            {
                SingletonPersistent<AnalyticsManager>.Instance.SendEvent("card_received", "CardID " + cardID.cardID.ToString());
            }


            if(lastCardPackOpened != null)
            {
                cardPackOpeningHolder.SetActive(true);

                // The ticket value indexes both cardPackOpeningPrefabs and
                // cardPackOpeningPositions, so the two arrays must line up; a negative value falls
                // back to entry 0.
                int cardPackType = (int)lastCardPackOpened.ticket;
                if (cardPackType < 0) cardPackType = 0;
                cardCamera.localPosition = cameraStartPos;

                var cardPackOpenInst = Instantiate(cardPackOpeningPrefabs[cardPackType]);
                cardPackOpenInst.parent = cardPackOpeningPositions[cardPackType];
                cardPackOpenInst.localPosition = Vector3.zero;

                var cardAnim = cardPackOpenInst.GetComponent<Animator>();

                cardLight.intensity = 0;

                // The first sprite is reset here because the previous run left it flipped to
                // cardEndRot.
                cardSprites[0].localRotation = cardStartRot;

                SetupCardSprites(cardsReceivedFromServer);

                yield return new WaitForSeconds(pauseTimeBeforeReveal);

                // The first card's texture is loaded from Resources at "CardImages/<fileName>_512"
                // into the shared front material, which is what the flip reveals.
                cardFrontMat.mainTexture = (Texture)Resources.Load("CardImages/" + cardsReceived[0].fileName + "_512");
                // The light fade is started but not awaited, so it runs alongside the camera zoom
                // that is awaited next.
                StartCoroutine(TweenLight(lightFadeTime, Ease.Linear));

                yield return StartCoroutine(Auto.MoveTo(cardCamera, cameraEndPos, cameraZoomTime, Ease.CubeOut));

                cardAnim.enabled = true;
                cardAnim.Play("Open");
                SingletonPersistent<AudioManager>.Instance.cardPackOpening.Play();

                // A fixed three-second wait gives the "Open" animation time to play before the
                // cards fly out.
                yield return new WaitForSeconds(3);
                
                yield return StartCoroutine(AnimateCardSprites(cardsReceivedFromServer));

                var pos = cardSprites[0].localPosition;
                pos.y += 0.1f;

                // The lift takes half the rotation time and is not awaited, so the card rises
                // during the first half of the flip.
                StartCoroutine(Auto.MoveTo(cardSprites[0], pos, cardRotateTime * 0.5f, Ease.CubeOut));
                yield return StartCoroutine(Auto.RotateTo(cardSprites[0], cardEndRot, cardRotateTime, Ease.CubeInOut));

                yield return new WaitForSeconds(0.5f);

                // X is kept from the lifted position while Y and Z move to fixed values for the
                // final placement before the pack model is destroyed.
                pos.y = 0.42f;
                pos.z = -0.051f;
                yield return StartCoroutine(Auto.MoveTo(cardSprites[0], pos, 0.5f, Ease.CubeIn));
                Destroy(cardPackOpenInst.gameObject);


                DelayedShowCardResult();


            }

        }
    }

    /// <summary>
    /// Places one sprite per card in a fanned stack and clones sprite 0 whenever there are more
    /// cards than sprites; the list keeps the clones for later runs. Each card sits 0.03 left and
    /// 0.01 lower than the one before, so with three cards X offsets are 0, -0.03 and -0.06 from
    /// firstCardPos. All sprites end inactive until AnimateCardSprites shows them.
    /// </summary>
    void SetupCardSprites(Card[] cards)
    {
        Transform cardSprite;
        Vector3 newPos = firstCardPos;
        for (int i = 0; i < cards.Length; ++i)
        {
            if (i >= cardSprites.Count)
            {
                cardSprite = Instantiate(cardSprites[0]);
                cardSprite.parent = this.cardsParent;
                cardSprites.Add(cardSprite);
            } else
            {
                cardSprite = cardSprites[i];
            }

            cardSprite.localPosition = newPos;
            newPos.x -= 0.03f;
            newPos.y -= 0.01f;
        }

        for (int i = 0; i < cardSprites.Count; ++i)
        {
            cardSprites[i].gameObject.SetActive(false);
        }
    }
    IEnumerator AnimateCardSprites(Card[] cards)
    {
        // Sprites are shown and started cardFlyDelayTime apart, each via Auto.MoveFrom with
        // cardImage's local position as the from point. The final cardFlyTime wait lets the last
        // flight finish; with 5 cards, a 0.1 delay and a 0.4 fly time, the coroutine returns after
        // 0.5 + 0.4 = 0.9 seconds.
        WaitForSeconds wait = new WaitForSeconds(cardFlyDelayTime);
        Vector3 startPos = cardImage.transform.localPosition;
        var midPos = cardSprites[0].localPosition;
        for (int i = 0; i < cards.Length; ++i)
        {
            cardSprites[i].gameObject.SetActive(true);
            StartCoroutine(Auto.MoveFrom(cardSprites[i], startPos, cardFlyTime, Ease.CubeOut));
            yield return wait;
        }
        yield return new WaitForSeconds(cardFlyTime);
    }

    IEnumerator TweenLight(float duration, Easer ease)
    {
        // Intensity is the stored scene value scaled by ease(t / duration). Time is added after
        // each frame's yield, and the last line sets the full value, because the loop exits before
        // t reaches duration exactly.
        var t = 0f;
        while(t < duration)
        {
            cardLight.intensity = lightIntensity * ease(t/ duration);
            yield return null;
            t += Time.deltaTime;
        }
        cardLight.intensity = lightIntensity;
    }
    void DelayedShowCardResult()
    {
        SingletonPersistent<AudioManager>.Instance.cardPackCardReveal.Play();
        cardPackOpeningHolder.SetActive(false);
        
        // The index is reset to 0 because ShowNextCardWon advances it from here.
        indexShown = 0;
        ShowCardReceived(cardsReceived[indexShown]);
    }

    public void ShowNextCardWon() {
        // With three cards, calls show indices 1 and 2; the next call makes the index 3, which
        // fails the length check and leaves the screen, to the previous UI state in main gameplay
        // or by the "ReturnToHome" event elsewhere.
        indexShown++;
        if(cardsReceived.Length <= indexShown) {
            if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
            {
                Singleton<UIManager>.Instance.ReturnToPreviousUIState();
            }
            else
            {
                PlayMakerFSM.BroadcastEvent("ReturnToHome"); 
            }
        } else {
            ShowCardReceived(cardsReceived[indexShown]);
        }
    }
  
    public void ShowCardReceived(Card c)
    {
        Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(true, c, ResultScreenViewMode.CardPacks);
    }
}
