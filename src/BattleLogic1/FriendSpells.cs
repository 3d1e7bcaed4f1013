/*
 * Tracks one battle participant's friend spells: how many casts remain, whether one was already
 * cast this round, and a start cooldown counted in rounds. State comes in through synchro, which
 * rebuilds the spell list from a FriendSpellsInfo. It goes back out through
 * getCopyForWorldSnapshot, which packs the same fields into a snapshot record. Between syncs,
 * isCanUse is the gate before use, and onNewRound clears the per-round flag and counts the
 * cooldown down.
 */
using System;
using System.Collections.Generic;
using BattleClientProtocol;
using Common.Logger;
using RPG;
using SharedTypes;
using Loot;

namespace BattleLogic1
{
    public class FriendSpells
    {
        private readonly ArmyOwnerPlayer _armyOwner = null;
        /// <summary>
        /// Rounds still to pass before friend spells may be cast; any positive value blocks
        /// casting.
        /// </summary>
        private int _startPvpCooldown = 0;

        public FriendSpells( ArmyOwnerPlayer armyOwner )
        {
            _armyOwner = armyOwner;

            spellsLeft = spellsPerBattle = 0;
            alreadyUseInThisRound = false;
            // The list stays null until synchro runs. isCanUse reads it only when spellsLeft is
            // positive, and only synchro can raise spellsLeft above zero. use reads it
            // unconditionally, so synchro must come first.
            spellsList = null;
            // The cooldown is set here for every battle mode, and activateStartCooldown later
            // re-applies it only for PvP modes.
            _startPvpCooldown = BattleLogic.getBaseCoefficients().globalStartFriendSpellCooldown;
        }

        private static readonly Logger _log = Logger.get( typeof( FriendSpells ) );

        public uint spellsLeft { get; private set; }
        public uint spellsPerBattle { get; private set; }
        public bool alreadyUseInThisRound { get; private set; }
        public bool inStartCooldown { get { return 0 < _startPvpCooldown; } }

        public List<SpellData> spellsList { get; private set; }

        public void activateStartCooldown( Battle1.BattleMode battleMode )
        {
            // Other modes leave the current value, whether it came from the constructor or from
            // synchro.
            if ( battleMode == Battle1.BattleMode.MmPvp || battleMode == Battle1.BattleMode.FriendPvp )
                _startPvpCooldown = BattleLogic.getBaseCoefficients().globalStartFriendSpellCooldown;
        }

        public void onNewRound()
        {
            alreadyUseInThisRound = false;
            // Decrements once per round and stops at zero. With a cooldown of 2, two onNewRound
            // calls clear inStartCooldown.
            if ( inStartCooldown )
                _startPvpCooldown--;
        }
        
        public bool isCanUse( UInt64 heroId, out AbilityBase spellInstance )
        {
            spellInstance = null;

            // All three gates must pass before the hero's entry is looked up: nothing cast this
            // round, no start cooldown, and at least one cast left.
            if ( !alreadyUseInThisRound && !inStartCooldown && 0 < spellsLeft )
            {
                SpellData sd = spellsList.Find( ( SpellData _sd ) => { return _sd.heroId == heroId; } );
                if ( sd != null )
                {
                    // The instance is handed out even for an already used entry, so the out value
                    // can be non-null while the method returns false.
                    spellInstance = sd.spellInstance;
                    return spellInstance != null && !sd.alreadyUse;
                }
            }
            return false;
        }

        public void use( UInt64 heroId )
        {
            // The gates of isCanUse are not checked again here, so callers run isCanUse first.
            SpellData sd = spellsList.Find( ( SpellData _sd ) => { return _sd.heroId == heroId; } );
            if ( sd == null )
            {
                _log.Error( "FriendSpells.use(): Can't get spell by heroId={0}", heroId );
                return;
            }

            // Setting the entry flag, the round flag and the count together makes isCanUse refuse
            // this hero's spell for good and every other spell until onNewRound.
            sd.alreadyUse = true;
            alreadyUseInThisRound = true;
            spellsLeft--;
        }

        public void synchro( FriendSpellsInfo info )
        {
            alreadyUseInThisRound = info.alreadyUseInThisRound;
            _startPvpCooldown = info.cooldown;

            int count = 0;
            if ( null != info.spells )
                count = info.spells.Count;

            // The existing list instance is reused and refilled rather than replaced.
            if ( null == spellsList )
                spellsList = new List<SpellData>( count);
            else
                spellsList.Clear();

            if ( 0 < count )
            {
                info.spells.ForEach( ( FriendSpell fs ) => {
                    // Rated and friend PvP both build the ability with the PvP flag set.
                    SpellData sd = new SpellData( fs, _armyOwner.bl.isRatedPvp || _armyOwner.bl.isFriendPvp );
                    // Entries with an invalid hero id are dropped. This includes a null
                    // FriendSpell, which keeps the default invalid id.
                    if ( Protocol.ObjectId.invalidId != sd.heroId )
                        spellsList.Add( sd );
                } );
            }

            spellsLeft = info.spellsLeft;
            spellsPerBattle = info.spellsPerBattle;
        }

        public FriendsSpellsAllData.Data getCopyForWorldSnapshot()
        {
            FriendsSpellsAllData.Data d = new FriendsSpellsAllData.Data();

            d.armyOwner = _armyOwner.objectId;
            d.info.alreadyUseInThisRound = alreadyUseInThisRound;
            d.info.cooldown = _startPvpCooldown;

            int count = 0;
            if ( null != spellsList )
                count = spellsList.Count;
            d.info.spells = new List<FriendSpell>( count);
            if ( 0 < count )
            {
                spellsList.ForEach( ( SpellData sd ) => {
                    FriendSpell fs = new FriendSpell();
                    fs.abilityId = sd.abilityId;
                    // Inverts alreadyUse in the same way the SpellData constructor inverts active,
                    // so a snapshot fed back through synchro keeps the used state.
                    fs.active = !sd.alreadyUse;
                    fs.heroId = sd.heroId;
                    fs.online = sd.online;

                    d.info.spells.Add( fs);
                } );
            }

            d.info.spellsLeft = spellsLeft;
            d.info.spellsPerBattle = spellsPerBattle;

            return d;
        }

        /// <summary>
        /// An abilityId of UInt32.MaxValue means no ability, and spellInstance then stays null.
        /// isCanUse rejects such an entry.
        /// </summary>
        public class SpellData
        {
            public uint abilityId = UInt32.MaxValue;
            public AbilityBase spellInstance = null;
            public Protocol.ObjectId heroId = Protocol.ObjectId.invalidId;
            public bool alreadyUse = false;
            public bool online = false;

            public SpellData() { }
            public SpellData( FriendSpell data, bool isPvp )
            {
                if ( null != data )
                {
                    heroId = data.heroId;
                    abilityId = data.abilityId;
                    alreadyUse = !data.active;
                    online = data.online;

                    if ( abilityId != UInt32.MaxValue )
                    {
                        uint a, t;
                        // Built with no upgrade list and a level limit of uint.MaxValue; the two
                        // out values are discarded.
                        spellInstance = UpgradeSpellManager.getInstanceAbilityByUpgradeData( abilityId, null, out a, out t, uint.MaxValue, isPvp );
                        if ( null == spellInstance )
                            _log.Error( "Spell instantiate failed, abilityId = {0}", abilityId );
                    }
                }

            }
        }
    }
}
