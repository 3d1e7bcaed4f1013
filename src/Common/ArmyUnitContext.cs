/*
 * Answers text placeholder keys about one creature type for one hero: how many of that creature
 * the hero's buffed leadership can field, and how many the hero holds in the active army, the
 * reserve and unitsSklep. resolve bails out, leaving value and result untouched, when an earlier
 * context already set result, the hero is null, the id is 0 or the all-ones default, or no
 * ArmyUnit description exists. Each count is a lambda that runs only for the keys that need it.
 * Unknown keys also leave value and result unchanged.
 */
using System;
using DataStructs;

namespace Common
{
  public class ArmyUnitContext : Context
  {
    private SharedTypes.HeroDescription _hero;
    /// <summary>
    /// The all-ones default counts as "no unit", like 0, in resolve. Both constructors overwrite
    /// it.
    /// </summary>
    private uint _unitId = 0xFFFFFFFF;

    public ArmyUnitContext(SharedTypes.HeroDescription hero, uint unitId)
    {
      _hero = hero;
      _unitId = unitId;
    }

    public override void resolve(string key, ref string value, ref bool result)
    {
      if (result || _hero == null)
        return;

      if (_unitId == 0 || _unitId == 0xFFFFFFFF)
        return;

      ArmyUnit unit = ArmyUnit.getDescByCreatureId(_unitId);
      if (unit == null)
        return;

      Func<uint> countOnFront = () => {
        // Unsigned integer division truncates. For example, a buffed leadership of 250 and a cost
        // of 30 give 8.
        return _hero.impacts.getBuffedLeadership(_hero.leadership) / unit.leaderShipCost;
      };

      Func<uint> countInArmy = () => {
        uint total = 0;
        // Every matching stack adds to the total, so two stacks of the same creature are summed.
        _hero.activeArmyDescription.stacks.ForEach((s) => {
          if (s.creature_id == _unitId)
            total += s.count;
        });
        return total;
      };

      Func<uint> countInReserve = () => {
        uint total = 0;
        _hero.unitsStore.reserve.ForEach((s) => {
          if (s.creature_id == _unitId)
            total += s.count;
        });
        return total;
      };

      Func<uint> countInShop = () => {
        uint total = 0;
        _hero.unitsSklep.reserve.ForEach((s) => {
          if (s.creature_id == _unitId)
            total += s.count;
        });
        return total;
      };

      switch(key)
      {
        case "limit":
          value = countOnFront().ToString();
          result = true;
          break;

        case "total_count":
          value = (countInArmy() + countInReserve() + countInShop()).ToString();
          result = true;
          break;

        case "army_count":
          value = countInArmy().ToString();
          result = true;
          break;

        case "reserve_count":
          value = countInReserve().ToString();
          result = true;
          break;

        case "sklep_count":
          value = countInShop().ToString();
          result = true;
          break;

        case "count_color_tag":
        {
          string color = "color_tag_white";
          uint limit = countOnFront();
          uint inArmy = countInArmy();
          uint inReserve = countInReserve();
          uint inShop = countInShop();

          // Worked cases with limit 8. inArmy 5 with none in the shop gives yellow, and with some
          // in the shop gives red. inArmy 8 or more gives green if any are in reserve, otherwise
          // white. inArmy 0 with reserve 3 gives red or yellow in the same way by shop count.
          // Reserve 8 or more gives blue.
          if (inArmy > 0)
          {
            if (inArmy < limit)
              color = (inShop == 0) ? "color_tag_yellow" : "color_tag_red";
            else
              color = (inReserve > 0) ? "color_tag_green" : "color_tag_white";
          }
          else
              color = (inReserve < limit) ? ((inShop > 0) ? "color_tag_red" : "color_tag_yellow") : "color_tag_blue";

          // value gets the localized text looked up by the tag name, not the tag name itself.
          value = TextManager.Singleton.GetText(color);
          result = true;
        }
        break;
      }
    }
  }
}
