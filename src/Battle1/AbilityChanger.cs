/*
 * Switches the parent unit's changedEnemy abilities on while a non-pawn stack of another side
 * occupies a neighbouring cell, and off otherwise. init() must run first to collect those
 * abilities; until then check() does nothing. check() and reset() both go through one setter,
 * which pushes the shared flag to every collected ability only when it differs from the last
 * pushed value.
 */
using System.Collections.Generic;
using RPG;
using Units;
using BattleLogic1;

namespace Battle1
{
	public class AbilityChanger
	{
        public AbilityChanger(UnitBase parent)
        {
            _parent = parent;
        }

        private Units.UnitBase _parent;

        class ChangedData
        {
            public bool isChanged;
            public AbilityBase abil;

            public ChangedData(AbilityBase ability)
            {
                isChanged = false;
                this.abil = ability;
            }
        }

        private List<ChangedData> _changedAbilities;

        private bool _prevChangedFlag = false;

        /// <summary>
        /// If the unit has neither a cell nor a dead cell, the flag is left as it was. The first
        /// qualifying neighbour ends the scan with true; finding none over all six neighbours gives
        /// false.
        /// </summary>
        public void check()
        {
            if (_changedAbilities != null)
            {
                // cell in battle or in res pool
                var cell = _parent.parent.cell;
                if (cell == null)
                {
                    cell = _parent.parent.deadCell;
                }

                if (cell != null)
                {
                    var mySide = _parent.parent.realSide;
                    for (int i = 0; i< 6; i++)
                    {
                        var n = cell.neighbors[i];
                        // A stackId of 0 is treated as an empty cell and skipped before any stack
                        // lookup.
                        if (n != null && n.stackId != 0)
                        {
                            var st = _parent.parent.bl.stackContainer.getStackById(n.stackId);
                            if (st != null && st.realSide != mySide && !st.isPawn)
                            {
                                _setValueForChangedAbilities(true);
                                return;
                            }
                        }
                    }

                    _setValueForChangedAbilities(false);
                }
            }
        }

        public void reset()
        {
            _setValueForChangedAbilities(false);
        }

        private void _setValueForChangedAbilities(bool flag)
        {
            // Skipping unchanged values also keeps reset() away from a null list: the flag starts
            // false and can only become true after init() has filled the list.
            if (flag == _prevChangedFlag)
            {
                return;
            }

            _prevChangedFlag = flag;
            var cnt = _changedAbilities.Count;
            for (int i = 0; i< cnt;i++)
            {
                _changedAbilities[i].isChanged = flag;
                _changedAbilities[i].abil.setEnemyChanged(flag);
            }
        }

        public void init()
        {
            var cnt = _parent.abilities != null ? _parent.abilities.Count : 0;
            for (int i = 0; i< cnt;i++)
            {
                var abil = _parent.abilities[i];
                if (abil != null && abil.changedEnemy)
                {
                    if (_changedAbilities == null)
                    {
                        _changedAbilities = new List<ChangedData>();
                    }
                    _changedAbilities.Add(new ChangedData(abil));
                }
            }
        }


        /// <summary>
        /// Returns false both when the id is not among the collected abilities and when init()
        /// found none.
        /// </summary>
        public bool isChanged(uint abilityId)
        {
            bool ret = false;
            if (_changedAbilities != null)
            {
                var data = _changedAbilities.Find(d=>(d.abil.id == abilityId));
                if (data != null)
                {
                    ret = data.isChanged;
                }
            }

            return ret;
        }

	}
}
