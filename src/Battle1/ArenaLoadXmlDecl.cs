/*
 * Key names for the arena folder tree that ArenaBoardBase reads, from the arena folder down to the
 * chessboard, its layers and its cells.
 */
namespace Battle1
{
	public class ArenaLoadXmlDecl
	{
		public const string LOC_ARENA_FLD = "game_location_arena_c";
		public const string CHESSBOARD_FLD = "chessboard_c";
		public const string DISTANCE_DATA = "dist";
		public const string LAYERS_DATA = "layers";
		public const string CELLS_DATA = "cells";

		/// <summary>
		/// Keys inside each cell folder, which ArenaBoardBase passes to the CellBase constructor.
		/// </summary>
		public const string CELL_ID = "id";
		public const string CELL_NEGHBORS_IDS = "ids";
		public const string CELL_PROPERTY = "prop";
		public const string CELL_CENTER = "cent";

		/// <summary>
		/// Obstacle keys, read from the arena folder itself rather than from the chessboard.
		/// </summary>
		public const string OBSTACLE_GROUP_DATA = "obgroup";
		public const string OBSTACLE_COUNT_DATA = "obcount";
		public const string OBSTACLE_CHANCE_DATA = "obchance";

		/// <summary>
		/// Each side has a group, condition, count and chance key; _getPawnsData reads them as
		/// string, string, int and int.
		/// </summary>
		public const string PAWN_GROUP_NEUTRAL = "pngroup";
		public const string PAWN_GROUP_NEUTRAL_CONDITION = "pncond";
		public const string PAWN_GROUP_NEUTRAL_COUNT = "pncount";
		public const string PAWN_GROUP_NEUTRAL_CHANCE = "pnchance";

		public const string PAWN_GROUP_AGGRESSOR = "pogroup";
		public const string PAWN_GROUP_AGGRESSOR_CONDITION = "pocond";
		public const string PAWN_GROUP_AGGRESSOR_COUNT = "pocount";
		public const string PAWN_GROUP_AGGRESSOR_CHANCE = "pochance";

		public const string PAWN_GROUP_DEFENDER = "pdgroup";
		public const string PAWN_GROUP_DEFENDER_CONDITION = "pdcond";
		public const string PAWN_GROUP_DEFENDER_COUNT = "pdcount";
		public const string PAWN_GROUP_DEFENDER_CHANCE = "pdchance";

		/// <summary>
		/// Accepted condition values; getCondFromStr maps any other string to MAX_VAL.
		/// </summary>
		public const string PAWN_BATTLE_END_CONDITION_NONE = "none";
		public const string PAWN_BATTLE_END_CONDITION_DEAD_ALL = "deadall";
		public const string PAWN_BATTLE_END_CONDITION_DEAD_ONE_OF = "deadoneof";

		public const string PAWN_SPECIAL_PVE_BATTLE = "specialpvebattle";
	} // class ArenaLoadXmlDecl
} // namespace Battle1
