/*
 * Builds and plays animation sequences for one unit stack. createChain turns a cell path into a
 * linked list of AnimClip steps: rotations, start/move/turn/stop, an attack or effect, and a final
 * idle. playChain queues every clip on the AnimationPlayer with the _startAnim and _endAnim
 * callbacks, which move the _currPlayedClip cursor through the list. On each start the stack is
 * placed on the clip's cell and given its direction and rotation. After the last clip ends,
 * _endPlayCain marks an empty stack dead, notifies the listener and command manager, and clears
 * the chain. With force set, playOnce fast-forwards the remaining clips before playing a single
 * animation.
 */
using System.Collections.Generic;
using BattleLogic1;
using Battle1;
using Common.Logger;
using UnityEngine;

namespace Battle
{
    public class AnimationManager
    {
        public readonly AnimationPlayer player;
        public UnitStack stack { get { return player.stack; } }
        /// <summary>
        /// Set when playChain queues at least one clip. _endPlayCain clears it right after calling
        /// commandManager.ended(), so that call happens once per played chain.
        /// </summary>
        public bool needNotifyCmdMngr { get; set; }
        /// <summary>
        /// Only the constructor assigns it, because the setter is private.
        /// </summary>
        public InteractionData interactionData { get; private set; }

        private static readonly Logger _log = Logger.get(typeof(AnimationManager));
        /// <summary>
        /// The chain being played and the cursor into it. A null cursor with a non-null chain means
        /// no clip has started yet; _startAnim then takes the chain's first node.
        /// </summary>
        private LinkedList<AnimClip> _playedChain;
        private LinkedListNode<AnimClip> _currPlayedClip;

        public AnimationManager(AnimationPlayer player)
        {
            this.player = player;
            interactionData = new InteractionData();
        }

        /// <summary>
        /// Queues every clip with the start/end callbacks and returns true if the player accepted
        /// at least one. The cursor is reset so the first _startAnim begins at chain.First. The
        /// chain is stored even if nothing was accepted.
        /// </summary>
        public bool playChain(LinkedList<AnimClip> chain)
        {
            _playedChain = chain;
            _currPlayedClip = null;
            bool playedAnims = false;
            foreach (AnimClip animClip in chain)
            {
                // The callbacks receive no clip reference. They rely on _currPlayedClip matching
                // the clip being played, which is why clips are queued in chain order.
                if (player._play(animClip.animName, _startAnim, _endAnim, false))
                {
                    playedAnims = true;
                    needNotifyCmdMngr = true;
                }
            }
            // The listener is told that animation started only once per chain, not once per clip.
            if (playedAnims && null != stack.stackAnimationListener) stack.stackAnimationListener.Invoke(stack.id, true);
            return playedAnims;
        }

        /// <summary>
        /// Without force, the animation is just handed to the player with no callbacks. With force
        /// and a chain in progress, _startAnim is applied to each remaining clip without animating,
        /// leaving the stack on the last clip's cell and direction.
        /// </summary>
        public void playOnce(string animName, bool force)
        {
            if (force && null != _currPlayedClip)
            {
                player.resetSmoothRotation();
                AnimationState animStat = new AnimationState();
                while (null != _currPlayedClip)
                {
                    // The AnimationState argument is ignored by _startAnim, so a fresh instance is
                    // enough.
                    _startAnim(animStat);
                    player.resetSmoothRotation();
                    _currPlayedClip = _currPlayedClip.Next;
                }
            }
            player._play(animName, null, null, force);
            // This runs even when no chain was active. It can then still mark a zero-count stack
            // dead and fire the listener with false, but it calls commandManager.ended() only if
            // needNotifyCmdMngr is set.
            if (force) _endPlayCain();
        }

        /// <summary>
        /// path[0] must be the stack's cell. The last cell is the target unless onlyMove. Paths of
        /// two cells are handled as a pawn action, a self effect (same cell twice), a neighbor
        /// attack, or a ranged attack. Longer paths move along every cell but the last, then attack
        /// the last. For example, [A,B,C,T] moves A→B→C and attacks T from C.
        /// </summary>
        public bool createChain(List<Cell> path, bool onlyMove, out LinkedList<AnimClip> chain, string attackAnimName)
        {
            if (path.Count < 2)
            {
                chain = null;
                return false;
            }
            // A pawn never walks along a path, so exactly a source and a target are accepted.
            if (stack.unitStackBase.isPawn && path.Count != 2)
            {
                _log.Error("AnimationManager.createChain(): for pawn list cells should be 'length==2' creatureId={0}", stack.unitStackBase.unitBase.creatureId);
                chain = null;
                return false;
            }

            if (onlyMove) return _createMoveChain(path, out chain);

            var targetCell = path[path.Count - 1];
            if (path.Count == 2)
            {
                if (stack.unitStackBase.isPawn && !stack.isPawnCanRotate)
                    return _createPawnAttack(path, out chain, attackAnimName);

                if (path[0].id == path[1].id)
                    return _createSelfAffectChain(path[0], out chain, attackAnimName);

                return path[0].isNeighbor(path[1])
                           ? _createNeighborAttackChain(path[0], targetCell, out chain, attackAnimName)
                           : _createDistanceAttackChain(path[0], targetCell, out chain, attackAnimName);
            }
            // Drops the target. A 4-cell path gives a 3-cell move path, which still has the two
            // cells _addMoveChain needs.
            List<Cell> movePath = path.GetRange(0, path.Count - 1);
            return _createMoveAttackChain(movePath, targetCell, out chain, attackAnimName);
        }

        public void resetAbilityUsingData()
        {
            player.abilityUsingData.reset();
        }

        /// <summary>
        /// Puts the stack onto the clip's play cell and, unless notChangeDir is set, onto its
        /// starting direction. setDirBeforePlay is added to the yaw in degrees, and a non-NaN
        /// addAngle starts a smooth rotation on the player.
        /// </summary>
        private void _startAnim(AnimationState anim)
        {
            if (null != _playedChain)
            {
                if (null == _currPlayedClip) _currPlayedClip = _playedChain.First;
                AnimClip animClip = _currPlayedClip.Value;
                stack.setCell(animClip.cellPlay);
                if (!animClip.notChangeDir) stack.visualDir = animClip.dirBeforePlay;
                if (!float.IsNaN(animClip.setDirBeforePlay))
                {
                    var rot = stack.gameObj.transform.rotation.eulerAngles;
                    rot.y += animClip.setDirBeforePlay;
                    stack.gameObj.transform.rotation = Quaternion.Euler(rot);
                }

                if (!float.IsNaN(animClip.addAngle)) player.setSmoothRotation(animClip);
            }
        }

        /// <summary>
        /// Runs after every clip. It advances the cursor, and stepping past the last node finishes
        /// the chain.
        /// </summary>
        private void _endAnim(AnimationState anim)
        {
            player.resetSmoothRotation();
            if (null != _currPlayedClip)
            {
                _currPlayedClip = _currPlayedClip.Next;
                if (null == _currPlayedClip) _endPlayCain();
            }
        }

        /// <summary>
        /// The dead check comes before the listener call, so the listener sees the final state. The
        /// cursor and chain are cleared so later callbacks do nothing.
        /// </summary>
        private void _endPlayCain()
        {
            if (null != stack)
            {
                if (0 == stack.count) stack.setDead();
                if (null != stack.stackAnimationListener) stack.stackAnimationListener.Invoke(stack.id, false);
                _currPlayedClip = null;
                _playedChain = null;
                if (needNotifyCmdMngr) { needNotifyCmdMngr = false; player.arena.commandManager.ended(); }
                resetAbilityUsingData();
            }
        }

        #region chain creators

        /// <summary>
        /// Ends with an idle facing the stop clip's direction.
        /// </summary>
        private bool _createMoveChain(List<Cell> path, out LinkedList<AnimClip> chain)
        {
            chain = new LinkedList<AnimClip>();
            if (_addMoveChain(path, chain)) return _addIdle(chain);
            return false;
        }

        /// <summary>
        /// Keeps the stack's current facing: the effect clip and the idle both use visualDir, and
        /// no rotation is added.
        /// </summary>
        private bool _createSelfAffectChain(Cell cell, out LinkedList<AnimClip> chain, string attackAnimName)
        {
            chain = new LinkedList<AnimClip>();
            Neighbors currDir = stack.visualDir;
            var affectAnimClip = new AnimClip();
            affectAnimClip.animName = attackAnimName;
            affectAnimClip.dirBeforePlay = currDir;
            affectAnimClip.dirAfterPlay = currDir;
            affectAnimClip.cellPlay = cell;
            affectAnimClip.cellAfterPlay = cell;
            chain.AddLast(affectAnimClip);

            return _addIdle(chain, currDir);
        }

        /// <summary>
        /// The length is checked again here, although createChain already enforces it for pawns.
        /// </summary>
        private bool _createPawnAttack(List<Cell> path, out LinkedList<AnimClip> chain, string attackAnimName)
        {
            if (path.Count != 2)
            {
                _log.Error("AnimationManager._createPawnAttack(): incorrect path (2 != path.Count) for pawn attack.");
                chain = null;
                return false;
            }

            return _createSelfAffectChain(path[0], out chain, attackAnimName);
        }

        /// <summary>
        /// getNearestDir gives the nearest of the stack's directions and a leftover angle, with
        /// MAX_VAL meaning failure. The stack first turns to that direction. If a leftover angle
        /// remains, the order is: extra turn, attack, turn back by -angle, then idle in newDir.
        /// </summary>
        private bool _createDistanceAttackChain(Cell source, Cell target, out LinkedList<AnimClip> chain, string attackAnimName)
        {
            chain = new LinkedList<AnimClip>();

            Neighbors dir = stack.visualDir;
            float angle;
            Neighbors newDir = NeighborsMath.getNearestDir(source, target, out angle);
            // When the leftover angle equals this fixed constant, it is set to NaN so no extra
            // turn clips are added.
            if (Geometry.equals(angle, 0.08726646f)) angle = float.NaN;
            if (newDir == Neighbors.MAX_VAL)
            {
                _log.ErrorA("Error 'getNearestDirToCell(srcDir={0}, targetCellId={1})'", dir, target.id);
                return false;
            }

            if (dir != newDir)
            {
                if (!_addRotateToDirNeighbor(newDir, dir, chain, source))
                {
                    _log.ErrorA("Error '_addRotateToDirNeighbor(newDir={0}, currDir={1})'", newDir, dir);
                    return false;
                }
            }

            bool isAddRotate = !float.IsNaN(angle);
            if (isAddRotate) _addAddRotate(angle, chain, source, newDir);

            var abilAnimClip = new AnimClip();
            abilAnimClip.animName = attackAnimName;
            abilAnimClip.dirBeforePlay = newDir;
            abilAnimClip.dirAfterPlay = newDir;
            abilAnimClip.cellPlay = source;
            abilAnimClip.cellAfterPlay = source;
            if (isAddRotate)
            {
                abilAnimClip.notChangeDir = true;
                // A positive leftover angle gives -60, otherwise 60. _startAnim adds this to the
                // yaw, and notChangeDir stops visualDir from overriding it.
                abilAnimClip.setDirBeforePlay = 60 * (angle > 0f ? -1 : 1);
            }
            chain.AddLast(abilAnimClip);

            if (isAddRotate)
            {
                // The turn-back clip's direction is MAX_VAL. notChangeDir stops _startAnim from
                // writing that into visualDir, and the idle below gets newDir explicitly.
                var backAnimClip = _addAddRotate(-angle, chain, source, Neighbors.MAX_VAL);
                backAnimClip.notChangeDir = true;
            }

            return _addIdle(chain, newDir);
        }

        /// <summary>
        /// A positive angle picks "contra", otherwise "clock". The clip stays on the source cell,
        /// and the clip is returned so the caller can adjust it.
        /// </summary>
        private AnimClip _addAddRotate(float addAngle, LinkedList<AnimClip> chain, Cell source, Neighbors dirBeforePlay)
        {
            var backAnimClip = new AnimClip();
            backAnimClip.animName = addAngle > 0f ? "contra" : "clock";
            backAnimClip.dirBeforePlay = dirBeforePlay;
            backAnimClip.dirAfterPlay = dirBeforePlay;
            backAnimClip.cellPlay = source;
            backAnimClip.cellAfterPlay = source;
            backAnimClip.addAngle = addAngle;
            chain.AddLast(backAnimClip);
            return backAnimClip;
        }

        /// <summary>
        /// Turns to face the neighbor, attacks, then idles in the attack's direction.
        /// </summary>
        private bool _createNeighborAttackChain(Cell source, Cell target, out LinkedList<AnimClip> chain, string attackAnimName)
        {
            chain = new LinkedList<AnimClip>();
            if (_addNeighborAttackChain(source, target, chain, attackAnimName)) return _addIdle(chain);
            return false;
        }

        /// <summary>
        /// The attack is made from the last move cell. _addNeighborAttackChain reads the facing
        /// from the move's final clip.
        /// </summary>
        private bool _createMoveAttackChain(List<Cell> movePath, Cell target, out LinkedList<AnimClip> chain,
                string attackAnimName)
        {
            chain = new LinkedList<AnimClip>();
            if (!_addMoveChain(movePath, chain))
            {
                _log.ErrorA("Can't create move chain, cells:{0}", Cell.getStrIds(movePath));
                return false;
            }

            if (_addNeighborAttackChain(movePath[movePath.Count - 1], target, chain, attackAnimName)) return _addIdle(chain);
            return false;
        }

        #endregion chain creators

        #region add clips

        /// <summary>
        /// Needs at least two cells, starting at the stack's cell. The stack first turns to face
        /// movePath[1]. Then the first cell gives "start", middle cells give a move or turn, and
        /// the last gives "stop". For [A,B,C] that is start A→B, then move/lturn/rturn B→C, then
        /// stop at C.
        /// </summary>
        private bool _addMoveChain(List<Cell> movePath, LinkedList<AnimClip> chain)
        {
            _log.Assert(null != movePath, "Need comment");
            _log.Assert(null != movePath[0] && movePath[0].id == stack.cell.id, "Need comment");

            if (!_addRotateToNeighbor(movePath[0], movePath[1], stack.visualDir, chain))
            {
                _log.ErrorA("Can't create rotare before start, current direction:{0} cells:{1}",
                            stack.visualDir.ToString(), Cell.getStrIds(movePath));
                return false;
            }

            for (int i = 0; i < movePath.Count; ++i)
            {
                Cell curr = movePath[i];
                Cell next = null;
                if (movePath.Count != (i + 1))
                    next = movePath[i + 1];

                AnimClip clip;
                if (0 == i)
                    clip = _getStart(curr, next, (null == chain.Last ? null : chain.Last.Value));
                else
                    if (null == next)
                        clip = _getStop(curr, chain.Last.Value);
                    else
                        clip = _getMove(curr, next, chain.Last.Value);

                if (null == clip)
                {
                    // Any null clip aborts the whole chain.
                    _log.ErrorA("Can't create move from({0}) to({1}), cells:{2}",
                                curr.id, next.id, Cell.getStrIds(movePath));
                    return false;
                }
                chain.AddLast(clip);
            }
            // Returns whether the chain holds any clip.
            return (0 != chain.Count);
        }

        /// <summary>
        /// Stays on the cell and keeps the previous clip's end direction.
        /// </summary>
        private AnimClip _getStop(Cell curr, AnimClip animClip)
        {
            _log.Assert(null != animClip, "Need comment");
            return new AnimClip() { animName = "stop", cellPlay = curr, cellAfterPlay = curr,
                                    dirBeforePlay = animClip.dirAfterPlay, dirAfterPlay = animClip.dirAfterPlay };
        }

        /// <summary>
        /// "start" moves from curr to next without turning, so the unit must already face next. The
        /// initial turn in _addMoveChain ensures this, and otherwise null is returned.
        /// </summary>
        private AnimClip _getStart(Cell curr, Cell next, AnimClip animClip)
        {
            if (null == animClip)
            {
                animClip = new AnimClip();
                animClip.cellAfterPlay = animClip.cellPlay = curr;
                animClip.dirAfterPlay = animClip.dirBeforePlay = this.stack.visualDir;
            }
            // neighborIds is indexed by the direction's enum value.
            if (curr.neighborIds[(int)animClip.dirAfterPlay] != next.id)
            {
                _log.ErrorA("Error calculate start animation.");
                return null;
            }
            return new AnimClip() { animName = "start", cellPlay = curr, cellAfterPlay = next,
                                    dirBeforePlay = animClip.dirAfterPlay, dirAfterPlay = animClip.dirAfterPlay };
        }

        /// <summary>
        /// Compares the direction to next with the previous clip's end direction. A delta of -1
        /// gives "lturn", 0 gives "move", 1 gives "rturn", and any larger turn returns null, which
        /// aborts the move chain.
        /// </summary>
        private AnimClip _getMove(Cell curr, Cell next, AnimClip animClip)
        {
            _log.Assert(null != animClip, "Need comment");
            // Each step must begin where the previous clip left the unit.
            _log.Assert(animClip.cellAfterPlay.id == curr.id, "Need comment");

            Neighbors dir;
            if (!curr.getDirToNeighbor(next, out dir))
            {
                _log.ErrorA("Can't get neighbor from cell({0}), to cell({1}) for unitId={2}", curr.id, next.id, stack.id);
                return null;
            }

            int deltaDir = NeighborsMath.deltaDir(animClip.dirAfterPlay, dir);
            string animName = string.Empty;
            switch (deltaDir)
            {
                case -1:
                    animName = "lturn";
                    break;
                case 0:
                    animName = "move";
                    break;
                case 1:
                    animName = "rturn";
                    break;
                default:
                    return null;
            }

            return new AnimClip() { animName = animName, dirBeforePlay = animClip.dirAfterPlay, dirAfterPlay = dir, cellPlay = curr, cellAfterPlay = next };
        }

        /// <summary>
        /// Fails if target is not a neighbor of src.
        /// </summary>
        private bool _addRotateToNeighbor(Cell src, Cell target, Neighbors currDir, LinkedList<AnimClip> chain)
        {
            Neighbors newDir;
            if (!src.getDirToNeighbor(target, out newDir))
            {
                _log.ErrorA("Can't get neighbor cell({0}) for unitId={1}", target.id, stack.id);
                return false;
            }
            return _addRotateToDirNeighbor(newDir, currDir, chain, src);
        }

        /// <summary>
        /// A delta of 0 adds nothing, ±1 adds one "contra"/"clock" clip, and ±3 adds "slew". For
        /// ±2, "2contra"/"2clock" is used if the player has it. Otherwise two single-step clips
        /// pass through inc(currDir, factor). For example, delta 2 without "2clock" gives two
        /// "clock" clips: currDir→inc(currDir,1)→newDir.
        /// </summary>
        private bool _addRotateToDirNeighbor(Neighbors newDir, Neighbors currDir, LinkedList<AnimClip> chain, Cell src)
        {
            int deltaDir = NeighborsMath.deltaDir(currDir, newDir);
            string animName = string.Empty;
            bool isDoubleRotate = false;
            int factor = 0;
            switch (deltaDir)
            {
                case 0: return true;
                case -1: animName = "contra"; break;
                case -2:
                    animName = "2contra";
                    isDoubleRotate = !player.isPresent(animName);
                    if (isDoubleRotate)
                    {
                        animName = "contra";
                        factor = -1;
                    }
                    break;
                case 1: animName = "clock"; break;
                case 2:
                    animName = "2clock";
                    isDoubleRotate = !player.isPresent(animName);
                    if (isDoubleRotate)
                    {
                        animName = "clock";
                        factor = 1;
                    }
                    break;
                case -3: case 3: animName = "slew"; break;
                default:
                    _log.ErrorA("Invalid delta direction from:{0} - to:{1}, unitId={2}", currDir, newDir, stack.id);
                    return false;
            }

            var clip = new AnimClip();
            if (isDoubleRotate)
            {
                clip.animName = animName;
                clip.dirBeforePlay = currDir;
                clip.dirAfterPlay = NeighborsMath.inc(currDir, factor);
                clip.cellPlay = src;
                clip.cellAfterPlay = src;
                chain.AddLast(clip);

                clip = new AnimClip();
                clip.animName = animName;
                clip.dirBeforePlay = NeighborsMath.inc(currDir, factor);
                clip.dirAfterPlay = newDir;
                clip.cellPlay = src;
                clip.cellAfterPlay = src;
                chain.AddLast(clip);
            }
            else
            {
                clip.animName = animName;
                clip.dirBeforePlay = currDir;
                clip.dirAfterPlay = newDir;
                clip.cellPlay = src;
                clip.cellAfterPlay = src;
                chain.AddLast(clip);
            }

            return true;
        }

        private bool _addNeighborAttackChain(Cell source, Cell target, LinkedList<AnimClip> chain, string attackAnimName)
        {
            // After a move, the facing comes from the chain's last clip, because visualDir does
            // not change until the clips play.
            Neighbors dir = stack.visualDir;
            if (null != chain.Last) dir = chain.Last.Value.dirAfterPlay;
            if (!_addRotateToNeighbor(source, target, dir, chain)) return false;
            // Read again so the attack uses the direction after any turn. If no turn was added,
            // the previous value is kept.
            if (null != chain.Last) dir = chain.Last.Value.dirAfterPlay;

            var clip = new AnimClip();
            clip.animName = attackAnimName;
            clip.dirBeforePlay = dir;
            clip.dirAfterPlay = dir;
            clip.cellPlay = source;
            clip.cellAfterPlay = source;
            chain.AddLast(clip);

            return true;
        }

        /// <summary>
        /// Adds an idle on the last clip's play cell, facing that clip's end direction. Returns
        /// false when the chain is empty.
        /// </summary>
        private bool _addIdle(LinkedList<AnimClip> chain)
        {
            AnimClip last = _extractAnimClip(chain);
            if (null == last)
            {
                return false;
            }
            chain.AddLast(_createIdle(last, last.dirAfterPlay));
            return true;
        }

        /// <summary>
        /// Used when the last clip's end direction can't be used, such as the turn-back clip with
        /// MAX_VAL after a ranged attack.
        /// </summary>
        private bool _addIdle(LinkedList<AnimClip> chain, Neighbors newDir)
        {
            AnimClip last = _extractAnimClip(chain);
            if (null == last) return false;

            chain.AddLast(_createIdle(last, newDir));
            return true;
        }

        /// <summary>
        /// Asserts the direction index is below 6. The idle uses the last clip's cellPlay, which
        /// for stop, attack and effect clips equals cellAfterPlay.
        /// </summary>
        private AnimClip _createIdle(AnimClip last, Neighbors newDir)
        {
            _log.Assert(null != last, "Need comment");
            _log.Assert((int)newDir < 6, "Need comment");
            return new AnimClip() { animName = "idle", dirBeforePlay = newDir, dirAfterPlay = newDir,
                                    cellPlay = last.cellPlay, cellAfterPlay = last.cellPlay };
        }

        /// <summary>
        /// Returns the chain's last clip, or null for a null or empty chain. Callers turn that null
        /// into a false result.
        /// </summary>
        private AnimClip _extractAnimClip(LinkedList<AnimClip> chain)
        {
            _log.Assert(null != chain, "Created animation chain can't be null.");
            if (null == chain)
                return null;
            AnimClip last = (null == chain.Last ? null : chain.Last.Value);
            _log.Assert(null != last, "Last animation clip can't be null.");
            return last;
        }
        #endregion add clips
    }
}
