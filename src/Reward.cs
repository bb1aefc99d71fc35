/// <summary>
/// One daily reward: its type, the id of what is given (a card pack for pack rewards) and how many.
/// </summary>
public class Reward
{
	public RewardType rewardType;
	public int rewardID;
	public int amount;
}
