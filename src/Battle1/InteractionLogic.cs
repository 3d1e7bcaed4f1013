/*
 * Holds two pieces of battle turn state. CurrMover tracks the acting stack: assigning a stack
 * starts its step by clearing both the moved flag and endStep, and setAlreadyMoved records the
 * move. SavedTimer keeps one saved time per owner id, scaled when stored by the PvP or PvE
 * coefficient chosen at construction. Owners must be added before their time is read, set or
 * removed, and unknown owners are logged.
 */
using System.Collections.Generic;
using BattleLogic1;
using Common.Logger;
using Protocol;
using RPG;
using Units;

namespace Battle1
{
    // -----------------------------
    public class CurrMover
    {
        public bool endStep = true;

        private UnitStackBase _stack;
        private bool _alreadyMoved;

        public bool alreadyMoved
        {
            get { return _alreadyMoved; }
        }

        public UnitStackBase stack
        {
            get { return _stack; }
            set
            {
                _stack = value;
                _alreadyMoved = false;
                endStep = false;
            }
        }

        public void setAlreadyMoved()
        {
            _alreadyMoved = true;
        }
    }

    // ---------------------------------
    public class SavedTimer
    {
        class Pair
        {
            public ObjectId objectId = ObjectId.invalidId;
            public float time = float.Epsilon;

            public Pair(ObjectId objectId, float time)
            {
                this.objectId = objectId;
                this.time = time;
            }
        }

        private static readonly Logger _log = Logger.get(typeof(SavedTimer));
        private bool _isPve = false;
        private List<Pair> _times = new List<Pair>();

        public SavedTimer(bool isPve)
        {
            _isPve = isPve;
        }

        // -------------------------------
        public bool addNewOwner(ObjectId objectId)
        {
            if (null != _findTimeByOwner(objectId))
            {
                _log.ErrorA("Key '{0}' already present.", objectId.value);
                return false;
            }

            // A new owner starts at float.Epsilon, the same value getSavedTimeByOwner returns for
            // an unknown owner.
            _times.Add(new Pair(objectId, float.Epsilon));
            return true;
        }

        // -------------------------------
        public float getSavedTimeByOwner(ObjectId objectId)
        {
            Pair pair = _findTimeByOwner(objectId);
            if (null == pair)
            {
                _log.ErrorA("Key = '{0}' not found.", objectId.value);
                return float.Epsilon;
            }

            return pair.time;
        }

        // -------------------------------
        public void setSavedTime(ObjectId objectId, float time)
        {
            Pair pair = _findTimeByOwner(objectId);

            if (null != pair)
            {
                float savedTimeCoeff = BattleLogic.getBaseCoefficients().basePVPSavedTimeCoeff;
                if (_isPve)
                {
                    savedTimeCoeff = BattleLogic.getBaseCoefficients().basePVESavedTimeCoeff;
                }
                // Only the scaled value is kept: time 20 with a coefficient of 0.5 stores 10.
                pair.time = time * savedTimeCoeff;
            }
            else
            {
                _log.ErrorA("Key = '{0}' not found.", objectId.value);
            }
        }

        // -------------------------------
        public void removeOwner(ObjectId objectId)
        {
            Pair pair = _findTimeByOwner(objectId);
            if (null == pair)
            {
                _log.ErrorA("Key '{0}' not found.", objectId.value);
            }
            else
            {
                _times.Remove(pair);
            }
        }

        // -------------------------------
        private Pair _findTimeByOwner(ObjectId objectId)
        {
            // Linear search. There is at most one entry per owner because addNewOwner refuses
            // duplicates.
            return _times.Find((p) => (p.objectId == objectId));
        }
    }
}
