/*
 * Manages a player's scroll spells during a battle: the scrolls and their counts, per-ability
 * cooldowns in rounds, and the number of scrolls cast this round. synchro replaces this state from
 * server data. For scroll ids it has not seen, it creates a HotSpellData by resolving the ability
 * through the hero's spellbook. activateStartCooldowns then adds start cooldowns for the scrolls.
 * Locally, canUseSpell checks the count, the per-round limit and the cooldown; use spends a scroll
 * and starts its ability's cooldown; newRound resets the round counter and ticks cooldowns down.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using BattleClientProtocol;
using RPG;
using Protocol;
using SharedTypes;
using Loot;

namespace BattleLogic1
{
	public class HotSpells
	{
		/// <summary>
		/// Each entry counts the rounds left for one ability id. isInCooldown blocks an ability as
		/// long as any entry with its id exists.
		/// </summary>
		public readonly List<AbilCooldownData> cooldowns;
		public readonly List<HotSpellData> hotSpells;
		/// <summary>
		/// Compared against the global per-round limit in canUseSpells.
		/// </summary>
		public int countUsingSpellInCurrRound { get; private set; }

		public HotSpells()
		{
			cooldowns = new List<AbilCooldownData>();
			hotSpells = new List<HotSpellData>();

			countUsingSpellInCurrRound = 0;
		}

		protected static Logger _log = Logger.get( typeof( HotSpells ) );
		
		#region ToServer
		public void newRound()
		{
			countUsingSpellInCurrRound = 0;

			// The predicate decrements before testing. An entry with remain 3 becomes 2 and then 1
			// over two rounds and is removed on the third newRound.
			if ( 0 < cooldowns.Count )
				cooldowns.RemoveAll( ( AbilCooldownData d ) => { d.remain--; return d.remain <= 0; } );
		}
		public bool isInCooldown( uint abilityId )
		{
			if ( 0 < cooldowns.Count )
			    return ( null != cooldowns.Find( ( AbilCooldownData d ) => { return abilityId == d.abilId; } ) );

			return false;
		}
		/// <summary>
		/// Neither count nor cooldown is checked here. The duplicate-cooldown test below runs only
		/// when debug logging is on, and it only logs.
		/// </summary>
		public void use( uint scrollId )
		{
			HotSpellData hs = hotSpells.Find( (HotSpellData d) => { return scrollId == d.scrollId; } );
			if ( null == hs )
			{
				_log.Error( "HotSpells.use(): not found spell description, scrillId={0}", scrollId );
				return;
			}
			if ( _log.IsDebugEnabled )
			{
				if ( null != cooldowns.Find( ( AbilCooldownData d ) => { return hs.ability.id == d.abilId; } ) )
					_log.Error( "Hotspell ability id={0} already in cooldown.", hs.ability.id );
			}

			hs.count--;

			countUsingSpellInCurrRound++;

			// Starts the full regular cooldown. With a cooldown of 0, the entry still blocks the
			// ability for the rest of this round and is removed by the next newRound, since 0
			// becomes -1.
			_addNewData( hs.ability );
		}
		#endregion

		#region FromServer
		public void synchro( List<AbilCooldownData> list, List<ScrollData> sdList, ArmyOwnerBase armyOwner, int countUsingSpellInCurrRound )
		{
			this.countUsingSpellInCurrRound = countUsingSpellInCurrRound;

			// Mark-and-sweep: every scroll is unmarked here, re-marked when its id appears in
			// sdList, and removed below if still unmarked.
			hotSpells.ForEach( ( HotSpellData d ) => { d._bCheck = false; } );

			for ( int i = 0, iEnd = sdList.Count; i < iEnd; ++i )
			{
				ScrollData sd = sdList[i];

				// ищем структуру информации
				HotSpellData hs = hotSpells.Find( (HotSpellData d) => { return sd.scrollId == d.scrollId ;} );
				if ( null == hs )
				{
					// если не найдена - создаем
					hs = _createHotSpellData( sd.scrollId, sd.count, armyOwner );
					if ( null == hs )
					{
						_log.Error( "HotSpells.synchro(): Error create 'HotSpellData' for armyOwner={0}, ScrollData={1}", armyOwner.objectId, sd.ToString() );
						// A scroll that cannot be created is skipped, so it does not appear in
						// hotSpells.
						continue;
					}
					hotSpells.Add( hs );
				}
				else
				{
					// или обновляем информацию - колличество свитков
					if ( sd.count != hs.count )
						hs.count = (int)sd.count;
				}
				hs._bCheck = true;
			}

			// удаляем отработанные сткутуры
			for ( int i = 0; i < hotSpells.Count; )
			{
				// The index advances only when nothing is removed, so the element that shifts into
				// slot i is still checked.
				if ( !hotSpells[ i]._bCheck )
					hotSpells.RemoveAt( i );
				else
					++i;
			}

			// обновляем информацию о задержках в вызовах заклинаний
			cooldowns.Clear();
			// A null list leaves the cooldown list empty.
			if ( null != list )
				for ( int i = 0, iEnd = list.Count; i < iEnd; ++i )
					cooldowns.Add( (AbilCooldownData)list[ i].getCopy() );
		}

		public void activateStartCooldowns( Battle1.BattleMode battleMode )
		{
			int count = hotSpells.Count;
			if ( 0 < count )
				for ( int i = 0; i < count; ++i )
				{
					HotSpellData hs = hotSpells[ i];

					// The start cooldown is the ability's own value, raised in the two PvP modes
					// to at least the global PvP minimum. With a minimum of 2, an own value of 1
					// gives 2, and 3 stays 3.
					int startCooldown = (int)hs.ability.startCooldown;
					if ( battleMode == Battle1.BattleMode.FriendPvp || battleMode == Battle1.BattleMode.MmPvp )
					{
						int bonus = BattleLogic.getBaseCoefficients().globalStartSpellCooldownForPvp;
						if ( startCooldown < bonus )
							startCooldown = bonus;
					}
					
					if ( 0 < startCooldown )
					{
						// _addNewData fills remain and total with the regular cooldown, and both
						// are overwritten here with the start value. The entry is appended next to
						// any entries synchro copied in.
						AbilCooldownData acd = _addNewData( hs.ability);
						acd.remain = startCooldown;
						acd.total = startCooldown;
					}
				}
		}
		#endregion

		public bool canUseSpells() { return countUsingSpellInCurrRound < BattleLogic.getBaseCoefficients().maxCountSellUsingPerRound; }
		/// <summary>
		/// The scroll needs a positive count, the round must be under its limit, and the ability
		/// must have no cooldown entry.
		/// </summary>
		public bool canUseSpell( HotSpellData scroll ) { return ( 0 < scroll.count && canUseSpells() && !isInCooldown( scroll.ability.id ) ); }
		internal void fillScrollData( List<ScrollData> list )
		{
			int count = hotSpells.Count;
			if ( 0 < count )
				for ( int i = 0; i < count; ++i )
				{
					ScrollData sd = new ScrollData();
					sd.scrollId = hotSpells[ i].scrollId;
					sd.count = hotSpells[ i].count;
					list.Add( sd);
				}
		}

		/// <summary>
		/// Returns true at the first usable scroll for which some living stack is a valid target
		/// from the current mover's position. It returns false when the round limit is reached or
		/// no pairing exists.
		/// </summary>
		public bool canUseAtLeastOneSpell( Units.UnitStackBase currMoverUnit )
		{
			if ( canUseSpells() )
			{
				int cnt = hotSpells.Count;
				for ( int i = 0; i < cnt; ++i )
					if ( canUseSpell( hotSpells[ i]) )
					{
						bool isFound = false;
						currMoverUnit.bl.stackContainer.enumStacks( ( Units.UnitStackBase u ) => {
							// The lambda reads the loop variable i, which is safe here because
							// enumStacks calls it during the current iteration. Returning true
							// stops the enumeration.
							if ( !u.isDead && hotSpells[ i].ability.canUseLite_notMoved( u, currMoverUnit ) )
							{
								isFound = true;
								return true;
							}
							return false;
						}, null, true );
						if ( isFound )
							return true;
					}
			}

			return false;
		}

		#region Private
		/// <summary>
		/// Appends without touching existing entries for the same ability id.
		/// </summary>
		private AbilCooldownData _addNewData( AbilityBase abil)
		{
			AbilCooldownData acd = new AbilCooldownData();
			acd.abilId = abil.id;
			acd.freez = false;
			acd.remain = abil.cooldown;
			acd.total = abil.cooldown;
			
			cooldowns.Add( acd);
			
			return acd;
		}

		/// <summary>
		/// Returns null and logs in three cases: the spellbook lacks the scroll or holds none of
		/// it, the base item description is missing, or the ability cannot be built. When
		/// setCountFromInvDesc is true, the count comes from the spellbook item instead of
		/// scrollCount.
		/// </summary>
		internal HotSpellData _findInHeroDescrAndCreate( ArmyOwnerPlayer pl, uint scrollId, int scrollCount, bool setCountFromInvDesc, uint restrictLevel, bool isPvp )
		{
			// ищем описание свитка в гримуаре('spellbook') героя
			InventoryItemDescription iid = pl.battleHeroDesc.spellbook.findScroll( scrollId );
			if ( null != iid && 0 < iid.count )
			{
				if ( setCountFromInvDesc )
					scrollCount = (int)iid.count;

				// получаем базовое описание свитка
				ItemDesc id = BattleLogic.getItemConstructor().getBaseItemDesc( scrollId );
				if ( null == id )
				{
					_log.Error( "HotSpells._findAndCreateInHeroDescr(): Can't get 'base item description' by scrollId={0}, playerOid={1}", scrollId, pl.objectId);
					return null;
				}

				// на основании базового описания свитка формируем описание активной способности
				uint nextAbilId, nextAbilLevel;
				AbilityBase abil = UpgradeSpellManager.getInstanceAbilityByUpgradeData( id.abilityToCast, pl.battleHeroDesc.listUpgradeSpells, out nextAbilId, out nextAbilLevel, restrictLevel, isPvp);
				if ( null == abil )
				{
					_log.Error( "HotSpells._findAndCreateInHeroDescr(): Can't create 'instance ability' from id={0}, scrollId={1}, playerOid={2}", id.abilityToCast, scrollId, pl.objectId );
					return null;
				}

				// создаем условный класс представляющий свиток
				return new HotSpellData( abil, scrollId, scrollCount);
			}

			_log.Error( "HotSpells._findAndCreateInHeroDescr(): ScrollId={0} not found in spellbook, playerOid={1}", scrollId, pl.objectId );

			return null;
		}

		/// <summary>
		/// Only players are supported, and they need a non-empty hot-spell scroll list. The level
		/// limit applies only when useAdjustLeadership is set. The count stays the server's value
		/// because setCountFromInvDesc is passed as false.
		/// </summary>
		private HotSpellData _createHotSpellData( uint scrollId, int scrollCount, ArmyOwnerBase armyOwner)
		{
			if ( armyOwner.isPlayer )
			{
				ArmyOwnerPlayer pl = (ArmyOwnerPlayer)armyOwner;
				if ( null != pl.battleHeroDesc
				    && null != pl.battleHeroDesc.hotSpells
				    && null != pl.battleHeroDesc.hotSpells.scrolls
				    && 0 < pl.battleHeroDesc.hotSpells.scrolls.Count )
				{
                    uint restrictLevel = UInt32.MaxValue;
				    if(armyOwner.bl.useAdjustLeadership)
				        restrictLevel = armyOwner.bl.maxLevelForPvp;

					return _findInHeroDescrAndCreate( pl, scrollId, scrollCount, false, restrictLevel, (armyOwner.bl.isRatedPvp || armyOwner.bl.isFriendPvp) );
				}

				_log.Error( "HotSpells._createHotSpellData(): Can't get hotSpells description for player={0}", armyOwner.objectId);
			}
			else
			{
				_log.Error( "HotSpells._createHotSpellData(): for mob or pawn while not support");
			}
			
			return null;
		}
		#endregion

		/// <summary>
		/// _bCheck is meaningful only inside synchro's mark-and-sweep.
		/// </summary>
		public class HotSpellData
		{
			public AbilityBase ability;
			public uint scrollId;
			public int count;
			internal bool _bCheck;

			public HotSpellData( AbilityBase ability, uint scrollId, int count)
			{
				this.ability = ability;
				this.scrollId = scrollId;
				this.count = count;
			}
		}
	}
}
