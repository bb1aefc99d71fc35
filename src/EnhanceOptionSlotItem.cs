/*
 * Displays one level-and-cost option, with states for blank, too expensive, and a red flash that
 * fades back to white.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class EnhanceOptionSlotItem : MonoBehaviour {

    public RectTransform myRectTransform;

    public Image coinImage;
    public Text levelText, costText;

    public int myLevel;
    public int myCost;
    bool isBlank = false;

    Color slotColor = Color.white;

    void Start() {
        isBlank = false;
    }

    public void SetTextValues(int level, int cost) {
        myLevel = level;
        myCost = cost;

        levelText.text = myLevel.ToString();
        costText.text = myCost.ToString();
    }

    public void SetAsBlank() {
        // not interactable
        isBlank = true;
        levelText.text = string.Empty;
        costText.text = string.Empty;
        coinImage.gameObject.SetActive(false);
    }

    public void SetAsTooExpensive() {
        coinImage.color = StyleSheet.Instance.DisabledDarkGreyColor();
    }

    /// <summary>
    /// Only the coin image turns red here; the fade below then also writes the fading color into
    /// both texts.
    /// </summary>
    public void FlashRed() {
        slotColor = Color.red;
        coinImage.color = slotColor;

        StartCoroutine(FadeBackToWhite());
    }

    IEnumerator FadeBackToWhite() {
        float t = 0;
        // Lerp clamps t to 1, so roughly one second after starting t reaches 1 and the color
        // becomes white, which ends the loop. Because each step lerps from the current color, it
        // gets close to white sooner.
        while (slotColor != Color.white) {
            slotColor = Color.Lerp(slotColor, Color.white, t);
            coinImage.color = slotColor;
            levelText.color = slotColor;
            costText.color = slotColor;
            yield return null;
            t += Time.deltaTime;
        }
        yield return null;
    }
}
