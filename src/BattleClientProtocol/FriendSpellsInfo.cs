/*
 * Tracks a hero's friend spells in a battle: the per-battle allowance, how many are left, the
 * available spells, a used-this-round flag and a cooldown. Both classes copy themselves via ICopy
 * and serialize in declaration order.
 */
using System.Collections.Generic;
using Copy;
using Network.Core.BinSaver;
using Protocol;
using UnityEngine;

namespace BattleClientProtocol
{
	public class FriendSpellsInfo : ICopy, IDataStruct
	{
		public uint spellsPerBattle;
		public uint spellsLeft;
        public List<FriendSpell> spells;
		public bool alreadyUseInThisRound;
		public int cooldown;
		
		void IDataStruct.serialize(ISaver saver)
		{
			saver.Add(ref spellsPerBattle);
			saver.Add(ref spellsLeft);
	        // Each FriendSpell writes the raw value inside its ObjectId rather than the ObjectId
	        // itself.
	        saver.Add( ref spells );
			saver.Add(ref alreadyUseInThisRound);
			saver.Add(ref cooldown);
		}
		public ICopy getCopy()
		{
			FriendSpellsInfo out_ = new FriendSpellsInfo();
			
			out_.spellsPerBattle = spellsPerBattle;
			out_.spellsLeft = spellsLeft;

            out_.spells = Copy.Copy.getListCopy( spells );

			out_.alreadyUseInThisRound = alreadyUseInThisRound;
			out_.cooldown = cooldown;

			return out_;
		}
		/// <summary>
		/// A null spells list stays null; otherwise the same list instance is emptied.
		/// </summary>
		public void clear()
		{
			spellsPerBattle = spellsLeft = 0;
            if(spells!=null)
			    spells.Clear();
			alreadyUseInThisRound = false;
			cooldown = 0;
		}
	}
	
	public class FriendSpell : ICopy, IDataStruct
	{
		public ObjectId heroId;
		public uint abilityId;
		public bool active;
		public bool online;
		
		void IDataStruct.serialize(ISaver saver)
		{
			saver.Add(ref heroId.value);
			saver.Add(ref abilityId);
			saver.Add(ref active);
			saver.Add(ref online);
		}
		public ICopy getCopy()
		{
			FriendSpell out_ = new FriendSpell();
            // ObjectId is assigned directly, not passed through a copy method.
            out_.heroId = heroId;
			out_.abilityId = abilityId;
			out_.active = active;
			out_.online = online;
			
			return out_;
		}
	}
}
