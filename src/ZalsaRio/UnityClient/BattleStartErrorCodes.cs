using UnityEngine;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Collection of constants that represents battle start program errors
	/// that occures in the 1st phase of battle start process
	/// </summary>
	public enum BattleStartErrorCodes
	{
		/// <summary>
		/// Indicates that something going wrong in runtime code (internat server error!)
		/// </summary>
		InternalServerError,
		/// <summary>
		/// Indicates that some of players went offline and can't partisipate in battle
		/// </summary>
		PlayerIsOffline,
		/// <summary>
		/// Indicates that some of players already in battle mode
		/// </summary>
		PlayerIsInBattle,
		/// <summary>
		/// Indicates that some of players walking at the time
		/// </summary>
		PlayerIsWalking,
		/// <summary>
		/// The Opponent and request-cancel codes follow the Player codes in ordinal order; the
		/// numbers are implicit, so adding a member anywhere but just before NoError shifts every
		/// later code.
		/// </summary>
		OpponentIsOffline,
		OpponentIsInBattle,
		OpponentIsWalking,
		OpponentCantJoinBattle,
		OpponentDeclinedBattle,
		/// <summary>
		/// These two codes tell the player's own cancel apart from the opponent's.
		/// </summary>
		ImCanceledMyBattleRequest,
		OpponentCanceledHisBattleRequest,
		/// <summary>
		/// Indicates that battle server can't create battle instance
		/// </summary>
		CantCreateBattleInstance,
		/// <summary>
		/// Indicates that server can't reconnect player to battle instance
		/// </summary>
		BattleCanNotBeRestored,
		/// <summary>
		/// Indicates player trying to attack himsef
		/// </summary>
		CantStartBattleWithMyself,
		/// <summary>
		/// Indicates that player's army is empty
		/// </summary>
		CantStartBattleWithEmptyPlayerArmy,
		/// <summary>
		/// Indicates that enemy's army is empty
		/// </summary>
		CantStartBattleWithEmptyEnemyArmy,
		/// <summary>
		/// Can' find army by ID
		/// </summary>
		CantFindArmyById,
		/// <summary>
		/// Can't init battle arena on server side
		/// </summary>
		CantInitBattleArenaOnServerSide,
		/// <summary>
		/// Init battle timeout occurs on server side
		/// </summary>
		BattleInitTimeoutOnServerSide,
		/// <summary>
		/// Can't add battle information to battleground
		/// </summary>
		CantAddBattleOnBattleServer,
		/// <summary>
		/// Players clients timeout occurs during battle creation
		/// </summary>
		ClientsTimeoutOnBattleCreation,
		/// <summary>
		/// Indicate that one or more players has disconnected while waiting creatrion battle
		/// </summary>
		OneOrMorePlayerHasDisconnected,
		/// <summary>
		/// Battle arean name isn't defined
		/// </summary>
		ArenaNameUndefined,
		/// <summary>
		/// Internal battle instance reported some internal error
		/// </summary>
		InternalBattleInstanceErrorCode,
		/// <summary>
		/// Timeout dusconnect player from tutorial battle, because he went offline
		/// </summary>
		TimeoutDisconnectTutorialBattle,
		/// <summary>
		/// Player doesn't have enough stamina for PVE battle
		/// </summary>
		NotEnoughStaminaForPVEBattle,
		/// <summary>
		/// Player can't start patrol mode now: in PvP or other battle mode
		/// </summary>
		CantStartPatrolMode,
		/// <summary>
		/// Player left PvP-pool
		/// </summary>
		PlayerLeftPvPPool,
		/// <summary>
		/// start battle has been aborted
		/// </summary>
		BattleStartAborted,
		/// <summary>
		/// dungeon armyInfo not found
		/// </summary>
		DungeonArmyInfoNotFound,
		/// <summary>
		/// not enough alive friends for dungeon battle.
		/// </summary>
		DungeonArmyNotEnoughFriends,
		/// <summary>
		/// indicates then arena couldn't init becouse base army is on cooldown
		/// </summary>
		ActiveArmyCooldown,
		/// <summary>
		/// Display special window after battle started successfully
		/// </summary>
		NoError
	}
}
