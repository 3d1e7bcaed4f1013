/*
 * Fills a scrollable panel with the changes the next upgrade level would bring to an army unit.
 * setData stores the unit and reads the item image size and the horizontal and vertical gaps from
 * the widget's user attributes. OnUpdateState clears the panel and, if the unit's level is below
 * the number of upgrades, adds items for level+1: parameter changes first, then ability changes.
 * Items are stacked top to bottom, each centred horizontally, and the stack is then either made
 * scrollable or centred vertically, depending on its height. A particle effect can also be started
 * and stopped, with effectIsPlayng keeping start and stop calls paired.
 */
using System;
using System.Collections.Generic;

using Common;

using Logic;
using DataStructs.UpgradeUnit;
using RPG;

namespace Gui
{
    public class UpgradeCreatureDescriptionWidget : CustomWidget
	{
		public UpgradeCreatureDescriptionWidget()
		{
            effectIsPlayng = false;
            if (GetType() == typeof(UpgradeCreatureDescriptionWidget))
				Reset();
		}

        public bool effectIsPlayng { get; private set;}
		
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The effect is released as soon as the widget is attached, before any playEffect
            // call.
            _effectWidget.ReleaseEffect();
        }

		public override string GetTypeName() { return TypeName; }
		
		public void playEffect()
		{
			// Repeated calls while the effect is playing do nothing, as does a missing effect
			// widget.
			if (_effectWidget != null && !effectIsPlayng)
            {
                effectIsPlayng = true;
                _effectWidget.StartEffect();
            }
		}

        public void stopEffect(bool force)
        {
            if (_effectWidget != null && effectIsPlayng)
            {
                effectIsPlayng = false;
                // force releases the effect at once; otherwise StopEffect is called.
                if (force)
                {
                    _effectWidget.ReleaseEffect();
                }
                else
                {
                    _effectWidget.StopEffect();
                }
            }
        }

        public void setData(DataStructs.ArmyUnit creatureDesc)
        {
            _creatureDesc       = creatureDesc;
            // The layout values are read only here, together with the unit; OnUpdateState does
            // nothing until setData has supplied a unit.
            _itemSizeImage      = GetUserAttributeHelper.getAsSize(this, _itemSizeImageUserAttr);
            _itemShiftW         = GetUserAttributeHelper.getAsInt(this, _itemShiftWUserAttr);
            _itemShiftH         = GetUserAttributeHelper.getAsInt(this, _itemShiftHUserAttr);
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            
            if (_creatureDesc == null || _dataPlanel == null || _scroll == null)
                return;

            // Children are rebuilt from scratch on every state update.
            _dataPlanel.RemoveAllChilds();
            
            int currLevel = (int) _creatureDesc.upgradeLevel;
            
            UpgradeUnitDescription allUpgrDesc = UpgradeUnitManager.getUpgrDescByCreatureId(_creatureDesc.uid);
            if (allUpgrDesc != null)
            {
                int upgrCount = allUpgrDesc.getUpgradesCount();
                // The level is compared with the upgrade count. At level 2 of 5, the description
                // for level 3 is shown; at level 5, nothing is added and the panel stays empty.
                if (currLevel < upgrCount)
                {
                    int nextLevel = currLevel + 1;
                    UpgradeDescOneLevel nextUpgrDesc = allUpgrDesc.getUpgradeDescByLevel(nextLevel);
                    if (nextUpgrDesc == null)
                    {
						// A gap in the upgrade table is logged, and the panel is left empty.
						_log.Error("UpgradeCreatureDescriptionWidget.OnUpdateState(): not found 'upgrade description' for creatureId={0} upgradeLevel={1}", 
							_creatureDesc.uid, nextLevel);
						return;
                    }

                    _createDesc(nextUpgrDesc, _creatureDesc);
                }
            }
        }

        void _createDesc(UpgradeDescOneLevel upgradeDesc, DataStructs.ArmyUnit creatureDesc)
        {
            // Horizontal centre of the panel; each item is placed so that its own centre lands
            // here.
            int center = _dataPlanel.Width / 2;
			
            Geom2d.Vector pos = new Geom2d.Vector(0, 0);
            // first suppresses the vertical gap before the first item; _addItem clears it.
            bool first = true;

            // ярамеры юнита
            if (upgradeDesc.listParams != null)
            {
                upgradeDesc.listParams.ForEach(
                    delegate(UpgradeDescOneLevel.Pair d)
                    {
                        string imageId; 
                        string text = UpgradeUnitHelper.getUnitParamDesc(d, out imageId);
                        _addItem(ref pos, ref first, imageId, text, center, TextManager.Singleton.GetText(UpgradeUnitHelper.getTagParamTooltip(d.prm)), null);
                    });
            }
            
            // способности юнита
            if (upgradeDesc.listAbilityUpgrades != null)
            {
                upgradeDesc.listAbilityUpgrades.ForEach(delegate(UpgradeDescOneLevel.UpgrAbil d)
                {
                    RPG.AbilityBase parentAbil = null;
                    RPG.AbilityBase childAbil  = null;                    
                    // The parent ability supplies the name and icon. If it is not found, both are
                    // empty strings and parentAbil stays null, so these items get a plain, empty
                    // tooltip.
                    creatureDesc.getInstanceAbilityByIdEx(d.abilityId, out parentAbil, out childAbil);
                    String abilName = (parentAbil == null) ? String.Empty : parentAbil.getNameTag();
                    String imageId  = (parentAbil == null) ? String.Empty : parentAbil.iconPath;

                    // Each formatted line combines the ability name with the sign, value and name
                    // that the helper supplies for one changed parameter.
                    List<string> listParamAbilDesc = UpgradeUnitHelper.getUpgrAbilParamDesc(d, delegate(string sign, string value, string name)
                    {
                        return TextManager.Singleton.ParseAndFormat("UU_AbilityUpgradeDescr", abilName, sign, value, name);
                    });

                    if (listParamAbilDesc != null)
                    {
                        listParamAbilDesc.ForEach(delegate(string txt)
                        {
                            _addItem(ref pos, ref first, imageId, txt, center, string.Empty, parentAbil);
                        });
                    }
                });
            }

            // pos.Y now equals the total stack height. If the stack is taller than the panel, the
            // scroll range becomes 0 to that height and the view is reset to the top. Otherwise
            // there is no scrolling and every child moves down by half the free space; for
            // example, a panel 200 high with a stack 120 high gives a delta of 40.
            if (pos.Y > _dataPlanel.Height)
            {
                _scroll.SetRange(0, pos.Y);
                _scroll.SetPos(0);
            }
            else
            {
                _scroll.SetRange(0, 0);
                int delta = (_dataPlanel.Height - pos.Y) / 2;
                _dataPlanel.ForEachChild(false, delegate(Widget w) 
                    {
                        Geom2d.Vector p = w.Position;
                        p.Y += delta;
                        w.Position = p;
                    });
            }
        }

        void _addItem(ref Geom2d.Vector pos, ref bool first, string imageId, string text, int center, string tooltipTxt,AbilityBase abil)
        {
            // The gap _itemShiftH goes only between items, so n items take their heights plus n-1
            // gaps.
            if (first)
                first = false;
            else
                pos.Y += _itemShiftH;

            UpgradeCreatureDescriptionItemWidget item = new UpgradeCreatureDescriptionItemWidget();
            _dataPlanel.AddChild(item);
            // setData sizes the item, and its width is needed below for centring.
            item.setData(imageId, text, _itemSizeImage, _itemShiftW, tooltipTxt, abil);
            
            // pos is reused across items: X is recomputed for each item, and Y advances past the
            // item for the next one.
            pos.X = center - item.Width/2;
            item.Position = pos;
            pos.Y += item.Height;
        }

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpgradeCreatureDescriptionWidget));
		
        public const string TypeName = "UpgradeCreatureDescriptionWidget";

        const string _itemSizeImageUserAttr = "item_size_image";
        const string _itemShiftWUserAttr    = "item_shift_w";
        const string _itemShiftHUserAttr    = "item_shift_h";

        Geom2d.Size _itemSizeImage      = Geom2d.Size.Empty;
        int         _itemShiftW         = 0;
        int         _itemShiftH         = 0;

        [BindWidget("effect")]
		protected ParticleEmitterWidget     _effectWidget;
        [BindWidget("data_panel")]
        protected PanelWidget               _dataPlanel;
        [BindWidget("panel_scroll")]
        protected ScrollBarWidget           _scroll;

        DataStructs.ArmyUnit                _creatureDesc   = null;
    }
}
