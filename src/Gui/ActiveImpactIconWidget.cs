/*
 * Shows one active global impact as a small icon with a hover tooltip. OnUpdateData uses
 * impactDesc.impactId to fetch the impact and its item from the current session. The item's icon
 * path is then rewritten into the impact icon texture shown by the bound image child. Hovering
 * forces a tooltip form whose text parameters come from Helper, using the same impact data, and
 * each tick invalidates that form while it is open so its values refresh.
 */
using System;

using UnityEngine;

using Common;
using SharedTypes;
using Logic;
using Loot;
using Shared;

namespace Gui
{
  public sealed class ActiveImpactIconWidget : CustomWidget, IToolTipOwner
  {
    /// <summary>
    /// Размер в пикселях. (25х26)
    /// </summary>
    public static readonly Geom2d.Vector SIZE = new Geom2d.Vector(25, 26);

    public const string TypeName = "impact_icon";

    /// <summary>
    /// Префикс названия директории с шаблонами предметов расписанных в items.xml.
    /// </summary>
    private const string ITEMS_FOLDER_PREFIX = "items";

    /// <summary>
    /// Префикс названия директории с шаблонами глобальных импактов в buffs.xml.
    /// </summary>
    private const string IMPACTS_FOLDER_PREFIX = "buffs";

    /// <summary>
    /// Суффикс к названию иконки импакта, чтобы нашу получить можно было.
    /// </summary>
    private const string IMPACT_ICON_SUFFIX = "_pic";

    public SharedTypes.GlobalImpacts.GlobalImpactDescription impactDesc { get; set; }

    public ToolTipData ToolTip
    {
      get { return _toolTipData; }
    }

    public ActiveImpactIconWidget()
    {
      Reset();
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();

      // Runs one tick straight away so a tooltip form that is already open is refreshed as soon as
      // the widget is attached.
      OnTick();
    }

    /// <summary>
    /// Every tick.
    /// </summary>
    public override void OnTick()
    {
      base.OnTick();

      if (_toolTipForm != null)
      {
        _toolTipForm.Invalidate();
      }
    }

    public override void OnUpdateData()
    {
      base.OnUpdateData();

      Logic.LogicSession session = GameCore.getSession();

      if (session != null)
      {
        // Without a description nothing is looked up, and the previous image stays.
        if (impactDesc == null)
        {
          return;
        }

        _impactBase = session.globalImpacts.getGlobalImpact(impactDesc.impactId);

        // A missing item leaves _impactItem null, which clears the image in _setImage.
        session.impactItems.TryGetValue(impactDesc.impactId, out _impactItem);

        _setImage(_impactItem);
      }
    }

    private void _setImage(ItemDesc itemDesc)
    {
      if (_activeImpactImage != null)
      {
        if (itemDesc != null)
        {
          // For example, the icon "Items/Fire.png" is lowered to "items/fire.png", becomes
          // "buffs/fire.png" and ends as "textures/buffs/fire_pic"; the first dot ends the name.
          string path = itemDesc.icon.ToLower();

          if (!string.IsNullOrEmpty(path))
          {
            if (path.StartsWith(ITEMS_FOLDER_PREFIX))
            {
              path = path.Remove(0, ITEMS_FOLDER_PREFIX.Length);
              path = IMPACTS_FOLDER_PREFIX + path;
            }

            int dotIndex = path.IndexOf(".");
            path = "textures/" + (dotIndex >= 0 ? path.Substring(0, dotIndex) : path) + IMPACT_ICON_SUFFIX;
          }
          else
          {
            // An empty icon name is logged, and the empty path is still assigned below.
            _log.Error("Impact item has no icon name, itemId={0}", itemDesc.baseItemId);
          }

          _activeImpactImage.ImageId = path;
        }
        else
        {
          _activeImpactImage.ImageId = string.Empty;
        }
      }
    }

    public override void MouseEnter()
    {
      base.MouseEnter();

      _showTooltip();
    }

    public override void MouseLeave()
    {
      base.MouseLeave();

      _hideTooltip();
    }

    public void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      Helper.GetGlobalImpactContextParam(impactDesc, _impactBase, _impactItem, theName, ref theValue, ref theResult);
    }

    private void _showTooltip()
    {
      // The tooltip text id is fixed; its parameters are filled through OnContextParam.
      ToolTip.TextId = "ImpactIcon_Tooltip";
      ToolTip.Context = OnContextParam;

      // The returned form is kept so OnTick can invalidate it until the mouse leaves.
      _toolTipForm = Gui.ToolTip.ForceShow(this, ACTIVE_IMPACT_TOOLTIP_FORM, _toolTipDelay);
    }

    private void _hideTooltip()
    {
      _toolTipForm = null;
      Gui.ToolTip.Hide(ACTIVE_IMPACT_TOOLTIP_FORM);
    }

    bool IToolTipOwner.IsMouseOver
    {
      get
      {
        return IsMouseOver;
      }
    }

    private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ActiveImpactIconWidget));

    [Widget.BindWidget("activeImpactImage")]
    private ImageWidget _activeImpactImage;

    private Shared.GlobalImpacts.GlobalImpactBase _impactBase;
    private ItemDesc _impactItem;

    private ToolTipData _toolTipData = new ToolTipData();

    /// <summary>
    /// Delay passed to ToolTip.ForceShow; it is 0.5 unless the layout sets tooltip_delay.
    /// </summary>
    [Widget.BindAttribute("tooltip_delay")]
    private float _toolTipDelay = 0.5f;

    private ToolTipForm _toolTipForm;

    private const string ACTIVE_IMPACT_TOOLTIP_FORM = "ToolTip2Form";
  }
}
