/*
 * Item enumerations nested inside the static partial ItemDecl class, so code writes them as, for
 * example, ItemDecl.ItemQuality.Epic. They cover content kinds, equipment targets and the hero or
 * unit parameters those targets change, binding, category, quality tier, subtype, a flat
 * explicitly numbered type list, and prefix or suffix modifiers.
 */
namespace Loot
{
    // ItemDecl is a class, so `ItemDecl.X` resolves wherever `using Loot;` is in force.
    public static partial class ItemDecl
    {
    public enum ContentType
    {
        Item = 0,
        Unit,
        Loot,
        LootP,
    }

    public enum EquipmentHeroParam
    {
        /// <summary>
        /// Unknown is -1, outside the zero-based run, so an unassigned field of this type defaults
        /// to 0, which is Leadership rather than Unknown. EquipmentType and EquipmentUnitParam
        /// below follow the same pattern, defaulting to Hero and Leadership.
        /// </summary>
        Unknown = -1,
        Leadership = 0,
        Experience,
        Money,
    }

    public enum EquipmentType
    {
        Unknown = -1,
        Hero = 0,
        SingleUnit,
        GroupOfUnits,
        AllUnits,
        CastleUpgrade,
    }

    public enum EquipmentUnitParam
    {
        Unknown = -1,
        Leadership = 0,
        Health,
        Attack,
        Defence,
        Initiative,
        Distance,
        CriticalChance,
        ResistPhysical,
        ResistAlchemical,
        ResistMagical,
    }

    public enum ItemBinding
    {
        NoBind = 0,
        BindOnEquip,
    }

    public enum ItemCategories
    {
        Undefined = 0,
        Weapon,
        Armor,
        Jevelry,
        Consumable,
        Container,
        Info,
        Misc,
        Creature,
        Money,
        Crystal,
        Feature,
        Equipment,
        Collection,
        Special,
    }

    public enum ItemQuality
    {
        /// <summary>
        /// Quality values rise from None at 0 and Normal at 1 up to Relic at 5.
        /// </summary>
        None = 0,
        Normal,
        Good,
        Very_Good,
        Epic,
        Relic,
    }

    public enum ItemSubtypes
    {
        Undefined = 0,
        Onehand,
        Twohand,
        Cloth,
        Leather,
        Chain,
        Plate,
        Stamina,
    }

    public enum ItemTypes
    {
        /// <summary>
        /// Every member has an explicit number from 0 to 43 with no gaps, so the values stay fixed
        /// even if the lines are reordered.
        /// </summary>
        Undefined = 0,
        Scroll = 1,
        Rune = 2,
        Potion = 3,
        Herb = 4,
        Powder = 5,
        License = 6,
        Licensepack = 7,
        Battle = 8,
        TacticBook = 9,
        TacticPack = 10,
        LotteryBox = 11,
        Booster = 12,
        NodeKey = 13,
        DungeonMercenary = 14,
        UpgradeCreature = 15,
        Any = 16,
        Helmet = 17,
        Weapon = 18,
        Armor = 19,
        Clothes = 20,
        Boots = 21,
        Regalia = 22,
        Shield = 23,
        Gloves = 24,
        Belt = 25,
        Artifact = 26,
        Rife = 27,
        Common = 28,
        Uncommon = 29,
        Rare = 30,
        Exceptional = 31,
        Legendary = 32,
        Epic = 33,
        LootEmpty = 34,
        LootMoney = 35,
        LootWarpoints = 36,
        LootRuby = 37,
        ResetArmyCooldown = 38,
        CooldownBooster = 39,
        FullBooster = 40,
        CreateClan = 41,
        RenameClan = 42,
        CustomLotteryBox = 43,
    }

    public enum ModiferType
    {
        Prefix = 0,
        Suffix,
    }
    }
}
