/*
 * Decides, after a stack dies, whether the battle is over and which army owner won. In PvE battles
 * it first applies the arena's pawn rules: either the special PvE rule, or a per-side end
 * condition such as all pawns of a side dead or any one of them dead. If no pawn rule gives a
 * winner, or the battle is not PvE, it falls back to checking whether a side has no living
 * non-pawn stacks. Winners are resolved to an owner ObjectId by side, with mobs searched before
 * players.
 */
using BattleLogic1;
using Common.Logger;
using Protocol;
using Units;

namespace Battle1
{
public class PawnBattleEndChecker
{
    private BattleLogic1.BattleLogic _bl;
    private static readonly Logger _log = Logger.get(typeof(PawnBattleEndChecker));

    public PawnBattleEndChecker(BattleLogic1.BattleLogic bl)
    {
        _bl = bl;
    }

    /// <summary>
    /// Returns true when winner is valid, and byPawn tells whether a pawn rule decided it. Special
    /// PvE returns at once, so its result never reaches the default check.
    /// </summary>
    public bool isBattleNeedFinish(UnitStackBase killer, UnitStackBase dead, out ObjectId winner, out bool byPawn)
    {
        byPawn = false;
        winner = ObjectId.invalidId;

        if(_bl.isPve)
        {
            if(_bl.arenaBoardBase.specialPveBattle)
            {
                byPawn = true;
                return _checkForSpecialPve(out winner);
            }

            ArenaPawnInfo.BtlEndCond[] condArr = _bl.arenaBoardBase.pawnBattleMode;
            // condArr is indexed by side value, and the loop stops at the first side whose
            // condition yields a winner.
            for(SideType side = SideType.AGGRESSOR; side < SideType.MAX_VAL; ++side)
            {
                if(_check(out winner, killer, dead, side, condArr[(int)side]))
                {
                    byPawn = true;
                    break;
                }
            }
        }

        if(ObjectId.invalidId == winner)
        {
            _checkDefault(out winner);
        }

        return ObjectId.invalidId != winner;
    }

    /// <summary>
    /// Winner stays invalid while both sides have a living non-pawn stack; when only one side has
    /// one, that stack's owner wins.
    /// </summary>
    private void _checkDefault(out ObjectId winner)
    {
        winner = ObjectId.invalidId;

        UnitStackBase lifeAggressor = null;
        UnitStackBase lifeDefender = null;
        _bl.stackContainer.enumStacks(delegate(UnitStackBase us)
        {
            if(!us.isDead && !us.isPawn)
            {
                if(us.startSide == SideType.AGGRESSOR)
                {
                    lifeAggressor = us;
                }
                else if(us.startSide == SideType.DEFENDER)
                {
                    lifeDefender = us;
                }
                else
                {
                    _log.ErrorA("PawnBattleEndChecker._checkDefault(): found unit 'not pawn' and unknown side={0}", us.startSide);
                }

                // Once both a living aggressor and a living defender are found, the callback
                // returns true, and no winner can result.
                return (lifeAggressor != null && null != lifeDefender);
            }
            return false;
        },
        null, true);

        if(lifeAggressor == null && lifeDefender == null)
        {
            _log.ErrorA("PawnBattleEndChecker._checkDefault(): not found life aggressor or defender.");

            // With no living non-pawn stack on either side, the first player is named winner,
            // which needs at least one player in the list.
            winner = _bl.armyOwnerContainer.players[0].objectId;
        }
        else if(lifeAggressor == null)
        {
            winner = lifeDefender.owner;
        }
        else if(lifeDefender == null)
        {
            winner = lifeAggressor.owner;
        }
    }

    /// <summary>
    /// The aggressor wins when no living defender pawn and no living mob creature remain. Otherwise
    /// the defender wins when no living player creature remains. The aggressor test comes first, so
    /// it takes precedence if both hold.
    /// </summary>
    private bool _checkForSpecialPve(out ObjectId winner)
    {
        winner = ObjectId.invalidId;
        bool foundPlayerCreature = false;
        bool foundMobCreature = false;
        bool foundMobPawn = false;

        _bl.stackContainer.enumStacks(null, delegate(UnitStackBase us)
        {
            if(!us.isDead)
            {
                if(us.isPawn)
                {
                    if(us.startSide == Battle1.SideType.DEFENDER)
                    {
                        foundMobPawn = true;
                    }
                }
                else if(us.isPlayer)
                {
                    foundPlayerCreature = true;
                }
                else if(us.isMob)
                {
                    foundMobCreature = true;
                }
            }
        }, false);

        if(!foundMobPawn && !foundMobCreature)
        {
            winner = _getArmyOwnerOidByside(Battle1.SideType.AGGRESSOR);
        }
        else if(!foundPlayerCreature)
        {
            winner = _getArmyOwnerOidByside(Battle1.SideType.DEFENDER);
        }

        return (ObjectId.invalidId != winner);
    }

    private bool _check(out ObjectId winner, 
        UnitStackBase killer,
        UnitStackBase dead,
        SideType side,
        ArenaPawnInfo.BtlEndCond condition
        )
    {
        winner = ObjectId.invalidId;
        // None and MAX_VAL mean no pawn rule for this side, leaving winner invalid.
        switch(condition)
        {
            case ArenaPawnInfo.BtlEndCond.DeadAll:
                winner = _getWinnerForDeadAllCondition(killer, dead, side);
                break;

            case ArenaPawnInfo.BtlEndCond.DeadOneOf:
                winner = _getWinnerForDeadOneOfCondition(killer, dead, side);
                break;

            case ArenaPawnInfo.BtlEndCond.None:
            case ArenaPawnInfo.BtlEndCond.MAX_VAL:
                break;

            default:
                _log.ErrorA("PawnBattleEndChecker._check(): unknown condition='{0}' for side='{1}', arenaGrid={2}",
                    condition, side, _bl.arenaBoardBase.arenaGridName);
                break;
        }

        return (ObjectId.invalidId != winner);
    }

    private ObjectId _getWinnerForDeadAllCondition(UnitStackBase killer, UnitStackBase dead, SideType side)
    {
        bool isOk = false;
        // A dead pawn of the side sets isOk, and a living one clears it and returns true. A side
        // with no pawns never sets isOk, so this condition cannot end the battle for it.
        _bl.stackContainer.enumStacks(delegate(UnitStackBase us)
        {
            if(us.isPawn && side == us.startSide)
            {
                if(us.isDead)
                {
                    isOk = true;
                }
                else
                {
                    isOk = false;
                    return true;
                }
            }
            return false;
        }, 
        null, true);

        ObjectId winner = ObjectId.invalidId;
        if(isOk)
        {
            winner = _findWinner(side, killer, dead);
        }
        return winner;
    }

    private ObjectId _getWinnerForDeadOneOfCondition(UnitStackBase killer, UnitStackBase dead, SideType side)
    {
        bool isOk = false;
        // Any one dead pawn of the side is enough.
        _bl.stackContainer.enumStacks(delegate(UnitStackBase us)
        {
            if(us.isPawn && side == us.startSide && us.isDead)
            {
                isOk = true;
                return true;
            }
            return false;
        },
        null, true);

        ObjectId winner = ObjectId.invalidId;
        if(isOk)
        {
            winner = _findWinner(side, killer, dead);
        }
        return winner;
    }

    /// <summary>
    /// The side whose pawns met the condition loses, so aggressor pawns hand the win to the
    /// defender and vice versa. Neutral pawns give it to the killer's side, so killer must be
    /// non-null there.
    /// </summary>
    private ObjectId _findWinner(SideType testSide, UnitStackBase killer, UnitStackBase dead)
    {
        ObjectId winner = ObjectId.invalidId;
        if(testSide == SideType.AGGRESSOR)
        {
            winner = _getArmyOwnerOidByside(SideType.DEFENDER);
        }
        else if(testSide == SideType.DEFENDER)
        {
            winner = _getArmyOwnerOidByside(SideType.AGGRESSOR);
        }
        else if(testSide == SideType.NEUTRAL)
        {
            winner = _getArmyOwnerOidByside(killer.startSide);
        }
        return winner;
    }

    private ObjectId _getArmyOwnerOidByside(SideType sideType)
    {
        // In each list the first owner on the requested side is taken; invalidId comes back when
        // neither list has one.
        ObjectId oid = _getArmyOwnerOidBysideHelper(sideType, _bl.armyOwnerContainer.mobs);
        if(ObjectId.invalidId == oid)
        {
            oid = _getArmyOwnerOidBysideHelper(sideType, _bl.armyOwnerContainer.players);
        }

        return oid;
    }

    private ObjectId _getArmyOwnerOidBysideHelper<T>(SideType sideType, System.Collections.Generic.List<T> list) where T : ArmyOwnerBase
    {
        ObjectId oid = ObjectId.invalidId;
        if(null != list)
        {
            int count = list.Count;
            for(int i = 0; i < count; ++i)
            {
                T val = list[i];
                if(val.startSide == sideType)
                {
                    oid = val.objectId;
                    break;
                }
            }
        }

        return oid;
    }
}
}
