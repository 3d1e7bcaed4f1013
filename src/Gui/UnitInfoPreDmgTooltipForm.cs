/*
 * Builds the pre-damage tooltip content for a precalculated attack, heal, resurrect or
 * locked-target case. initTooltip switches on the precalc's tooltip type to a _tryInit method,
 * which passes the fields to one of three layout builders. Each builder stacks text lines and
 * separators top to bottom in _panel, advancing a running y and recording the widest line. It then
 * stretches every line to that width and resizes the panel, the back and the form, keeping the
 * back's original margin around the panel.
 */
using System;
using System.Collections.Generic;
using Battle1;
using Geom2d;
using UnityEngine;
using Units;

namespace Gui
{
  public partial class UnitInfoPreDmgTooltipForm : ToolTipForm
  {
    public const string TypeName = "UnitInfoPreDmgTooltipForm";

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitInfoPreDmgTooltipForm));

    /// <summary>
    /// Layout values in pixels: separator height, the gap above and below a separator, the width
    /// each text line gets before it is measured, and the fixed height of the hint line.
    /// </summary>
    private const int _separatorHeight = 1;
    private const int _separatorShift = 2;
    private const int _maxWidth = 1024;
    private const int _mousePictHeight = 28;

    private readonly UnityEngine.Color _separatorColor = UnityEngine.Color.white;

    [BindWidget("panel")]
    private Widget _panel = null;
    [BindWidget("back")]
    private Widget _back = null;

    public UnitInfoPreDmgTooltipForm()
    {
      if(this.GetType() == typeof(UnitInfoPreDmgTooltipForm))
        Reset();
    }
    
    public override string GetTypeName()
    {
      return TypeName;
    }

    /// <summary>
    /// A null precalc leaves the tooltip untouched, and an unknown type only logs an error.
    /// </summary>
    public void initTooltip(PreCalcBase info)
    {
      if (info == null)
      {
        return;
      }

      switch (info.tooltipType)
      {
        case PreCalcBase.TooltipType.DamageAOE:
          // Each case casts with "as" to the subclass that matches the type tag.
          _tryInitDamageAOE(info as DamageAOEPreCalc);
          break;

        case PreCalcBase.TooltipType.DamagePoint:
          _tryInitDamagePoint(info as DamagePointPreCalc);
          break;

        case PreCalcBase.TooltipType.HealAOE:
          _tryInitHealAOE(info as HealAOEPreCalc);
          break;

        case PreCalcBase.TooltipType.HealPoint:
          _tryInitHealPoint(info as HealPointPreCalc);
          break;

        case PreCalcBase.TooltipType.RessurectAOE:
          _tryInitRessurectAOE(info as RessurectAOEPreCalc);
          break;

        case PreCalcBase.TooltipType.RessurectPoint:
          _tryInitRessurectPoint(info as RessurectPointPreCalc);
          break;

        case PreCalcBase.TooltipType.Locked:
          _tryInitLocked(info as LockedPreCalc);
          break;

        default:
          _log.Error("UnitInfoPreDmgTooltipForm.initTooltip(): unknown tooltip type='{0}'", info.tooltipType);
          break;
      }
    }
    
    private void _tryInitLocked(LockedPreCalc lockedPreCalc)
    {
      _initAsLocked(lockedPreCalc.name);
    }
    private void _tryInitDamageAOE(DamageAOEPreCalc info)
    {
      _initAsDamageAOE(info.list);
    }

    private void _tryInitDamagePoint(DamagePointPreCalc info)
    {
      // Passes the precalc's fields straight through, in order, to the single-target damage
      // layout.
      _initAsDamageAbility(info.isEfficiency, info.damageValues, info.lossesValues, info.casterClass, info.targetClass, info.isLockDamage, info.isLockRange, info.lockDmgVal);
    }

    // The heal and resurrect data carry no values, so their tooltips stay empty, as an AOE damage
    // tooltip without targets does.
    private void _tryInitHealAOE(HealAOEPreCalc info)
    {
      _initAsDamageAOE(null);
    }

    private void _tryInitHealPoint(HealPointPreCalc info)
    {
      _initAsDamageAOE(null);
    }

    private void _tryInitRessurectAOE(RessurectAOEPreCalc info)
    {
      _initAsDamageAOE(null);
    }

    private void _tryInitRessurectPoint(RessurectPointPreCalc info)
    {
      _initAsDamageAOE(null);
    }

    /// <summary>
    /// Layout for a locked target: the name, a separator, then the locked-range message and the
    /// distance-attack-not-available message.
    /// </summary>
    private void _initAsLocked(string name)
    {
      // The back's margins over the panel are taken before any resizing and added back at the end.
      // For example, a back 20 px wider than the panel stays 20 px wider after the panel is set to
      // the content width.
      var backShift = _back.Width - _panel.Width;
      var backVertShift = _back.Height - _panel.Height;
      Vector p = new Vector();
      var listWidgets = new List<Widget>();
      var maxWidth = 0;

      //название юнита
      Widget item = _createStrName(name);
      _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
      p.Y += item.Height;
      
      //разделительная линия
      p.Y += _separatorShift;
      // A separator takes its own height plus a gap on each side, 2 + 1 + 2 = 5 px of vertical
      // space.
      item = _createSeparator(_separatorColor);
      _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
      p.Y += item.Height + _separatorShift;

      // сообщения
      item = _createStrLockedRange();
      _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
      p.Y += item.Height;
      
      //расстояние до юнита (для стрелкового не доступно)
      item = _createStrDistAttackNotAvailable();
      _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
      p.Y += item.Height;
      p.Y += _separatorShift;

      //обновление ширины
      listWidgets.ForEach(w => w.Width = maxWidth);

      //обновление размеров окна
      _panel.Size = new Size(maxWidth, p.Y);
      // The back takes the panel's size plus the saved margins, and the form takes the back's
      // size, so the form encloses the panel with the same border as before.
      _back.Size = _panel.Size;
      _back.Height += backVertShift;
      _back.Width += backShift;
      this.Size = _back.Size;

      //запрашиваем перерисовку окна
      this.Invalidate();
    }

    /// <summary>
    /// Layout for a single-target attack: the damage line, an optional losses line, a separator,
    /// then either the lock messages or the efficiency-up message. Both branches end with the
    /// class-image efficiency line.
    /// </summary>
    private void _initAsDamageAbility(bool isEfficiency, string dmgVal, string lossesVal, UnitClass casterClass, UnitClass targetClass, bool isLockDamage, bool isLockRange, uint lockDmgVal)
    {
      var backShift = _back.Width - _panel.Width;
      var backVertShift = _back.Height - _panel.Height;
      Vector p = new Vector();
      var listWidgets = new List<Widget>();
      var maxWidth = 0;

      //урон
      Widget item = _createStrDamage(isEfficiency, dmgVal);
      _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
      p.Y += item.Height;

      //потери
      if(! string.IsNullOrEmpty(lossesVal))
      {
        // The losses line is added only when lossesVal is non-empty; otherwise the separator
        // follows the damage line directly.
        item = _createStrLosses(isEfficiency, lossesVal);
        _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
        p.Y += item.Height;
      }

      //разделительная линия
      p.Y += _separatorShift;
      item = _createSeparator(_separatorColor);
      _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
      p.Y += item.Height + _separatorShift;

      //эффективность атаки и инфа по классам
      if (isLockDamage || isLockRange)
      {
        // Range and damage locks can both apply, and their messages stack with range first. The
        // efficiency-up line appears only when neither lock applies.
        if(isLockRange)
        {//сообщения
          item = _createStrLockedRange();
          _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
          p.Y += item.Height;
        }

        if (isLockDamage)
        { //ограничение урона
          item = _createStrLockedDamage(lockDmgVal);
          _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
          p.Y += item.Height;
        }
        
        //иконки
        //эффективность
        item = _createStrAttackEfficiencyDown(isEfficiency, casterClass, targetClass);
        _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
        // After the last line comes a separator gap but no separator widget, which leaves padding
        // at the bottom.
        p.Y += item.Height + _separatorShift;
      }
      else
      {
        //сообщения
        item = _createStrAttackEfficiencyUp(isEfficiency);
        _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
        p.Y += item.Height;
        
        //иконки
        //эффективность
        item = _createStrAttackEfficiencyDown(isEfficiency, casterClass, targetClass);
        _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
        p.Y += item.Height + _separatorShift;
      }

      //обновление ширины
      listWidgets.ForEach(w => w.Width = maxWidth);

      //обновление размеров окна
      _panel.Size = new Size(maxWidth, p.Y);
      _back.Size = _panel.Size;
      _back.Height += backVertShift;
      _back.Width += backShift;
      this.Size = _back.Size;

      //запрашиваем перерисовку окна
      this.Invalidate();
    }

    /// <summary>
    /// Layout for an area attack: one damage line per target, each followed by its losses line when
    /// it has one. A null or empty list returns before any widget or size is touched, so the form
    /// keeps its current size and children.
    /// </summary>
    private void _initAsDamageAOE(List<DamageAOEPreCalc.AoeDmgData> list)
    {
      if(list == null || list.Count == 0)
      { // empty tooltip
        return;
      }

      var backShift = _back.Width - _panel.Width;
      var backVertShift = _back.Height - _panel.Height;
      var p = new Vector();
      var listWidgets = new List<Widget>();
      var maxWidth = 0;
      Widget item = default(Widget);
        
      // The lambda updates the captured p and maxWidth, so the running y and the widest width
      // carry over from one target to the next.
      list.ForEach(d =>
      {
        //урон
        item = _createStrDamageAoe(d);
        _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
        p.Y += item.Height;

        //потери
        if(! string.IsNullOrEmpty(d.lossesVal))
        {
          item = _createStrLosses(d.isEfficiency, d.lossesVal);
          _addToPanel(item, p, _panel, listWidgets, ref maxWidth);
          p.Y += item.Height;
        }
      });

      //разделительная линия
      p.Y += _separatorShift;

      //обновление ширины
      listWidgets.ForEach(w => w.Width = maxWidth);

      //обновление размеров окна
      _panel.Size = new Size(maxWidth, p.Y);
      _back.Size = _panel.Size;
      _back.Height += backVertShift;
      _back.Width += backShift;
      this.Size = _back.Size;

      //запрашиваем перерисовку окна
      this.Invalidate();
    }

    /// <summary>
    /// Places the widget at pos, raises maxWidth when the widget is wider, and records the widget
    /// in listWidgets so the caller can later give every line the same width.
    /// </summary>
    private void _addToPanel(Widget widget, Vector pos, Widget panel, List<Widget> listWidgets, ref int maxWidth)
    {
      widget.Position = pos;
      maxWidth = Math.Max(maxWidth, widget.Width);
      panel.AddChild(widget);
      listWidgets.Add(widget);
    }

    /// <summary>
    /// Two flags pick one of four text tags: enemy or ally target, and efficient or normal hit. The
    /// creature name and damage value fill the tag, and the widget is then sized to its text.
    /// </summary>
    private RichTextWidget _createStrDamageAoe(DamageAOEPreCalc.AoeDmgData data)
    {
      var w = new RichTextWidget();
      w.Width = _maxWidth;
      w.FontId = string.Empty;
      w.TextId = string.Empty;

      var strTag = string.Empty;
      //1. двоицная классификация сверху
      if(data.isEenemy)
      {
        strTag = data.isEfficiency ? "UIPD_Str_AoeDamageEnemyEfficiency" : "UIPD_Str_AoeDamageEnemyNormal";
      }
      else
      {
        strTag = data.isEfficiency ? "UIPD_Str_AoeDamageAllyEfficiency" : "UIPD_Str_AoeDamageAllyNormal";
      }

      w.Text = Common.TextManager.Singleton.ParseAndFormat(strTag, data.creatureName, data.dmgVal);
      w.Size = w.GetActualSize();
      return w;
    }

    /// <summary>
    /// Starts as a 1x1 fill. The builders later set every recorded widget to the widest line's
    /// width, which stretches this into a full-width line.
    /// </summary>
    private FillWidget _createSeparator(UnityEngine.Color color)
    {
      var w = new FillWidget();
      w.Width = 1;
      w.Height = 1;
      w.Color = color;
      return w;
    }

    private RichTextWidget _createStrDamage(bool isEfficiency, string value)
    {
      var w = new RichTextWidget();
      w.Width = _maxWidth;
      w.FontId = string.Empty;
      w.TextId = string.Empty;

      var strTag = isEfficiency ? "UIPD_Str_DamageEfficiency" : "UIPD_Str_DamageNormal";
      w.Text = Common.TextManager.Singleton.ParseAndFormat(strTag, value);
      w.Size = w.GetActualSize();
      return w;
    }

    private RichTextWidget _createStrLosses(bool isEfficiency, string value)
    {
      var w = new RichTextWidget();
      w.Width = _maxWidth;
      w.FontId = string.Empty;
      w.TextId = string.Empty;

      var strTag = isEfficiency ? "UIPD_Str_LossesEfficiency" : "UIPD_Str_LossesNormal";
      w.Text = Common.TextManager.Singleton.ParseAndFormat(strTag, value);
      w.Size = w.GetActualSize();
      return w;
    }
    
    /// <summary>
    /// After measuring, the height is forced to _mousePictHeight, so it is 28 px whatever height
    /// the text needed.
    /// </summary>
    private RichTextWidget _createHint()
    {
      var w = new RichTextWidget();
      w.Width = _maxWidth;
      w.FontId = string.Empty;
      w.TextId = string.Empty;
      w.Text = Common.TextManager.Singleton.ParseAndFormat("UIPD_Str_Hint");
      w.Size = w.GetActualSize();
      w.Height = _mousePictHeight;
      return w;
    }
    
    /// <summary>
    /// Takes no format arguments; only the efficiency flag picks the tag.
    /// </summary>
    private RichTextWidget _createStrAttackEfficiencyUp(bool isEfficiency)
    {

      var w = new RichTextWidget();
      w.Width = _maxWidth;
      w.FontId = string.Empty;
      w.TextId = string.Empty;
      var strTag = isEfficiency ? "UIPD_Str_AttackEfficiency_up" : "UIPD_Str_AttackNormal_up";
      w.Text = Common.TextManager.Singleton.ParseAndFormat(strTag);
      w.Size = w.GetActualSize();
      return w;
    }

    /// <summary>
    /// The two unit classes become image tags that fill the text's two arguments. In the damage
    /// layout the caster comes first, then the target.
    /// </summary>
    private RichTextWidget _createStrAttackEfficiencyDown(bool isEfficiency, UnitClass left, UnitClass right)
    {
      var w = new RichTextWidget();
      w.Width = _maxWidth;
      w.FontId = string.Empty;
      w.TextId = string.Empty;

      var strTag = isEfficiency ? "UIPD_Str_AttackEfficiency_down" : "UIPD_Str_AttackNormal_down";
      var strL = _getImageStrTagByUnitClass(left, isEfficiency);
      var strR = _getImageStrTagByUnitClass(right, isEfficiency);
      w.Text = Common.TextManager.Singleton.ParseAndFormat(strTag, strL, strR);
      w.Size = w.GetActualSize();
      return w;
    }
    /// <summary>
    /// Maps a class to its image tag and adds "_effect" for an efficient hit; Mage with
    /// isEfficiency true gives "UIPD_ClassImage_Mage_effect". An unknown class logs an error and
    /// returns an empty string without the suffix.
    /// </summary>
    private string _getImageStrTagByUnitClass(UnitClass unitClass, bool isEfficiency)
    {
      string result = string.Empty;
      switch (unitClass)
      {
        case UnitClass.Defender:
          result = "UIPD_ClassImage_Defender";
          break;

        case UnitClass.Gunner:
          result = "UIPD_ClassImage_Gunner";
          break;

        case UnitClass.Mage:
          result = "UIPD_ClassImage_Mage";
          break;

        case UnitClass.Support:
          result = "UIPD_ClassImage_Support";
          break;

        case UnitClass.Warrior:
          result = "UIPD_ClassImage_Warrior";
          break;

        default:
          _log.Error("UnitInfoPreDmgTooltipForm._getImageStrTagByUnitClass(): unknown value='{0}' in enum 'Units.UnitClass'", unitClass.ToString());
          return string.Empty;
      }

      if (isEfficiency)
      {
        result = result + "_effect";
      }

      return result;
    }
    
    private Widget _createStrLockedRange()
    {
      var widget = new RichTextWidget();
      widget.Width = _maxWidth;
      widget.FontId = string.Empty;
      widget.TextId = string.Empty;
      // The message has no arguments and is fetched with GetText rather than ParseAndFormat.
      widget.Text = Common.TextManager.Singleton.GetText("UIPD_Str_Locked_Range");
      widget.Size = widget.GetActualSize();
      return widget as Widget;
    }
    private Widget _createStrLockedDamage(uint lockDmgVal)
    {
      var widget = new RichTextWidget();
      widget.Width = _maxWidth;
      widget.FontId = string.Empty;
      widget.TextId = string.Empty;
      widget.Text = Common.TextManager.Singleton.ParseAndFormat("UIPD_Str_Locked_Damage", lockDmgVal);
      widget.Size = widget.GetActualSize();
      return widget as Widget;
    }
    private Widget _createStrName(string name)
    {
      var widget = new RichTextWidget();
      widget.Width = _maxWidth;
      widget.FontId = string.Empty;
      widget.TextId = string.Empty;
      widget.Text = Common.TextManager.Singleton.ParseAndFormat("UIPD_CreatureNameNormal", name);
      widget.Size = widget.GetActualSize();
      return widget as Widget;
    }

    private Widget _createStrDistAttackNotAvailable()
    {
      var widget = new RichTextWidget();
      widget.Width = _maxWidth;
      widget.FontId = string.Empty;
      widget.TextId = string.Empty;
      widget.Text = Common.TextManager.Singleton.GetText("UIPD_Str_Locked_DistAttackNotAvailable");
      widget.Size = widget.GetActualSize();
      return widget as Widget;
    }

    
  }
}
