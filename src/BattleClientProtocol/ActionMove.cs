/*
 * Defines the battle action messages (move, move then attack, attack in place, scroll spell,
 * friend spell) that travel as IDataStruct. Each class writes its fields to an ISaver in a fixed
 * order, and that order is the binary layout, so both ends must keep it in step. The two
 * path-carrying actions copy the caller's cell list and can drop its first cell. The ToString
 * overrides exist only for log output.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class ActionMove : IDataStruct
	{
		/// <summary>
		/// Cell numbers of the route, in travel order.
		/// </summary>
		public uint	unitId;
		public List<int> path;
		
		public ActionMove()
		{
			unitId = 0;
			path = new List<int>();		
		}
		
		/// <summary>
		/// With removeFirst the first cell is dropped, e.g. [5,6,7] gives [6,7], and a list of zero
		/// or one cell gives an empty path. Either branch builds a new list, so later edits to the
		/// caller's list do not change path. A null list throws on list.Count.
		/// </summary>
		public ActionMove(uint id, List<int> list, bool removeFirst)
		{
            unitId = id;
            if (removeFirst)
            {
                int toRemove = list.Count - 1;
                if (toRemove <= 0)
                {
                    path = new List<int>();
                }
                else
                {
                    path = list.GetRange(1, toRemove);
                }
            }
            else
            {
                path = new List<int>(list);
            }
		}
		
		/// <summary>
		/// Write order is unitId then path; adding, removing or reordering fields changes the wire
		/// layout.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref unitId);
			saver.Add(ref path);
		}
		
		public override string ToString()
		{
			string out_ = "unitId=" + unitId.ToString() + " Path: ";
			if (path == null)
			{
				out_ +=  "'null'";
			}
			else if (path.Count == 0)
			{
				out_ += "'empty'";
			}
			else
			{
				// Every cell, including the last, gets a trailing comma, e.g. "unitId=3 Path:
				// 6,7,".
				foreach(int cellNumber in path)
				{
					out_ = out_ + cellNumber.ToString() + ",";
				}	
			}
			return out_;
		}
	}
	
	public class ActionMovedAttack : IDataStruct
	{
		public uint		casterUnitId;
		public List<int> path;
		public uint		targetUnitId;
		public uint		abilityId;
		
		public ActionMovedAttack()
		{
			casterUnitId = 0;
			targetUnitId = 0;
			abilityId = 0;
			path = new List<int>();			
		}
		
		/// <summary>
		/// Arguments come target first, then caster, which is not the field order; the path is
		/// handled exactly as in ActionMove.
		/// </summary>
		public ActionMovedAttack(uint targetId, uint casterId, uint abilityId, List<int> list, bool removeFirst)
		{
			this.abilityId = abilityId;
			casterUnitId = casterId;
			targetUnitId = targetId;
			if (removeFirst)
			{
				int toRemove = list.Count - 1;
				if (toRemove <= 0)
				{
					path = new List<int>();
				}
				else
				{
					path = list.GetRange(1, toRemove);
				}
			}
			else
			{
				path = new List<int>(list);
			}
		}
		
		/// <summary>
		/// Wire order is caster, path, target, ability, which differs from the constructor's
		/// argument order.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref casterUnitId);
			saver.Add(ref path);
			saver.Add(ref targetUnitId);
			saver.Add(ref abilityId);
		}
		
		public override string ToString()
		{
			string out_ = "casterId=" + casterUnitId.ToString()+" targetId"+targetUnitId.ToString()+" abilityId"+abilityId.ToString()+" Path: ";
			if (path == null)
			{
				out_ +=  "'null'";
			}
			else if (path.Count == 0)
			{
				out_ += "'empty'";
			}
			else
			{
				foreach(int cellNumber in path)
				{
					out_ = out_ + cellNumber.ToString() + ",";
				}	
			}
			return out_;
		}
	}
	
	public class ActionNotmovedAttack : IDataStruct
	{
		public uint		casterUnitId;
		public uint		targetUnitId;
		public uint		abilityId;
		
		public ActionNotmovedAttack()
		{
			casterUnitId = 0;
			targetUnitId = 0;
			abilityId = 0;
		}
		
		/// <summary>
		/// Same argument order as ActionMovedAttack: target before caster.
		/// </summary>
		public ActionNotmovedAttack(uint targetId, uint casterId, uint abilityId)
		{
			this.abilityId = abilityId;
			casterUnitId = casterId;
			targetUnitId = targetId;
		}
		
		public void serialize(ISaver saver)
		{
			// Wire order is caster, target, ability.
			saver.Add(ref casterUnitId);
			saver.Add(ref targetUnitId);
			saver.Add(ref abilityId);
		}
		
		public override string ToString()
		{
			string out_ = "casterId=" + casterUnitId.ToString()+" targetId"+targetUnitId.ToString()+" abilityId"+abilityId.ToString();
			return out_;
		}
	}
	/// <summary>
	/// Casts a scroll on a single target unit.
	/// </summary>
	public class ActionUseSpell : IDataStruct
	{
		public uint		targetUnitId;
		public uint 	scrollId;
		public ActionUseSpell()
		{
			targetUnitId = 0;
			scrollId = 0;
		}
		
		public ActionUseSpell(uint targetId, uint scrollId)
		{
			this.scrollId = scrollId;
			targetUnitId = targetId;
		}
		
		public void serialize(ISaver saver)
		{
			saver.Add(ref targetUnitId);
			saver.Add(ref scrollId);
		}
		
		public override string ToString()
		{
			string out_ = " targetId"+targetUnitId.ToString()+" scrollId"+scrollId.ToString();
			return out_;
		}
	}

	/// <summary>
	/// heroId is a 64-bit ulong, unlike the 32-bit unit ids, and is written at that width.
	/// </summary>
	public class ActionUseFriendSpell : IDataStruct
	{
		public uint		targetUnitId;
		public ulong 	heroId;
		public ActionUseFriendSpell()
		{
			targetUnitId = 0;
			heroId = 0;
		}
		
		public ActionUseFriendSpell(uint targetId, ulong heroId)
		{
			this.heroId = heroId;
			targetUnitId = targetId;
		}
		
		public void serialize(ISaver saver)
		{
			saver.Add(ref targetUnitId);
			saver.Add(ref heroId);
		}
		
		public override string ToString()
		{
			string out_ = " targetId"+targetUnitId.ToString()+" heroId"+heroId.ToString();
			return out_;
		}
	}
}
