/*
 * Chooses cursor names for the arena form and hands them to the GUI manager. Over a target, the
 * ability's own cursor name wins, or its penalty name when the distance exceeds maxWithoutPenalty.
 * Otherwise spell-book, ally-targeted or magical abilities get the magic stick, and the rest get
 * an archer arrow, broken beyond the penalty range. Attack cursors are named from the neighbour
 * direction. Non-spell Damage or Dot abilities with a bonus matchup get the "_bonus" suffix.
 */
using UnityEngine;
using Battle;
using Battle1;


public class CustomCursor
{
    public delegate Neighbors ForAttackDelegate(Vector3 mousePos);

    // Standart cursors
    public const string CANCEL = "kg_nopath";
    public const string DEFAULT = "kg_nopath";
    public const string NO_PATCH = "kg_nopath";

    // In-Battle cursor ids
    public const string BOOTS = "boots";
    public const string BUSY = "busy";
    public const string MAGIC_STICK = "magicstick";

    // Attack
    public const string ARROW = "archer_arrow";
    public const string ARROW_BROCKEN = "archer_arrow_broken";

    public const string BONUS_SUFFIKS = "_bonus";


    private Arena _arena;


    public CustomCursor(Arena arena)
    {
        _arena = arena;
    }

    public void setCursor(string type)
    {
        Gui.Manager.Singleton.SetCursor(_arena.arenaForm, type);
    }

    public void setCursorOverTarget( RPG.AbilityBase abil, SelectedUnit selectedUnit,
        UnitStack target, bool isSpellBook)
    {
        bool isBonusAttack = false;

        string cname = string.Empty;

        // selectedUnit itself is dereferenced without a check, and abil must be set whenever both
        // stacks are present.
        if((selectedUnit.stack != null) && (target != null))
        {
            if(!abil.isSpell)
            {
                if(abil.classAbility == RPG.ClassAbility.Damage ||
                    abil.classAbility == RPG.ClassAbility.Dot)
                {
                    isBonusAttack = ArenaHelper.isBonusAttack(selectedUnit.stack.unitStackBase.unitBase.unitClass,
                        target.unitStackBase.unitBase.unitClass);
                }
            }

            Cell casterCell = selectedUnit.stack.cell;
            Cell targetCell = target.cell;
            // MaxValue marks the distance as unknown when either cell is missing; non-magic
            // abilities then keep an empty name.
            uint distance = uint.MaxValue;

            if ((null != casterCell) && (null != targetCell))
            {
                distance = _arena.arenaHelper.getDistanceBetweenCells(casterCell, targetCell);
                if (distance > abil.maxWithoutPenalty)
                {
                    cname = abil.penaltyCursorName;
                } else
                {
                    cname = abil.cursorName;
                }
            }

            // Null or empty ability cursor names fall back to the built-in cursors below.
            if (string.IsNullOrEmpty(cname))
            {
                if (isSpellBook || 
                    (abil.availableCastTarget == RPG.AvailableTarget.Ally) ||
                    (abil.abilityAttackType == RPG.AbilityAttackType.Magical))
                {
                    cname = MAGIC_STICK;
                }
                else
                {
                    if (distance != uint.MaxValue)
                    {
                        if (distance > abil.maxWithoutPenalty)
                        {
                            cname = ARROW_BROCKEN;
                        }
                        else
                        {
                            cname = ARROW;
                        }
                    }
                }
            }
        } // if

        // With no unit or target, cname stays empty and is sent as is, since the suffix is added
        // only to non-empty names.
        _correctCursorName(isBonusAttack, ref cname);

        Gui.Manager.Singleton.SetCursor(_arena.arenaForm, cname);
    }

    public void setAttackCursor(Neighbors dir, UnitStack caster,
        UnitStack target, RPG.AbilityBase abil)
    {
        string cname = _getAttackCursorName( dir);

        // The bonus check needs both stacks; without them the plain direction cursor is used.
        if ((caster != null) && (target != null))
        {
            bool isBonusAttack = false;
            if (!abil.isSpell)
            {
                if (abil.classAbility == RPG.ClassAbility.Damage ||
                    abil.classAbility == RPG.ClassAbility.Dot)
                {
                    isBonusAttack = ArenaHelper.isBonusAttack(caster.unitStackBase.unitBase.unitClass,
                        target.unitStackBase.unitBase.unitClass);
                }
            }
            _correctCursorName(isBonusAttack, ref cname);
        }

        Gui.Manager.Singleton.SetCursor(_arena.arenaForm, cname);
    }

    private string _getAttackCursorName(Neighbors dir)
    {
        // Direction value d becomes angle 30 + 60·d, padded to three digits: 0 gives
        // "attackcircle_030" and 5 gives "attackcircle_330".
        return string.Format( "attackcircle_{0:000}", 30 + (int)dir * 60);
    }

    private void _correctCursorName(bool isBonus, ref string name)
    {
        if (isBonus && !string.IsNullOrEmpty(name))
        {
            name = name + BONUS_SUFFIKS;
        }
    }
} // CustomCursor
