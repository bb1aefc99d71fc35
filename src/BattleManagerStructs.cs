using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Battle step structure, saves a battle step for visualization
/// </summary>
[System.Serializable]
public struct BattleStepDetails
{
	/// <summary>
	/// The player index.
	/// </summary>
	public int playerIndex;
	
	/// <summary>
	/// The row.
	/// </summary>
	public int row;
    
	/// <summary>
	/// The column.
	/// </summary>
	public int column;
    
	/// <summary>
	/// Action type.
	/// </summary>
	public BattleAction action;
    
	/// <summary>
	/// The health change.
	/// </summary>
	public int healthChange;
    
	/// <summary>
	/// The target row.
	/// </summary>
	public int targetRow;
    
	/// <summary>
	/// The target column.
	/// </summary>
	public int targetColumn;
    
	/// <summary>
	/// The ability.
	/// </summary>
	public int ability;
    
	/// <summary>
	/// The reward.
	/// </summary>
	public RewardType reward;
		
	/// <summary>
	/// The reward amount.
	/// </summary>
	public int rewardAmount;
		
	/// <summary>
	/// The reward item ID.
	/// </summary>
	public int rewardID;

    /// <summary>
    /// Initializes the battle step
    /// </summary>
    /// <param name="_playerIndex">Player index of the card</param>
    /// <param name="_row">Row of the card</param>
    /// <param name="_column">Column of the card</param>
    /// <param name="_action">Card action</param>
    /// <param name="_healthChange">Card health change</param>
    /// <param name="_targetRow">Targeted card row for effects</param>
    /// <param name="_targetColumn">Targeted card column for effects</param>
    /// <param name="_ability">Ability ID</param>
    /// <param name="_reward">Reward Type</param>
    /// <param name="_rewardAmount">Reward Amount</param>
    /// <param name="_rewardID">Item ID</param>
	public BattleStepDetails(int _playerIndex, int _row, int _column,
	                         BattleAction _action, int _healthChange, int _targetRow, int _targetColumn,
	                         int _ability, RewardType _reward = RewardType.None, int _rewardAmount = 0, int _rewardID = 0)
	{
		// A C# struct constructor must assign every field before it returns, so each field is set
		// here even when the caller relied on the reward defaults. A step built without reward
		// arguments carries RewardType.None with an amount and ID of 0.
		playerIndex = _playerIndex;
		row = _row;
		column = _column;
		action = _action;
		healthChange = _healthChange;
		targetRow = _targetRow;
		targetColumn = _targetColumn;
		ability = _ability;
		reward = _reward;
		rewardAmount = _rewardAmount;
		rewardID = _rewardID;
	}
}

/// <summary>
/// Battle start ability structure, saves an ability thta needs to gorun at the start of the battle
/// </summary>
public struct BattleStartAbilityStruct
{
    public BattleStartAbilityStep step;
    public BattleFormationCardItem card;
    public Ability ability;

    /// <summary>
    /// Initialzie the start of battle ability
    /// </summary>
    /// <param name="step">Effet step, should occur on start</param>
    /// <param name="card">Card to run the ability on</param>
    /// <param name="ability">Ability to run</param>
    public BattleStartAbilityStruct(BattleStartAbilityStep step, BattleFormationCardItem card, Ability ability)
    {
        // The parameters share the fields' names, so "this." is required. Without it, each line
        // would assign a parameter to itself and leave the field unset.
        this.step = step;
        this.card = card;
        this.ability = ability;
    }
}

/// <summary>
/// Battle visualization structure, saves visualization details
/// </summary>
public struct BattleVisualizationStruct
{
    public BattleVisualization battleVisualization;
    public int myAbility;
    public BattleFormationCardItem cardToShowAbility;

    /// <summary>
    /// Initializes the visualization sturct with the values specified
    /// </summary>
    /// <param name="_bv">The battle visualization</param>
    /// <param name="_myAbility">My ability.</param>
    /// <param name="_myCard">My card.</param>
    public BattleVisualizationStruct(BattleVisualization _bv, int _myAbility = -1, BattleFormationCardItem _myCard = null)
    {
        // When only _bv is passed, myAbility is -1 and cardToShowAbility is null.
        battleVisualization = _bv;
        myAbility = _myAbility;
        cardToShowAbility = _myCard;
    }
}

/// <summary>
/// Battle attack info struct.
/// </summary>
public struct BattleAttackInfo
{
    /// <summary>
    /// Copying this struct copies only the list reference, so every copy adds to and reads the same
    /// sources list.
    /// </summary>
    public List<BattleFormationCardItem> sources;
    public BattleFormationCardItem target;
    public int damage;

    /// <summary>
    /// Initializes the attack
    /// </summary>
    /// <param name="target">Target card.</param>
    public BattleAttackInfo(BattleFormationCardItem target)
    {
        // The list is created here so callers can add sources right away. A default-constructed
        // BattleAttackInfo skips this constructor and leaves sources null.
        sources = new List<BattleFormationCardItem>();
        this.target = target;
        damage = 0;
    }
}
