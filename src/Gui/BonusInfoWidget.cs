/*
 * Groups bonus icons (runes, buffs, equipment, or a raw image with tooltip text) into horizontal
 * rows, one row per RowType, and stacks those rows vertically. Each public add call on
 * BonusInfoWidget finds or creates the row for its type, and the row creates one EquipInfoWidget
 * per entry. The row lays its items out left to right with a shiftW gap. The parent then lays the
 * rows out top to bottom with a shiftH gap and can right-align them against an anchor point that
 * it captures on the first add.
 */
using System;
using System.Collections.Generic;

using Geom2d;

namespace Gui
{
    public class BonusInfoRowWidget : Widget
    {
        public BonusInfoRowWidget()
        {
            // Reset runs only when the object is exactly this type, so it is not run here for
            // subclasses.
            if (GetType() == typeof(BonusInfoRowWidget))
                Reset();

            // These defaults are set after Reset, so Reset cannot overwrite them.
            rowType = BonusInfoWidget.RowType.Buff;
            shiftW = 0;
        }


        public const string TypeName = "BonusInfoRowWidget";


        public BonusInfoWidget.RowType rowType { get; set; }
        public int shiftW { get; set; }
        /// <summary>
        /// True both before the first add, when the list is still null, and after it is created.
        /// </summary>
        public bool IsEmpty { get { return null == _listItems || 0 == _listItems.Count; } }


        public override string GetTypeName()
        {
            return TypeName;
        }


        /// <summary>
        /// Each add creates a new item rather than replacing one. Invalidate followed by
        /// UpdateState re-lays out the row at once, so the new size is known before the parent lays
        /// out its rows.
        /// </summary>
        public void addRune(BattleLogic1.RuneAction runeData, bool withEffect)
        {
            EquipInfoWidget widget = _createWidget();
            widget.addRune(runeData, withEffect);

            Invalidate();
            UpdateState();
        }

        public void addBuff(SharedTypes.GlobalImpacts.GlobalImpactDescription impact)
        {
            EquipInfoWidget widget = _createWidget();
            widget.setAura(impact);

            Invalidate();
            UpdateState();
        }

        public void addEquip(Loot.ItemDesc itemDesc)
        {
            EquipInfoWidget widget = _createWidget();
            widget.setItem(itemDesc, null);

            Invalidate();
            UpdateState();
        }

        public void addRawData(string imageId, string tooltipTextId)
        {
            EquipInfoWidget widget = _createWidget();
            widget.setRawData(imageId, tooltipTextId);

            Invalidate();
            UpdateState();
        }


        private EquipInfoWidget _createWidget()
        {
            EquipInfoWidget widget = new EquipInfoWidget();
            AddChild(widget);
            // The list is created on the first item, which is why IsEmpty and OnUpdateState both
            // test for null.
            if (null == _listItems)
                _listItems = new List<EquipInfoWidget>();
            _listItems.Add(widget);

            return widget;
        }


        /// <summary>
        /// Items sit in insertion order, left to right. Example: widths 30 and 20 with heights 10
        /// and 16 and shiftW 4 give positions 0 and 34 and a size of 54x16.
        /// </summary>
        public override void OnUpdateState()
        {
            if (_listItems != null)
            {
                int w = 0;
                int h = 0;
                _listItems.ForEach(widget =>
                {
                    // The gap goes only between items, never before the first one.
                    if (w > 0)
                    {
                        w += shiftW;
                    }

                    widget.Position = new Geom2d.Vector(w, 0);

                    w += widget.Width;
                    h = Math.Max(widget.Height, h);
                });

                Size = new Geom2d.Size(w, h);
            }

            base.OnUpdateState();
        }


        private List<EquipInfoWidget> _listItems;
    }



    public class BonusInfoWidget : CustomWidget
    {
        public enum RowType
        {
            /// <summary>
            /// The declared order (Eqip, Buff, Rune) is the top-to-bottom order of the rows,
            /// because _getRow sorts by this value.
            /// </summary>
            Eqip = 0,
            Buff,
            Rune,
        }


        public BonusInfoWidget()
        {
            if (GetType() == typeof(BonusInfoWidget))
                Reset();
        }


        public const string TypeName = "bonus_info_widget";
        private const string _rowsAlignAttrName = "rows_align";
        private const string _shiftWAttrName = "shiftW";
        private const string _shiftHAttrName = "shiftH";

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BonusInfoWidget));
        /// <summary>
        /// Null until the first add; _getRow creates it together with the attributes and the anchor
        /// point.
        /// </summary>
        private List<BonusInfoRowWidget> _rows;
        private int _shiftW;
        private int _shiftH;
        private RowsAlign _rowsAlign;
        /// <summary>
        /// The anchor used for right alignment: the widget's right edge (Position plus Width) as it
        /// was on the first add.
        /// </summary>
        private Geom2d.Vector _keyPoint = new Geom2d.Vector();


        public override string GetTypeName()
        {
            return TypeName;
        }


        public void addRune(BattleLogic1.RuneAction runeData, bool withEffect)
        {
            BonusInfoRowWidget row = _getRow(RowType.Rune);
            row.addRune(runeData, withEffect);

            Invalidate();
            UpdateState();
        }

        public void addBuff(SharedTypes.GlobalImpacts.GlobalImpactDescription impact)
        {
            BonusInfoRowWidget row = _getRow(RowType.Buff);
            row.addBuff(impact);

            Invalidate();
            UpdateState();
        }

        public void addEquip(Loot.ItemDesc itemDesc)
        {
            BonusInfoRowWidget row = _getRow(RowType.Eqip);
            row.addEquip(itemDesc);

            Invalidate();
            UpdateState();
        }

        /// <summary>
        /// Unlike the other add methods, the caller chooses which row receives the entry.
        /// </summary>
        public void addRawData(RowType rowType, string imageId, string tooltipTextId)
        {
            BonusInfoRowWidget row = _getRow(rowType);
            row.addRawData(imageId, tooltipTextId);

            Invalidate();
            UpdateState();
        }


        /// <summary>
        /// Example: rows of 40x20 and 60x20 with shiftH 5 are placed at Y 0 and 25, giving a size
        /// of 60x45.
        /// </summary>
        public override void OnUpdateState()
        {
            if (_rows != null)
            {
                int w = 0;
                int h = 0;
                _rows.ForEach(widget =>
                {
                    if (h > 0)
                    {
                        h += _shiftH;
                    }

                    widget.Position = new Geom2d.Vector(0, h);

                    h += widget.Height;
                    w = Math.Max(widget.Width, w);
                });

                Size = new Geom2d.Size(w, h);
                // With right alignment, shorter rows are pushed right to end at the widest row's
                // edge. In the example, the 40-wide row moves to X 20.
                if (RowsAlign.right == _rowsAlign)
                {
                    _rows.ForEach(widget =>
                    {
                        if (widget.Width < w)
                        {
                            widget.Position = new Geom2d.Vector(w - widget.Width, widget.Position.Y);
                        }
                    });

                    // Moves the whole widget so that its right edge stays at the anchor as it
                    // grows: X becomes the anchor X minus 60 in the example.
                    Position = new Geom2d.Vector(_keyPoint.X - w, _keyPoint.y);
                }
            }

            base.OnUpdateState();
        }


        private BonusInfoRowWidget _getRow(RowType rowType)
        {
            // First-call setup: attributes must be loaded before the anchor is computed, because
            // the anchor depends on the alignment.
            if (null == _rows)
            {
                _rows = new List<BonusInfoRowWidget>();
                _loadUserAttrubutes();
                _keyPoint = Position;
                if (RowsAlign.right == _rowsAlign)
                {
                    _keyPoint.X += Width;
                }
            }

            // At most one row exists per RowType; later entries of the same type reuse it.
            var result = _rows.Find(w => rowType == w.rowType);
            if (null == result)
            {
                result = new BonusInfoRowWidget();
                result.rowType = rowType;
                result.shiftW = _shiftW;

                AddChild(result);

                _rows.Add(result);
                // Re-sorting after each insert keeps the rows in RowType order, whatever order the
                // types first arrive in.
                _rows.Sort((w1, w2) =>
                {
                    if (w1.rowType > w2.rowType)
                    {
                        return 1;
                    }
                    if (w1.rowType < w2.rowType)
                    {
                        return -1;
                    }

                    return 0;
                });
            }

            return result;
        }

        private void _loadUserAttrubutes()
        {
            string rowsAlignAttrValue = GetUserAttributeHelper.getAsStr(this, _rowsAlignAttrName);
            // A missing or empty attribute leaves _rowsAlign at its default, left.
            if (!string.IsNullOrEmpty(rowsAlignAttrValue))
            {
                switch (rowsAlignAttrValue)
                {
                    case "left":
                        _rowsAlign = RowsAlign.left;
                        break;
                    case "right":
                        _rowsAlign = RowsAlign.right;
                        break;

                    default:
                        // An unrecognised value is only logged, and the alignment stays unchanged.
                        _log.Error("BonusInfoWidget._loadUserAttrubutes(): unknown value='{0}' for user attribute name='{1}'", rowsAlignAttrValue, _rowsAlignAttrName);
                        break;
                }
            }
            _shiftW = GetUserAttributeHelper.getAsInt(this, _shiftWAttrName);
            _shiftH = GetUserAttributeHelper.getAsInt(this, _shiftHAttrName);
        }

        private enum RowsAlign
        {
            left,
            right,
        }
    }
}
