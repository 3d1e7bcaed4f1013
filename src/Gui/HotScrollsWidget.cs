/*
 * Holds a bar of quick spell-scroll slots used during arena battles. There are six slots for each
 * row, and they start as null entries that OnBindWidget fills when children named quickScroll0,
 * quickScroll1 and so on are bound. populateHotScrolls reads the hero description to set which
 * slots are visible, which are locked, and which scroll each slot holds. A click passes several
 * guards and then goes to the arena form's hotSpellPanelHelper, which selects or deselects the
 * active scroll. The sealed subclasses fix the row count at 1, 2 or 3 and give each layout its own
 * type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Logic;
using UnityEngine;

namespace Gui
{
	public class HotScrollsWidget : CustomWidget
	{
		public const string TypeName = "hotScrollWidget";
		private const string QUICK_SCROLL_PREFIX = "quickScroll";

		private readonly int _rowsCount;

		[BindWidget("disableShadow")]
		protected ImageWidget _disabledShadow;
		private List<SpellbookQuickScrollWidget> _quickScrollWidgets;

		private ArenaForm    _arenaForm;

		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(HotScrollsWidget));

        public bool hideBecausePvPBattle { get; set; }

		/// <summary>
		/// Maps a scroll id to a replacement count. It is written by overrideScrollsCount and read
		/// through isOverrideScrollsCount, and no method here removes an entry.
		/// </summary>
		private Dictionary<uint, uint> _overrideScrollsCount = new Dictionary<uint, uint>();

		public HotScrollsWidget(int rowsCount)
		{
			// Reset runs here only for the exact base type; each subclass calls Reset in its own
			// constructor, after this one has built the slot list that OnBindWidget fills.
			if (GetType () == typeof (HotScrollsWidget))
			{
				Reset ();
			}

			_rowsCount = rowsCount;
			// The list is padded with nulls because setting an index only works for indices that
			// already exist; capacity alone wouldn't allow _quickScrollWidgets[i] = qw.
			_quickScrollWidgets = new List<SpellbookQuickScrollWidget>(slotsCount);

			for (int i = 0; i < slotsCount; ++i)
			{
				_quickScrollWidgets.Add(null);
			}
		}

		public int rowsCount { get { return _rowsCount; } }
		/// <summary>
		/// With two rows, for example, there are 12 slots, bound from quickScroll0 to
		/// quickScroll11.
		/// </summary>
		public int slotsCount { get { return rowsCount * 6; } }

		public void setArenaForm(ArenaForm arenaForm)
		{
			_arenaForm = arenaForm;
			// Attaching to an arena form starts the panel disabled, which shows the shadow;
			// _disabledShadow must be bound for this to work.
			setEnabled(false);
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);

			// Only a child whose name matches a slot index and whose type is
			// SpellbookQuickScrollWidget is captured; slotIndex is 1-based, so quickScroll0 gets
			// slotIndex 1.
			for (uint i = 0; i < _quickScrollWidgets.Count; ++i)
				if (theChild.Name == QUICK_SCROLL_PREFIX + i)
				{
					var qw = theChild as SpellbookQuickScrollWidget;
					if (qw != null)
					{
						qw.Listener += onQuickScrollClick;
						qw.hotScrollsPanel = this;
						qw.slotIndex = (int)i + 1;
						_quickScrollWidgets[(int)i] = qw;
					}
				}
		}

		public void populateHotScrolls()
		{
			var session = GameCore.getSession();
			if (session == null) 
			{
				return;
			}
			PlayerPersistentData player = session.playerData;
			if (player == null || player.description == null) 
			{
				return;
			}
			for (int i = 0; i < _quickScrollWidgets.Count; ++i) 
			{
				SpellbookQuickScrollWidget quickScrollWidget = _quickScrollWidgets[i];
				if (quickScrollWidget != null)
				{
					int currentRow = SpellbookQuickScrollWidget.getScrollRow (i);
					// A slot is shown while its row is within the hero's unlocked rows, and it is
					// locked from index hotSpellsSlots upward; with 4 unlocked slots, for example,
					// indices 4 and above show the lock.
					quickScrollWidget.Visible = currentRow <= player.description.hotSpellsRows;
                    quickScrollWidget.showLockImage(player.description.hotSpellsSlots <= i);
				}
			}
			if (player.description.hotSpells == null) 
			{
				return;
			}
			SharedTypes.HotSpells hotSpells = player.description.hotSpells;
			// The loop stops at whichever is shorter, the scroll list or the slot list, so scrolls
			// beyond the last slot are ignored.
			for (int i = 0, scCount = hotSpells.scrolls.Count; i < scCount && i < _quickScrollWidgets.Count; ++i) 
			{
				SpellbookQuickScrollWidget quickScrollWidget = _quickScrollWidgets[i];
				if (quickScrollWidget == null) 
				{
					continue;
				}
				quickScrollWidget.setScroll(hotSpells.scrolls[i], false);
				// This overrides the row-based visibility set above: a slot with no scrolls left
				// is hidden even inside an unlocked row.
				if(quickScrollWidget.scrollsCount <= 0)
				{
					quickScrollWidget.Visible = false;
				}
				else
				{
					quickScrollWidget.Visible = true;
					quickScrollWidget.updateScrollsCountText();
				}
			}
		}

		public void select(uint itemScrollId)
		{
			// The first slot holding that item id is selected; when none holds it, the miss is
			// logged and nothing else happens.
			SpellbookQuickScrollWidget quickScroll = _quickScrollWidgets.Find(qsWidget => qsWidget != null && qsWidget.scrollItemId == itemScrollId);
			if (quickScroll != null)
			{
				quickScroll.isSelected = true;
			}
			else
			{
				_log.Error("Can't find hotscroll for ability itemId={0}", itemScrollId);
			}
		}

		public void deselect()
		{
			foreach(var quickScroll in _quickScrollWidgets)
			{
				if (quickScroll != null)
				{
					quickScroll.isSelected = false;
				}
			}
		}

		public void setCooldownInfo(uint abilityId, int cdRounds)
		{
			if (_quickScrollWidgets != null)
			{
				// Slots are matched by the id of their scroll's ability rather than by item id,
				// and a slot without an ability is skipped.
				SpellbookQuickScrollWidget quickScroll = _quickScrollWidgets.Find(qsWidget => qsWidget != null && qsWidget.scrollAbility != null && abilityId == qsWidget.scrollAbility.id);
				if (quickScroll != null)
				{
					quickScroll.scrollCooldown = cdRounds;
				}
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void onQuickScrollClick(int index)
		{
			// An index outside the slot list is ignored silently.
			if (0 <= index && index < _quickScrollWidgets.Count)
				onQuickScrollClick(_quickScrollWidgets[index]);
		}

		public void onQuickScrollClick(SpellbookQuickScrollWidget sender)
		{
			// A click is ignored while the panel is disabled, while the slot is cooling down, when
			// there is no arena or when the slot has no scrolls left.
			if (!Enabled || sender == null || sender.scrollCooldown > 0 || _arenaForm == null || _arenaForm.arena == null || sender.scrollsCount == 0)
			{
				return;
			}

			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}
			
			var ability = sender.scrollAbility;
			if (ability != null)
			{
				// Clicking the slot that is already selected asks the helper to deselect it; this
				// method never sets isSelected itself, which select and deselect do.
				if (sender.isSelected)
				{
					_arenaForm.arena.hotSpellPanelHelper.tryDeselectActiveScroll();
					return;
				}
				_arenaForm.arena.hotSpellPanelHelper.setActiveScroll(ability, sender.scrollItemId);
			}
		}
		 
		public void setEnabled(bool setEnabled)
		{
			Enabled = setEnabled;
			_disabledShadow.Visible = !Enabled;
		}

		public void removeCooldowns()
		{
			_quickScrollWidgets.ForEach(qsWidget =>
			                            {
											if(qsWidget != null)
											{
												qsWidget.scrollCooldown = 0;
											}
										});
		}

		public void overrideScrollsCount(uint scrollId, uint count)
		{
			if(_overrideScrollsCount.ContainsKey(scrollId) == true)
			{
				_overrideScrollsCount[scrollId] = count;
			}
			else
			{
				_overrideScrollsCount.Add(scrollId, count);
			}

			if(_arenaForm != null && _arenaForm.hotScrollPanel != null)
			{
				_arenaForm.hotScrollPanel.populateHotScrolls();
				_arenaForm.hotScrollPanel.Invalidate();
			}
		}

		public bool isOverrideScrollsCount(uint scrollId, out uint count)
		{
			// TryGetValue returns false and sets count to 0 when the id has no override.
			return _overrideScrollsCount.TryGetValue(scrollId, out count);
		}

		public void setBattleRound(int battleRound)
		{
			var session = GameCore.getSession();

			foreach (var sw in _quickScrollWidgets)
			{
				if(sw == null || sw.isHasItem == false || sw.scrollAbility == null)
					continue;
				// The effective start cooldown is the larger of the global PvP value and the
				// ability's own; with a global value of 2 and an ability value of 3 it is 3, so
				// rounds 1 to 3 set the flag and round 4 clears it.
				int abilityCooldown = Math.Max(session.baseCoefficients.globalStartSpellCooldownForPvp, (int)sw.scrollAbility.startCooldown);
				sw.cooldownOnBattleStart = abilityCooldown >= battleRound;
			}
		}
	}

	/// <summary>
	/// A single row, so 6 slots; Reset runs after the base constructor has built the slot list.
	/// </summary>
	public sealed class HotScrollsWidget1 : HotScrollsWidget
	{
		public const string TypeName = "hotScrollWidget1";
        
		public HotScrollsWidget1()
            : base(1)
		{
			Reset();
		}
        
		public override string GetTypeName()
		{
			return TypeName;
		}
	}

	public sealed class HotScrollsWidget2 : HotScrollsWidget
	{
		public const string TypeName = "hotScrollWidget2";
        
		public HotScrollsWidget2()
            : base(2)
		{
			Reset();
		}
        
		public override string GetTypeName()
		{
			return TypeName;
		}
	}

	public sealed class HotScrollsWidget3 : HotScrollsWidget
	{
		public const string TypeName = "hotScrollWidget3";
        
		public HotScrollsWidget3()
            : base(3)
		{
			Reset();
		}
        
		public override string GetTypeName()
		{
			return TypeName;
		}
	}
}
