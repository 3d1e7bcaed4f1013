/*
 * Quest hint that targets one creature type to be killed. `create` reads the creature id from the
 * counter's name and builds the script for it. `_checkWidget` then accepts an army node only if
 * its army holds a non-empty stack of that creature, and records the node's army id in `_armyId`.
 * Stopping resets the id to uint.MaxValue before the base stop logic runs.
 */
using Common.Logger;
using Gui;
using Logic;

namespace Goto
{
    public class KillUnit : KillSomeone
    {
        private static readonly Logger _log = Logger.get(typeof(KillUnit));

        private uint _creatureId = uint.MaxValue;

        protected KillUnit(CQuest quest, CQuestStage questStage, uint creatureId)
            : base(ScriptType.KilledUnit, quest, questStage, uint.MaxValue)
        {
            _creatureId = creatureId;
        }

        public static new KillUnit create(CQuest quest, CQuestStage questStage, CCounter counter)
        {
            uint creatureId = CCounter.extractCounterID(counter.name);
            // A zero id means the counter name could not be parsed; returning null means no script
            // is created for this counter.
            if (creatureId == 0u)
            {
                _log.Error("KillUnit.create(): Can't extract creature id from counter name='{0}', questId={1}", counter.name, quest.UID);
                return null;
            }
            return new KillUnit(quest, questStage, creatureId);
        }

        protected override void _onStop()
        {
            _creatureId = uint.MaxValue;
            base._onStop();
        }

        protected override bool _checkWidget(ArmyNodeWidget anw)
        {
            bool hasCreatureId = false;
            var stacks = anw.data.armyDesc.army.stacks;
            if (null != stacks)
            {
                // Null entries and stacks with count 0 are skipped, so an army whose only matching
                // stack is empty is not accepted.
                var stack = stacks.Find(s => (null != s && s.creature_id == _creatureId && 0u != s.count));
                if (null != stack)
                {
                    // The id is stored only when a match is found; a failed check leaves any
                    // earlier `_armyId` unchanged.
                    _armyId = anw.data.armyId;
                    hasCreatureId = true;
                }
            }

            return hasCreatureId;
        }
    }
}
