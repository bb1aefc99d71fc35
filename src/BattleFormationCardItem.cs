/*
 * A Unity UI component that shows one card slot in a battle formation grid. ChangeCard loads a
 * Card and sets the sprites, colors, health bars and range box according to the card type: none,
 * creature, character or another type. ChangeCard also resets the running health, attack and
 * defense, which ReceiveDamage then lowers. A creature fills a sized container and owns a list of
 * part items, which SetAsCreaturePart links back to it; KillCard hides those parts together with
 * the creature. Health bar refreshes arrive through onUpdateHealthBars events, and flashes, tilts,
 * shakes and fades run as coroutines, most gated by BattleManager's showBattleAnimation flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BattleFormationCardItem : MonoBehaviour {
    public bool IsPlayerTeam { get; private set; }
    public AnimationCurve animCurve;
    public Image colorOverlay;
    public GameObject shadowQuad;
    public GameObject myCreatureCardImageContainer;
    public Image myCreatureCardImage;
    public Image myCreatureCardBackground;
    public Slider myCardHealthBar;
    public Image myCardHealthFill;
    public Slider myCreatureHealthBar;
    public Text myStackCardQuantityText;
    public Image[] myRarityStars;
    public CreatureHeartsManager myCreatureHearts;
    public Image myRangeBox, myRangeIcon;
    public Text myCardLevelText;
    [HideInInspector]
    public Image myCardImage;
    [HideInInspector]
    public CardBattleStateType myBattleState;
    public Animator myAnimator;
    public AnimationClip cardAttackAnimation;
    public GridPosition myGridPosition;
   
    private Sprite blankCardSprite;
    /// <summary>
    /// The square box is used for creatures and stack cards; character cards get the double-width
    /// box.
    /// </summary>
    private Vector2 rangeBoxOrigSize = new Vector2(34f,34f), rangeBoxStretchedSize = new Vector2(68f,34f);
    public Card myCard;
    private BattleFormationCardItem myTargetCardItem;
    /// <summary>
    /// Running stats, copied from the card by ChangeCard and then lowered by ReceiveDamage; the
    /// public properties let other code overwrite them directly.
    /// </summary>
    private int currentHealth, currentAttack, currentDefense, currentStackCardQuantity;
    private BattleFormationCardItem myCreatureParentCardItem;
    /// <summary>
    /// ChangeCard creates this list empty for creatures; KillCard walks whatever it holds at that
    /// point, so a creature must pass through ChangeCard before it can be killed.
    /// </summary>
    private List<BattleFormationCardItem> myCreaturePartItems;
    public Card MyCard { get { return myCard; } }
    public BattleFormationCardItem MyTargetCardItem { get { return myTargetCardItem; } set { myTargetCardItem = value; } }
    public BattleFormationCardItem MyCreatureParentCardItem { get { return myCreatureParentCardItem; } set { myCreatureParentCardItem = value; } }
    public List<BattleFormationCardItem> MyCreaturePartItems { get { return myCreaturePartItems; } set { myCreaturePartItems = value; } }
    public int CurrentHealth { get { return currentHealth; } set { currentHealth = value; } }
    public int CurrentDefense { get { return currentDefense; } set { currentDefense = value; } }
    public int CurrentAttack { get { return currentAttack; } set { currentAttack = value; } }
    /// <summary>
    /// Only stack cards react visually; the setter reads myCard, so a card must be assigned first.
    /// The shown text is clamped to 0, but the stored value can go negative.
    /// </summary>
    public int CurrentStackCardQuantity { get { return currentStackCardQuantity; }
        set {
            currentStackCardQuantity = value;
            if (myCard.cardType == CardType.StackCard) {
                myStackCardQuantityText.gameObject.SetActive(true);
                myStackCardQuantityText.text = Mathf.Max(0, currentStackCardQuantity).ToString();
                myCardImage.color = new Color(myCardImage.color.r, myCardImage.color.g, myCardImage.color.b, SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(currentStackCardQuantity));
            }
        }
    }
    /// <summary>
    /// Holds the running tilt coroutine so a new tilt can stop it; tiltStartOffset is the position
    /// to restore when that happens.
    /// </summary>
    private IEnumerator tiltAnim;
    private Vector3 tiltStartOffset;
    private CanvasRenderer[] canvases;
    private void Awake() {
        myCardImage = GetComponent<Image>();
        blankCardSprite = myCardImage.sprite;
        myCardImage.color = new Color(1f, 1f, 1f, 0f);
        colorOverlay.canvasRenderer.SetAlpha(0f);
        myCardImage.enabled = false;
        shadowQuad.SetActive(false);
        myCardHealthBar.gameObject.SetActive(false);
        myCreatureHealthBar.gameObject.SetActive(false);
        myBattleState = CardBattleStateType.None;
        myCreatureParentCardItem = null;
        myStackCardQuantityText.gameObject.SetActive(false);
        myRangeBox.gameObject.SetActive(true);
        myRangeBox.gameObject.SetActive(false);
        // SetAlpha works only on this cached list, so the cache has to be rebuilt whenever child
        // renderers change, as ChangeCard does at each exit.
        canvases = GetComponentsInChildren<CanvasRenderer>();
    }
    /// <summary>
    /// Subscribing only while enabled means cards that KillCard or a fade-out has deactivated stop
    /// receiving health bar updates.
    /// </summary>
    void OnEnable() {
        BattleManager.onUpdateHealthBars += UpdateHealthBar;
        BattleManagerLocal.onUpdateHealthBars += UpdateHealthBar;
    }
    void OnDisable() {
        BattleManager.onUpdateHealthBars -= UpdateHealthBar;
        BattleManagerLocal.onUpdateHealthBars -= UpdateHealthBar;
    }
    /// <summary>
    /// playerIndex 0 marks the player's own team. A card of type None blanks the slot and returns
    /// before any stats are read.
    /// </summary>
    public void ChangeCard(Card newCard, int playerIndex) {
        myCard = newCard;
        myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
        IsPlayerTeam = playerIndex == 0;
        if (newCard.cardType == CardType.None) {
            myCardImage.sprite = blankCardSprite;
            myCardImage.color = new Color(1f, 1f, 1f, 0f);
            myCardImage.enabled = false;
            shadowQuad.SetActive(false);
            myBattleState = CardBattleStateType.None;
            myCardHealthBar.gameObject.SetActive(false);
            myCreatureHealthBar.gameObject.SetActive(false);
            myStackCardQuantityText.gameObject.SetActive(false);
            myCreatureHearts.ClearCreatureHearts();
            myRangeBox.gameObject.SetActive(false);
            canvases = GetComponentsInChildren<CanvasRenderer>();
            return;
        }
        // Stats are reset from the card's base values, so any damage taken under a previous card
        // is dropped.
        this.currentHealth = myCard.health;
        currentDefense = myCard.defense;
        currentAttack = myCard.attack;
        myBattleState = CardBattleStateType.Alive;
        // The faction color is moved 25% toward white for the health fill, e.g. (1, 0, 0) becomes
        // (1, 0.25, 0.25).
        Color color = SingletonPersistent<GameManager>.Instance.factionColors[(int)myCard.faction];
        color = Color.Lerp(color, Color.white, .25f);
        myCardHealthFill.color = color;
        if (newCard.cardType == CardType.Creature) {
            currentHealth = myCard.health;
            // A creature acts as its own parent, so code that reads MyCreatureParentCardItem
            // treats the main cell and its parts alike.
            myCreatureParentCardItem = this;
            myCardImage.enabled = false;
            shadowQuad.SetActive(false);
            myCardImage.color = new Color(1f, 1f, 1f, 0f);
            RectTransform rectTransform = (RectTransform)myCreatureCardImageContainer.transform;
            myCreatureCardImageContainer.SetActive(true);
            // The second index is level minus one, so a creature's level must be at least 1.
            myCreatureCardImage.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[myCard.cardID, newCard.level-1];
            // Each grid cell is 125 by 165 units; a creature 2 wide and 1 high gets a 250 by 165
            // container.
            rectTransform.sizeDelta = new Vector2(myCard.creatureWidth*125f, myCard.creatureHeight*165f);
            myCreaturePartItems = new List<BattleFormationCardItem>();
            // On the player's grid the container is pinned at its top-left corner, so it spreads
            // right and down from this cell; other grids keep the prefab's pivot.
            if (transform.parent.name == "PlayerFormationGrid") {
                rectTransform.pivot = new Vector2(0f, 1f);
                rectTransform.anchorMin = new Vector2(0f, 1f);
                rectTransform.anchorMax = new Vector2(0f, 1f);
            }
            myCreatureHearts.DisplayCreatureHearts(newCard.creatureDurability, newCard.level);
            myRangeBox.gameObject.SetActive(false);
        } else {
            myCardImage.enabled = true;
            myCreatureCardImageContainer.SetActive(false);
            myRangeBox.gameObject.SetActive(true);
            myRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)myCard.range];
            if (newCard.cardType == CardType.Character) {
                // The player's own characters, and every character in the two PVP battle types,
                // use cardSprites; opponent characters in other battles use collectionSprites.
                if (playerIndex == 0 || Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle || Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle) {
                    myCardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[myCard.cardID];
                } else {
                    myCardImage.sprite = SingletonPersistent<GameManager>.Instance.collectionSprites[myCard.cardID];
                }
                // Star i is shown only when i is below the rarity, so rarity 3 lights the first
                // three stars.
                for (int i = 0; i < myRarityStars.Length; i++) {
                    if (i < newCard.rarity) {
                        myRarityStars[i].enabled = true;
                    } else {
                        myRarityStars[i].enabled = false;
                    }
                }
                myCardImage.color = Color.white;
                myRangeBox.rectTransform.sizeDelta = rangeBoxStretchedSize;
                myCardLevelText.enabled = true;
                myCardLevelText.text = myCard.level.ToString();
                myRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];
            } else {
                // Any non-creature, non-character type lands here and is drawn as a stack card.
                myCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[myCard.cardID];
                myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
                myCardLevelText.enabled = false;
                myRangeBox.color = GameManager.stackCardColor;
            }
            myCreatureHearts.ClearCreatureHearts();
        }
        canvases = GetComponentsInChildren<CanvasRenderer>();
    }
    /// <summary>
    /// Turns this slot into an extra cell of a larger creature. A fresh Card of type CreaturePart
    /// replaces the old one, so UpdateHealthBar skips it and ChangeGridPosition leaves it
    /// unchanged. The Alive state means ReceiveDamage is not blocked for it.
    /// </summary>
    public void SetAsCreaturePart(BattleFormationCardItem parentCardItem) {
        myCreatureParentCardItem = parentCardItem;
        myCardImage.enabled = false;
        shadowQuad.SetActive(false);
        myCardImage.color = new Color(1f, 1f, 1f, 0f);
        myBattleState = CardBattleStateType.Alive;
        myCard = new Card();
        myCard.cardType = CardType.CreaturePart;
    }
    /// <summary>
    /// Only character cards fade by row: row 2 goes to alpha 0.5, row 3 to 0.2 and rows above 3
    /// become invisible, while lower rows stay opaque. The rarity stars take the same color.
    /// </summary>
    public void ChangeGridPosition(GridPosition newPosition) {
        myGridPosition = newPosition;
        if (myCard.cardType == CardType.Character) {
            Color newFrameColor = Color.white;
            if (myGridPosition.row == 2) {
                newFrameColor = new Color(1f, 1f, 1f, .5f);
            }
            else if (myGridPosition.row == 3) {
                newFrameColor = new Color(1f, 1f, 1f, .2f);
            }
            else if (myGridPosition.row > 3) {
                newFrameColor = new Color(1f, 1f, 1f, 0f);
            }
            myCardImage.color = newFrameColor;
            for (int i = 0; i < myRarityStars.Length; i++) {
                myRarityStars[i].color = newFrameColor;
            }
        }
    }
    public void ChangeGridPosition(int rowPosition, int columnPosition) {
        GridPosition newPos = new GridPosition(rowPosition, columnPosition);
        ChangeGridPosition(newPos);
    }
    /// <summary>
    /// With animations on, any running tween is stopped first so two moves do not pull against each
    /// other; z is kept either way.
    /// </summary>
    public void MoveCard(Vector2 newPosition) {
        if (Singleton<BattleManager>.Instance.showBattleAnimation) {
            iTween.Stop(this.gameObject);
            iTween.MoveTo(this.gameObject, iTween.Hash("position",
                                                       new Vector3(newPosition.x, newPosition.y, transform.localPosition.z), 
                                                       "time", SingletonPersistent<GameManager>.Instance.cardMoveTime, 
                                                       "islocal", true, 
                                                       "easetype", iTween.EaseType.easeInOutQuad));
        }
        else {
            transform.localPosition = new Vector3(newPosition.x, newPosition.y, transform.localPosition.z);
        }
    }
    /// <summary>
    /// Damage is ignored in the None, Dying and Dead states. Health may go below zero.
    /// </summary>
    public void ReceiveDamage(int damageAmount) {
        if (myBattleState == CardBattleStateType.None || myBattleState == CardBattleStateType.Dying || myBattleState == CardBattleStateType.Dead) {
            return;
        }
        currentHealth -= damageAmount;
        if (myCard.cardType == CardType.StackCard) {
            // Stack health is split into bands of stackCardHealthPerCard; the count only drops
            // once health falls to or below the top of the next band down. Example with 100 per
            // card and 3 cards: health 250 leaves 3, since 200 >= 250 is false; health 200 gives
            // 200/100 = 2 and health 180 rounds up to 2.
            if ((currentStackCardQuantity-1) * SingletonPersistent<GameManager>.Instance.stackCardHealthPerCard >= currentHealth) {
                // Rounding up, any health from 1 to stackCardHealthPerCard leaves one card, and
                // health 0 or below gives 0 or fewer. The setter clamps only the shown text to 0.
                CurrentStackCardQuantity = Mathf.CeilToInt((float)currentHealth / SingletonPersistent<GameManager>.Instance.stackCardHealthPerCard);
                // Attack scales with the cards left, e.g. base 5 with 2 cards gives 10.
                currentAttack = myCard.attack * currentStackCardQuantity;
            }
            // Each hit lowers defense by 10 minus the damage, so hits of 10 or more leave it
            // unchanged. The floor is half the base defense, times the card count for stacks; with
            // integer division, a base of 15 has a floor of 7. Example: defense 40, hit of 3,
            // gives 33.
            currentDefense = Mathf.Max((myCard.defense * CurrentStackCardQuantity) / 2, currentDefense - Mathf.Max(0, 10 - damageAmount));
        } else {
            currentDefense = Mathf.Max(myCard.defense / 2, currentDefense - Mathf.Max(0, 10 - damageAmount));
        }
        // In server battles, reaching zero health does not kill the card here; KillCard has to be
        // called directly.
        if (!SingletonPersistent<GameManager>.Instance.serverBattle) {
            if (currentHealth <= 0) {
                KillCard();
            }
        }
    }
    /// <summary>
    /// The creature's parts are set to None and deactivated, so they ignore damage and bar updates.
    /// The Dying state makes later ReceiveDamage calls return early. Hiding the card deactivates
    /// it, which triggers the event unsubscribe in OnDisable.
    /// </summary>
    public void KillCard() {
        if (myCard.cardType == CardType.Creature) {
            myCreatureHealthBar.gameObject.SetActive(false);
            for (int i = 0; i < myCreaturePartItems.Count; i++) {
                myCreaturePartItems[i].myBattleState = CardBattleStateType.None;
                myCreaturePartItems[i].gameObject.SetActive(false);
            }
        }
        myBattleState = CardBattleStateType.Dying;
        myCardHealthBar.gameObject.SetActive(false);
        if (Singleton<BattleManager>.Instance.showBattleAnimation) {
            StartCoroutine(KillCardAnimation());
        } else {
            HideCard();
        }
    }
    /// <summary>
    /// The wait equals the fade time, so the object is hidden just as the image reaches full
    /// transparency.
    /// </summary>
    IEnumerator KillCardAnimation() {
        FadeOutCard();
        yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.cardDeathFadeTime);
        HideCard();
    }
    /// <summary>
    /// A card at full health keeps its bar hidden. Creatures use the large bar. For example, 30 of
    /// 120 health animates the bar toward 0.25.
    /// </summary>
    public void UpdateHealthBar(bool updateHeatlhBar) {
        if (myBattleState == CardBattleStateType.None || myBattleState == CardBattleStateType.Dying || myBattleState == CardBattleStateType.Dead || currentHealth == myCard.health || myCard.cardType == CardType.CreaturePart) {
            return;
        }
        Slider healthBar = myCard.cardType == CardType.Creature ? myCreatureHealthBar : myCardHealthBar;
        StartCoroutine(AnimateHealthBar(healthBar, (float)currentHealth/(float)myCard.health));
    }
    /// <summary>
    /// A target below 1 is eased over 0.2 seconds from the current value, in either direction; a
    /// target of 1 or more is set at once.
    /// </summary>
    IEnumerator AnimateHealthBar(Slider healthBar, float target) {
        healthBar.gameObject.SetActive(true);
        if (healthBar.value != target) {
            if (target < 1f) {
                float start = healthBar.value;
                for (float t = 0, duration = 0.2f; t < duration; t += Time.deltaTime) {
                    healthBar.value = Mathf.Lerp(start, target, t/duration);
                    yield return null;
                }
            }
            healthBar.value = target;
        }
    }
    public void PlayAttackAnimation() {
        if (Singleton<BattleManager>.Instance.showBattleAnimation) {
            // Restarting at normalized time 0 makes repeated calls replay the clip from the
            // beginning instead of continuing it.
            myAnimator.Play("CardAttack", 0, 0f);
        }
    }
    public void PlayDefendAnimation() {
        PlayAttackAnimation();
    }
    /// <summary>
    /// The overlay jumps to the given alpha and then falls linearly to 0; with alpha 0.6 and time
    /// 1, it is at 0.3 after half a second.
    /// </summary>
    public void FlashColor(Color color, float alpha, float time) {
        colorOverlay.color = color;
        colorOverlay.canvasRenderer.SetAlpha(alpha);
        StartCoroutine(FlashColorAnim(alpha, time));
    }
    IEnumerator FlashColorAnim(float alpha, float time) {
        for (float t = 0; t < time; t += Time.deltaTime) {
            colorOverlay.canvasRenderer.SetAlpha(alpha - (alpha * (t/time)));
            yield return null;
        }
        colorOverlay.canvasRenderer.SetAlpha(0);
    } 
    public void FlashFactionColor(float alpha, float time) {
        FlashColor(SingletonPersistent<GameManager>.Instance.factionColors[(int)myCard.faction], alpha, time);
    }
    public void HitFlash() {
        FlashColor(Color.red, 0.6f, SingletonPersistent<GameManager>.Instance.cardDeathFlashTime);
    }
    /// <summary>
    /// The sign flips the tilt direction between teams; a hit rotates 10 degrees on x and y over
    /// half a second, without moving.
    /// </summary>
    public void HitTilt() {
        int dir = IsPlayerTeam ? -1 : 1;
        TiltAnim(Vector3.zero, new Vector3(10f*dir, 10f*dir, 0), .5f);
    }
    /// <summary>
    /// An attack moves the card 20 units along y, with the direction set by team, and tilts it 20
    /// degrees on x for as long as a projectile takes to travel.
    /// </summary>
    public void AttackTilt() {
        int dir = IsPlayerTeam ? -1 : 1;
        Vector3 offset = new Vector3(0f, 20f * dir, 0);
        TiltAnim(offset, new Vector3(-20f * dir, 0f, 0), SingletonPersistent<GameManager>.Instance.projectileMoveTime);
    }
    /// <summary>
    /// A running tilt is stopped and the card returned to its pre-tilt pose before the new start is
    /// recorded; otherwise the new tilt would begin, and end, at a mid-tilt pose.
    /// </summary>
    public void TiltAnim(Vector3 offset, Vector3 angle, float time) {
        if (tiltAnim != null) {
            StopCoroutine(tiltAnim);
            transform.localPosition = tiltStartOffset;
            transform.localRotation = Quaternion.identity;
        }
        tiltStartOffset = transform.localPosition;
        tiltAnim = TiltingAnim(offset, angle, time);
        StartCoroutine(tiltAnim);
    }
    /// <summary>
    /// The curve value scales both the full offset and the angle, so the curve's shape alone sets
    /// how far the card moves at each moment. When time runs out, the position returns to the start
    /// and the rotation to identity, whatever value the curve ends on.
    /// </summary>
    IEnumerator TiltingAnim(Vector3 offset, Vector3 angle, float time) {
        Vector3 startPos = transform.localPosition;
        Vector3 targetPos = startPos + offset;
        Vector3 startAngle = transform.localEulerAngles;
        offset = targetPos - startPos;
        // The angle argument is an absolute target, so the current angle is subtracted to get the
        // swing.
        angle -= startAngle;
        for (float t = 0; t < time; t += Time.deltaTime) {
            float eval = animCurve.Evaluate(t/time);
            transform.localPosition = startPos + offset*eval;
            transform.localEulerAngles = startAngle + angle*eval;
            yield return null;
        }
        transform.localPosition = startPos;
        transform.localRotation = Quaternion.identity;
        tiltAnim = null;
    }
    public void ShakeCard() {
        FlashColor(Color.red, .5f, .5f);
        StartCoroutine(ShakeAnim(20, .5f));
    }
    /// <summary>
    /// The sine argument runs from 0 to 40 radians, about 6.4 swings of up to the given angle about
    /// y, and then the rotation resets.
    /// </summary>
    IEnumerator ShakeAnim(float angle, float time) {
        for (float t = 0; t < time; t += Time.deltaTime) {
            transform.localRotation = Quaternion.Euler(0, Mathf.Sin(t/time * 40f)*angle, 0);
            yield return null;
        }
        transform.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Only the card image fades; the final true makes the fade ignore the time scale.
    /// </summary>
    private void FadeOutCard() {
        myCardImage.CrossFadeAlpha(0f, SingletonPersistent<GameManager>.Instance.cardDeathFadeTime, true);
    }
    private void HideCard() {
        this.gameObject.SetActive(false);
    }
    public void FadeIntoFormation(float delay, float time, float yOffset) {
        StartCoroutine(FadingIntoFormation(delay, time, yOffset));
    }
    /// <summary>
    /// The delay counts down frame by frame. The movement starts from a point shifted by yOffset in
    /// y, and this coroutine finishes once the canvas fade from 0 to 1 is done.
    /// </summary>
    IEnumerator FadingIntoFormation(float delay, float time, float yOffset) {
        while (delay > 0f) {
            delay -= Time.deltaTime;
            yield return null;
        }
        Vector3 pos = transform.localPosition;
        pos.y += yOffset;
        StartCoroutine(Auto.MoveFrom(transform, pos, time, Ease.CubeOut));
        yield return StartCoroutine(FadeCanvas(time, 0f, 1f));
    }
    /// <summary>
    /// The loop stops before t reaches time, so the last SetAlpha sets the exact end value; a time
    /// of 0 only sets the end value.
    /// </summary>
    IEnumerator FadeCanvas(float time, float from, float to) {
        for (float t = 0;t < time; t += Time.deltaTime) {
            SetAlpha(from + (to-from) * (t/time));
            yield return null;
        }
        SetAlpha(to);
    }
    /// <summary>
    /// Unity cannot start a coroutine on an inactive object, hence the activeSelf check; the
    /// overlay is cleared so no flash tint shows during the fade.
    /// </summary>
    public void FadeOutOfFormation(float time) {
        if (gameObject.activeSelf) {
            colorOverlay.color = new Color(0f, 0f, 0f, 0f);
            StartCoroutine(FadeOutOfFormationAnim(time));
        }
    }
    /// <summary>
    /// Deactivating after the fade triggers OnDisable, which unsubscribes from health bar events.
    /// </summary>
    IEnumerator FadeOutOfFormationAnim(float time) {
        yield return StartCoroutine(FadeCanvas(time, 1f, 0f));
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Only renderers present at the last cache refresh are affected.
    /// </summary>
    public void SetAlpha(float alpha) {
        for (int i = 0; i < canvases.Length; i++) {
            canvases[i].SetAlpha(alpha);
        }
    }
}
