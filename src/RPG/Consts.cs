using UnityEngine;

namespace RPG
{
    /// <summary>
    /// MAX_VAL follows the last member and equals the number of params, 13; keep it last so loops
    /// and arrays sized by it cover every entry.
    /// </summary>
    public enum RpgParams 
    {
        Attack = 0,             //!< Атака % (0..100%)
        Defence = 1,            //!< Защита % (0..100%)
        CriticalChance = 2,     //!< Шанс крита % (0..100%)
        HealSize = 3,           //!< Размер лечения % (0..100%)
        DamageSize = 4,         //!< Размер урона % (0..100%)
        MaxHealth = 5,          //!< Здоровье % (0..100%)
        Initiative = 6,         //!< Скорость (0..100)
        MissChance = 7,         //!< Шанс уклонения (0..100)
        PhysicResist = 8,       //!< Физическая защита (0..100).
        MagicResist = 9,        //!< Магическая защита (0..100).
        AlchmicResist = 10,     //!< Деструктивная защита (0..100).
        DistMove = 11,          //!< Дистанция за ход для существа (0..100).
        LeadershipCost = 12,    //!< Стоимость юнита
        MAX_VAL 
    };

    public enum TimerType
    {
        Standard = 0,
        Delay,
        MAX_VAL
    } ;  

    public enum AbilityAttackType
    {
        Physical = 0,
        Magical,
        Alchemical,
        MAX_VAL
    }

    public enum ControlType
    {
        DistanceStackMove = 0, //!< Дистанция на которую может перемещаться отряд (0..100).
        AttackRange = 1,       //!< Дистанция атаки. Отвечает за возможность атаковать удаленную цель.
        Cooldown = 2,          //!< Откат способности.
        Side = 3,
        UseAbility = 4,        //!< Запрет\Разрешение использования способностей.
        Agression = 5,         //!< Агрессия. Агрессивные существа, забившись в угол поля боя преодолевают запреты на перемещения.
        Root = 6,              //!< Корни. Запрет на перемещение, существа могут пользоватся способностями. (Предоставляет частичную неуязвимость).
        Shock = 7,             //!< Ошеломить. Действия существ замедляются.
        Stun = 8,              //!< Оглушить. Полный запрет на действия.
        MAX_VAL
    };

    public enum ClassAbility 
    {   
        Damage = 0,
        Dot,
        Healing, // функциональная способность лечения (ну, или ресурса)
        Hot,
        Vampiric,
        Buff,
        Debuff,
        Control,
        Absorb,
        Dispel,
        ControlRemove,
        Hate,        
        CounterAttack,
        Defence,
        PassiveAttack,
        PassiveDefence,
        PassivePermanent,
        FakeControlImmune,

        /// <summary>
        /// Set explicitly to one past the last real ability, so adding a member after
        /// FakeControlImmune needs this line updated too.
        /// </summary>
        MAX_VAL = FakeControlImmune + 1,
    }

    public enum PointPlayRecieverEffect
    {
        Head,
        Body,
        Feet,

        MAX_VAL
    }

    public enum DistribTargetType
    {
        Point = 0,
        /// <summary>
        /// Radius 8 covers a 3-cell center plus rings, on a 10x10 field, as the note says.
        /// </summary>
        FixedRarius = 1,//!< Указанная дистанция, например 8 = 3 клетки по центру +1 вокруг + 1 за каждой функциональной гранью. (на поле боя 10х10).
        DynamicRadius = 2,
        Conical = 3,
        Chain = 4,

        /// <summary>
        /// Written explicitly as 5, so it does not follow new members automatically.
        /// </summary>
        MAX_VAL = 5
    };

    public enum AvailableTarget 
    {
        Enemy = 0,
        Ally = 1,
        All = 2,
        SelfOnly = 3,
        /// <summary>
        /// Explicit count; must be raised by hand if a target kind is added.
        /// </summary>
        MAX_VAL = 4,
    }

    public enum PassiveAbilityType
    {
        Attack = 0, // application declares allowed only pseudoattacks from passives to activation on opp       
        Defence = 1, // Passive declares to be applied only when unit defends. Used to handle attack-pascObject-attack correct.
        Permanent = 2, // in this case passives can be automatically activated in intervals when unit defends/attacks others      
        MAX_VAL = 3,
    }

    /// <summary>
    /// All, FreqUsed and Hide are views rather than schools, so they follow the three real
    /// categories.
    /// </summary>
    public enum SpellbookCategory
    {
        Order = 0,
        Distortion = 1,
        Chaos = 2,
        All = 3,
        FreqUsed = 4,
        Hide = 5
    }

    /// <summary>
    /// Contains common constants used in RPG module.
    /// </summary>
    public struct RPG_Consts
    {
        public const uint DEFAULT_ABILITY_ID = 0;
        public const int COUNT_AFFECTED_PARAMS_PER_BUFF = 4;
        public const int MAX_COUNTERATTACK_CHANCE = 100;
        public const string ICON_PATH = "textures/abilities";
        public const string SPELLBOOK_ICON_PATH = "spells";
        /// <summary>
        /// Built from ICON_PATH, giving "textures/abilities/invalidicon".
        /// </summary>
        public const string INVALID_ICON_PATH = ICON_PATH + "/invalidicon";
        public const int MaxPostabilityCount = 5;
        public const string CURSOR_PATH = "textures/cursors";
        public const int KING_REWARD_DAYS = 5;
    }
}
