/*
 * Plays a chain ability's visuals, where a start target links to further targets along a left and
 * a right branch. prepareAbilityUsingData sorts the server's targets into those branches by bits
 * 8–9 of each target's chainData. interaction then animates the start, and startChainEffect
 * launches the first link effects. update must be called every frame: each time the current link
 * effect's time runs out, it animates the next target on each branch and starts the next link.
 * tryShowNext is a separate coroutine-driven path that walks UseChainData pairs the same way
 * without using update.
 */
namespace Battle
{
    using System.Collections.Generic;
    using UnityEngine;
    using Common.Logger;
	using BattleClientProtocol;
    using Units;
    using RPG;

    public class ChainAbilHelper
    {
        #region [vars]

        public readonly UnitStack stack;
        /// <summary>
        /// True while a chain started by startChainEffect is still being stepped by update.
        /// </summary>
        private bool _isJob = false;
        /// <summary>
        /// Seconds left before update advances to the next step. It is reloaded from _playItem.time
        /// after each step.
        /// </summary>
        private float _remainTime = float.Epsilon;
        /// <summary>
        /// Shared y of every link effect, taken from the start stack's effect body point so all
        /// links sit at one height.
        /// </summary>
        private float _heigth = float.Epsilon;

        private static readonly Logger _log = Logger.get(typeof(ChainAbilHelper));
        private Arena _arena = null;
        private ApplyChainAbilData _currPlayData = null;
        private PlayItem _playItem = new PlayItem();
        /// <summary>
        /// Link effect of the chain now playing, copied from ApplyChainAbilData in _startPlay and
        /// cleared by _forceEnd.
        /// </summary>
        private Object _chainEffectPrefab = null;
        private AbilityBase _currAbil;

        #endregion

        #region [class prop]

        public ChainAbilHelper(UnitStack stack)
        {
            this.stack = stack;
        }

        /// <summary>
        /// Null until setArena is called. prepareAbilityUsingData passes it to prepareTargetData.
        /// </summary>
        public Arena arena { get { return _arena; } }

        #endregion

        #region [internal]

        internal void prepareAbilityUsingData(AbilityUsingData aud, List<BattleClientProtocol.Target> listMainTargets, ChangedParamsParser.AbilityUsingType type)
        {
            // Vampiric chain abilities are only logged, and aud keeps no applyChainAbilData.
            if (aud.abil.classAbility == ClassAbility.Vampiric)
            {
                _log.Error("While not realised 'prepareAbilityUsingData' for chain+vampiric ability");
                return;
            }

            aud.applyChainAbilData = new ApplyChainAbilData();
            aud.applyChainAbilData.chainEffectPrefab = AbilityUsingHelper.getEffectPrefab(aud.abil.effectBetweenTargetForChain, true);

            // 1. найти старгет.
            Target newStart = _findStartChainTarget(listMainTargets);
            if (newStart == null)          // если нету, то добавить "фейкового"
            {
                // When no target carries the start bits, the cast target becomes the start with an
                // Ok result, so interaction still has a start to animate.
                aud.applyChainAbilData.start = new TargetData();
                aud.applyChainAbilData.start.effect = AbilityUsingHelper.getEffectPrefab(aud.abil.recieverEffect, false);
                aud.applyChainAbilData.start.stack = aud.targetCast;
                aud.applyChainAbilData.start.tryActionResult = Battle1.TryActionResult.Ok;

                aud.set();
            }

            // 2. толкнуть старт в массив, другие определить свою ветку.
            foreach(Target t in listMainTargets)
            {
                // Targets for which prepareTargetData gives null are skipped and never join a
                // branch.
                TargetData td = AbilityUsingHelper.prepareTargetData(t, stack, aud.abil, arena, type);
                if (td == null)
                    continue;
                
                AbilityUsingHelper.parseAndSetStackParams(td.stack, t.stackPrms, td);
                // A stack whose parsed count is zero is marked dead before its effect is assigned.
                if (td.stack.count == 0)
                {
                    td.stack.setDead();
                }

                td.effect = AbilityUsingHelper.getEffectPrefab(aud.abil.recieverEffect, false);
                // A real start target lands in start here. The fake start above is only made when
                // no such target exists, so the two never meet.
                _addData(td, t.chainData, aud.applyChainAbilData);

                aud.set();
            } 
        }

        /// <summary>
        /// Requires prepareAbilityUsingData to have filled applyChainAbilData; with no start it
        /// logs and leaves effectLen at float.Epsilon. Both calls below write effectLen, so the
        /// caller gets the chain length from startChainEffect.
        /// </summary>
        internal void interaction(AbilityUsingData aud, out float effectLen)
        {
            effectLen = float.Epsilon;
            ApplyChainAbilData acad = aud.applyChainAbilData;
            if (acad.start == null)
            {
                _log.Error("Can't get start target for interaction chain abil.");
                return;
            }

            // проиграть анимацию на старте.
            AbilityUsingHelper.playInteractionAnimation_old(acad.start, stack, aud.abil, out effectLen);

            // проиграть эффекты связи.
            startChainEffect(acad, aud.abil, out effectLen);
        }

        /// <summary>
        /// A chain still playing is finished at once through _forceEnd before the new one starts.
        /// Null data only stops the old chain and leaves effectLen at float.Epsilon.
        /// </summary>
        public void startChainEffect(ApplyChainAbilData data, AbilityBase abil, out float effectLen)
        {
            effectLen = float.Epsilon;

            if (_isJob)
                _forceEnd();

            if (data != null)
            {
                _startPlay(data, abil, out effectLen);
            }
        }

        /// <summary>
        /// Example: with a 0.5 s link and 0.2 s frames, the countdown goes 0.3, 0.1, -0.1, so the
        /// step fires on the third frame. The countdown then restarts from the new link's time, and
        /// the 0.1 s overshoot is dropped.
        /// </summary>
        public void update(float dTime)
        {
            if (_isJob)
            {
                _remainTime -= dTime;
                if (_remainTime <= float.Epsilon)
                {
                    if (_playNext() == true)
                    {
                        _remainTime = _playItem.time;
                    }
                    else
                    {
                        // _playNext has already animated the last targets when it returns false,
                        // so the chain ends here.
                        _isJob = false;
                    }
                }
            }
        }

        #region Arena functions

        internal void setArena(Arena arena) { this._arena = arena; }

        #endregion

#endregion

        #region [private]
        /// <summary>
        /// Resets the step index to -1 and plays the first link from the start to the head of each
        /// branch. When both branches exist, the right link's length overwrites _playItem.time.
        /// That single value times the longer branch gives the reported total: 0.5 s links with 3
        /// left and 2 right targets report 1.5 s.
        /// </summary>
        private void _startPlay(ApplyChainAbilData data, AbilityBase abil, out float effectLen)
        {
            _playItem.reset();
            _currPlayData = data;
            _currAbil = abil;
            _chainEffectPrefab = data.chainEffectPrefab;
            // Requires data.start with a stack; its body height is reused for every later link.
            _heigth = data.start.stack.player.effectBodyPoint.y;

            int lcount = 0, rcount = 0;
            if (_currPlayData.left != null && _currPlayData.left.Count > 0)
            {
                lcount = _currPlayData.left.Count;
                _playChainEff(data.start.stack, _currPlayData.left[0].stack, _heigth, out _playItem.time);
            }
            if (_currPlayData.rigth != null && _currPlayData.rigth.Count > 0)
            {
                rcount = _currPlayData.rigth.Count;
                _playChainEff(data.start.stack, _currPlayData.rigth[0].stack, _heigth, out _playItem.time);
            }

            _remainTime = _playItem.time;
            effectLen = _remainTime * Mathf.Max(lcount, rcount);
            _isJob = true;
        }

        /// <summary>
        /// The effect spawns at from's body point with y replaced by the shared height. It is
        /// converted to world space through from's transform and turned to face to.
        /// </summary>
        private void _playChainEff(UnitStack from, UnitStack to, float heigth, out float effLen)
        {
            Quaternion rot = _getRotationFromTo(from, to);

            Vector3 pos = from.player.effectBodyPoint;
            pos.y = heigth;
            Vector3 global = from.player.gameObject.transform.TransformPoint(pos);
            
            from.player.playEffectOnce(_chainEffectPrefab, global, out effLen, rot);
        }

        /// <summary>
        /// Falls back to the identity rotation when either stack is missing, since a zero-degree
        /// AngleAxis is the identity.
        /// </summary>
        private Quaternion _getRotationFromTo(UnitStack from, UnitStack to)
        {
            if (from != null && to != null)
            {
                return Quaternion.LookRotation(to.gameObj.transform.position - from.gameObj.transform.position);
            }

            return Quaternion.AngleAxis(0, Vector3.up);
        }

        /// <summary>
        /// Runs when a link's time is up. It advances the shared index, animates the target at that
        /// index on each branch, and then starts the link to the following target. Returns true
        /// only if some branch started a new link. Example: with left of 2 and right of 3, index 1
        /// animates left[1] and right[1] but links only right[1] to right[2].
        /// </summary>
        private bool _playNext()
        {
            // проиграть анимацию по ветвям.
            _playItem.index++;
            bool isPlayed = false;

            // вначале левые -> правые.
            if (_currPlayData.left != null && _playItem.index < _currPlayData.left.Count)
            {
                TargetData td = _currPlayData.left[_playItem.index];
                _play(td, false);

                // эффекты соеденения юнитов.
                if (_playItem.index + 1 < _currPlayData.left.Count)
                {
                    _playChainEff(td.stack, _currPlayData.left[_playItem.index + 1].stack, _heigth, out _playItem.time);
                    isPlayed = true;
                }
            }
            if (_currPlayData.rigth != null && _playItem.index < _currPlayData.rigth.Count)
            {
                TargetData td = _currPlayData.rigth[_playItem.index];
                _play(td, false);

                // эффекты соеденения юнитов.
                if (_playItem.index + 1 < _currPlayData.rigth.Count)
                {
                    _playChainEff(td.stack, _currPlayData.rigth[_playItem.index + 1].stack, _heigth, out _playItem.time);
                    isPlayed = true;
                }
            }

            return isPlayed;
        }

        /// <summary>
        /// Finishes a chain early. Every target after the current index on both branches is
        /// animated at once in forced mode, and then the play state is cleared. Example: at index 0
        /// with left of 3 and right of 1, left[1] and left[2] are forced and the right branch has
        /// nothing left.
        /// </summary>
        private void _forceEnd()
        {
            _isJob = false;
            if (_currPlayData != null)
            {
                if (_playItem.index >= -1)
                {
                    int llen = _currPlayData.left != null ? _currPlayData.left.Count : 0;
                    int rlen = _currPlayData.rigth != null ? _currPlayData.rigth.Count : 0;
                    // Runs until both branches are exhausted, with each branch guarded separately
                    // because they can differ in length.
                    for (int i = _playItem.index + 1; i < llen || i < rlen; i++)
                    {
                        if (i < llen)
                            _play(_currPlayData.left[i], true);
                        if (i < rlen)
                            _play(_currPlayData.rigth[i], true);
                    }

                    _playItem.reset();
                }

                _currPlayData = null;
                _currAbil = null;
                _chainEffectPrefab = null;
            }
        }

        /// <summary>
        /// Forced play strips the target's effect and its damage and death animations, so targets
        /// skipped by _forceEnd get none of these from the shared animation call.
        /// </summary>
        private void _play(TargetData td, bool bForce)
        {
            if (td != null)
            {
                if (bForce == true)
                {
                    td.effect = null;
                    td.needPlayDeathAnim = false;
                    td.needPlayDmgAnim = false;
                }
                
                float len;
                AbilityUsingHelper.playInteractionAnimation_old(td, stack, _currAbil, out len);
            }
        }

        /// <summary>
        /// Bits 8–9 of chainData hold the branch code, where 1 marks the start. Returns the first
        /// match, or null.
        /// </summary>
        private Target _findStartChainTarget(List<Target> list)
        {
            Target start = list.Find(delegate(Target t)
            {
                uint type = (t.chainData >> 8) & 0x3;
                return (type == 1);
            });
            return start;
        }
        
        /// <summary>
        /// Branch codes are 0 for not in the chain (logged and dropped), 1 for start, 2 for left
        /// and 3 for right. Example: chainData 0x0305 gives (0x0305 &gt;&gt; 8) &amp; 3 = 3, so the
        /// target goes right. Branch lists are created on first use and keep the order of
        /// listMainTargets, which is the play order.
        /// </summary>
        private void _addData(TargetData td, uint chainData, ApplyChainAbilData data)
        {
            uint chain = (chainData >> 8) & 0x3;
            if (chain == 0)
            {
                _log.Error("Find unit not chain.");
            }
            else if (chain == 1)
            {
                if (data.start != null)
                {
                    _log.Error("Find doublecate start unit for chain");
                }
                // A second start is logged but still replaces the first.
                data.start = td;
            }
            else if (chain == 2)
            {
                if (data.left == null)
                {
                    data.left = new List<TargetData>();
                }

                data.left.Add(td);
            }
            else if (chain == 3)
            {
                if (data.rigth == null)
                {
                    data.rigth = new List<TargetData>();
                }
                
                data.rigth.Add(td);
            }
        }

        #endregion

        #region [PlayItem class]
        /// <summary>
        /// time is the current link effect's length. index is the branch position last animated, -1
        /// before the first step.
        /// </summary>
        private class PlayItem
        {
            public float time = float.Epsilon;
            public int index = -1;

            public PlayItem() { }

            public void reset()
            {
                time = float.Epsilon;
                index = -1;
            }
        }
        #endregion

        #region play tree

        /// <summary>
        /// One step of the coroutine path. Step 0 links the primary target to each side of
        /// items[0]. Later steps link items[curr-1] to items[curr] on a side only when both pairs
        /// have that side. With 3 items the steps are primary to 0, 0 to 1 and 1 to 2; step 3 finds
        /// nothing and the recursion stops.
        /// </summary>
        internal void tryShowNext(int curr, AbilityUsingHelper.UseChainData data)
        {
            UnitStack l_from = null;
            UnitStack l_to   = null;
            ChangedParamsData l_data = null;

            UnitStack r_from = null;
            UnitStack r_to   = null;
            ChangedParamsData r_data = null;

            if (curr == 0)
            {
                if (data.items.Count > 0)
                {
                    AbilityUsingHelper.UseChainData.Pair pair = data.items[0];
                    if (pair.left != null)
                    {
                        l_from = data.primary.stack.unitModel;
                        l_to = pair.left.stack.unitModel;
                        l_data = pair.left.data;
                    }
                    if (pair.right != null)
                    {
                        r_from = data.primary.stack.unitModel;
                        r_to = pair.right.stack.unitModel;
                        r_data = pair.right.data;
                    }
                }
            }
            else if (curr < data.items.Count)
            {
                AbilityUsingHelper.UseChainData.Pair pre = data.items[curr - 1];
                AbilityUsingHelper.UseChainData.Pair next = data.items[curr];
                if (pre.left != null && next.left != null)
                {
                    l_from = pre.left.stack.unitModel;
                    l_to = next.left.stack.unitModel;
                    l_data = next.left.data;
                }
                if (pre.right != null && next.right != null)
                {
                    r_from = pre.right.stack.unitModel;
                    r_to = next.right.stack.unitModel;
                    r_data = next.right.data;
                }
            }

            // With no link on either side the walk ends; a side that lacks a pair once cannot
            // resume, since each link needs both neighbours.
            if (l_from == null && r_from == null)
            {
                return;
            }

            // All links use the primary target's body height, whichever side they are on.
            float heigth = data.primary.stack.unitModel.player.effectBodyPoint.y;
            float timeOut = float.Epsilon;

            if (l_from != null)
            {
                _tryShowEffectBetweenTarg(l_from, l_to, data.effectBetweenTarget, heigth, out timeOut);
            }
            if (r_from != null)
            {
                // Both sides write timeOut, so when both play, the wait uses the right effect's
                // length.
                _tryShowEffectBetweenTarg(r_from, r_to, data.effectBetweenTarget, heigth, out timeOut);
            }

            // curr is incremented before being passed, so the coroutine resumes at the next step.
            // The coroutine runs on this helper's own stack player.
            stack.player.StartCoroutine(_waitShownEffectBetweenTarg(timeOut, data, ++curr, l_to, l_data, r_to, r_data));
        }
        // Специально не выделяется _tryShowEffectBetweenTarg & _waitShownEffectBetweenTarg в отдельный класс.
        // Сейчас будем делать всех юнитом, которые будут использовать длинные атаки(луки и т.д.), 
        // то тогда будем переделывать.

        private void _tryShowEffectBetweenTarg(UnitStack from, UnitStack to, Object eff, float heigth, out float timeOut)
        {
            timeOut = float.Epsilon;

            Quaternion rot = _getRotationFromTo(from, to);
            Vector3 pos = from.player.effectBodyPoint;
            pos.y = heigth;
            Vector3 global = from.player.gameObject.transform.TransformPoint(pos);
            from.player.playEffectOnce(eff, global, out timeOut, rot);
        }

        /// <summary>
        /// Waits for the link effect to finish, plays each reached target's interaction animation
        /// with its ChangedParamsData, and then continues the walk.
        /// </summary>
        private System.Collections.IEnumerator _waitShownEffectBetweenTarg(
            float timeOut, 
            AbilityUsingHelper.UseChainData data,
            int curr,
            UnitStack l_to, ChangedParamsData l_data, 
            UnitStack r_to, ChangedParamsData r_data)
        {
            yield return new WaitForSeconds(timeOut);

            float len = float.Epsilon;
            if (l_to != null)
            {
                AbilityUsingHelper.playInteractionAnimation(data.caster, l_to.unitStackBase, data.ability, out len, l_data);
            }
            if (r_to != null)
            {
                AbilityUsingHelper.playInteractionAnimation(data.caster, r_to.unitStackBase, data.ability, out len, r_data);
            }

            tryShowNext(curr, data);
        }

        #endregion
    }
}
