/*
 * Defines the battle world snapshot and all of its parts: round info, per-stack unit data, spell
 * cooldowns, friend spells, wave number, ruby loot and runes. Each type implements serialize,
 * which passes its fields through one ISaver in a fixed order. Each also implements getCopy, which
 * builds a copy using the Copy helpers: getListCopy for lists of ICopy items and getListCopyStruct
 * for lists of plain values. The same serialize method serves for writing and for reading through
 * a Reader, so the order of Add calls is the stream layout. Reordering or inserting a call shifts
 * every later field.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Core.BinSaver;
using Copy;
using BattleLogic1;
using Protocol;

namespace BattleClientProtocol
{
    public class WorldSnapshot :ICopy, IDataStruct
    {
        public RoundInfo roundInfo = new RoundInfo();
        public List<UnitData> units = new List<UnitData>();
        public List<SpellCooldown> spellCooldowns = new List<SpellCooldown>();
        public FriendsSpellsAllData friendsSpellsAllData = new FriendsSpellsAllData();
        /// <summary>
        /// Unlike the other lists, this one starts null, and clear() sets it back to null instead
        /// of emptying it; getListCopyStruct keeps null as null in copies.
        /// </summary>
        public List<ulong> unlockEscapeFromPvpBtlPlayers = null;
        /// <summary>
        /// int.MinValue is the value both the initializer and clear() use, so it marks a snapshot
        /// whose wave number has not been set.
        /// </summary>
        public int currWaveNum = int.MinValue;
        public List<RubyPlayerState> lootedRubyState = new List<RubyPlayerState>(2);

        /// <summary>
        /// системы перков и рун сделана по принципу "иногда бывают, но и хватит с вас, мы вас предупреждали".
        /// разбираться с перманентностью и присутствием их в реплае слишком сложно и дорого.
        /// </summary>
        public List<PlayerRunesInfo> listRunes = new List<PlayerRunesInfo>();

        public WorldSnapshot()
        {
        }

        /// <summary>
        /// Resets the snapshot in place for reuse: owned objects and lists are emptied, not
        /// replaced, so other references to them see the empty state.
        /// </summary>
        public void clear()
        {
            roundInfo.clear();
            units.Clear();
            spellCooldowns.Clear();
            friendsSpellsAllData.clear();
            unlockEscapeFromPvpBtlPlayers = null;
            currWaveNum = int.MinValue;
            lootedRubyState.Clear();
            listRunes.Clear();
        }

        /// <summary>
        /// The Add order here is the stream layout; a new field must be added at the same position
        /// for both writing and reading.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref roundInfo);
            saver.Add(ref units);
            saver.Add(ref spellCooldowns);
            saver.Add(ref friendsSpellsAllData);
            saver.Add(ref unlockEscapeFromPvpBtlPlayers);
            saver.Add(ref currWaveNum);
            saver.Add(ref lootedRubyState);
            saver.Add(ref listRunes);
        }

        /// <summary>
        /// Each reference member is rebuilt through its own getCopy or as a new list, so changing
        /// the copy does not change this snapshot.
        /// </summary>
        public ICopy getCopy()
        {
            return new WorldSnapshot()
            {
                roundInfo = (RoundInfo)roundInfo.getCopy(),
                spellCooldowns = Copy.Copy.getListCopy(spellCooldowns),
                units = Copy.Copy.getListCopy(units),
                friendsSpellsAllData = (FriendsSpellsAllData)friendsSpellsAllData.getCopy(),
                unlockEscapeFromPvpBtlPlayers = Copy.Copy.getListCopyStruct(unlockEscapeFromPvpBtlPlayers),
                currWaveNum = currWaveNum,
                lootedRubyState = Copy.Copy.getListCopy(lootedRubyState),
                listRunes = Copy.Copy.getListCopy(listRunes),
            };
        }
    }

    /// <summary>
    /// Records one player's active runes, keyed by the player's ObjectId.
    /// </summary>
    public class PlayerRunesInfo : ICopy, IDataStruct
    {
        public class RuneInfo : ICopy, IDataStruct
        {
            public bool alreadyActivate = false;
            /// <summary>
            /// Both ids default to uint.MaxValue until they are set from a RuneAction or read from
            /// the stream.
            /// </summary>
            public uint itemId = uint.MaxValue;
            public uint runeId = uint.MaxValue;

            public RuneInfo()
            {
            }

            /// <summary>
            /// Copies the item uid, rune uid and activation flag out of the RuneAction; ra, its
            /// itemDesc and its rune must all be non-null.
            /// </summary>
            public RuneInfo(RuneAction ra)
            {
                itemId = ra.itemDesc.uid;
                runeId = ra.rune.uid;
                alreadyActivate = ra.alreadyActivate;
            }

            /// <summary>
            /// The stream order is itemId, runeId, alreadyActivate, which differs from the
            /// declaration order; only the stream order matters.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref runeId);
                saver.Add(ref alreadyActivate);
            }

            public ICopy getCopy()
            {
                return new RuneInfo()
                {
                    alreadyActivate = alreadyActivate,
                    itemId = itemId,
                    runeId = runeId
                };
            }
        }

        public ObjectId playerObjectId = ObjectId.invalidId;
        /// <summary>
        /// Stays null when the player has no active runes, so an empty list is never stored here.
        /// </summary>
        public List<RuneInfo> listRunes;
        
        public PlayerRunesInfo()
        {
        }

        public PlayerRunesInfo(ArmyOwnerPlayer pl)
        {
            playerObjectId = pl.objectId;

            List<RuneInfo> list = new List<RuneInfo>();
            // Each RuneAction passed to the callback becomes one RuneInfo in the local list.
            pl.runesInBattle.enumActiveRunes((ra) => { list.Add(new RuneInfo(ra)); });

            if(list.Count > 0)
            {
                listRunes = list;
            }
        }

        public void serialize(ISaver saver)
        {
            // Only the raw value of the ObjectId goes into the stream.
            saver.Add(ref playerObjectId.value);
            saver.Add(ref listRunes);
        }

        public ICopy getCopy()
        {
            // getListCopy returns null for a null list, so a player without runes also has no list
            // in the copy.
            return new PlayerRunesInfo()
            {
                playerObjectId = playerObjectId,
                listRunes = Copy.Copy.getListCopy(listRunes)
            };
        }
    }
    
    public class RoundInfo : ICopy, IDataStruct
    {
        public uint roundNum;
        public uint playerTurnNum;
        public List<uint> primary = new List<uint>();
        public List<uint> secondary = new List<uint>();

        public RoundInfo()
        {
            
        }

        /// <summary>
        /// Zeroes both counters and empties the lists in place instead of replacing them.
        /// </summary>
        public void clear()
        {
            roundNum = 0;
            primary.Clear();
            secondary.Clear();
            playerTurnNum = 0;
        }
        
        /// <summary>
        /// The stream order is roundNum, primary, secondary, playerTurnNum; playerTurnNum comes
        /// last although it is declared second.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref roundNum);
            saver.Add(ref primary);
            saver.Add(ref secondary);
            saver.Add(ref playerTurnNum);
        }

        public ICopy getCopy()
        {
            return new RoundInfo()
            {
                primary = Copy.Copy.getListCopyStruct(primary),
                roundNum = this.roundNum,
                secondary = Copy.Copy.getListCopyStruct(secondary),
                playerTurnNum = this.playerTurnNum
            };
        }
    }
    
    /// <summary>
    /// Holds one stack's state: its cell, unit count, health, parameters, active effects,
    /// cooldowns, queue placement, direction, status and immunity flags, loot, death time and
    /// remaining ability shots.
    /// </summary>
    public class UnitData : ICopy, IDataStruct
    {
        /// <summary>
        /// Pairs an ability id with the number of shots of it that remain; the id defaults to
        /// uint.MaxValue when the object is built empty.
        /// </summary>
        public class AbilityShotCount : ICopy, IDataStruct
        {
            public uint abilityId = uint.MaxValue;
            public int remainShotCount = 0;

            public AbilityShotCount()
            {
            }

            public AbilityShotCount(uint abilityId,int remainShotCount)
            {
                this.abilityId = abilityId;
                this.remainShotCount = remainShotCount;
            }

            public ICopy getCopy()
            {
                return new AbilityShotCount(abilityId, remainShotCount);
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref abilityId);
                saver.Add(ref remainShotCount);
            }
        }


        /// <summary>
        /// Packs status and immunity booleans into one int, so a single Add call serializes them
        /// all. Bits 1, 2 and 4 back the stun, shock and root properties. Bits 8 through 0x800 hold
        /// the nine entries exchanged by fillImmunesFlags and extractImmunesFlags, so the two
        /// groups use separate bits even where their names repeat.
        /// </summary>
        public struct AffectedFlags : ICopy, IDataStruct
        {
            private int _affectedFlags;
            private const int _STUN_FLAG = 1;
            private const int _SHOCK_FLAG = 2;
            private const int _ROOT_FLAG = 4;
            private const int _DistanceStackMove_FLAG = 8;
            private const int _AttackRange_FLAG = 16;
            private const int _Cooldown_FLAG = 32;
            private const int _Side_FLAG = 64;
            private const int _UseAbility_FLAG = 0x80;
            private const int _Agression_FLAG = 0x100;
            private const int _Root_FLAG = 0x200;
            private const int _Shock_FLAG = 0x400;
            private const int _Stun_FLAG = 0x800;

            public AffectedFlags(int flags)
            {
                _affectedFlags = flags;
            }

            public bool stun
            {
                get
                {
                    return _getFlag(_STUN_FLAG);
                }
                set
                {
                    _setFlag(_STUN_FLAG, value);
                }
            }

            public bool shock
            {
                get
                {
                    return _getFlag(_SHOCK_FLAG);
                }
                set
                {
                    _setFlag(_SHOCK_FLAG, value);
                }
            }

            public bool root
            {
                get
                {
                    return _getFlag(_ROOT_FLAG);
                }
                set
                {
                    _setFlag(_ROOT_FLAG, value);
                }
            }

            /// <summary>
            /// from must have at least nine entries; index i maps to mask 8 shifted left by i. For
            /// example, from[0] = true sets bit 8 and from[8] = true sets bit 0x800.
            /// </summary>
            public void fillImmunesFlags(bool[] from)
            {
                _setFlag(_DistanceStackMove_FLAG, from[0]);
                _setFlag(_AttackRange_FLAG, from[1]);
                _setFlag(_Cooldown_FLAG, from[2]);
                _setFlag(_Side_FLAG, from[3]);
                _setFlag(_UseAbility_FLAG, from[4]);
                _setFlag(_Agression_FLAG, from[5]);
                _setFlag(_Root_FLAG, from[6]);
                _setFlag(_Shock_FLAG, from[7]);
                _setFlag(_Stun_FLAG, from[8]);
            }

            /// <summary>
            /// The exact inverse of fillImmunesFlags: it writes the first nine entries of to, which
            /// must be at least that long.
            /// </summary>
            public void extractImmunesFlags(bool[] to)
            {
                to[0] = _getFlag(_DistanceStackMove_FLAG);
                to[1] = _getFlag(_AttackRange_FLAG);
                to[2] = _getFlag(_Cooldown_FLAG);
                to[3] = _getFlag(_Side_FLAG);
                to[4] = _getFlag(_UseAbility_FLAG);
                to[5] = _getFlag(_Agression_FLAG);
                to[6] = _getFlag(_Root_FLAG);
                to[7] = _getFlag(_Shock_FLAG);
                to[8] = _getFlag(_Stun_FLAG);
            }

            /// <summary>
            /// Every mask is a single bit below the sign bit, so a non-zero AND means the bit is
            /// set.
            /// </summary>
            private bool _getFlag(int mask)
            {
                return (mask & _affectedFlags) > 0;
            }

            /// <summary>
            /// Sets or clears only the bits in mask and leaves all others as they are. For example,
            /// with flags 5 (bits 1 and 4), clearing mask 4 leaves 1.
            /// </summary>
            private void _setFlag(int mask, bool val)
            {
                if (val)
                {
                    _affectedFlags |= mask;
                }
                else
                {
                    _affectedFlags &= ~mask;
                }
            }

            /// <summary>
            /// AffectedFlags is a struct, so this returns a boxed copy holding the same int.
            /// </summary>
            public ICopy getCopy()
            {
                return new AffectedFlags(_affectedFlags);
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref _affectedFlags);
            }
        }

        public int cellId = -1;
        public uint stackId;
        public uint currUnitCount;
        public uint currHealth;
        /// <summary>
        /// 13 is only the initial capacity; the list holds however many values the caller or the
        /// stream puts in it.
        /// </summary>
        public List<int> prms = new List<int>(13);
        public List<AbilData> affected = new List<AbilData>();
        public List<AbilCooldownData>  cooldowns = new List<AbilCooldownData>();
        /// <summary>
        /// The queue type and direction are kept as int fields so the saver handles them as plain
        /// ints; the properties below cast to and from the enums.
        /// </summary>
        private int _queueType = (int)Battle1.QueueSteps.QueueType.None;
        private int _direction = (int)Battle1.Neighbors.MAX_VAL;
        /// <summary>
        /// Creating the struct with new leaves every flag cleared.
        /// </summary>
        public AffectedFlags flags = new AffectedFlags();
        public List<BattleLootInfo.Item> lootItems;
        public long timeDeath;
        public List<AbilityShotCount> abilShotCountList;
        public bool canUseCounterattack = true;

        public Battle1.QueueSteps.QueueType queueType
        {
            set
            {
                _queueType = (int)value;
            }
            get
            {
                return (Battle1.QueueSteps.QueueType)_queueType;
            }
        }

        public Battle1.Neighbors direction
        {
            set
            {
                _direction = (int)value;
            }
            get
            {
                return (Battle1.Neighbors)_direction;
            }
        }

        public UnitData()
        {
        }
        
        /// <summary>
        /// lootItems and abilShotCountList get no default list, so they can reach the saver as
        /// null.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref cellId);
            saver.Add(ref currUnitCount);
            saver.Add(ref currHealth);
            saver.Add(ref prms);
            saver.Add(ref affected);
            saver.Add(ref cooldowns);
            saver.Add(ref _queueType);
            saver.Add(ref _direction);
            saver.Add(ref lootItems);
            saver.Add(ref timeDeath);
            
            // были случаи добавления в BinSaver.Reader пустого флага
            if (saver is Reader)
            {
                (saver as Reader).Add(ref flags);
            }
            else
            {
                // Only writing sends flags through ISaver.Add. A Reader is cast in the branch
                // above so that the call binds to the Reader's own overload instead.
                saver.Add(ref flags);
            }
            saver.Add(ref abilShotCountList);
            saver.Add(ref canUseCounterattack);
        }

        /// <summary>
        /// Copies the enum-backing ints directly and rebuilds every list; null loot or shot-count
        /// lists stay null in the copy.
        /// </summary>
        public ICopy getCopy()
        {
            return new UnitData()
            {
                _direction = this._direction,
                _queueType = this._queueType,
                affected = Copy.Copy.getListCopy(affected),
                cellId = this.cellId,
                cooldowns = Copy.Copy.getListCopy(cooldowns),
                currHealth = this.currHealth,
                currUnitCount = this.currUnitCount,
                prms = Copy.Copy.getListCopyStruct(prms),
                stackId = this.stackId,
                lootItems = Copy.Copy.getListCopy(lootItems),
                timeDeath = timeDeath,
                flags = (AffectedFlags)flags.getCopy(),
                abilShotCountList = Copy.Copy.getListCopy(abilShotCountList),
                canUseCounterattack = canUseCounterattack
            };
        }
    }

    public class AbilData : ICopy, IDataStruct
    {
        public uint abilityId = uint.MaxValue;
        public int remainTime;
        public uint ownerStackId;
        public bool alreadyApply;
        public bool isFriendSpell;
        public float prm1;
        public float prm2;

        public AbilData()
        {
        }

        /// <summary>
        /// Fields are streamed in declaration order, with isFriendSpell between alreadyApply and
        /// prm1.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref abilityId);
            saver.Add(ref remainTime);
            saver.Add(ref ownerStackId);
            saver.Add(ref alreadyApply);
            saver.Add(ref isFriendSpell);
            saver.Add(ref prm1);
            saver.Add(ref prm2);
        }

        public ICopy getCopy()
        {
            return new AbilData()
            {
                abilityId = this.abilityId,
                ownerStackId = this.ownerStackId,
                remainTime = this.remainTime,
                alreadyApply = this.alreadyApply,
                isFriendSpell = this.isFriendSpell,
                prm1 = this.prm1,
                prm2 = this.prm2
            };
        }

        /// <summary>
        /// isFriendSpell is not included in this text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("abilityId={0}, remainTime={1}, ownerStackId={2}, alreadyApply={3}, prm1={4}, prm2={5}",
                        this.abilityId, this.remainTime, this.ownerStackId,
                        this.alreadyApply, this.prm1, this.prm2);
        }
    }

    /// <summary>
    /// Holds one player's spell cooldowns, scroll data and count of spells used in the current
    /// round, keyed by the player's ObjectId.
    /// </summary>
    public class SpellCooldown : ICopy, IDataStruct
    {
        public ObjectId objectId = ObjectId.invalidId;
        public List<AbilCooldownData> cooldowns = new List<AbilCooldownData>();
        public List<ScrollData> scrollsData = new List<ScrollData>();
        public int countUsingSpellInCurrRound = 0;

        public SpellCooldown()
        {
        }

        public void serialize(ISaver saver)
        {
            // Only the raw ObjectId value is streamed, as in the other owner-keyed types here.
            saver.Add(ref objectId.value);
            saver.Add(ref cooldowns);
            saver.Add(ref scrollsData);
            saver.Add(ref countUsingSpellInCurrRound);
        }

        public ICopy getCopy()
        {
            return new SpellCooldown()
            {
                objectId = this.objectId,
                cooldowns = Copy.Copy.getListCopy(cooldowns),
                scrollsData = Copy.Copy.getListCopy(scrollsData),
                countUsingSpellInCurrRound = this.countUsingSpellInCurrRound
            };
        }
    }

    /// <summary>
    /// The float.Epsilon defaults keep both turn times just above zero until they are set;
    /// stratTurnServerTime starts at 0.
    /// </summary>
    public class TurnInfo : ICopy, IDataStruct
    {
        public bool alreadyMoved = false;
        public bool endStep = true;
        public float stratTurnServerTime;
        public float commonTurnTime = float.Epsilon;
        public float remainTurnTime = float.Epsilon;
        public ulong randomSeed = 0;

        public TurnInfo()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref alreadyMoved);
            saver.Add(ref endStep);
            saver.Add(ref stratTurnServerTime);
            saver.Add(ref commonTurnTime);
            saver.Add(ref remainTurnTime);
            saver.Add(ref randomSeed);
        }

        /// <summary>
        /// Copies all six fields by value, since there are no reference members to duplicate.
        /// </summary>
        public ICopy getCopy()
        {
            return new TurnInfo()
            {
                alreadyMoved = alreadyMoved,
                endStep = endStep,
                commonTurnTime = commonTurnTime,
                remainTurnTime = remainTurnTime,
                stratTurnServerTime = stratTurnServerTime,
                randomSeed = randomSeed,
            };
        }
    }

    /// <summary>
    /// Holds friend spell info for each army owner as a list of owner-and-info pairs.
    /// </summary>
    public class FriendsSpellsAllData : ICopy, IDataStruct
    {
        public class Data : ICopy, IDataStruct
        {
            public ObjectId armyOwner = ObjectId.invalidId;
            public FriendSpellsInfo info = new FriendSpellsInfo();

            public Data() { }
            public void serialize(ISaver saver)
            {
                saver.Add(ref armyOwner.value);
                saver.Add(ref info);
            }

            public ICopy getCopy()
            {
                // info is copied, so the copy and the source do not share the same
                // FriendSpellsInfo.
                return new Data()
                {
                    armyOwner = armyOwner,
                    info = info == null ? null : (FriendSpellsInfo)info.getCopy()
                };
            }
        }

        public List<Data> list = new List<Data>();

        public FriendsSpellsAllData() { }
        public void serialize(ISaver saver)
        {
            // The list is written as a whole; each Data then streams its owner id followed by its
            // info.
            saver.Add(ref list);
        }

        public ICopy getCopy()
        {
            return new FriendsSpellsAllData()
            {
                list = Copy.Copy.getListCopy(list)
            };
        }

        /// <summary>
        /// The null check covers a list that has been replaced with null after construction.
        /// </summary>
        public void clear()
        {
            if(list != null)
            {
                list.Clear();
            }
        }
    }

    /// <summary>
    /// Stores a player's ruby loot state as an int for the saver and exposes it as the enum through
    /// rubyLootState.
    /// </summary>
    public class RubyPlayerState : ICopy, IDataStruct
    {
        private int _rubyLootState;

        /// <summary>
        /// The id is kept as the raw ulong, not as an ObjectId, so the constructor unwraps it with
        /// .value.
        /// </summary>
        public ulong objectId = ObjectId.invalidId.value;

        public BattleLogic1.ArmyOwnerPlayer.RubyLootState rubyLootState
        {
            get
            {
                return (BattleLogic1.ArmyOwnerPlayer.RubyLootState)_rubyLootState;
            }
            set
            {
                _rubyLootState = (int)value;
            }
        }
        public RubyPlayerState()
        {
        }

        public RubyPlayerState(Protocol.ObjectId objectId,BattleLogic1.ArmyOwnerPlayer.RubyLootState rubyLootState)
        {
            this.objectId = objectId.value;
            this.rubyLootState = rubyLootState;
        }

        public ICopy getCopy()
        {
            return new RubyPlayerState()
            {
                objectId = this.objectId,
                rubyLootState = this.rubyLootState,
            };
        }

        /// <summary>
        /// Streams the id first, then the state as its int value.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref objectId);
            saver.Add(ref _rubyLootState);
        }
    }
}
