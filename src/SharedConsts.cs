/*
 * Holds constants shared across the battle code: trigonometric values for the 30 and 60 degree
 * steps between neighbor directions, an angle tolerance, invalid-id markers, animation clip names,
 * default and timeout durations, control-immunity ability ids, and rating and ping bounds. The
 * only behavior is a lookup that maps a ControlType to its immunity ability id.
 */
using System;
using Battle;
using RPG;

using uint32 = System.UInt32;

public class SharedConsts {

    // crutch : as like as angles between neighbors in Battle1.Neighbors
    public static readonly float SIN_ANGLE_60 = (float)(Math.Sqrt(3.0) / 2.0);
    /// <summary>
    /// Sine of 60 and cosine of 30 degrees are the same value, √3/2.
    /// </summary>
    public static readonly float COS_ANGLE_30 = (float)(Math.Sqrt(3.0) / 2.0);   // = 0.866f;
    /// <summary>
    /// 1/(2+√3) equals 2−√3, the exact tangent of 15 degrees.
    /// </summary>
    public static readonly float TG_ANGLE_15 = (float)(1.0 / (2.0 + Math.Sqrt(3.0)));
    public static readonly float TG_ANGLE_30 = (float)(1.0 / Math.Sqrt(3.0));        // = 0.577f;
    public static readonly float TG_ANGLE_45 = 1f;
    /// <summary>
    /// (√3+1)/(√3−1) simplifies to 2+√3, the tangent of 75 degrees and the reciprocal of
    /// TG_ANGLE_15.
    /// </summary>
    public static readonly float TG_ANGLE_75 = (float)((Math.Sqrt(3.0) + 1.0) / (Math.Sqrt(3.0) - 1.0));

    public static readonly float RAD120 = 2.0943952f;
    /// <summary>
    /// Radian tolerance that NeighborsMath passes to Geometry.equals so that angles this close
    /// count as equal.
    /// </summary>
    public const float angleEpsilon = 0.08726646f;
    public const float COS_ANGLE_60 = 0.5f;
    public const float SIN_ANGLE_30 = 0.5f;
    public const float PI2 = 6.2831855f;
    public const int   INVALID_CELLID = -1;
    /// <summary>
    /// Zero doubles as the "no ability" result of getControlImmuneAbilityIdByControlType, distinct
    /// from the immunity ids 1 through 9.
    /// </summary>
    public const uint32 INVALID_STACKID = 0;

    public const int maxArenaLength = 30;

    // crutch here
    public const int maxChanceGen = 100 + 1;
    public const uint distNotVisibleCastRange = 8;
    public const uint radiusNotVisibleAreaOfDamage = 10;

    public const string ANIM_START = "start";
    public const string ANIM_MOVE = "move";
    public const string ANIM_STOP = "stop";
    public const string ANIM_LTURN = "lturn";
    public const string ANIM_RTURN = "rturn";
    public const string ANIM_RROTAT = "clock";
    public const string ANIM_2RROTAT = "2clock";
    public const string ANIM_LROTAT = "contra";
    public const string ANIM_2LROTAT = "2contra";
    public const string ANIM_SLEW = "slew";
    public const string ANIM_DEATH = "death";
    public const string ANIM_IDLE = "idle";
    public const string ANIM_DAMADE = "damage";
    public const string ANIM_RARE = "rare";
    public const string ANIM_VICTORY = "victory";
    public const string ANIM_RESURRECT = "respawn";

    public const float defaultAnimationClipTime = 0.5f;
    public const float defaultMoveTime = 4.0f;
    public const float defaultAttackTime = 1.0f;

    public const float timeoutVictoryAnimation = 2.0f;

    public const uint ControlAgressionImmuneId = 1;
    public const uint ControlAttackRangeImmuneId = 2;
    public const uint ControlCooldownImmuneId = 3;
    public const uint ControlDistanceStackMoveImmuneId = 4;
    public const uint ControlRootImmuneId = 5;
    public const uint ControlShockImmuneId = 6;
    public const uint ControlSideImmuneId = 7;
    public const uint ControlStunImmuneId = 8;
    public const uint ControlUseAbilityImmuneId = 9;

	public const float timeoutUseSpellOrFriendSpell = 1.0f;
    public const float timeoutBeforeShowBtlResWnd = 1.5f;

    public const string defaultDefenceAbilityName = "DefaultDefence";

    public const float attenuateDamageForChangedEnemyAbility = 0.7f;

    public const float baseEloRating = 1000f;

    public const int INFINITE_TIME = -1;

    public const float maxPing = 2f;
    public const float minPing = float.Epsilon;

    /// <summary>
    /// Indexed by ControlType ordinal, not by id value, so this order must follow the ControlType
    /// enum, with one entry for each value below MAX_VAL.
    /// </summary>
    private static uint[] _controlImmuneIds = { ControlDistanceStackMoveImmuneId, ControlAttackRangeImmuneId,
                                                 ControlCooldownImmuneId, ControlSideImmuneId,
                                                 ControlUseAbilityImmuneId, ControlAgressionImmuneId,
                                                 ControlRootImmuneId, ControlShockImmuneId, ControlStunImmuneId };

    /// <summary>
    /// A type of 0 returns the first entry, ControlDistanceStackMoveImmuneId (4); negative values
    /// or values at or above MAX_VAL return INVALID_STACKID.
    /// </summary>
    public static uint getControlImmuneAbilityIdByControlType(ControlType type) {
        if((int)type >= 0 && (int)type < (int)ControlType.MAX_VAL) {
            return _controlImmuneIds[(int)type];
        }

        return SharedConsts.INVALID_STACKID;
    }
}
