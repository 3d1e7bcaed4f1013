/*
 * Shows a full-info window for one army unit. The static Show activates the form through the
 * manager, applies the unit and publishes the form in _form, and the static Close clears that
 * reference and deactivates the form. Content is built in a fixed order: first the unit icon, then
 * one icon and hint area for each ability that is shown, split between an active row and a
 * passive-features row, then a refresh of the parameter and resist texts. OnContextParam fills
 * text placeholders from the stored unit and its first ability, and _setUnitDescription sets both
 * before it calls updateParams.
 */
using Geom2d;
using RPG;
using System.Collections.Generic;
using Units;

namespace Gui
{
  public class UnitFullInfoForm : Gui.Form
  {
    private const string _resFormFolder = "textures/interface/army_manager/";
    private const string _resUnitsFolder = "textures/units/";
    public const string abilityNormalRangeUnlimitedTemplate = "AbilityNormalRangeUnlimitedTemplate";

    private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitFullInfoForm));

    public static string TypeName = "UnitFullInfoForm";
    public static string abilityPassiveTemplate = "AbilityPassiveTemplate";
    public static string abilityNormalTemplate = "AbilityNormalTemplate";
    public static string abilityCooldownTemplate = "AbilityCooldownTemplate";
    public static string abilityBuffTemplate = "AbilityBuffTemplate";
    public static string abilityNormalLimitedShotTemplate = "AbilityNormalLimitedShotTemplate";

    /// <summary>
    /// The last form returned by Show, set back to null by Close. Show assigns it only when
    /// activation yields a UnitFullInfoForm.
    /// </summary>
    private static UnitFullInfoForm _form = null;
    public static UnitFullInfoForm form
    {
      get { return _form; }
    }

    /// <summary>
    /// The unit being shown and its ability at index 0. OnContextParam reads both to fill
    /// placeholders.
    /// </summary>
    private DataStructs.ArmyUnit _unitDesc;
    private AbilityBase _defaultAbility;

    [BindWidget("abilities_panel")]
    private Widget _abilitiesPanel = null;
    [BindWidget("features_panel")]
    private Widget _featuresPanel = null;
    [BindWidget("icon")]
    private ImageWidget _icon = null;
    [BindWidget("descText")]
    private RichTextWidget _descText = null;
    [BindWidget("unit_params")]
    private Widget _unitParams = null;
    [BindWidget("unit_resists")]
    private Widget _unitResists = null;

    public UnitFullInfoForm()
    {
      // Reset runs only when the object is exactly this type, so a subclass instance does not
      // reach it from this constructor.
      if(this.GetType() == typeof(UnitFullInfoForm))
        Reset();
    }
    
    /// <summary>
    /// Returns null and leaves _form unchanged when the manager does not yield a form of this type.
    /// Otherwise the unit data is applied before the form is stored in _form, and _form is set even
    /// when that data was rejected as empty.
    /// </summary>
    internal static UnitFullInfoForm Show(DataStructs.ArmyUnit unitDesc)
    {
      var form = Manager.Singleton.ActivateForm(TypeName, true) as UnitFullInfoForm;
      if (form == null)
      {
        return null;
      }
      form._setUnitDescription(unitDesc);
      _form = form;
      return form;
    }

    /// <summary>
    /// The shared reference is cleared first. Deactivation goes by type name, so it needs no
    /// instance.
    /// </summary>
    public static void Close()
    {
      _form = null;
      Manager.Singleton.DeactivateForm(TypeName);
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    /// <summary>
    /// Stores the unit, then logs an error and stops if the unit is null, the ability list is null
    /// or empty, or there is no instance at index 0. In those cases no widgets are built and
    /// nothing is invalidated, although _unitDesc keeps the new value.
    /// </summary>
    private void _setUnitDescription(DataStructs.ArmyUnit unitDesc)
    {
      _unitDesc = unitDesc;
      if (_unitDesc == null || 
        _unitDesc.abilities == null || _unitDesc.abilities.Count == 0)
      {
        _log.ErrorA("Empty unit data");
        return;
      }
      // The ability at index 0 becomes the default whose values OnContextParam supplies for text.
      _defaultAbility = _unitDesc.getInstanceAbilityByIndex(0);
      if (_defaultAbility == null)
      {
        _log.ErrorA("Empty default ability data");
        return;
      }
    
      _fillUnitInfo();
      _fillAbilities();
      updateParams();

      Invalidate();
    }

    private void _fillUnitInfo()
    {
      // The unit's icon name is appended to the units texture folder, so an icon "x" gives
      // "textures/units/x".
      _icon.ImageId = _resUnitsFolder + _unitDesc.icon;
      _descText.SetActualSize();
    }

    
    /// <summary>
    /// Walks every ability by index and places each shown one as a square icon with a same-sized
    /// hint area on top. Active abilities go to _abilitiesPanel, passive ones to _featuresPanel,
    /// and the rest are skipped. Each row keeps its own running index, so skipped abilities and
    /// abilities in the other row leave no gaps.
    /// </summary>
    private void _fillAbilities()
    {
      // Horizontal gap in pixels between neighbouring squares.
      const int spacer = 7;

      int abilitySize = 0;
      int index = 0;
      // Both row indices start at -1, so the first ability placed in each row is incremented to
      // index 0.
      int lastTopIndex = -1;
      int lastBottomIndex = -1;
      Widget aPanel = null;
      for (int i = 0; i < _unitDesc.abilities.Count; ++i)
      {
        AbilityBase ab = _unitDesc.getInstanceAbilityByIndex(i);

        if (_canShowActiveAbility(ab))
        {
          aPanel = _abilitiesPanel;
          // A square takes the row panel's height as both its width and its height.
          abilitySize = _abilitiesPanel.Height;
          ++lastTopIndex;
          index = lastTopIndex;
        }
        else if (_canShowPassiveAbility(ab))
        {
          aPanel = _featuresPanel;
          abilitySize = _featuresPanel.Height;
          ++lastBottomIndex;
          index = lastBottomIndex;
        }
        else
        {
          continue;
        }

        ImageWidget icon = new ImageWidget();
        icon.Height = abilitySize;
        icon.Width = abilitySize;
        aPanel.AddChild(icon);

        HintAreaWidget ability = new HintAreaWidget();
        ability.Height = abilitySize;
        ability.Width = abilitySize;
        aPanel.AddChild(ability);

        // The x offset is the index times (square size plus gap). With a 40 px panel, the third
        // square in a row (index 2) sits at 2 * (40 + 7) = 94.
        Vector p = new Vector(index * (abilitySize + spacer), 0);
        icon.Position = p;
        ability.Position = p;

        // This fallback is used when the ability is null or has no icon path. A null ability still
        // gets a square in the active row, because _canShowActiveAbility accepts null.
        string iconPath = "textures/abilities/invalidicon";

        if (ab != null)
        {
          if (ab.isActive)
          {
            // ability tooltip
            ability.ToolTip.TextId = ab.isUnlimitedShotCount 
              ? abilityNormalTemplate 
              : abilityNormalLimitedShotTemplate;
          }
          else
          {
            // passive tooltip
            ability.ToolTip.TextId = abilityPassiveTemplate;
          }
          var cb = new AbilityButtonContext
            {
              ability = ab
            };
          // Tooltip values come from an AbilityButtonContext for this ability, wrapped in
          // DigitsFormat. The tooltip's resolver calls the decorated one, which in turn calls the
          // context's OnContextParam.
          var decoratedCb = new Common.DigitsFormat(new Common.ContextKeyResolver(cb.OnContextParam));
          ability.ToolTip.Context = new Common.ContextKeyResolver(decoratedCb.OnContextParam);
          if (!string.IsNullOrEmpty(ab.iconPath))
          {
            iconPath = ab.iconPath;
          }
        }
        icon.ImageId = iconPath;
      }
    }


    /// <summary>
    /// Decides the active row. Null is accepted, passive abilities are rejected, and so are active
    /// abilities of the Defence class.
    /// </summary>
    internal static bool _canShowActiveAbility(AbilityBase ab)
    {
      if (ab == null)
      {
        return true;
      }

      if (! ab.isActive)
      {
        return false;
      }

      if (ab.classAbility == ClassAbility.Defence)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Decides the features row. Null and active abilities are rejected. Every other passive
    /// ability is accepted except a counter-attack that is once per round with an activation chance
    /// of 100 or more.
    /// </summary>
    internal static bool _canShowPassiveAbility(AbilityBase ab)
    {
      if (ab == null)
      {
        return false;
      }

      if (ab.isActive)
      {
        return false;
      }

      if (ab.classAbility == ClassAbility.CounterAttack)
      {
        var anti = ab as CounterattackAbility;
        if (anti.oncePerRound && anti.chanceActivate >= 100)
        { // с шансом в 100 эффект активен всегда
          // код не в самом удобном виде
          // но делается механически 
          // для обратной совместимости
          return false;
        }
      }

      return true;
    }

    private string _delabelizate(string tag, params object[] list)
    {
      return Common.TextManager.Singleton.ParseAndFormat(tag, list);
    }

    /// <summary>
    /// Resolves a placeholder from a fixed chain of sources and stops at the first that reports
    /// success: the base form, then the unit's values, then the default ability. The last line
    /// marks the name as handled even when none of them resolved it, leaving theValue as the
    /// earlier steps left it.
    /// </summary>
    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      base.OnContextParam(theName, ref theValue, ref theResult);
      if (theResult) return;

      //важно! здесь переопределяются юнит-характеристики.
      Helper.GetUnitContextParam(_unitDesc, theName, ref theValue, ref theResult, true, null, true);
      if(theResult) return;
      Helper.GetAbilityContextParam(_defaultAbility, theName, ref theValue, ref theResult);
      if(theResult) return;

      theResult = true;
    }

    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      base.OnButtonEvent(theButton, theEvent, theParam);
      // Only a click on the button named globalCloseBtn closes the form. Every other event goes
      // only to the base handler.
      if(theButton.Name == "globalCloseBtn" && theEvent == ButtonEvent.Click)
      {
        Close();
      }
    }

    /// <summary>
    /// Maps tooltip owners to the text id each should get back. OnUpdate writes these ids and then
    /// empties the map.
    /// </summary>
    private Dictionary<IToolTipOwner, string> toolTipRecovery = new Dictionary<IToolTipOwner, string>();

    public override void OnUpdate(float theDelta)
    {
      base.OnUpdate(theDelta);

      if(toolTipRecovery.Count > 0)
      {
        // Restoration waits until no touch is active on the screen. It then applies every stored
        // id in one pass and clears the map.
        if(UnityEngine.Input.touches.Length == 0)
        {
          foreach( var p in toolTipRecovery)
          {
            p.Key.ToolTip.TextId = p.Value;
          }
          toolTipRecovery.Clear();
        }
      }
    }
    
    /// <summary>
    /// Refreshes the text of each direct RichTextWidget child of the parameter and resist panels. A
    /// panel that is absent is skipped.
    /// </summary>
    public void updateParams()
    {
      if(_unitParams != null)
      {
        _updateParamsHelper(_unitParams);
      }
      if(_unitResists != null)
      {
        _updateParamsHelper(_unitResists);
      }
    }

    /// <summary>
    /// Visits only direct children, following Next from FirstChild. Nested widgets and children
    /// that are not rich text are left as they are.
    /// </summary>
    private void _updateParamsHelper(Widget theWidget)
    {
      var curr = theWidget.FirstChild;
      while(curr != null)
      {
        var richTextWidget = curr.Value as RichTextWidget;
        if(richTextWidget != null)
        {
          richTextWidget.InvalidateText();
        }
        curr = curr.Next;
      }
    }
  }
}
