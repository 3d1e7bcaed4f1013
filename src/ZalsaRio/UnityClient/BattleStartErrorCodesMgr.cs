/*
 * Every battle start code except PlayerIsInBattle clears the flag.
 */
namespace ZalsaRio.UnityClient
{
	public static class BattleStartErrorCodesMgr
	{
		public static bool isClearFlagOnBattle(BattleStartErrorCodes code)
		{
			return code != BattleStartErrorCodes.PlayerIsInBattle;
		}
	}
}
