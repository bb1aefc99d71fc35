/// <summary>
/// Start-of-battle ability steps 0–5: a buff cast and hit, then the player's and the enemy's hex
/// cast and hit pairs.
/// </summary>
public enum BattleStartAbilityStep : int
{
	BuffCast = 0,
	BuffHit = 1,
	HexCastPlayer = 2,
	HexHitEnemy = 3,
	HexCastEnemy = 4,
	HexHitPlayer = 5,
}
