/*
 * Keeps the per-ability cooldown records of one unit as protocol AbilCooldownData entries. use and
 * activateStartCooldowns add or restart records, tick counts them down and drops expired ones, and
 * isInCooldown reports on them. getCopyCooldowns and synchro move the list to and from other
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battle1;
using Log = Common.Logger.Logger;



namespace Units
{
    public class CooldownsChecker
    {
        //===============================================

        static readonly Log _log = Log.get(typeof(CooldownsChecker));


        /// <summary>
        /// An ability with no record here is not in cooldown.
        /// </summary>
        List<BattleClientProtocol.AbilCooldownData> _list;

        UnitBase _unitBase;


        //----------------------------------------

        public CooldownsChecker(UnitBase unitBase) {
            _init(unitBase);
        }

        public void tick() {
            int i = 0;
            // i advances only when an entry is kept, because RemoveAt shifts the next entry into
            // slot i. For example, entries with remain 1 and 3 become a removed entry and a kept
            // entry with remain 2.
            while (i < _list.Count) {
                BattleClientProtocol.AbilCooldownData acd = _list[i];
                acd.remain--;
                if (acd.remain > 0) {
                    ++i;
                    continue;
                }
                _list.RemoveAt(i);
            }
        }

        public List<BattleClientProtocol.AbilCooldownData> getCopyCooldowns() {
            return Copy.Copy.getListCopy<BattleClientProtocol.AbilCooldownData>(_list);
        }
        public void synchro(List<BattleClientProtocol.AbilCooldownData> cooldowns) {
            _list = Copy.Copy.getListCopy<BattleClientProtocol.AbilCooldownData>(cooldowns);
        }

        public bool isInCooldown(uint abilityId, out BattleClientProtocol.AbilCooldownData data) {
            // data is set whenever a record exists, even one whose remain is no longer positive,
            // while the return value is true only when remain is above 0.
            data = null;
            BattleClientProtocol.AbilCooldownData acd = _list.Find((BattleClientProtocol.AbilCooldownData d) => { return (abilityId == d.abilId); });
            if (null != acd) {
                data = acd;
                return (acd.remain > 0);
            }
            return false;
        }
        public bool isInCooldown(uint abilityId) {
            BattleClientProtocol.AbilCooldownData acd = null;
            return isInCooldown(abilityId, out acd);
        }

        public void use(RPG.AbilityBase ability) {
            // Abilities with a zero or negative cooldown leave no record.
            if (ability.cooldown <= 0)
                return;

            BattleClientProtocol.AbilCooldownData acd;
            // An ability already cooling down is logged and its existing record is restarted,
            // instead of a second record being added.
            if (isInCooldown(ability.id, out acd)) {
                _log.Error("CooldownsChecker.use(): abilityId={0} already in cooldown", ability.id);
            }
            else {
                acd = new BattleClientProtocol.AbilCooldownData();
                _list.Add(acd);
            }

            acd.abilId = ability.id;
            acd.freez = false;
            // remain and total both start at the full cooldown; each tick then lowers remain by
            // one.
            acd.remain = acd.total = ability.cooldown;
        }


        public void activateStartCooldowns() {
            _unitBase.abilities.ForEach((RPG.AbilityBase ab) => {
                // Only active abilities with a positive start cooldown get a record, and records
                // are appended without checking for existing ones.
                if (ab.isActive && ab.startCooldown > 0) {
                    BattleClientProtocol.AbilCooldownData acd = new BattleClientProtocol.AbilCooldownData();
                    acd.abilId = ab.id;
                    acd.freez = false;
                    acd.remain = acd.total = Convert.ToInt32(ab.startCooldown);
                    _list.Add(acd);
                }
            });
        }



        void _init(UnitBase unitBase) {
            _unitBase = unitBase;
            _list = new List<BattleClientProtocol.AbilCooldownData>();
        }
    }
}
