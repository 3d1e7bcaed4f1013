/*
 * Answers placeholder keys about one castle building, or about the castle keep, which is addressed
 * through CastleDescription.FakeCastleStructureId. The constructors set the State: Structure when
 * a structure object is found, CastleAsStructure for the keep, and otherwise the default Invalid,
 * which makes resolve do nothing. Time keys subtract the current Unix time from stored completion
 * times and format the difference through TimeSpanContext's auto format. Booster keys ask the
 * castle booster how many boosters cover the remaining cooldown. Production and unlock keys answer
 * only for real structures.
 */
using System;
using Castle;
using DataStructs;
using ZENRAVIA.Server.Times;

namespace Common
{
  public class StructureContext : Context
  {
    /// <summary>
    /// Invalid is the first member and therefore the default, so a constructor that assigns nothing
    /// leaves the context inert.
    /// </summary>
    enum State
    {
      Invalid,
      Structure,
      CastleAsStructure
    }

    private SharedTypes.CastleData _castle;
    private SharedTypes.CastleStructure _structure;
    private int _structureLvl;
    private State _state;

    public StructureContext(SharedTypes.CastleStructure structure)
    {
      _castle = null;
      _structure = structure;

      // A null structure never sets _state, which stays Invalid.
      if (_structure != null)
      {
        _structureLvl = _structure.upgradeLevel;
        _state = State.Structure;
      }
    }

    public StructureContext(SharedTypes.CastleData castle, int structureId)
    {
      _castle = castle;

      if (_castle != null)
      {
        // The fake id means the keep itself. Its level comes from the castle, and _structure stays
        // null.
        if (structureId == CastleDescription.FakeCastleStructureId)
        {
          _state = State.CastleAsStructure;
          _structureLvl = _castle.upgradeLevel;
        }
        else
        {
          // An id the castle does not know leaves _structure null and the state Invalid.
          _structure = _castle.getStructure(structureId);
          if (_structure != null)
          {
            _structureLvl = _structure.upgradeLevel;
            _state = State.Structure;
          }
        }
      }
    }

    /// <summary>
    /// The explicit level replaces the one read by the chained constructor. It is set even when the
    /// state ends up Invalid, and resolve then ignores it.
    /// </summary>
    public StructureContext(SharedTypes.CastleData castle, int structureUid, int structureLevel) : this(castle, structureUid)
    {
      _structureLvl = structureLevel;
    }

    public override void resolve(string key, ref string value, ref bool result)
    {
      if (result || _state == State.Invalid)
        return;

      switch(key)
      {
        case "structure.name":
          // The enum name of the structure type, lowercased, is placed in the lookup key. The keep
          // always uses its own fixed key.
          if (_state == State.Structure)
            value = TextManager.Singleton.GetText(string.Format("castle.structure.{0}.name", _structure.structureType.ToString().ToLower()));
          else
            value = TextManager.Singleton.GetText("castle.structure.keep.name");
          result = true;
          break;
        
        case "structure.level":
          value = _structureLvl.ToString();
          result = true;
          break;

        case "structure.next_level":
          // This adds one with no check against a maximum level.
          value = (_structureLvl + 1).ToString();
          result = true;
          break;

        case "structure.upgrade_time_left":
          // The seconds difference is formatted. A completion time already in the past gives zero
          // or a negative span, which the auto format turns into an empty string.
          if (_state == State.Structure)
            value = TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext(_structure.upgradeCompleteTime - TimeManager.getUnixTime()));
          else
            value = TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext(_castle.upgradeCompleteTime - TimeManager.getUnixTime()));
          result = true;
          break;

        // For the keep this key and the unlock keys leave result false, so other contexts can
        // still answer them.
        case "structure.production_time_left":
          if (_state == State.Structure)
          {
            value = TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext(_structure.productionCompleteTime - TimeManager.getUnixTime()));
            result = true;
          }
          break;

        case "structure.unlock_cost":
          if (_state == State.Structure)
          {
            value = _structure.getUpgrade().unlockCost_Money.ToString();
            result = true;
          }
          break;

        case "structure.unlock_time":
          if (_state == State.Structure)
          {
            // unlockTime is a duration in minutes, not an absolute timestamp like the completion
            // times.
            value = TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext(TimeSpan.FromMinutes(_structure.getUpgrade().unlockTime)));
            result = true;
          }
          break;

        case "structure.unlock_time_left":
          if (_state == State.Structure)
          {
            value = TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext(_structure.unlockCompleteTime - TimeManager.getUnixTime()));
            result = true;
          }
          break;

        case "structure.upgrade_booster_cost":
          // The cost is computed from the completion time and now, so it shrinks as the upgrade
          // nears completion.
          if (_state == State.Structure)
            value = CastleDescription.the.getBooster().getBoosterCountForCooldown(_structure.upgradeCompleteTime, TimeManager.getUnixTime()).ToString();
          else
            value = CastleDescription.the.getBooster().getBoosterCountForCooldown(_castle.upgradeCompleteTime, TimeManager.getUnixTime()).ToString();
          result = true;
          break;

        case "structure.production_booster_cost":
          if (_state == State.Structure)
          {
            value = CastleDescription.the.getBooster().getBoosterCountForCooldown(_structure.productionCompleteTime, TimeManager.getUnixTime()).ToString();
            result = true;
          }
          break;

        case "structure.unlock_booster_cost":
          if (_state == State.Structure)
          {
            value = CastleDescription.the.getBooster().getBoosterCountForCooldown(_structure.unlockCompleteTime, TimeManager.getUnixTime()).ToString();
            result = true;
          }
          break;
      }
    }
  }
}
