/*
 * Gives structure_upgrade text keys for one upgrade level of a castle structure, or of the castle
 * itself. The constructor picks the description source from the structure id and records in _state
 * which kind was found. resolve then reads the stored object through As<T> as the matching type.
 * If no description is found, the state stays Invalid and nothing is answered. Castle upgrades
 * answer only level, upgrade cost and duration.
 */
using System;
using Castle;
using Logic;
using SharedTypes;

namespace Common
{
	public class StructureUpgradeContext : Context
	{
		/// <summary>
		/// Invalid is the field's default, so a failed lookup in the constructor needs no explicit
		/// assignment.
		/// </summary>
		private enum State
		{
			Invalid,
			Structure,
			CastleAsStructure
		}

		private StructureUpgradeContext.State _state;

		/// <summary>
		/// Stays Unknown in the castle case; only the production keys use it, and they run only in
		/// the Structure state.
		/// </summary>
		private CastleStructureType _structureType = CastleStructureType.Unknown;

		/// <summary>
		/// resolve reads this as a CastleUpgradeDescription in the CastleAsStructure state and as a
		/// StructureUpgradeDescription in the Structure state; _state is the only record of which.
		/// </summary>
		private object _upgradeDesc;

		private int _upgradeLvl;

		public StructureUpgradeContext(CastleData castle, int structureId, int upgradeLvl)
		{
			this._upgradeLvl = upgradeLvl;
			// The castle is addressed through a reserved structure id, and its upgrade data comes
			// from the session's castle description.
			if (structureId == CastleDescription.FakeCastleStructureId)
			{
				this._upgradeDesc = GameCore.getSession().castleDescription.getUpgradeDescription(upgradeLvl);
				if (this._upgradeDesc != null)
				{
					this._state = StructureUpgradeContext.State.CastleAsStructure;
				}
			}
			else
			{
				// If the structure or its upgrade level is not found, _state stays Invalid, though
				// _structureType may already be set.
				CastleStructure structure = CastleHelper.getStructure(structureId);
				if (structure != null)
				{
					this._structureType = structure.structureType;
					this._upgradeDesc = structure.getSructureDescription().getUpgradeDesc(upgradeLvl);
					if (this._upgradeDesc != null)
					{
						this._state = StructureUpgradeContext.State.Structure;
					}
				}
			}
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result || this._state == StructureUpgradeContext.State.Invalid)
			{
				return;
			}
			// Keys that are known but not valid for the current state break out with result still
			// false.
			switch (key)
			{
			case "structure_upgrade.level":
				if (this._state == StructureUpgradeContext.State.CastleAsStructure)
				{
					value = this._upgradeDesc.As<CastleUpgradeDescription>().upgradeLevel.ToString();
				}
				else
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().upgradeLevel.ToString();
				}
				result = true;
				return;
			case "structure_upgrade.unlock_cost":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().unlockCost_Money.ToString();
					result = true;
					return;
				}
				break;
			case "structure_upgrade.upgrade_cost":
				if (this._state == StructureUpgradeContext.State.CastleAsStructure)
				{
					value = this._upgradeDesc.As<CastleUpgradeDescription>().upgradeCost_WP.ToString();
				}
				else
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().upgradeCost_WP.ToString();
				}
				result = true;
				return;
			// upgradeTime is read as minutes, so 90 becomes a 1 h 30 min TimeSpan before it is
			// formatted with time_span.mmm.
			case "structure_upgrade.duration":
				if (this._state == StructureUpgradeContext.State.CastleAsStructure)
				{
					value = TextManager.Singleton.ParseAndFormat("time_span.mmm", new TimeSpanContext(TimeSpan.FromMinutes((double)this._upgradeDesc.As<CastleUpgradeDescription>().upgradeTime)));
				}
				else
				{
					value = TextManager.Singleton.ParseAndFormat("time_span.mmm", new TimeSpanContext(TimeSpan.FromMinutes((double)this._upgradeDesc.As<StructureUpgradeDescription>().upgradeTime)));
				}
				result = true;
				return;
			case "structure_upgrade.castle_lvl":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().castleLevel.ToString();
					result = true;
					return;
				}
				break;
			// The cumulative params for _upgradeLvl are looked up by the structure type saved at
			// construction. The coefficient is shown as a percent change over 1.0, truncated
			// toward zero, so 1.25 gives 25 and 0.904 gives -9. With no session the key goes
			// unanswered.
			case "structure_upgrade.production_bonus":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					LogicSession session = GameCore.getSession();
					if (session != null)
					{
						value = ((int)((session.castleDescription.getStructureDesc(this._structureType).getCumulativeProductionParams(this._upgradeLvl).productionValue_Coeff - 1.0) * 100.0)).ToString();
						result = true;
						return;
					}
				}
				break;
			// Uses the same percent conversion as production_bonus, applied to the start cost
			// coefficient.
			case "structure_upgrade.production_cost_factor":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					LogicSession session = GameCore.getSession();
					if (session != null)
					{
						value = ((int)((session.castleDescription.getStructureDesc(this._structureType).getCumulativeProductionParams(this._upgradeLvl).startProductionCost_Coeff - 1.0) * 100.0)).ToString();
						result = true;
						return;
					}
				}
				break;
			case "structure_upgrade.hit_points":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().battleParams.structHealth.ToString();
					result = true;
					return;
				}
				break;
			case "structure_upgrade.defence":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().battleParams.defenceBuff.ToString();
					result = true;
					return;
				}
				break;
			case "structure_upgrade.damage_min":
				if (this._state == StructureUpgradeContext.State.Structure)
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().battleParams.structDamage_Min.ToString();
					result = true;
					return;
				}
				break;
			// damage_max is handled in the default branch, with the same Structure check as the
			// other battle values.
			default:
				if (key == "structure_upgrade.damage_max" && this._state == StructureUpgradeContext.State.Structure)
				{
					value = this._upgradeDesc.As<StructureUpgradeDescription>().battleParams.structDamage_Max.ToString();
					result = true;
					return;
				}
				break;
			}
		}
	}
}
