/*
 * Draws the crown grid for a unit's upgrade progress. setData records the unit's level, fetches
 * its upgrade table, and reads the grid size, the gaps and the four crown image ids from user
 * attributes. OnUpdateState discards its children and builds a vertical sizer of rows, each a
 * horizontal sizer of crowns. Crowns are numbered from 1, left to right and top to bottom, and the
 * grid is then centred inside this widget. Each crown's state comes from comparing its number with
 * the table's upgrade count and the current level, and the items read their images back from this
 * widget's crownImageId properties.
 */
using System;

using DataStructs.UpgradeUnit;
using Common;
using Logic;

namespace Gui
{
	public class UpgradeCreatureProgressWidget : CustomWidget
	{
		public UpgradeCreatureProgressWidget()
		{
            if (GetType() == typeof(UpgradeCreatureProgressWidget))
				Reset();
		}

        public string crownImageIdAvailable { get; private set; }
        public string crownImageIdCurrent   { get; private set; }
        public string crownImageIdLocked    { get; private set; }
        public string crownImageIdUpgraded  { get; private set; }

        public override string GetTypeName()
		{
			return TypeName;
		}

        /// <summary>
        /// _allUpgr may be null, in which case OnUpdateState shows every crown as locked.
        /// </summary>
        public void setData(DataStructs.ArmyUnit creatureDesc)
        {
            // _getSettings is called only from here, so setData must run before the first
            // OnUpdateState for the attribute values to replace the field defaults.
            _currUpgrLvl = (int) creatureDesc.upgradeLevel;
            _allUpgr     = UpgradeUnitManager.getUpgrDescByCreatureId(creatureDesc.uid);
            _getSettings();
        }

        void _getSettings()
        {
            _cols        = GetUserAttributeHelper.getAsInt(this, colsUserAttr); 
            _rows        = GetUserAttributeHelper.getAsInt(this, rowsUserAttr); 
            _shiftH      = GetUserAttributeHelper.getAsInt(this, shiftHUserAttr);
            _shiftW      = GetUserAttributeHelper.getAsInt(this, shiftWUserAttr);
            crownImageIdAvailable   = GetUserAttributeHelper.getAsStr(this, availableImgUserAttr);
            crownImageIdCurrent     = GetUserAttributeHelper.getAsStr(this, currentImgUserAttr);
            crownImageIdLocked      = GetUserAttributeHelper.getAsStr(this, lockedImgUserAttr);
            crownImageIdUpgraded    = GetUserAttributeHelper.getAsStr(this, upgradedImgUserAttr);
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            RemoveAllChilds();
            // Returns early only when both counts are zero or less. If just one is, the loops
            // still create no crowns, but an empty sizer is added.
            if (_rows <= 0 && _cols <= 0)
                return;

            // A missing upgrade table counts as zero levels, so every crown becomes Lock.
            int maxLvl = _allUpgr != null ? _allUpgr.getUpgradesCount() : 0;

            SizerWidget sizeRows = new SizerWidget(SizerWidget.Type.Vertical);
            // Crown numbers run on across rows: with 2 rows of 5, the second row holds levels 6 to
            // 10.
            int lvl = 1;
            for (int row = 0; row < _rows; row++)
            {
                // Spacers go between rows and between crowns, never before the first one.
                if (row != 0)
                    sizeRows.AddSpacer(_shiftH);

                SizerWidget sizeElems = new SizerWidget(SizerWidget.Type.Horizontal);
                sizeRows.AddChild(sizeElems);

                for (int col = 0; col < _cols; col++)
                {
                    if (col != 0)
                        sizeElems.AddSpacer(_shiftW);

                    UpgradeCreatureProgressItemWidget item = new UpgradeCreatureProgressItemWidget();
                    sizeElems.AddChild(item);

                    // The parent is passed before state is assigned because the state setter reads
                    // its image ids from this widget.
                    item.setData(lvl, null, this);
                    item.state = _getState(lvl, maxLvl, _currUpgrLvl);

                    lvl++;
                }
            }

            // The sizer is measured before it is positioned. For example, a widget 100 wide
            // holding a grid 60 wide places the grid at x=20.
            sizeRows.UpdateSize();
            AddChild(sizeRows);
            sizeRows.Position = new Geom2d.Vector((Width - sizeRows.Width) / 2, (Height - sizeRows.Height) / 2);
        }

        UpgradeCreatureProgressItemWidget.State _getState(
            int lvl, 
            int maxUpgrLvl, 
            int currUpgrLvl)
        {
            UpgradeCreatureProgressItemWidget.State state = UpgradeCreatureProgressItemWidget.State.Available;
            
            // With 5 upgrades and current level 2: levels 1 and 2 are Upgraded, 3 is Current, 4
            // and 5 are Available, and 6 and above are Lock. Lock is checked first, so a crown
            // beyond the table stays locked even at or below the current level.
            if (lvl > maxUpgrLvl)
            {
                state = UpgradeCreatureProgressItemWidget.State.Lock;    
            }
            else if (lvl <= currUpgrLvl)
            {
                state = UpgradeCreatureProgressItemWidget.State.Upgraded;    
            }
            else if (lvl == currUpgrLvl + 1)
            {
                state = UpgradeCreatureProgressItemWidget.State.Current;   
            }

            return state;
        }

        public const string TypeName = "UpgradeCreatureProgressWidget";

        public const string availableImgUserAttr  = "crownImageAvailable";
        public const string currentImgUserAttr  = "crownImageCurrent";
        public const string lockedImgUserAttr  = "crownImageLocked";
        public const string upgradedImgUserAttr= "crownImageUpgraded";
        public const string shiftWUserAttr      = "shiftW";
        public const string shiftHUserAttr      = "shiftH";
        public const string colsUserAttr        = "cols";
        public const string rowsUserAttr        = "rows";

        const int _defaultShiftW = 5;
        const int _defaultShiftH = 5;
        const int _defaultRows = 1;
        const int _defaultCols = 1;


        int _currUpgrLvl = 0;
        UpgradeUnitDescription _allUpgr = null;
        int _shiftW = _defaultShiftW;
        int _shiftH = _defaultShiftH;
        int _rows = _defaultRows;
        int _cols = _defaultCols;
	}
}
