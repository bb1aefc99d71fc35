/*
 * Drives the energy refill popup shown when a battle cannot start for lack of energy.
 * ShowEnergyRefillUI records the battle type, seeds the countdown from the matching GameManager
 * timer, and fills in the texts, the ruby cost and the faction bottle. While the panel is visible,
 * Update re-reads that timer every frame. The spend button either sends a purchase request for the
 * stored battle type or opens the not-enough-currency popup with the missing amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyRefillUIManager : Singleton<EnergyRefillUIManager> {

    public GameObject energyRefillPanel;
    public Transform notEnoughCurrencyAnchor;
    public Text myRubiesText;
    public GameObject rubyUseBlocker;


    #region Text	
    public Image factionBottle;
    public Text recoversInText, refillNowText, timeTillRefill, displayFishheadCostForRefill;
    public Text timeCounterHoursText, timeCounterMinutesText, timeCounterSecondsText;
    #endregion

    #region Poison Sprites	
    [Header("Poison Sprites")]
    public Image miseryPoison;
    public Image mayhemPoison;
    public Image mischiefPoison;
    #endregion

    #region Timers	
    [Header("Timers")]
    public AnimationCurve drinkTime;
    #endregion

    /// <summary>
    /// Seconds left on the relevant energy timer. Update re-reads the timer only while this is
    /// above zero, so once it reaches zero the counter stays at 00:00:00 until the popup is shown
    /// again.
    /// </summary>
    private float secondsToRecover;
    private System.TimeSpan timeToRecover;
    /// <summary>
    /// Set on each ShowEnergyRefillUI call. Both Update and the purchase request in
    /// SpendRubiesButtonPressed read it.
    /// </summary>
    BattleType currentBattleType;

    bool refillQuestEnergy = false;
    bool refillPVPEnergy = false;
    void Update() {


        if (energyRefillPanel.activeSelf) {
            if (secondsToRecover > 0) {
                // Here any type other than QuestBattle reads the PVP timer. ShowEnergyRefillUI
                // leaves types that are neither quest nor PVP at zero, so those types never reach
                // this branch.
                if (currentBattleType == BattleType.QuestBattle) {
                    secondsToRecover = GameManager.Instance.secondsUntilQuestEnergyRefill;
                } else {
                    secondsToRecover = GameManager.Instance.secondsUntilPVPEnergyRefill;
                }
                
                // The cast drops fractional seconds; e.g. 3725.8 s gives 1 h 2 min 5 s, shown as
                // 01, 02, 05.
                timeToRecover = new System.TimeSpan(0, 0, (int)secondsToRecover);

                timeCounterHoursText.text = timeToRecover.Hours.ToString("00");
                timeCounterMinutesText.text = timeToRecover.Minutes.ToString("00");
                timeCounterSecondsText.text = timeToRecover.Seconds.ToString("00");
            } else {
                timeCounterHoursText.text = "00";
                timeCounterMinutesText.text = "00";
                timeCounterSecondsText.text = "00";
            }
        }
    }

    public void ShowEnergyRefillUI(bool show, BattleType typeOfBattle) {
        currentBattleType = typeOfBattle;

        energyRefillPanel.SetActive(show);

        if (show) {
            if (currentBattleType == BattleType.QuestBattle) {
                AnalyticsManager.Instance.SendEvent("exit_quest_no_energy");
            }

            // Reset first so that a battle type matching neither branch shows a zero countdown.
            secondsToRecover = 0;
            if (currentBattleType == BattleType.PVPCreatureBattle || currentBattleType == BattleType.PVPEventBattle) {
                secondsToRecover = GameManager.Instance.secondsUntilPVPEnergyRefill;
            } else if (currentBattleType == BattleType.QuestBattle) {
                secondsToRecover = GameManager.Instance.secondsUntilQuestEnergyRefill;
            }


            recoversInText.text = I2.Loc.ScriptLocalization.Get("mRecoversIn");
            refillNowText.text = I2.Loc.ScriptLocalization.Get("mRefillNow");


            displayFishheadCostForRefill.text = GameManager.Instance.energyRubyCost.ToString();

            HUDUIManager.Instance.ForceHideBubbles();

            // Copies the sprite from one of the three template images. A faction outside these
            // cases keeps whatever bottle sprite was set before.
            switch (GameManager.Instance.playerStats.playerFaction) {
                case FactionType.Misery:
                    factionBottle.sprite = miseryPoison.sprite;
                    break;
                case FactionType.Mayhem:
                    factionBottle.sprite = mayhemPoison.sprite;
                    break;
                case FactionType.Mischief:
                    factionBottle.sprite = mischiefPoison.sprite;
                    break;
            }
        }
    }

    public void SpendRubiesButtonPressed() {
        if (GameManager.Instance.playerStats.currentGems >= GameManager.Instance.energyRubyCost) {
            LoadingScreenUIManager.Instance.Loading(true);
            GameManager.Instance.RequestEnergyPurchase(currentBattleType);
            AnalyticsManager.Instance.SendEvent(AnalyticEventList.spend_hard_currency.ToString(), "Fishheads spent " + GameManager.Instance.energyRubyCost.ToString(), "Refill energy to full");
        } else {
            // Negative when the player is short; e.g. 30 gems against a cost of 50 gives -20, and
            // Abs passes 20 as the amount missing.
            int rubyShortage = GameManager.Instance.playerStats.currentGems - GameManager.Instance.energyRubyCost;
            NotEnoughCurrencyPopupManager.Instance.ShowNotEnoughCurrencyPopup(true, System.Math.Abs(rubyShortage), InGameCurrency.Hard, notEnoughCurrencyAnchor);
        }
    }

    public void BackButtonPressed() {

        UIManager.Instance.ReturnToPreviousUIState();
    }

}
