/// <summary>
/// Eighteen visualization kinds numbered 0–17 with None as 0, covering ability casts, card attacks,
/// formation updates, map path steps, rewards, level-ups and battle results.
/// </summary>
public enum BattleVisualization : int
{
	None = 0,
	AbilityCast = 1,
	AbilityCastNoTargets = 2,
	AbilityReceive = 3,
	StartAbilities = 4,
	HideRangeBoxes = 5,
	CardAttack = 6,
	FormationUpdate = 7,
	MapPathProgress = 8,
	MapPathComplete = 9,
	MapPathCameraMove = 10,
	ProgressBarsIncrement = 11,
	Rewards = 12,
	LevelUp = 13,
	BattleResults = 14,
	MoveCreatureBackground = 15,
	CreatureBattleWin = 16,
	EventBattleWin = 17,
}
