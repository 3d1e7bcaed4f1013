/*
 * Shows an NPC army as a fixed number of unit slots, with left and right buttons that scroll
 * through its stacks one position at a time. setNpcData stores the army description, clamps the
 * scroll offset to the new stack count, derives UID and Name from the army ids and rebuilds the
 * row. setShowStacks and updateGuiState also rebuild it. Every rebuild through _updateWidget does
 * nothing until OnAddedToParent has hooked the buttons and set _bControlsInited, so data set
 * before attachment is drawn once the widget is attached. Mouse events from unit slots, hint areas
 * and the scroll buttons are forwarded to this widget's own mouse handlers.
 */
#region using directives

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

namespace Gui
{
	public class ArmyEnemyInfoWidget : CustomWidget
	{
	    public const string TypeName = "ArmyEnemyInfoWidget";

	    public const string _avatarPath = "textures/units_avatars/";

	    /// <summary>
	    /// Index of the stack shown in the first slot. setNpcData and _setArmyViewPos keep it
	    /// between 0 and Math.Max(0, stack count minus _maxVisibleStackCount).
	    /// </summary>
	    int _startVisiblePos;

		[Widget.BindWidget("leftBtn")]
		protected ButtonWidget _leftBtn;

		[Widget.BindWidget("rightBtn")]
		protected ButtonWidget _rightBtn;

		[Widget.BindWidget("armyInfo")]
		protected PanelWidget _armyInfo;

		[Widget.BindWidget("army")]
		protected Widget _army;

	    bool _bControlsInited;

        /// <summary>
        /// Army id in the upper 32 bits OR-ed with the army session id. It is 0 when no NPC army is
        /// set.
        /// </summary>
        public ulong UID { get; private set; }

        public SharedTypes.ArmyDescription npcDesc { get; private set; }
        public Protocol.SimpleHeroDescription playerDesc { get; private set; }

        public ArmyEnemyInfoWidget()
		{
		    // Reset runs here only when the object is exactly this type, so constructing a derived
		    // class does not trigger it from this constructor.
		    if (GetType() == typeof (ArmyEnemyInfoWidget))
		    {
		        Reset();
		    }
		}

        public override string GetTypeName()
	    {
	        return TypeName;
	    }

	    public override void OnAddedToParent()
		{
		    base.OnAddedToParent();

            // Both scroll buttons share one handler, which tells them apart by reference in its
            // Click case.
            _leftBtn.Listener += OnButtonListener;
            _rightBtn.Listener += OnButtonListener;
            _armyInfo.WantFocus = false;

		    // From here on _updateWidget rebuilds the row. Calls made before this point returned
		    // without drawing anything.
		    _bControlsInited = true;

		    _updateWidget();
		}

        /// <summary>
        /// When false, occupied slots show a gradation tier from _getGradationFromCount instead of
        /// the exact unit count.
        /// </summary>
        bool _bShowStacks;
        /// <summary>
        /// Number of slots built for every row, however many stacks the army has. Only the
        /// two-argument setNpcData changes it.
        /// </summary>
        int _maxVisibleStackCount = 6;

        public void setShowStacks(bool bShowStacks)
        {
            _bShowStacks = bShowStacks;
            _updateWidget();
        }

        public void setNpcData(SharedTypes.ArmyDescription desc, int maxStacksCount)
        {
            // Set before the call below so that its scroll-offset clamp uses the new slot count.
            _maxVisibleStackCount = maxStacksCount;
            setNpcData(desc);
        }

        public void setNpcData(SharedTypes.ArmyDescription desc)
		{
			// Clears UID and npcDesc first. If desc is null, UID stays 0 and the row shows only
			// empty slots.
			_clearData();

		    npcDesc = desc;
		    // Keeps the offset valid for the new army. With an old offset of 4, 7 stacks and 6
		    // slots, Math.Min(4, Math.Max(0, 1)) gives 1; with 3 stacks it gives 0.
		    _startVisiblePos = Math.Min(_startVisiblePos, Math.Max(0, _getStacksCount() - _maxVisibleStackCount));

            _setNpcUid();

			_updateWidget();
		}

        void _updateWidget()
        {
            if (!_bControlsInited)
            {
                return;
            }

            _clearGui();

            _fillArmyData();
		}

        /// <summary>
        /// Maps a unit count to a tier from 1 to 5 by testing the session thresholds in ascending
        /// order and returning at the first one the count does not exceed. Anything above
        /// manyUnitsInStack gives 5. For example, thresholds 5, 10, 20 and 50 put a count of 12 in
        /// tier 3.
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

		/// <summary>
		/// Rebuilds the slot row starting at _startVisiblePos, then refreshes the scroll buttons.
		/// _setArmyViewPos calls this directly, without _updateWidget's attachment check.
		/// </summary>
		void _fillArmyData()
		{
			_armyInfo.RemoveAllChilds();
            _army.Visible = true;
		    if (_army.Visible)
		    {
		        _armyInfo.Visible = true;
		    }

		    if (!_armyInfo.Visible)
			{
                _updateScrollButtons();
				return;
			}

            // Null while the tutorial is running or when no army is set, in which case every slot
            // is built empty.
            List<SharedTypes.StackDescription> stacks = _getStacks();

            SizerWidget stackSizer =
			    SizerWidget.addAlignedRow(
			        _armyInfo,
			        delegate(SizerWidget sizer)
			        {
			            // Always builds _maxVisibleStackCount slots. With 8 stacks, 6 slots and
			            // offset 2 they show stacks 2 to 7; with 4 stacks and offset 0 the last
			            // two slots stay empty.
			            for (int i = 0; i < _maxVisibleStackCount; i++)
			            {
			                int pos = i + _startVisiblePos;

			               // UInt32.MaxValue with a count of 0 marks a slot that has no stack
			               // behind it.
			               UInt32 creatureId = UInt32.MaxValue;
			                UInt32 count = 0;
			                if (stacks != null)
			                {
			                    // Picks stacks[pos] when pos lies inside the list. A pos past the
			                    // end keeps the empty-slot values.
			                    for (int j = 0; j < stacks.Count; ++j)
			                    {
			                        if (pos == j)
			                        {
			                            creatureId = stacks[j].creature_id;
			                            count = stacks[j].count;
			                            break;
			                        }
			                    }
			                }

			                UnitInfoWidget unitWidget = new UnitInfoWidget(UnitInfoWidget.SizeType.Medium);
			                unitWidget.Listener = UnitInfoListener;
			                sizer.AddChild(unitWidget).SetFlexible(false);
			                // The gradation form is used only for a real stack while counts are
			                // hidden. Empty slots, and all slots when counts are shown, use the
			                // other call with the raw count.
			                if (!_bShowStacks && count > 0)
			                {
                                int gradation = _getGradationFromCount(count);
                                unitWidget.initStoreItem(creatureId, gradation, true, false, false, true, false);
			                }
			                else
			                {
			                    unitWidget.initStoreItem(creatureId, (int) count, true, false, false);
			                }

			                // A spacer of 1 goes between slots but not after the last one.
			                if (i != _maxVisibleStackCount - 1)
			                {
			                    sizer.AddSpacer(1);
			                }
			            }
			        });

            _updateScrollButtons();

        }

	    /// <summary>
	    /// Both buttons appear only when there are more stacks than slots. Left is enabled above
	    /// offset 0 and right below the last offset, so with 8 stacks and 6 slots right is enabled
	    /// at offsets 0 and 1 and disabled at 2.
	    /// </summary>
	    void _updateScrollButtons()
	    {
	        int stacksCount = _getStacksCount();

            _leftBtn.Visible = stacksCount > _maxVisibleStackCount;
	        _rightBtn.Visible = stacksCount > _maxVisibleStackCount;

	        _leftBtn.Enabled = _startVisiblePos > 0;

	        int lastVisIdx = Math.Max(0, stacksCount - _maxVisibleStackCount);
	        _rightBtn.Enabled = _startVisiblePos < lastVisIdx;
	    }

		void _setNpcUid()
		{
			if (npcDesc == null)
			{
				return;
			}

		    UInt64 sessionId = npcDesc.armySessionId;
            // For example, armyId 3 and armySessionId 5 give UID 0x0000000300000005. The widget's
            // Name becomes the army id written in decimal.
            UInt64 armyId = (UInt64)npcDesc.armyId << 32;

            UID = armyId | sessionId;
		    Name = npcDesc.armyId.ToString();
		}

		void _clearData()
		{
			UID = 0x0;
			npcDesc = null;
		}

		void _clearGui()
		{
			// Empties and hides the row panel; _fillArmyData makes it visible again.
			_armyInfo.RemoveAllChilds();
			_armyInfo.Visible = false;
		}

        /// <summary>
        /// Forwards slot events to this widget's own mouse handlers, so pointing at or clicking a
        /// unit acts on this widget.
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
        /// MouseDown and Click are both forwarded as MouseEnter. A Click on either scroll button
        /// also moves the view by one stack.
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
                    if (theWidget == _leftBtn)
                    {
                        _setArmyViewPos(false);
                    }
                    else if (theWidget == _rightBtn)
                    {
                        _setArmyViewPos(true);
                    }
                    break;
            }
        }

	    SharedTypes.ArmyDescription _getArmy()
	    {
	        return npcDesc;
	    }

	    List<SharedTypes.StackDescription> _getStacks()
	    {
	        SharedTypes.ArmyDescription army = _getArmy();
            // While the tutorial reports Started, the widget behaves as if the army had no stacks,
            // so no scroll buttons appear.
            return (army != null && !TutorialManager.Singleton.Started) ? army.stacks : null;
	    }

        int _getStacksCount()
        {
            List<SharedTypes.StackDescription> stacks = _getStacks();
            return stacks != null ? stacks.Count : 0;
        }

	    /// <summary>
	    /// Moves the offset by one within 0 to Math.Max(0, count - slots) and rebuilds only when
	    /// the offset actually changes. With 5 stacks and 6 slots the limit is 0, so moving forward
	    /// does nothing.
	    /// </summary>
	    void _setArmyViewPos(bool bForward)
	    {
			if (!bForward)
            {
                if (_startVisiblePos > 0)
                {
                    _startVisiblePos--;
                    _fillArmyData();
                }
            }
            else
            {
                int lastVisIdx = Math.Max(0, _getStacksCount() - _maxVisibleStackCount);
                if (_startVisiblePos < lastVisIdx)
                {
                    _startVisiblePos++;
                    _fillArmyData();
                }
            }
	    }
		/// <summary>
		/// Public entry point that rebuilds the row from the current data and settings.
		/// </summary>
		public void updateGuiState()
		{
            _updateWidget();
		}
	}
}
