/*
 * Приветливый сосед
 */

namespace Shared.GlobalImpacts.GlobalBuffs
{
/// <summary>
/// A global buff that adds a flat stamina amount per level. It is not time-limited and is hidden
/// from the buffs bar.
/// </summary>
public class LicenseFriendlyNeighbour : GlobalBuffBase {

    public LicenseFriendlyNeighbour() {}

    public override bool showInBuffsBar {
        get {
            return false;
        }
    }

    public static LicenseFriendlyNeighbour Instance() {

        return new LicenseFriendlyNeighbour();
    }

    public class Modifers : ModifersBase {

        public int staminaAbsModifier;
    }

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);

        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {

        base._modifersInitFunc(modifers, strLevel, impactParams);

        // When the key is absent or empty, the reader leaves staminaAbsModifier at 0 and
        // _errorCantReadModifer is called with the key name, so that level adds no stamina.
        if (!impactParams.getImpactParamAsInteger(strLevel, "staminaAbsModifier", out modifers.staminaAbsModifier)) {
            _errorCantReadModifer("staminaAbsModifier");
        }
    }

    public override short globalImpactId { get { return (short)GlobalImpactsIds.GlobalLicenseFriendlyNeighbour; } }
    public override bool isTimeLimited { get { return false; } }


    public override int getStaminaAbsModifier(uint uid) {

        // Only the low 16 bits select the level: uid 0x00070002 reads level 2's
        // staminaAbsModifier.
        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.staminaAbsModifier;
    }

}


}
