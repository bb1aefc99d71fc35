/// <summary>
/// Plain ability record: type, range, effect multiplier, trigger chance, names, and the faction and
/// family it targets.
/// </summary>
public class Ability
{
	public int abilityID;
	public AbilityType abilityType;
	public RangeType abilityRange;
	public float abilityEffectPercentage;
	public int abilityTriggerChance;
	public string abilityName;
	public string particleName;

	public FactionType targetFaction;
	public FamilyType targetFamily;
}
