/*
 * Shows one unit ability in a special offer as an icon, a name and a tooltip. init resolves the
 * ability for the given unit, and OnAddedToParent marks the widget as placed. Both call
 * _updateWidget, which draws only once the widget is placed, so init may come before or after the
 * widget is added.
 */
using Gui;

public class SpecialOfferAbilityWidget : CustomWidget
{
    public new const string TypeName = "SpecialOfferAbilityWidget";

    //init in xml
    [Widget.BindWidget("abilityImage")]
    protected ImageWidget _abilityImageWidget = null;
    [Widget.BindWidget("abilityHint")]
    protected HintAreaWidget _abilityHintWidget = null;
    [Widget.BindWidget("abilityDesc")]
    protected RichTextWidget _abilityDescWidget = null;


    /// <summary>
    /// Null when the lookup in init fails.
    /// </summary>
    private RPG.AbilityBase _ability;

    private bool bAdded = false;

    #region Construction

    public SpecialOfferAbilityWidget()
        : base()
    {
        if (GetType() == typeof(SpecialOfferAbilityWidget))
            Reset();
    }

    #endregion

    #region Overrides

    private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SpecialOfferAbilityWidget));

    public override string GetTypeName()
    {
        return TypeName;
    }

    #endregion

    internal void init(DataStructs.ArmyUnit creatureDescription, uint abilityId)
    {
        _ability = RPG.UpgradeAbilityManager.getInstanceAbilityFromTemplate(abilityId, creatureDescription);
        if (_ability == null)
            _log.Error("Ability not found, id = {0}", abilityId);

        _updateWidget();
    }

    public override void OnAddedToParent()
    {
        base.OnAddedToParent();

        bAdded = true;
        _updateWidget();
    }

    private void _updateWidget()
    {
        if (!bAdded)
        {   //нет в окне
            return;
        }

        string _abilityIcon = "textures/abilities/invalidicon";
        // Without an ability the widget shows the fallback icon and an empty description and
        // leaves the tooltip as it was.
        if (_ability == null)
        {
            _abilityImageWidget.ImageId = _abilityIcon;
            _abilityDescWidget.Format("");
            return;
        }
        if (!string.IsNullOrEmpty(_ability.iconPath))
        {
            _abilityIcon = _ability.iconPath;
        }

        // Active abilities pick the tooltip template by whether their shot count is unlimited;
        // passive ones use the passive template.
        if (_ability.isActive)
        {
            _abilityHintWidget.ToolTip.TextId
                = _ability.isUnlimitedShotCount ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate;
        }
        else
        {
            _abilityHintWidget.ToolTip.TextId = UnitFullInfoForm.abilityPassiveTemplate;
        }

        // The tooltip resolves its parameters through an AbilityButtonContext for this ability,
        // whose callback is wrapped in a Common.DigitsFormat.
        var _abCtx = new AbilityButtonContext();
        _abCtx.ability = _ability;
        Common.DigitsFormat _format = new Common.DigitsFormat(_abCtx.OnContextParam);
        _abilityHintWidget.ToolTip.Context = _format.OnContextParam;


        _abilityImageWidget.ImageId = _abilityIcon;


        _abilityDescWidget.Format(_ability.getNameTag());
    }
}
