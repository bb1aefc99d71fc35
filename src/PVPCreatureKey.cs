/*
 * One key slot for a creature piece, showing a coloured key and a progress bar. SetKeySlot places
 * both according to whether the piece is owned. When the player's first copy of the current PVP
 * piece has just arrived, it instead animates the key up and the bar away. HighlightKey tweens the
 * slot for selection, and a press passes this slot's piece id to the PVP creature screen.
 */
using UnityEngine;

using UnityEngine.UI;

public class PVPCreatureKey : MonoBehaviour {

    private int keyId = 0;
    private Card myMasterCreatureCard = null;
    private Card myDeckCreatureCard = null;
    [Header("Text Count")]
    public Text keyCountText;

    /// <summary>
    /// Holds the ownership value from the previous SetKeySlot call; SetKeySlot reads it before
    /// overwriting it.
    /// </summary>
    private bool haskey = false;

    /// <summary>
    /// All y values are local positions used by the snaps and iTween moves below.
    /// </summary>
    private float keyNotOwnedYPosition = 0f;
    private float keyOwnedYPosition = -46f;

    private float barOffScreenYPosition = 850;
    private float barOnScreenYPosition = 87f;

    private float keyHighlightYPosition = 240f;
    private float barHighlightYPosition = 446f;

    [Header("Key and Bar")]
    public Image myKeyImage;
    public Image myBarImage;
    public Image myKeyText;
    public Transform spinnerParent;
    public GameObject myKeyImageParent;

    private Color myKeyColor;

    public void AttachSelectedSpinner(Image targetSpinner)
    {
        // Tinted with this slot's key colour at 40% alpha, then reparented and centred under
        // spinnerParent. Before SetKeySlot runs, the colour is default black.
        targetSpinner.color = new Color(myKeyColor.r, myKeyColor.g, myKeyColor.b, 0.4f);
        targetSpinner.transform.SetParent(spinnerParent);
        targetSpinner.transform.localPosition = Vector3.zero;
    }

    public void KeyPressed()
    {
        Singleton<PVPCreatureScreenUIManager>.Instance.SelectedNewCreaturePiece(keyId);
    }

    public void HighlightKey(bool highlight)
    {
        if (highlight)
        {
            // The bar rises with the key only for unowned pieces; for owned pieces it is left
            // where it is.
            if (!haskey)
                iTween.MoveTo(myBarImage.gameObject, iTween.Hash("y", barHighlightYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));

            iTween.MoveTo(myKeyImageParent, iTween.Hash("y", keyHighlightYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
        }
        else if (!highlight && haskey)
        {
            iTween.MoveTo(myKeyImageParent, iTween.Hash("y", keyOwnedYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
        }
        else if (!highlight && !haskey)
        {
            iTween.MoveTo(myKeyImageParent, iTween.Hash("y", keyNotOwnedYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            iTween.MoveTo(myBarImage.gameObject, iTween.Hash("y", barOnScreenYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
        }
    }

    public void AssignKeyId(int id)
    {
        keyId = id;
    }

    public void AssignCreature(Card masterCard, Card ownedDeckCard)
    {
        myMasterCreatureCard = masterCard;
        myDeckCreatureCard = ownedDeckCard;
    }

    public int GetKeyId()
    {
        return keyId;
    }

    public void SetKeySlot( bool playerHasKey, Color keyColor, int keyCount )
	{
		float targetBarYval = 0;
		float targetKeyYval = 0;

        myKeyColor = keyColor;
        myBarImage.color = myKeyColor;
        myKeyImage.color = myKeyColor;
        myKeyText.color = myKeyColor;

        // The unlock animation requires four things: the piece is newly owned (owned now, not on
        // the last call), it matches BattleManager's current PVP piece, the count is exactly 1,
        // and the creature is either not in the deck or in it below level 5.
        bool showFirstKeyForNewUnlock = false;

		//Special case for new cards that are not in libary (move the first key up, and move the bar off screen)
        if(myDeckCreatureCard == null && playerHasKey != false && !haskey && keyId == Singleton<BattleManager>.Instance.currentPVPCreaturePiece && keyCount == 1)
        {
            showFirstKeyForNewUnlock = true;
		}
		else if (myDeckCreatureCard != null && myDeckCreatureCard.level < 5)
		{
			if (playerHasKey && !haskey && keyId == Singleton<BattleManager>.Instance.currentPVPCreaturePiece && keyCount == 1)
			{
				showFirstKeyForNewUnlock = true;
			}
		}

		if(showFirstKeyForNewUnlock)
		{
			// Tweens from the current positions instead of snapping.
			MoveCreatureBarUp();
		}
		else if (!playerHasKey)
		{
            targetBarYval = barOnScreenYPosition;
			targetKeyYval = keyNotOwnedYPosition;
            // Plain placements snap immediately with no tween.
            myKeyImageParent.transform.localPosition = new Vector3(myKeyImageParent.transform.localPosition.x, targetKeyYval, myKeyImageParent.transform.localPosition.z);
            myBarImage.transform.localPosition = new Vector3(myBarImage.transform.localPosition.x, targetBarYval, myBarImage.transform.localPosition.z );
        }
        else if (playerHasKey)
        {
            targetBarYval = barOffScreenYPosition;
			targetKeyYval = keyOwnedYPosition;
            myKeyImageParent.transform.localPosition = new Vector3(myKeyImageParent.transform.localPosition.x, targetKeyYval, myKeyImageParent.transform.localPosition.z);
            myBarImage.transform.localPosition = new Vector3(myBarImage.transform.localPosition.x, targetBarYval, myBarImage.transform.localPosition.z);
        }
		
        // Updated after the checks above, so the next call compares against this state.
        haskey = playerHasKey;

        // The count text is optional and skipped when unset.
        if(keyCountText != null)
            keyCountText.text = keyCount.ToString();
    }

    public void MoveCreatureBarUp()
    {
        iTween.MoveTo(myKeyImageParent, iTween.Hash("y", keyOwnedYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
        iTween.MoveTo(myBarImage.gameObject, iTween.Hash("y", barOffScreenYPosition, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
        // Resetting to -1 stops any later slot from replaying the unlock animation for the same
        // piece.
        Singleton<BattleManager>.Instance.currentPVPCreaturePiece = -1;
    }

}
