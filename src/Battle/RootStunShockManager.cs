/*
 * Keeps one permanent visual effect on a unit for each root, stun or shock ability affecting it,
 * keyed by ability id. Visuals are spawned through the unit's EffectsPlayer from prefabs under
 * prefabs/effects/, and the returned ids are stored so the visuals can be stopped later.
 * showPermanentAffected adds a visual as soon as an ability lands. update, called once per frame,
 * reconciles the list with the unit's current affected abilities: it spawns missing visuals and
 * stops those whose effect is gone. When the unit is dead or has no affected abilities, all
 * visuals are stopped.
 */
using System.Collections.Generic;
using Battle1;
using Common.Logger;
using RPG;
using UnityEngine;

namespace Battle
{
    public class RootStunShockManager
    {
        private static readonly Logger _log = Logger.@get(typeof(RootStunShockManager));

        private AnimationPlayer _player;

        private LinkedList<EffectsData> _effects = new LinkedList<EffectsData>();

        private const string effectsPrefabPath = "prefabs/effects/";

        private static Logger _logger
        {
            get
            {
                return _log;
            }
        }

        public RootStunShockManager(AnimationPlayer player)
        {
            _player = player;
        }

        /// <summary>
        /// The record is dropped before the stop, so a later lookup for this ability id finds
        /// nothing. An id with no record does nothing.
        /// </summary>
        public void removePermanentAffected(uint abilityId)
        {
            var data = _findEffectByAbilityId(abilityId);
            if (data != null)
            {
                _effects.Remove(data);
                _player.effectsPlayer.stopPermanentEffect(data.effectId);
            }
        }

        /// <summary>
        /// Only Control-class abilities with no visual yet are handled, so repeated hits by one
        /// ability never stack visuals. Nothing is recorded if no prefab loads.
        /// </summary>
        public void showPermanentAffected(RPG.AbilityBase abil)
        {
            if (abil != null &&
                abil.classAbility == RPG.ClassAbility.Control &&
                _findEffectByAbilityId(abil.id) == null)
            {
                int id = _createRootShockStunEffect(abil as RPG.ControlAbility);

                if (id != EffectsPlayer.invalidEffectId)
                {
                    var data = new EffectsData(abil.id, id);
                    _effects.AddLast(data);
                }
            }
        }

        /// <summary>
        /// Any id that EffectsPlayer no longer holds only makes stopPermanentEffect log an error.
        /// </summary>
        public void remove()
        {
            for (var node = _effects.First; node != null; node = node.Next)
            {
                _player.effectsPlayer.stopPermanentEffect(node.Value.effectId);
            }

            _effects.Clear();
        }

        public void update()
        {
            if (_player.stack.unitStackBase.isDead)
            {
                if (_effects.Count > 0)
                {
                    remove();
                }
                return;
            }

            if (_player.stack.unitStackBase.affectedAbilities.getCountAffected() == 0)
            {
                if (_effects.Count > 0)
                {
                    remove();
                }
                return;
            }

            //set flag on remove
            var node = _effects.First;

            // Mark and sweep: every record starts marked. The scan below clears the mark for each
            // root, stun or shock still present, and whatever stays marked is stopped.
            while (node != null)
            {
                node.Value.needRemove = true;
                node = node.Next;
            }

            _player.stack.unitStackBase.affectedAbilities.enumAll_readonly((BaseEffect be) =>
            {
                // Effects already flagged for removal count as gone, so their visual is swept this
                // frame.
                if (be.needRemove)
                {
                    return;
                }

                if (be.effectType == BaseEffect.EffectType.Root ||
                    be.effectType == BaseEffect.EffectType.Stun ||
                    be.effectType == BaseEffect.EffectType.Shock)
                {
                    var data = _findEffectByAbilityId(be.ability.id);

                    if (data == null)
                    {
                        // A record created here has needRemove false by default, so the sweep
                        // below keeps it.
                        int id = _createRootShockStunEffect(be.ability as RPG.ControlAbility);

                        if (id != EffectsPlayer.invalidEffectId)
                        {
                            data = new EffectsData(be.ability.id, id);
                            _effects.AddLast(data);
                        }
                    }
                    else
                    {
                        data.needRemove = false;
                    }
                }
            });

            // The next node is read before the current one is removed, so the walk continues.
            node = _effects.First;
            while (node != null)
            {
                if (node.Value.needRemove)
                {
                    var nodeDel = node;
                    node = node.Next;
                    _effects.Remove(nodeDel);
                    _player.effectsPlayer.stopPermanentEffect(nodeDel.Value.effectId);
                }
                else
                {
                    node = node.Next;
                }
            }
        }

        /// <summary>
        /// Picks the prefab name by control type and spawns it at the body or head offset; any
        /// other target point uses Vector3.zero. Returns invalidEffectId when the cast gives null,
        /// the type is none of the three, the name is empty or the prefab fails to load.
        /// </summary>
        private int _createRootShockStunEffect(RPG.ControlAbility ability)
        {
            int idEff = EffectsPlayer.invalidEffectId;

            if (ability != null)
            {
                GameObject effectPrefab = null;

                switch (ability.type)
                {
                    case RPG.ControlType.Root:
                        effectPrefab = _getEffectPrefab((ability as RPG.ControlRoot).permanentEffect);
                        break;

                    case RPG.ControlType.Shock:
                        effectPrefab = _getEffectPrefab((ability as RPG.ControlShock).permanentEffect);
                        break;

                    case RPG.ControlType.Stun:
                        effectPrefab = _getEffectPrefab((ability as RPG.ControlStun).permanentEffect);
                        break;

                    default:
                        break;
                }

                if (null != effectPrefab)
                {
                    var vec = Vector3.zero;

                    switch (ability.pointEffectTarg)
                    {
                        case RPG.PointPlayRecieverEffect.Body:
                            vec = _player.effectBodyPoint;
                            break;

                        case RPG.PointPlayRecieverEffect.Head:
                            vec = _player.effectHeadPoint;
                            break;
                    }
                    idEff = _player.effectsPlayer.playPermanentFromPrefab(effectPrefab, vec);
                }
            }

            return idEff;
        }

        private GameObject _getEffectPrefab(string permanentEffectName)
        {
            if (string.IsNullOrEmpty(permanentEffectName))
            {
                return null;
            }
            // The name is appended to effectsPrefabPath, so it is a path relative to that folder.
            return ResourcesEx.LoadResources<GameObject>(effectsPrefabPath + permanentEffectName);
        }

        private EffectsData _findEffectByAbilityId(uint abilId)
        {
            foreach (var item in _effects)
            {
                if (abilId == item.abilityId)
                {
                    return item;
                }
            }

            return null;
        }

        private class EffectsData
        {
            public uint abilityId;
            public int effectId = EffectsPlayer.invalidEffectId;
            public bool needRemove;

            public EffectsData(uint abilityId, int effectId)
            {
                this.abilityId = abilityId;
                this.effectId = effectId;
            }
        }
    }
}
