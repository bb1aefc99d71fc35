/*
 * Holds references to the settings panel, four Scrollbar switches and the support key text; the
 * done and connect button handlers have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreenUIManager : Singleton<SettingsScreenUIManager> {

    public GameObject settingsPanel;

    public Scrollbar sfxSwitch;
    public Scrollbar musicSwitch;
    public Scrollbar energyNotificationSwitch;
    public Scrollbar dailyRewardsNotificationSwitch;

    public Text supportKeyText;

    public void SettingsDoneButtonPressed() {
    }

    public void SettingsConnectButtonPressed() {
    }
}
