/*
 * A time-limited global buff, hidden from the buffs bar, that bundles several account bonuses per
 * level. _init reads nine values for each level into Modifers through _modifersInitFunc, after the
 * base fields. Each getter keeps the low 16 bits of a uid as the level and returns one stored
 * field of that level's entry. An absent or empty value is left at 0 by ImpactParamsStrings, and
 * _errorCantReadModifer is called with its key name.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicensePremiumAccount : GlobalBuffBase {

    public LicensePremiumAccount() {}
    
    public static LicensePremiumAccount Instance() {

        return new LicensePremiumAccount();
    }

    public class Modifers : ModifersBase {

        #region const_strings
        /// <summary>
        /// These key names are shared by the reader below, so the lookup and the error message use
        /// the same spelling. The first four keys are written inline instead.
        /// </summary>
        public static class Consts {
            public const string RARE_CREATURES_LOOT_CHANCE_REL_MODIFIER = "rareCreaturesLootChanceRelModifier";
            public const string COUNT_OF_CREATURES_LOOT_GENERATION = "countOfCreaturesLootGeneration";
            public const string TIER_1_RESSURECT_STAMINA_COST = "tier1RessurectStaminaCost";
            public const string TIER_2_3_RESSURECT_STAMINA_LESS_COST = "tier_2_3_RessurectStaminaLessCost";
            public const string FREE_ADVENTURE_STAMINA_MOVEMENT = "freeAdventureStaminaMovement";
        }
        #endregion

        /// <summary>
        /// leadershipRelModifier is read from the key leadershipRelModifer, not from a key spelled
        /// like the field.
        /// </summary>
        public double leadershipRelModifier;
        public double warPointsRelModifier;
        public double moneyRelModifier;
        public int staminaAbsModifier;
        public double rareCreaturesLootChanceRelModifier;
        public double countOfCreaturesLootGeneration;
        public int tier1RessurectStaminaCost;
        public int tier_2_3_RessurectStaminaLessCost;
        public bool freeAdventureStaminaMovement;


    }

    /// <summary>
    /// Every getter decodes the uid the same way: a uid whose low half is 2 selects level 2 of this
    /// buff's table, whatever its high half holds.
    /// </summary>
    public override double getLeadershipRelModifer(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.leadershipRelModifier;
    }
    public override double getMoneyBattleBonusRelModifer(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.moneyRelModifier;
    }
    public override int getStaminaAbsModifier(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.staminaAbsModifier;
    }

    /// <summary>
    /// The int is cast to uint unchecked, so a configured -1 comes back as 4294967295; the same
    /// holds for the tier 2–3 value below.
    /// </summary>
    public uint getTier1RessurectStaminaCost(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return (uint)modifers.tier1RessurectStaminaCost;
    }

    public uint getTier_2_3_RessurectStaminaLessCost(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return (uint)modifers.tier_2_3_RessurectStaminaLessCost;
    }


    /// <summary>
    /// Declared internal, so only code in the same assembly can query this flag.
    /// </summary>
    internal bool hasFreeStaminaMovement(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.freeAdventureStaminaMovement;
    }

    public double getRareCreaturesLootCnahceRelModifier(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.rareCreaturesLootChanceRelModifier;
    }

    public uint getCountOfCreaturesLootGeneration(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        // The stored double is truncated toward zero when cast, so a configured 2.9 returns 2.
        return (uint)modifers.countOfCreaturesLootGeneration;
    }

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);

        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {
        
        base._modifersInitFunc(modifers, strLevel, impactParams);


        // Each key is read on its own. A missing key calls _errorCantReadModifer and the reader
        // moves on to the next key, with this field left at 0 by the reader.
        if (!impactParams.getImpactParamAsDouble(strLevel, "leadershipRelModifer", out modifers.leadershipRelModifier)) {
            _errorCantReadModifer("leadershipRelModifer");
        }

        if (!impactParams.getImpactParamAsDouble(strLevel, "warPointsRelModifier", out modifers.warPointsRelModifier)) {
            _errorCantReadModifer("warPointsRelModifier");
        }

        if (!impactParams.getImpactParamAsDouble(strLevel, "moneyRelModifier", out modifers.moneyRelModifier)) {
            _errorCantReadModifer("moneyRelModifier");
        }

        if (!impactParams.getImpactParamAsInteger(strLevel, "staminaAbsModifier", out modifers.staminaAbsModifier)) {
            _errorCantReadModifer("staminaAbsModifier");
        }

        if (!impactParams.getImpactParamAsDouble(strLevel, Modifers.Consts.RARE_CREATURES_LOOT_CHANCE_REL_MODIFIER, out modifers.rareCreaturesLootChanceRelModifier)) {
            _errorCantReadModifer(Modifers.Consts.RARE_CREATURES_LOOT_CHANCE_REL_MODIFIER);
        }

        if (!impactParams.getImpactParamAsDouble(strLevel, Modifers.Consts.COUNT_OF_CREATURES_LOOT_GENERATION, out modifers.countOfCreaturesLootGeneration)) {
            _errorCantReadModifer(Modifers.Consts.COUNT_OF_CREATURES_LOOT_GENERATION);
        }

        if (!impactParams.getImpactParamAsInteger(strLevel, Modifers.Consts.TIER_1_RESSURECT_STAMINA_COST, out modifers.tier1RessurectStaminaCost)) {
            _errorCantReadModifer(Modifers.Consts.TIER_1_RESSURECT_STAMINA_COST);
        }

        if (!impactParams.getImpactParamAsInteger(strLevel, Modifers.Consts.TIER_2_3_RESSURECT_STAMINA_LESS_COST, out modifers.tier_2_3_RessurectStaminaLessCost)) {
            _errorCantReadModifer(Modifers.Consts.TIER_2_3_RESSURECT_STAMINA_LESS_COST);
        }

        // The value is read through a local int because the field is bool. A missing key leaves
        // the local at 0, so the flag is false, while 1 or 5 both give true.
        int freeAdventureStaminaMovement = 0;
        if (!impactParams.getImpactParamAsInteger(strLevel, Modifers.Consts.FREE_ADVENTURE_STAMINA_MOVEMENT, out freeAdventureStaminaMovement)) {
            _errorCantReadModifer(Modifers.Consts.FREE_ADVENTURE_STAMINA_MOVEMENT);
        }
        modifers.freeAdventureStaminaMovement = freeAdventureStaminaMovement == 0 ? false : true;
    }

    public override short globalImpactId { get { return (short)GlobalImpactsIds.GlobalLicensePremiumAccount; } }
    public override bool isTimeLimited { get { return true; } }


    public override bool showInBuffsBar {
        get {
            return false;
        }
    }
}

}
