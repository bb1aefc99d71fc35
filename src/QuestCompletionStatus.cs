/// <summary>
/// NotCompleted is 0, so a quest node never given a status counts as not completed.
/// </summary>
public enum QuestCompletionStatus : int
{
	NotCompleted = 0,
	Completed = 1,
}
