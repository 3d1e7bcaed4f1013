// The server stand-in's side of a battle that no player moves (a node's mob, the copy of a player in an asynchronous
// battle): each turn it asks the game's shared rules what the mover can do (the cells within its move range, the
// enemies next to them, whether its ability can be cast on them, the losses its damage would cause as the rules
// preview it) and takes the
// strongest attack it finds, else walks towards the nearest enemy (UnitStackBase.getNearestEnemy), else defends.
using System.Collections.Generic;
using Battle1;
using BattleClientProtocol;
using RPG;
using Units;

namespace GameServer
{
    public static class BattleAi
    {
        /// <summary>One turn's action of the mover, as the client would send it; null when it can do nothing.</summary>
        public static object choose(BattleArena arena)
        {
            UnitStackBase us = arena.mover;
            if (us == null || !us.canStep)
                return null;
            Dictionary<CellBase, List<int>> reachable = arena.reachable(us);
            object attack = _bestAttack(arena, us, reachable);
            if (attack != null)
                return attack;
            UnitStackBase enemy = us.getNearestEnemy();
            if (enemy != null)
            {
                CellBase best = null;
                uint bestDist = uint.MaxValue;
                foreach (KeyValuePair<CellBase, List<int>> walk in reachable)
                {
                    uint dist;
                    if (walk.Value.Count > 0 && arena.bl.arenaBoardBase.getDistanceBetweenCell(walk.Key, enemy.cell, out dist) && dist < bestDist)
                    {
                        bestDist = dist;
                        best = walk.Key;
                    }
                }
                uint now;
                if (best != null && arena.bl.arenaBoardBase.getDistanceBetweenCell(us.cell, enemy.cell, out now) && bestDist < now)
                    return new ActionMove { unitId = us.id, path = reachable[best] };
            }
            DefenceAbility defence = us.unitBase.defenceAbility;
            return defence != null ? new ActionNotmovedAttack(us.id, us.id, defence.id) : null;
        }

        // Every enemy the mover's abilities reach this turn, valued by the losses the rules expect (InteractionCalc's
        // preview of the damage, as UnitStackBase.preCalcLosses counts it); a moved attack is made from the nearest free
        // cell next to the enemy.
        private static object _bestAttack(BattleArena arena, UnitStackBase us, Dictionary<CellBase, List<int>> reachable)
        {
            object best = null;
            int bestValue = -1;
            foreach (UnitStackBase enemy in arena.stacks(e => !e.isDead && e.realSide != us.realSide && e.realSide != SideType.NEUTRAL))
            {
                foreach (AbilityBase ability in us.unitBase.abilities)
                {
                    DamageAbility damage = ability as DamageAbility;
                    if (damage == null || ability.isSpell || us.unitBase.cooldownsChecker.isInCooldown(ability.id) || ability.shotCount <= 0)
                        continue;
                    object action = null;
                    if (ability.movedAttack)
                    {
                        List<int> path = null;
                        foreach (KeyValuePair<CellBase, List<int>> walk in reachable)
                        {
                            if (walk.Key.isNeighbor(enemy.cell.id) && (path == null || walk.Value.Count < path.Count))
                                path = walk.Value;
                        }
                        if (path != null)
                            action = new ActionMovedAttack(enemy.id, us.id, ability.id, path, false);
                    }
                    else if (ability.canCast(us, enemy, arena.bl, new LinkedList<TargetData>(), false))
                        action = new ActionNotmovedAttack(enemy.id, us.id, ability.id);
                    if (action == null)
                        continue;
                    int minDamage, maxDamage, min, max;
                    InteractionCalc.preCalcDamage(us, enemy, damage, 1, 0, 1f, out minDamage, out maxDamage);
                    enemy.preCalcLosses(minDamage, maxDamage, out min, out max);
                    if (min + max > bestValue)
                    {
                        bestValue = min + max;
                        best = action;
                    }
                }
            }
            return best;
        }
    }
}
