using UnityEngine;

/// <summary>
/// The rotating light behind a won or unlocked reward; it turns for as long as it is shown.
/// </summary>
public class RewardTwirlManager : Singleton<RewardTwirlManager>
{
	public GameObject rewardTwirlPanel;
	public Transform twirlTransform;

	/// <summary>
	/// Degrees per second, clockwise.
	/// </summary>
	public float twirlSpeed = 30f;

	void Update()
	{
		if (rewardTwirlPanel.activeSelf)
		{
			twirlTransform.Rotate(0f, 0f, Time.deltaTime * -twirlSpeed);
		}
	}

	public void ShowRewardTwirl(bool show)
	{
		// Each showing starts from the same angle.
		if (show && !rewardTwirlPanel.activeSelf)
		{
			twirlTransform.localRotation = Quaternion.identity;
		}
		rewardTwirlPanel.SetActive(show);
	}
}
