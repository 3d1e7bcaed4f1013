/*
 * Shows every stack of either the player's active army or the garrison army, chosen by the bound
 * stackSrc value, as one horizontal row of unit widgets. OnUpdateData does nothing until
 * OnAddedToParent has set _bControlsInited. After that, each call clears the panel, sets UID to
 * the player's hero id and rebuilds the row. Player data is read through the session captured when
 * the widget is constructed. Mouse events from unit widgets, hint areas and buttons are forwarded
 * to the widget's own mouse handlers.
 */
using UnityEngine;

namespace Gui
{
	public class ArmyPlayerInfoWidget : CustomWidget
	{
        public const string TypeName = "ArmyPlayerInfoWidget";

        public const string _avatarPath = "textures/units_avatars/";

        public enum StackSource
        {
            SS_PlayerArmy,
            SS_GarrisonArmy
        }

        /// <summary>
        /// Bound from the widget definition and defaults to the active army.
        /// </summary>
        [Widget.Bind("stackSrc")]
        protected StackSource _stackSrc = StackSource.SS_PlayerArmy;

		[Widget.BindWidget("armyInfo")]
		protected PanelWidget _armyInfo;

	    /// <summary>
	    /// Captured once at field initialization. OnUpdateData and _getArmyStack read player data
	    /// through this reference rather than fetching the session again.
	    /// </summary>
	    Logic.LogicSession _session = GameCore.getSession();

        bool _bControlsInited;
		
		public ArmyPlayerInfoWidget()
		{
			// Reset and init run only for exactly this type. init clears UID.
			if (GetType() == typeof (ArmyPlayerInfoWidget))
			{
				Reset();
			    init();
			}
		}
	    
        public ulong UID { get; private set; }

        public override string GetTypeName()
	    {
	        return TypeName;
	    }

	    public override void OnAddedToParent()
		{
		    base.OnAddedToParent();

		    // Only sets the flag; the row is first drawn on the next OnUpdateData.
		    _bControlsInited = true;
		}

        public void init()
        {
            _clearData();

            Logic.LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            if (!_bControlsInited)
            {
                return;
            }

            // Clears the row before reading player data, so the old row is already gone if that
            // read fails.
            _clearGui();

            SharedTypes.HeroDescription playerHero = _session.playerData.description;
            UID = playerHero.heroId;

		    _fillArmyData();
		}

        /// <summary>
        /// Maps a unit count to a tier from 1 to 5 by testing the session thresholds in ascending
        /// order and returning at the first one the count does not exceed. For example, thresholds
        /// 5, 10, 20 and 50 give tier 3 for a count of 12 and tier 5 for 51.
        /// </summary>
        int _getGradationFromCount(uint count)
        {
            Logic.LogicSession session = GameCore.getSession();

            if (count <= session.baseCoefficients.fewUnitsInStack && count > 0)
            {
                return 1;
            }

            if (count <= session.baseCoefficients.aLittleUnitsInStack)
            {
                return 2;
            }

            if (count <= session.baseCoefficients.aGroupOfUnitsInStack)
            {
                return 3;
            }

            if (count <= session.baseCoefficients.manyUnitsInStack)
            {
                return 4;
            }

            if (count > session.baseCoefficients.manyUnitsInStack)
            {
                return 5;
            }
            return 0;
        }

		void _fillArmyData()
		{
			// Every stack gets a unit widget; nothing pages or scrolls.
			_armyInfo.RemoveAllChilds();
			_armyInfo.Visible = true;

		    if (!_armyInfo.Visible)
			{
				return;
			}

            var stacks = _getArmyStack();

            // The sizer's width is capped at the panel's width. A null stack list still adds an
            // empty sizer.
            var stackSizerWidget = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(_armyInfo.Width);
            if (stacks != null)
            {
                // e is the last index, so a spacer of 5 goes between widgets but not after the
                // last one. For example, 3 stacks give unit, spacer, unit, spacer, unit.
                for (int i = 0, e = stacks.Count - 1; i <= e; ++i)
                {
                    uint count = stacks[i].count;

                    UnitInfoWidget unitWidget = new UnitInfoWidget(UnitInfoWidget.SizeType.Medium);
                    unitWidget.Listener = UnitInfoListener;
                    stackSizerWidget.AddChild(unitWidget);
                    // Counts are passed as raw numbers, not as gradation tiers.
                    unitWidget.initStoreItem(stacks[i].creature_id, (int) count, true, true, true, true);

                    if (i != e)
                    {
                        stackSizerWidget.AddSpacer(5);
                    }
                }
            }

            // The sizer is sized before it is added to the panel.
            stackSizerWidget.UpdateSize();
            _armyInfo.AddChild(stackSizerWidget);
            Invalidate();
		}
		
		void _clearData()
		{
			UID = 0x0;
		}

		void _clearGui()
		{
			_armyInfo.RemoveAllChilds();
			_armyInfo.Visible = false;
		}

        /// <summary>
        /// Forwards unit widget events to this widget's own mouse handlers, so pointing at a unit
        /// acts on this widget.
        /// </summary>
        public void UnitInfoListener(UnitInfoWidget theWidget, UnitInfoWidget.UnitInfoEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            switch (theEvent)
            {
                case UnitInfoWidget.UnitInfoEvent.MouseEnter:
                    MouseEnter();
                    break;
                case UnitInfoWidget.UnitInfoEvent.MouseLeave:
                    MouseLeave();
                    break;
                case UnitInfoWidget.UnitInfoEvent.MouseDown:
                    MouseButtonDown((KeyCode) theParam1, (Geom2d.Vector) theParam2);
                    break;
                case UnitInfoWidget.UnitInfoEvent.MouseClick:
                    MouseButtonClick((KeyCode) theParam1, (Geom2d.Vector) theParam2, (int) theParam3);
                    break;
            }
        }

		public void OnHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
		{
			switch (theEvent)
			{
				case HintAreaEvent.MouseEnter:
					MouseEnter();
					break;
				case HintAreaEvent.MouseLeave:
					MouseLeave();
					break;
				case HintAreaEvent.MouseDown:
					MouseButtonDown((KeyCode)theParam1, (Geom2d.Vector)theParam2);
					break;
				case HintAreaEvent.MouseUp:
					MouseButtonUp((KeyCode)theParam1, (Geom2d.Vector)theParam2);
					break;
				case HintAreaEvent.MouseClick:
					MouseButtonClick((KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
					break;
			}
		}

        /// <summary>
        /// MouseDown and Click are both forwarded as MouseEnter.
        /// </summary>
        public void OnButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.MouseEnter:
                    MouseEnter();
                    break;
                case ButtonEvent.MouseLeave:
                    MouseLeave();
                    break;
                case ButtonEvent.MouseDown:
                    MouseEnter();
                    break;
                case ButtonEvent.Click:
                    MouseEnter();
                    break;
            }
        }

        int _getStacksCount()
        {
            var stacks = _getArmyStack();
            return stacks != null ? stacks.Count : 0;
        }

        protected System.Collections.Generic.List<SharedTypes.StackDescription> _getArmyStack()
	    {
            System.Collections.Generic.List<SharedTypes.StackDescription> stacks = null;
            // Returns the description's own stacks list for the chosen source. Any other enum
            // value gives null.
            switch (_stackSrc)
            {
                case StackSource.SS_PlayerArmy:
                    stacks = _session.playerData.description.activeArmyDescription.stacks;
                    break;
                case StackSource.SS_GarrisonArmy:
                    stacks = _session.playerData.description.garrisonArmyDescription.stacks;
                    break;
            }

            return stacks;
	    }
    }
}
