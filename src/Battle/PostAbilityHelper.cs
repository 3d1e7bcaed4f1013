/*
 * Plays a unit stack's queued post-ability results one at a time, each after the previous effect
 * has finished. setPostAbilityData hands in a list and the length of the effect currently showing.
 * update counts that time down and then plays the first entry: effect prefab, chat log, fly text,
 * death animation and control-effect visual. It removes that entry and then waits for the length
 * of the new effect. If a new list arrives while one is still running, the rest of the old list is
 * applied at once, but without its effect prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using RPG;

namespace Battle
{
    public class PostAbilityData
    {
        public Object effectPrefab;

        public ChangedParamsData logs;

        public RPG.AbilityBase ability;

        public bool isDead;
    }

    public class PostAbilityHelper
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(PostAbilityHelper));

        public readonly UnitStack stack;

        private bool _isJob = false;

        private float _remainTime = float.Epsilon;

        private LinkedList<PostAbilityData> _listData = new LinkedList<PostAbilityData>();

        private static Common.Logger.Logger _logger
        {
            get
            {
                return _log;
            }
        }

        public PostAbilityHelper(UnitStack  stack)
        {
            this.stack = stack;
        }

        /// <summary>
        /// The list is kept by reference and drained with Remove, so the caller's list empties as
        /// entries play. A null or empty list leaves the helper idle.
        /// </summary>
        public void setPostAbilityData(LinkedList<PostAbilityData> list, float currEffectLen)
        {
            if (_isJob)
            {
                _forcePlayAll();
                _listData = null;
                _isJob = false;
            }

            if (list != null && list.Count > 0)
            {
                _listData = list;
                _isJob = true;
                _remainTime = currEffectLen;
            }
        }

        /// <summary>
        /// Example: currEffectLen 0.8 and three entries whose effects last 0.5 each play at about
        /// 0.8, 1.3 and 1.8 seconds. The update after the list empties ends the job.
        /// </summary>
        public void update(float dTime)
        {
            if (_isJob)
            {
                _remainTime -= dTime;
                if (_remainTime <= float.Epsilon)
                {
                    _playOnce();
                }
            }
        }

        private void _playOnce()
        {
            if (_listData == null ||
                _listData.Count == 0)
            {
                _listData = null;
                _isJob = false;
            }
            else
            {
                var nodeData = _listData.First;

                if (nodeData == null)
                {
                    _isJob = false;
                    _remainTime = float.Epsilon;
                    _listData = null;
                    return;
                }

                // play
                if (null == nodeData.Value.effectPrefab)
                {
                    // With no prefab there is no wait, so the next entry plays on the next update.
                    _remainTime = float.Epsilon;
                }
                else
                {
                    // The out argument sets the wait before the next entry.
                    stack.player.playEffectOnce(nodeData.Value.effectPrefab, stack.getPointEffectTarget(nodeData.Value.ability), out _remainTime);
                }

                if (nodeData.Value.logs != null)
                {
                    stack.showLogChat(nodeData.Value.logs.forLog);
                    stack.showFlyText(nodeData.Value.logs.forFlyText);
                }

                if (nodeData.Value.isDead)
                {
                    stack.manager.playOnce("death", true);
                }

                //show rootStunEffect
                stack.player.rootStunShockManager.showPermanentAffected(nodeData.Value.ability);

                _listData.Remove(nodeData);
            }
        }

        private void _forcePlayAll()
        {
            if (_isJob && _listData != null)
            {
                for (var node = _listData.First; node != null; node = node.Next)
                {
                    if (node.Value.logs != null)
                    {
                        stack.showLogChat(node.Value.logs.forLog);
                        stack.showFlyText(node.Value.logs.forFlyText);
                    }

                    if (node.Value.isDead)
                    {
                        // The second argument to playOnce is true only while the idle animation is
                        // playing.
                        bool forceTime = stack.player.animation.IsPlaying("idle");

                        stack.manager.playOnce("death", forceTime);
                    }

                    //show FORCE rootStunEffect
                    stack.player.rootStunShockManager.showPermanentAffected(node.Value.ability);
                }
            }
        }
    }
}
