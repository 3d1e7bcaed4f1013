/*
 * Holds the battle's participants in three separate lists (players, mobs and pawns), each
 * identified by objectId, and provides adding, lookup, enumeration and broadcast of per-round and
 * start-of-battle events. The add methods reject a null entry or an objectId already in the same
 * list, log an error and return false. Lookups and broadcasts always go through players first,
 * then mobs, then pawns. The properties hand out the live lists, so entries added through them
 * skip the null and duplicate checks.
 */
using System.Collections.Generic;
using Battle1;
using Common.Logger;
using Protocol;


namespace BattleLogic1
{
    public class ArmyOwnerContainer
    {
        private static readonly Logger _log = Logger.get(typeof(ArmyOwnerContainer));

        /// <summary>
        /// Created once in the constructor and never reassigned, so the properties and lookups can
        /// assume they are non-null.
        /// </summary>
        private List<ArmyOwnerMob> _mobs;
        private List<ArmyOwnerPlayer> _players;
        private List<ArmyOwnerPawn> _pawns;


        public ArmyOwnerContainer()
        {
            _init();
        }


        public List<ArmyOwnerMob> mobs
        {
            get { return _mobs; }
        }

        public List<ArmyOwnerPlayer> players
        {
            get { return _players; }
        }
        public List<ArmyOwnerPawn> pawns
        {
            get { return _pawns; }
        }


        public bool addPlayer(ArmyOwnerPlayer player)
        {
            if (player == null)
            {
                _log.Error("Try add null reference 'player' in ArmyOwnerContainer");
                return false;
            }

            // The duplicate test looks only at the players list, so an objectId already used by a
            // mob or pawn is still accepted here.
            if (getPlayer(player.objectId) != null)
            {
                _log.Error("ArmyOwnerPlayer objectId={0} already present in ArmyOwnerContainer", player.objectId);
                return false;
            }

            players.Add(player);

            return true;
        }

        public bool addMob(ArmyOwnerMob mob)
        {
            if (mob == null)
            {
                _log.Error("Try add null reference 'mob' in ArmyOwnerContainer");
                return false;
            }

            if (getMob(mob.objectId) != null)
            {
                _log.Error("ArmyOwnerMob objectId={0} already present in ArmyOwnerContainer", mob.objectId);
                return false;
            }

            mobs.Add(mob);

            return true;
        }

        public bool addPawn(ArmyOwnerPawn pawn)
        {
            if (pawn == null)
            {
                _log.Error("Try add null reference 'pawn' in ArmyOwnerContainer");
                return false;
            }

            if (getPawn(pawn.objectId) != null)
            {
                _log.Error("ArmyOwnerPawn objectId={0} already present in ArmyOwnerContainer", pawn.objectId);
                return false;
            }

            pawns.Add(pawn);

            return true;
        }

        public ArmyOwnerPlayer getPlayer(ObjectId objectId)
        {
            // List.Find returns the first match or null when none matches, which is what the add
            // methods treat as "not present".
            return _players.Find(pl => objectId == pl.objectId);
        }

        public ArmyOwnerMob getMob(ObjectId objectId)
        {
            return _mobs.Find(m => objectId == m.objectId);
        }

        public ArmyOwnerPawn getPawn(ObjectId objectId)
        {
            return _pawns.Find(p => objectId == p.objectId);
        }

        /// <summary>
        /// Search order decides the result when the same objectId exists in more than one list: a
        /// player wins over a mob, and a mob over a pawn. Returns null if no list contains the id.
        /// </summary>
        public ArmyOwnerBase getArmyOwnerById(ObjectId objectId)
        {
            ArmyOwnerBase aob = (ArmyOwnerBase)getPlayer(objectId);

            if (aob == null)
            {
                aob = getMob(objectId);

                if (aob == null)
                {
                    aob = getPawn(objectId);
                }
            }

            return aob;
        }


        public void enumPlayer(System.Action<ArmyOwnerPlayer> action)
        {
            _enumList(_players, action);
        }

        public void enumMob(System.Action<ArmyOwnerMob> action)
        {
            _enumList(_mobs, action);
        }

        public void enumPawn(System.Action<ArmyOwnerPawn> action)
        {
            _enumList(_pawns, action);
        }

        /// <summary>
        /// Unlike the typed enum methods, this does not pass through _enumList, so a null action is
        /// not filtered out here.
        /// </summary>
        public void enumAll(System.Action<ArmyOwnerBase> action)
        {
            _players.ForEach(p => action(p));
            _mobs.ForEach(m => action(m));
            _pawns.ForEach(p => action(p));
        }


        /// <summary>
        /// Relies on enumAll, so every player, then every mob, then every pawn receives onNewRound
        /// in that order.
        /// </summary>
        public void newRound()
        {
            enumAll(aob => aob.onNewRound());
        }

        /// <summary>
        /// Maps one side to the other: DEFENDER searches for the first player whose startSide is
        /// AGGRESSOR. Any other side value returns null without searching.
        /// </summary>
        public ArmyOwnerPlayer findPlayerByOppositeSide(SideType side)
        {
            SideType findedSide = SideType.MAX_VAL;
            if (side == SideType.AGGRESSOR)
            {
                findedSide = SideType.DEFENDER;
            }
            else if (side == SideType.DEFENDER)
            {
                findedSide = SideType.AGGRESSOR;
            }
            else
            {
                return null;   
            }

            return _players.Find(pl => pl.startSide == findedSide);
        }


        //BATTLE SPECIFIC
        public void activateStartSpellCooldowns(BattleMode battleMode)
        {
            enumAll(aob => aob.activateStartSpellCooldowns(battleMode));
        }

        /// <summary>
        /// Returns the first player whose objectId differs from the given one. With players [A, B]
        /// and id A it yields B. With one or zero players it yields null. If the id belongs to
        /// nobody, it yields the first player.
        /// </summary>
        public ArmyOwnerPlayer getPlayerOpponent(ObjectId playerObjectId)
        {
            ArmyOwnerPlayer enemy = null;
            for (int i=0; i < _players.Count; i++)
            {
                ArmyOwnerPlayer player = _players[i];

                if (playerObjectId != player.objectId)
                {
                    enemy = player;
                    break;
                }
            }

            return enemy;
        }


        private void _init()
        {
            _mobs = new List<ArmyOwnerMob>();
            _players = new List<ArmyOwnerPlayer>();
            _pawns = new List<ArmyOwnerPawn>();
        }

        /// <summary>
        /// A null action is silently ignored, so enumPlayer, enumMob and enumPawn do nothing
        /// instead of calling ForEach with it.
        /// </summary>
        private void _enumList<T>(List<T> list, System.Action<T> action)
        {
            if (action == null)
            {
                return;
            }

            list.ForEach(action);
        }
    }
}
