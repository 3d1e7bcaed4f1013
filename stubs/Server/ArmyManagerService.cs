// The server stand-in's RIArmyManager: decodes the calls by the keys of the client's proxy RIArmyManager and answers from the
// hero's state and the game's data. Neither call has an answer: the hero's description the server sends after it shows
// the client the state the server holds, also when a request is refused.
using System.Collections.Generic;
using DataStructs;
using DataStructs.UpgradeUnit;
using Network.Core.RClasses;
using SharedTypes;

namespace GameServer
{
    public partial class ArmyManagerService : ServerEntity
    {
        public ArmyManagerService(Player player) : base(player, ZENRAVIA.Server.Location.ArmyManager.RIArmyManager._typeId, "RIArmyManager")
        {
            on(0, "onSetArmyDescription", args =>
            {
                List<StackDescription> stacks = ListDeserializer.fromArray_IDataStruct<StackDescription>(player.lobby, (byte[])args[1]);
                bool active = (bool)args[2];
                string refused = setArmy(player.hero, player.describe(), stacks, active);
                ServerHost.Log((active ? "army" : "garrison") + (refused != null ? " refused: " + refused
                    : ": " + string.Join(" ", (active ? player.hero.army : player.hero.garrison).FindAll(st => st.count > 0).ConvertAll(st => st.count + "x" + st.creature))
                    + ", reserve: " + string.Join(" ", player.hero.store.ConvertAll(st => st.count + "x" + st.creature))));
                player.heroChanged();
                return null;
            });
            on(1, "onResurrectCreatures", args =>
            {
                foreach (ArmyStoreDescription dead in ListDeserializer.fromArray_IDataStruct<ArmyStoreDescription>(player.lobby, (byte[])args[1]))
                {
                    string refused = resurrect(player.hero, dead.creature_id, dead.count);
                    ServerHost.Log(refused != null ? "resurrection refused: " + refused : "resurrected " + dead.count + " of creature " + dead.creature_id);
                }
                player.heroChanged();
                return null;
            });
        }

        /// <summary>
        /// The army (or the garrison) becomes the stacks the client sent: its units come from the reserve and the ones it
        /// had go back there. Refused, with nothing changed, when the reserve lacks units, a creature is unknown, fills
        /// two stacks or stands in the other army too, or a stack costs more leadership than the hero's buffed leadership
        /// (the game's rule, ArmyManagerForm._tryAddUnitToStack: each stack on its own, the unit's cost as the hero's
        /// upgrades and equipment make it); the reason is returned.
        /// </summary>
        public static string setArmy(Hero hero, HeroDescription described, List<StackDescription> stacks, bool active)
        {
            List<Hero.Stack> army = active ? hero.army : hero.garrison;
            List<Hero.Stack> other = active ? hero.garrison : hero.army;
            Dictionary<uint, long> reserve = new Dictionary<uint, long>();
            foreach (Hero.Stack s in hero.store)
                _add(reserve, s.creature, s.count);
            foreach (Hero.Stack s in army)
                _add(reserve, s.creature, s.count);

            List<Hero.Stack> next = new List<Hero.Stack>();
            HashSet<uint> creatures = new HashSet<uint>();
            described.impacts.calcImpacts(described);
            uint leadership = described.impacts.getBuffedLeadership(described.leadership);
            for (int i = 0; i < stacks.Count && i < ArmyDescription.MAX_ARMY_SIZE; i++)
            {
                StackDescription s = stacks[i];
                if (s == null || s.creature_id == uint.MaxValue || s.count == 0)
                {
                    next.Add(new Hero.Stack { creature = uint.MaxValue });
                    continue;
                }
                ArmyUnit unit = UpgradeUnitManager.getInstanceDescription(s.creature_id, described.listUpgradeCreatures, described.equipment);
                if (unit == null)
                    return "unknown creature " + s.creature_id;
                if (!creatures.Add(s.creature_id))
                    return "creature " + s.creature_id + " in two stacks";
                if (other.Exists(o => o.creature == s.creature_id && o.count > 0))
                    return "creature " + s.creature_id + " is in the other army";
                if ((long)unit.leaderShipCost * s.count > leadership)
                    return "stack of " + s.count + " " + unit.name + " over the leadership " + leadership;
                _add(reserve, s.creature_id, -(long)s.count);
                if (reserve[s.creature_id] < 0)
                    return "reserve lacks " + (-reserve[s.creature_id]) + " " + unit.name;
                next.Add(new Hero.Stack { creature = s.creature_id, count = s.count });
            }

            army.Clear();
            army.AddRange(next);
            hero.store.Clear();
            foreach (KeyValuePair<uint, long> r in reserve)
            {
                if (r.Value > 0)
                    hero.store.Add(new Hero.Stack { creature = r.Key, count = (uint)r.Value });
            }
            return null;
        }

        /// <summary>
        /// count units of the graveyard back to the reserve, for the creature's resurrection cost in gold each and the
        /// stamina of its tier; the reason when refused.
        /// </summary>
        public static string resurrect(Hero hero, uint creatureId, uint count)
        {
            Hero.Stack dead = hero.graveyard.Find(s => s.creature == creatureId);
            ArmyUnit unit = ArmyRules.instance.unit(creatureId);
            if (dead == null || unit == null || count == 0 || dead.count < count)
                return "no " + count + " dead of creature " + creatureId;
            long gold = (long)unit.resurrectCost * count;
            long stamina = ArmyRules.instance.coefficients.getStaminaResurrect(unit.tier);
            if (unit.resurrectCost == 0 || gold > hero.money || stamina > hero.stamina)
                return "resurrection costs " + gold + " gold and " + stamina + " stamina";
            hero.money -= gold;
            hero.stamina -= stamina;
            dead.count -= count;
            if (dead.count == 0)
                hero.graveyard.Remove(dead);
            Hero.Stack alive = hero.store.Find(s => s.creature == creatureId);
            if (alive == null)
                hero.store.Add(new Hero.Stack { creature = creatureId, count = count });
            else
                alive.count += count;
            return null;
        }

        private static void _add(Dictionary<uint, long> counts, uint creature, long count)
        {
            if (creature == uint.MaxValue)
                return;
            long have;
            counts.TryGetValue(creature, out have);
            counts[creature] = have + count;
        }
    }
}
