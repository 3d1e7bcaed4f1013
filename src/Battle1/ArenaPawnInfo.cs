/*
 * Holds each side's pawn group settings from the arena data, checked and stored once per side, and
 * turns condition strings into BtlEndCond. addInfo also pushes the side's condition into the
 * board's battle-mode array.
 */
using Common.Logger;

namespace Battle1
{
	public class ArenaPawnInfo
	{
		/// <summary>
		/// One side's settings as addInfo accepts them: a known group, a condition below MAX_VAL, a
		/// count of at least 0 and a chance from 0 to 100.
		/// </summary>
		public class Info
		{
			public string group = string.Empty;
			public BtlEndCond condition = BtlEndCond.MAX_VAL;
			public int count = 0;
			public int chance = 0;

			public Info(string group, BtlEndCond condition, int count, int chance)
			{
				this.group = group;
				this.condition = condition;
				this.count = count;
				this.chance = chance;
			}
		}

		/// <summary>
		/// MAX_VAL also serves as the unset or invalid value: the board starts every side at it,
		/// and getCondFromStr returns it on bad input.
		/// </summary>
		public enum BtlEndCond
		{
			None,
			DeadAll,
			DeadOneOf,
			MAX_VAL,
		}

		/// <summary>
		/// Pawn side as the two pawn bits of a cell property hold it (CellBase); None means the cell
		/// takes no pawn.
		/// </summary>
		public enum PawnSide
		{
			None,
			NEUTRAL,
			AGGRESSOR,
			DEFENDER,
		}

		/// <summary>
		/// Indexed by (int)SideType; a null slot means that side has no pawn settings.
		/// </summary>
		private Info[] _data = new Info[Defines.SIDE_DATA_COUNT];

		public ArenaPawnInfo() 
		{}

		private static readonly Logger _log = Logger.get(typeof(ArenaPawnInfo));

		public Info getInfoBySide(SideType side) 
		{
			Info ret = null;
			if ((0<=(int)side) && ((int)side<Defines.SIDE_DATA_COUNT))
				{ ret = _data[(int)side]; }
			else
			{
				_log.Error("ArenaPawnInfo.getInfoBySide(): unknown side={0}", side);
			}
			return ret;
		}

		/// <summary>
		/// The checks run in order, and the first failure logs and returns false without changing
		/// anything. A second call for the same side fails, so each side is set once per instance.
		/// </summary>
		public bool addInfo(SideType side, string group
			, BtlEndCond condition, int count, int chance
			, ArenaBoardBase board
			)
		{
			if (board == null) 
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): board - can't be null");
				return false; 
			}
			if ((0>(int)side) || ((int)side>=Defines.SIDE_DATA_COUNT))
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): "
					+ "invalid pawns 'SideType', value='{0}'", side);
				return false;
			}
			if (string.IsNullOrEmpty(group))
			{ 
				_log.ErrorA("ArenaPawnInfo.addInfo(): not set group name");
				return false; 
			}
			if ((0>(int)condition) || ((int)condition>=(int)(BtlEndCond.MAX_VAL)))
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): "
					+ "invalid 'battle end condition' value='{0}'", condition);
				return false;
			}
			if (count < 0)
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): "
					+ "negative pauns count, value='{0}'", count);
				return false;
			}
			if ((chance < 0) || (chance > 100))
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): "
					+ "invalid pauns chance, value='{0}'", chance);
				return false;
			}
			// Group names are checked against the board's pawnsGenerator.
			if (!board.pawnsGenerator.containsGroup(group))
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): "
					+ "unknown 'pauns group name', value='{0}'", group);
				return false;
			}
			if (_data[(int)side] != null)
			{
				_log.ErrorA("ArenaPawnInfo.addInfo(): "
					+ "data for pauns side='{0}' already exist", side);
				return false;
			}

			_data[(int)side] = new Info(group, condition, count, chance);
			board.setBattlePawnMode(side, condition);
			return true;
		}

		/// <summary>
		/// Matches the exact strings from ArenaLoadXmlDecl, case-sensitively; empty or unknown
		/// input is logged and gives MAX_VAL.
		/// </summary>
		public static BtlEndCond getCondFromStr(string str)
		{ 
			if (string.IsNullOrEmpty(str))
			{
				_log.Error("ArenaPawnInfo.getCondFromStr(): Can't parse empty string.");
				return BtlEndCond.MAX_VAL;
			}

			switch(str)
			{
				case (ArenaLoadXmlDecl.PAWN_BATTLE_END_CONDITION_DEAD_ALL):
					{ return BtlEndCond.DeadAll; }
				case (ArenaLoadXmlDecl.PAWN_BATTLE_END_CONDITION_DEAD_ONE_OF):
					{ return BtlEndCond.DeadOneOf; }
				case (ArenaLoadXmlDecl.PAWN_BATTLE_END_CONDITION_NONE):
					{ return BtlEndCond.None;}
				default:
					{ 
						_log.Error("ArenaPawnInfo.getCondFromStr(): can't cast value='{0}' in enum {1}"
							, str, "Battle1.ArenaPawnInfo.BtlEndCond");
						return BtlEndCond.MAX_VAL;
					}
			}
		}
	}
}
