/*
 * Tooltip form that wraps one ArmyUnitInfoWidget. It passes unit data, context lookups and button
 * events on to that widget, and sizes itself to the widget's height.
 */
using System;
using RPG;
using Units;
using Battle;
using Battle1;
using Geom2d;


namespace Gui {
  /// <summary>
  /// Класс формы инфо о юните
  /// </summary>
  public class UnitInfoTooltipForm : ToolTipForm {
    public static string TypeName = "UnitInfoTooltipForm";


    [BindWidget("unitInfo")]
    private ArmyUnitInfoWidget _armyUnitInfo;
    private static Action<Widget> atr;
    public UnitInfoTooltipForm () {
      if ( GetType () == typeof (UnitInfoTooltipForm) )
        Reset ();
    }

    public override string GetTypeName () {
      return TypeName;
    }

    public override void OnActivate () {
      base.OnActivate();
      // Each time the form activates, every visible HintAreaWidget found anywhere under the info
      // widget is hidden.
      _hideInterrnalHints();
    }

    private void _hideInterrnalHints() {
      _armyUnitInfo.ForEachChild(true, x => {
                                       var hintWidget = x as HintAreaWidget;
                                       if (hintWidget != null && hintWidget.Visible){
                                         hintWidget.Visible = false;
                                       } 
                                     });
    }

    internal void setUnitDescription (DataStructs.ArmyUnit unitDesc, AffectedAbilities data, UnitStack unitStack, bool showUpgrades, bool showRuleButtons, bool ressurectionMode) {
      // The sixth argument is fixed to false. The form's height is copied afterwards so it matches
      // the widget's height after the update.
      _armyUnitInfo.setUnitDescription(unitDesc, data,
                                        unitStack, showUpgrades,
                                        showRuleButtons, false, ressurectionMode);
      Height = _armyUnitInfo.Height;
      Invalidate ();
    }

    /// <summary>
    /// Both the base form and the info widget receive every lookup. theResult is not checked
    /// between them, so the widget sees whatever the base produced.
    /// </summary>
    public override void OnContextParam (string theName, ref string theValue, ref bool theResult) {
      base.OnContextParam (theName, ref theValue, ref theResult);
      
      _armyUnitInfo.OnContextParam(theName, ref theValue, ref theResult);      
    }

    /// <summary>
    /// Button events likewise go to the base first and then always to the info widget.
    /// </summary>
    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
      base.OnButtonEvent(theButton, theEvent, theParam);

      _armyUnitInfo.OnButtonEvent(theButton, theEvent, theParam);
    }
  }
}
