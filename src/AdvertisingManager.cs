/*
 * Drives AppLovin rewarded ads when GameManager enables them. InitializeAdvertisingPlugins sets up
 * the SDK, tags rewards with the player's database key and preloads an ad. onAppLovinEventReceived
 * turns event strings into BattleUI button changes, grants the reward and preloads the next ad.
 */
using System;
using UnityEngine;

public class AdvertisingManager : SingletonPersistent<AdvertisingManager>
{

	public GameObject appLovinAdListener;

	public void InitializeAdvertisingPlugins()
	{
		if(GameManager.Instance.useAppLovin)
		{
			AppLovin.InitializeSdk ();
			AppLovin.SetRewardedVideoUsername(GameManager.Instance.playerStats.playerDBKey);
			AppLovin.LoadRewardedInterstitial();
			// Passes the listener object's name, not the object itself.
			AppLovin.SetUnityAdListener(appLovinAdListener.name);
		}
	}

	public void ShowAdvertisementForReward()
	{
		if(GameManager.Instance.useAppLovin && AppLovin.IsIncentInterstitialReady())
		{
			AppLovin.ShowRewardedInterstitial();
		}
	}

	public void PreloadARewardAdvertisement()
	{
		if(GameManager.Instance.useAppLovin)
		{
			AppLovin.LoadRewardedInterstitial();
		}
	}

	public void onAppLovinEventReceived(string ev)
	{
		// Events are matched by substring. A granted reward hides all three ad widgets, requests
		// the reward, sends an analytics event and preloads the next ad.
		if(ev.Contains("REWARDAPPROVEDINFO"))
		{
			BattleUIManager.Instance.showAdButton.gameObject.SetActive(false);
			BattleUIManager.Instance.loadRewardAdButton.gameObject.SetActive (false);
			BattleUIManager.Instance.noRewardAdText.gameObject.SetActive (false);
			GameManager.Instance.RequestAdViewReward();
			AnalyticsManager.Instance.SendEvent("app_lovin_ad_watched", 1);
			PreloadARewardAdvertisement ();
		}
		else if(ev.Contains("LOADEDREWARDED"))
		{
			// At or above the daily limit, the no-reward text replaces both buttons, whether the
			// load succeeded or failed.
			if(GameManager.Instance.playerStats.adViews >= GameManager.Instance.adViewDailyLimit)
			{
				BattleUIManager.Instance.showAdButton.gameObject.SetActive(false);
				BattleUIManager.Instance.noRewardAdText.gameObject.SetActive (true);
				BattleUIManager.Instance.loadRewardAdButton.gameObject.SetActive (false);
			}
			else
			{
				BattleUIManager.Instance.showAdButton.gameObject.SetActive(true);
				BattleUIManager.Instance.loadRewardAdButton.gameObject.SetActive (false);
			}
		}
		else if(ev.Contains("LOADREWARDEDFAILED"))
		{
			if(GameManager.Instance.playerStats.adViews >= GameManager.Instance.adViewDailyLimit)
			{
				BattleUIManager.Instance.showAdButton.gameObject.SetActive(false);
				BattleUIManager.Instance.noRewardAdText.gameObject.SetActive (true);
				BattleUIManager.Instance.loadRewardAdButton.gameObject.SetActive (false);
			}
			else
			{
				// Below the limit, a failed load swaps the show button for the load button.
				BattleUIManager.Instance.showAdButton.gameObject.SetActive(false);
				BattleUIManager.Instance.loadRewardAdButton.gameObject.SetActive (true);
			}
		}
	}
}
