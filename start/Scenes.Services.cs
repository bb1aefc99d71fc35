// The start's scene data for the ads, sign-in, sharing and recording services.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WireServices()
    {
        // AppLovin calls back the object its listener field names: the GameManager object holding
        // the AdvertisingManager.
        var ads = Find<SceneLoader>().gameManagerPrefab.GetComponent<AdvertisingManager>();
        ads.appLovinAdListener = ads.gameObject;
        // The PvP result's ad buttons and no-reward text sit in its ad panel.
        var battleUI = Find<BattleUIManager>();
        battleUI.adButtonsPanel = Hidden(battleUI, "adButtonsPanel");
        battleUI.showAdButton = Child<Button>(battleUI.adButtonsPanel.transform, "showAdButton");
        battleUI.loadRewardAdButton = Child<Button>(battleUI.adButtonsPanel.transform, "loadRewardAdButton");
        battleUI.noRewardAdText = Child<Text>(battleUI.adButtonsPanel.transform, "noRewardAdText");
    }
}
