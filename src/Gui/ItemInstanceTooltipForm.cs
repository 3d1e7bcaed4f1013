/*
 * Builds a tooltip panel for the inventory slot that owns the form. OnActivate records the form
 * width as the content width and flags a rebuild, and the next OnUpdateState runs _init once.
 * _init stacks the item name, an energy bar with its text when the slot has an instance and the
 * item has an energy description, and the item description. The panel is sized to the widest
 * widget and the total height, and the backdrop and form grow with it while keeping the backdrop's
 * original extra margin.
 */
using System;
using System.Collections.Generic;
using Common;
using Graphics;
using Loot;
using RPG;
using Logic;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	public class ItemInstanceTooltipForm : ToolTipForm
	{
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ItemInstanceTooltipForm));
        public const string TypeName = "ItemInstanceTooltipForm";

        [BindWidget("panel")]
        Widget _panel;

        [BindWidget("back")]
        Widget _back;

        const int _separatorHeight = 1;
        const int _separatorShift = 2;

        const int MARGIN = 10;
        const int ENERGY_BAR_MARGIN = 20;

        readonly Color _separatorColor = Color.white;

        /// <summary>
        /// Set on each activation and cleared after the next update even if _init returned early,
        /// so content is built once per activation.
        /// </summary>
        bool needInit;

        /// <summary>
        /// Width given to every content widget; starts at 1000 and is replaced by the form width in
        /// OnActivate before _init reads it.
        /// </summary>
        protected int mMaxWidth = 1000;

        public ItemInstanceTooltipForm()
        {
            if (GetType() == typeof(ItemInstanceTooltipForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            if (needInit)
            {
                _init();
                needInit = false;
            }

            UpdateChildPlacement();
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            ItemInstanceTooltipForm source = theWidget as ItemInstanceTooltipForm;

            if (source != null)
            {
            }

            return this;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            mMaxWidth = Width;

            needInit = true;
        }

        /// <summary>
        /// Reports the panel's size when the panel is bound, so the measured size is that of the
        /// built content.
        /// </summary>
        public override Geom2d.Size GetActualSize()
        {
            if (_panel != null)
            {
                return _panel.GetActualSize();
            }
            return base.GetActualSize();
        }

        public virtual void UpdateChildPlacement()
        {
            Geom2d.Rect parentRect = LocalRect;

            // Only direct children are resized, each to the full local rect, and this repeats on
            // every state update.
            for (LinkedListNode<Widget> c = mChilds.First; c != null; c = c.Next)
            {
                c.Value.Rect = parentRect;
            }
        }

        private void _init()
        {
            // set panel size
            int xw = _back.Width - _panel.Width;
            int xh = _back.Height - _panel.Height;

            var widgets = new List<Widget>();
            int maxWidth = 0;

            Geom2d.Vector pos;
            pos = new Geom2d.Vector();
            // Content starts at (MARGIN, MARGIN) = (10, 10), and pos.Y grows downward; the 30-high
            // name moves it to 40.
            pos.X += MARGIN;
            pos.Y += MARGIN;

            Widget w;

            var invSlot = mOwner as InventorySlotWidget;

            var ls = GameCore.getSession();
            // With no session, an owner that is not an InventorySlotWidget, or missing item
            // defaults, the panel and sizes are left unchanged.
            if (ls == null
                || invSlot == null)
                return;

            var item = ls.itemsCollection.getItemDefaults(invSlot.baseItemId);
            if (item == null)
                return;

            w = _createItemName(item);
            _addToPanel(w, pos, _panel, widgets, ref maxWidth);
            pos.Y += w.Height;

            // The energy section adds MARGIN + 20 + MARGIN of height, so y 40 becomes 80.
            if (invSlot.inst != null)
            {
                Loot.EnergyItemDesc ed;
                if (ls.itemsCollection.GetEnergyDescription(invSlot.baseItemId, out ed))
                {
                    pos.Y += MARGIN;

                    w = _createEnergyBar(invSlot.inst, ed);
                    // The bar is shifted right by ENERGY_BAR_MARGIN and shares its row with the
                    // count text.
                    _addToPanel(w, pos + new Geom2d.Vector(ENERGY_BAR_MARGIN, 0), _panel, widgets, ref maxWidth);

                    w = _createEnergyBarText(invSlot.inst, ed);
                    _addToPanel(w, pos, _panel, widgets, ref maxWidth);
                    pos.Y += w.Height;

                    pos.Y += MARGIN;
                }
            }

            w = _createItemDescription(item);
            _addToPanel(w, pos, _panel, widgets, ref maxWidth);
            pos.Y += w.Height;

            _panel.Size = new Geom2d.Size(maxWidth, pos.Y);

            _back.Size = _panel.Size;
            _back.Height += xh;
            _back.Width += xw;
            Size = _back.Size;

            Invalidate();
        }

        private void _addToPanel(Widget widget, Geom2d.Vector pos, Widget panel, List<Widget> listWidgets, ref int maxWidth)
        {
            widget.Position = pos;
            // Tracks the widest widget across calls through the ref parameter.
            maxWidth = Math.Max(maxWidth, widget.Width);

            panel.AddChild(widget);
            listWidgets.Add(widget);
        }

        private FillWidget _createSeparator(Color color)
        {
            FillWidget f = new FillWidget
                           {
                               Width = 1, Height = 1, Color = color
                           };

            return f;
        }

        private Widget _createItemName(ItemDesc item)
        {
            // The name row is fixed at 30 high and mMaxWidth wide, with text centred both ways.
            RichTextWidget w = new RichTextWidget
                               {
                                   Width = mMaxWidth,
                                   Height = 30,
                                   FontId = String.Empty,
                                   TextId = String.Empty,
                                   Text = TextManager.Singleton.ParseAndFormat("InventoryForm_ItemTooltipName", item.name),
                                   TextHorzAlign = HorzAlign.center,
                                   TextVertAlign = VertAlign.center,
                               };

            return w;
        }

        private Widget _createEnergyBar(ItemInstanceDescription inst, EnergyItemDesc energyDesc)
        {
            // Fraction of full energy shown by the bar; for example, 30 of 120 gives 0.25.
            float energy = ((float)inst.energy) / ((float)energyDesc.maxEnergy);

            // The width leaves ENERGY_BAR_MARGIN on each side. With a form width of 300, the bar
            // is 260 wide and, placed at pos.X 10 plus 20, starts at x 30.
            var w = new ChameleonProgressWidget
                    {
                        ImageId = "textures/interface/arena/time_bar",
                        Value = energy,
                        Orientation = ProgressOrientation.east,
                        Image = {Rows = 4},
                        Height = ENERGY_BAR_MARGIN,
                        Width = mMaxWidth - ENERGY_BAR_MARGIN * 2
                    };

            return w;
        }

        private Widget _createEnergyBarText(ItemInstanceDescription inst, EnergyItemDesc energyDesc)
        {
            RichTextWidget w = new RichTextWidget
                               {
                                   Width = mMaxWidth,
                                   Height = ENERGY_BAR_MARGIN,
                                   FontId = String.Empty,
                                   TextId = String.Empty,
                                   Text = TextManager.Singleton.ParseAndFormat("InventoryForm_EnergyBarText", inst.energy, energyDesc.maxEnergy),
                                   TextHorzAlign = HorzAlign.center,
                                   TextVertAlign = VertAlign.center,
                               };

            return w;
        }

        private Widget _createItemDescription(ItemDesc item)
        {
            RichTextWidget w = new RichTextWidget
                               {
                                   Width = mMaxWidth,
                                   FontId = String.Empty,
                                   TextId = String.Empty,
                                   Text = TextManager.Singleton.ParseAndFormat("InventoryForm_ItemTooltipDescription", item.textDescription),
                                   TextIndent = new Geom2d.RectIndent(0, MARGIN, 0, 0)
                               };

            // The width stays at mMaxWidth while the height comes from the laid-out text, so a
            // long description makes the tooltip taller.
            w.Size = w.GetActualSize();

            return w;
        }
    }
}
