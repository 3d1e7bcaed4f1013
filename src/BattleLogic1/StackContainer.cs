/*
 * Stores unit stacks in a list indexed directly by stack id, with slot 0 kept empty so id 0 is
 * never a valid key. Removal nulls a slot instead of shrinking the list, and count tracks the
 * occupied slots. A version number changes on every successful add and remove and on clear.
 * enumStacks walks the occupied slots in id order and compares version numbers around each
 * callback to log changes made during enumeration.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Units;

namespace BattleLogic1
{
    public class StackContainer
    {
        private static readonly Logger _log = Logger.get(typeof (StackContainer));

        /// <summary>
        /// Only enumStacks reads _version, to detect changes made by its callbacks.
        /// </summary>
        private int _version = 0;
        private int _count = 0;

        private List<UnitStackBase> _units = new List<UnitStackBase>();

        // -------------------------------
        public StackContainer()
        {
            // Placeholder for slot 0, so that a list index equals the stack id.
            _units.Add(null);
        }

        // -------------------------------
        public int count
        {
            get { return _count; }
        }

        // -------------------------------
        public bool addStack(UnitStackBase us)
        {
            bool res = false;
            // Duplicates are detected by id, so a different stack object whose id is already
            // occupied is also refused.
            if (!containsStack(us))
            {
                _addItem(us);
                res = true;
            }

            return res;
        }

        // -------------------------------
        public void removeStack(UnitStackBase us)
        {
            if (null != us)
            {
                removeStackById(us.id);
            }
        }

        // -------------------------------
        public void removeStackById(uint id)
        {
            // Ids outside the list and already empty slots are ignored without changing count or
            // version.
            if (id > 0 && id < _units.Count && null != _units[(int) id])
            {
                _units[(int) id] = null;

                _version++;

                _count--;
                if (_count < 0)
                {
                    _count = 0;
                    _log.ErrorA("Error removing existing item - items count in container already zero.");
                }
            }
        }

        // -------------------------------
        public void clear()
        {
            // The list keeps its length; only the slots are emptied, so later adds reuse them.
            _version++;
            _count = 0;
            int count = _units.Count;
            for (int i = 0; i < count; i++)
            {
                _units[i] = null;
            }
        }

        // -------------------------------
        public bool containsStack(uint id)
        {
            return (null != getStackById(id));
        }

        // -------------------------------
        public bool containsStack(UnitStackBase us)
        {
            if (null != us)
            {
                return containsStack(us.id);
            }
            return false;
        }

        // -------------------------------
        public UnitStackBase getStackById(uint id)
        {
            if (id > 0 && id < _units.Count)
            {
                return _units[(int) id];
            }

            return null;
        }

        // -------------------------------
        public void enumStacks(Predicate<UnitStackBase> cond, Action<UnitStackBase> act, bool breakIfCondTrue)
        {
            // With no condition, act runs for every stack. With a condition, act runs only on
            // matching stacks, act may be null to only test, and breakIfCondTrue stops after the
            // first match.
            if (null == cond && null == act)
            {
                _log.ErrorA("null == cond && null == act");
                return;
            }

            int version;
            // The length is read once, so stacks appended by a callback are not visited in this
            // pass, while slots already nulled are skipped when reached.
            int count = _units.Count;
            if (null == cond)
            {
                for (int i = 0; i < count; i++)
                {
                    if (null == _units[i])
                    {
                        continue;
                    }
                    version = _version;
                    act(_units[i]);
                    if (version != _version)
                    {
                        // A change is only logged. Enumeration continues with the new version as
                        // its baseline.
                        _log.ErrorA("Enumerate function: Action. While enumerate items, container changed. Index={0}", i);
                        version = _version;
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (null == _units[i])
                    {
                        continue;
                    }
                    version = _version;
                    if (cond(_units[i]))
                    {
                        if (version != _version)
                        {
                            _log.ErrorA("Enumerate function: Condition(true). While enumerate items, container changed. Index={0}", i);
                            version = _version;
                        }

                        if (null != act)
                        {
                            act(_units[i]);
                        }

                        if (version != _version)
                        {
                            _log.ErrorA("Enumerate function: Action after Condition. While enumerate items, container changed. Index={0}", i);
                            version = _version;
                        }

                        if (breakIfCondTrue)
                        {
                            break;
                        }
                    }
                    else if (version != _version)
                    {
                        _log.ErrorA("Enumerate function: Condition(false). While enumerate items, container changed. Index={0}", i);
                        version = _version;
                    }
                }
            }
        }

        // -------------------------------
        public void resetMarksForChainAbil()
        {
            int count = _units.Count;
            for (int i = 0; i < count; i++)
            {
                UnitStackBase us = _units[i];
                if (us != null)
                {
                    us.markForChainAbil = false; 
                }
            }
        }

        // -------------------------------
        private void _addItem(UnitStackBase us)
        {
            _log.Assert(null != us, "Reference to 'UnitStack' can't be null.");
            // An id inside the list overwrites its slot. A larger id pads with nulls up to it and
            // then appends: with length 3 and id 5, nulls go to 3 and 4 and the stack to 5.
            if (us.id > 0 && us.id < _units.Count)
            {
                _units[(int) us.id] = us;
            }
            else
            {
                for (int i = _units.Count; i < us.id; i++)
                {
                    _units.Add(null);
                }
                _units.Add(us);
            }

            _count++;
            _version++;
        }
    }
}
