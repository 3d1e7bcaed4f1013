/*
 * Drives two kinds of visual effects for one AnimationPlayer. Timed effects come in from playAuto
 * as lists of existing scene objects. Each update counts down their start delay, switches the
 * objects on, then counts down their lifetime, switches them off and drops the record, so update
 * must run every frame. Permanent effects are spawned from a prefab by playPermanentFromPrefab,
 * which returns an integer id. Such an effect stays until stopPermanentEffect is called with that
 * id, which stops its particle emitters and destroys the instance after the longest particle
 * lifetime.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battle
{
    public class EffectsPlayer
    {
        /// <summary>
        /// Returned by playPermanentFromPrefab when nothing was spawned. _getNextId never issues
        /// it, and _findPermanentEffect treats it as not found.
        /// </summary>
        public const int invalidEffectId = -1;

        /// <summary>
        /// Last id handed out; the first id issued is 1.
        /// </summary>
        private int _nextId;

        private AnimationPlayer _player;
        
        //типо стэк, так как эффекты обычной анимации хронологически идут
        private LinkedList<PlayDataAuto> _playsAutoEff = new LinkedList<PlayDataAuto>();

        private LinkedList<PlayDataPermanent> _playsPermanentEff = new LinkedList<PlayDataPermanent>();

        public EffectsPlayer(AnimationPlayer player)
        {
            this._player = player;
        }

        /// <summary>
        /// Walks the timed list once per frame. When _updateEffectTimes reports an effect finished,
        /// the next node is read before the current one is removed, so the removal does not end the
        /// walk.
        /// </summary>
        public void update(float dTime)
        {
            if (_playsAutoEff.Count > 0)
            {
                var node = _playsAutoEff.First;

                while (node != null)
                {
                    if (_updateEffectTimes(node.Value, dTime))
                    {
                        node = node.Next;
                    }
                    else
                    {
                        var nodeDel = node;

                        node = node.Next;

                        _playsAutoEff.Remove(nodeDel);

                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Null data or a null effects list is ignored. An entry is queued only if its record was
        /// built without error, so a null entry logs an error and is skipped.
        /// </summary>
        public void playAuto(AnimEffectData data)
        {
            if (data != null && data.effects != null)
            {
                foreach (var item in data.effects)
                {
                    var pd = new PlayDataAuto(item);
                    if (pd.isOk)
                    {
                        _playsAutoEff.AddLast(pd);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown or invalid id only logs an error. The record is removed at once, but the
        /// GameObject lives on for timeToDeath seconds.
        /// </summary>
        public void stopPermanentEffect(int id)
        {
            var item = _findPermanentEffect(id);

            if (item != null)
            {
                if (item.emitters != null && item.emitters.Length > 0)
                {
                    // выключаем все партиклы
                    foreach (var item2 in item.emitters)
                    {
                        if (item2)
                        {
                            item2.emit = false;
                        }
                    }
                }
                
                // после таймаута на самоуничтожение, для того чтобы все партиклы наиграли до конца.
                GameObject.DestroyObject(item.instance, item.timeToDeath);

                _playsPermanentEff.Remove(item);
            }
            else
            {
                Debug.LogError("Can't find played permanent effect by id.");
            }
        }

        /// <summary>
        /// deltaPoint is an offset in the player's local space, and TransformPoint turns it into a
        /// world position; the instance takes the player's rotation. Returns invalidEffectId if the
        /// prefab is null or instantiation gives no GameObject.
        /// </summary>
        public int playPermanentFromPrefab(GameObject effectPrefab, Vector3 deltaPoint)
        {
            int id = invalidEffectId;

            if (null != effectPrefab)
            {
                Vector3 pos = this._player.gameObject.transform.TransformPoint(deltaPoint);

                GameObject obj = GameObject.Instantiate(effectPrefab, pos, _player.gameObject.transform.rotation) as GameObject;

                if (null != obj)
                {
                    var nextId = _getNextId();
                    var PD = new PlayDataPermanent(obj, nextId);

                    if (PD.isOk)
                    {
                        _playsPermanentEff.AddLast(PD);
                        id = nextId;
                    }
                    else
                    {
                        // A rejected record is not kept, so its instance is destroyed here rather
                        // than left in the scene.
                        GameObject.Destroy(obj);
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// Returns false only on the frame the lifetime runs out. The frame that ends the delay
        /// switches the objects on but takes nothing from remainLife, and any overshoot past the
        /// delay is not carried over. Example: delay 0.5 and life 2 with dTime 0.1 switch the
        /// objects on at the fifth call and off twenty calls later.
        /// </summary>
        private bool _updateEffectTimes(PlayDataAuto pd, float dTime)
        {
            if (pd.waitStart)
            {
                pd.remainOfStart -= dTime;

                if (pd.remainOfStart <= float.Epsilon)
                {
                    pd.waitStart = false;
                    foreach (var item in pd.instances)
                    {
                        item.active = true;
                    }
                }
            }
            else
            {
                pd.remainLife -= dTime;

                if (pd.remainLife <= float.Epsilon)
                {
                    foreach (var item in pd.instances)
                    {
                        item.active = false;
                    }

                    return false;
                }
            }

            return true;
        }

        private PlayDataPermanent _findPermanentEffect(int id)
        {
            if (id != invalidEffectId)
            {
                foreach (var item in _playsPermanentEff)
                {
                    if (id == item.id)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// In unchecked int arithmetic the counter wraps from int.MaxValue to negative values and
        /// would in time reach -1, so that value is skipped.
        /// </summary>
        private int _getNextId()
        {
            int next = ++_nextId;

            // Проверка наперлитов ^_^
            if (next == invalidEffectId)
            {
                next = ++_nextId;
            }

            return next;
        }

        /// <summary>
        /// Timing state of one timed effect. The instance list is the same List object as in the
        /// EffectData.
        /// </summary>
        private class PlayDataAuto
        {
            public float remainOfStart;

            public float remainLife;

            public readonly List<GameObject> instances;

            public readonly bool isOk;

            public bool waitStart = true;

            public PlayDataAuto(EffectData data)
            {
                // check main params

                if (data == null)
                {
                    Debug.LogError("Null reference for EffectData");
                    return;
                }

                remainOfStart = data.delayStartTime;
                remainLife = data.lifeTime;
                instances = data.instances;

                isOk = true;
            }
        }

        private class PlayDataPermanent
        {
            public readonly int id = invalidEffectId;

            public readonly float timeToDeath = float.Epsilon;

            public readonly GameObject instance;

            public readonly bool isOk;

            /// <summary>
            /// Filled as a side effect of _getTimeToDeath and read later by stopPermanentEffect to
            /// stop emission.
            /// </summary>
            public ParticleEmitter[] emitters;

            public PlayDataPermanent(GameObject inst, int id)
            {
                if (null == inst ||
                    id == invalidEffectId)
                {
                    Debug.LogError("Invalid EffectData");
                    return;
                }

                // Get time life.
                timeToDeath = _getTimeToDeath(inst);

                // An effect without particle emitters gets the minimum delay, so after a stop it
                // is destroyed almost at once.
                if (timeToDeath <= float.Epsilon)
                {
                    Debug.LogError("Can't get time to dead");
                    timeToDeath = float.Epsilon;
                }

                this.id = id;
                this.instance = inst;

                isOk = true;
            }

            /// <summary>
            /// Takes the largest maxEnergy over all ParticleEmitters in the hierarchy, inactive
            /// ones included. For example, emitters with 1.5 and 3 give 3. Unity's implicit bool
            /// check also skips emitters that are already destroyed.
            /// </summary>
            private float _getTimeToDeath(GameObject inst)
            {
                float maxLifeTime = float.Epsilon;

                emitters = inst.transform.GetComponentsInChildren<ParticleEmitter>(true);

                if (null == emitters ||
                    emitters.Length == 0)
                {
                    return maxLifeTime;
                }

                foreach (var item in emitters)
                {
                    if (null != item &&
                        item &&
                        maxLifeTime < item.maxEnergy)
                    {
                        maxLifeTime = item.maxEnergy;
                    }
                }

                return maxLifeTime;
            }
        }
    }
}
