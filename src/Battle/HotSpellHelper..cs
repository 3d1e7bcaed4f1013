/*
 * Tracks which battle scroll (hot spell) the player has picked and mirrors scroll counts,
 * cooldowns and selection onto the arena form's hot-scroll panel. The nested Scroll stores the
 * picked ability and item id, and HotSpellHelper changes it together with the arena's ability
 * processor and the panel. Most methods that touch the panel do nothing while arena.arenaForm or
 * its hotScrollPanel is null. Counts arrive either as a HotSpells snapshot through update or as
 * spellbook counts minus per-battle usage through setScrollsUsageInfo, while setCooldownsData
 * replaces the panel's cooldowns as a whole.
 */
using System.Collections.Generic;
using BattleClientProtocol;
using Common.Logger;
using Gui;
using Loot;
using Logic;
using RPG;
using SharedTypes;

namespace Battle
{
    public class HotSpellHelper
    {
        #region Views

        /// <summary>
        /// The selection is a pair: itemScrollId equal to uint.MaxValue marks "no scroll", so
        /// isActive needs both a non-null ability and a real id.
        /// </summary>
        public class Scroll
        {
            /// <summary>
            /// Resetting here moves itemScrollId to uint.MaxValue; left at its default of 0, a new
            /// Scroll would carry an id that looks real.
            /// </summary>
            public Scroll()
            {
                resetActiveScroll();
            }

            #region Properties

            public RPG.AbilityBase ability { get; private set; }

            public uint itemScrollId { get; private set; }

            public bool isActive
            {
                get { return ability != null && uint.MaxValue != itemScrollId; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Stores both values as given; a null ability leaves the scroll inactive even with a
            /// valid id.
            /// </summary>
            public void setActiveScroll(RPG.AbilityBase ability, uint itemScrollId)
            {
                this.ability = ability;
                this.itemScrollId = itemScrollId;
            }

            public void resetActiveScroll()
            {
                ability = null;
                itemScrollId = uint.MaxValue;
            }

            #endregion
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created once in the constructor; callers read it to learn the current selection.
        /// </summary>
        public readonly Scroll activeScroll;
        private static Logger _log = Logger.get(typeof (HotSpellHelper));

        #endregion

        #region Properties

        public Arena arena { get; private set; }

        #endregion

        #region Constructors

        public HotSpellHelper(Arena arena)
        {
            this.arena = arena;
            activeScroll = new Scroll();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the stored selection and the panel highlight only; the ability processor is not
        /// touched, which tryDeselectActiveScroll adds.
        /// </summary>
        public void resetActiveScroll()
        {
            activeScroll.resetActiveScroll();

            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                arena.arenaForm.hotScrollPanel.deselect();
            }
        }

        /// <summary>
        /// A non-spell ability is logged and rejected with no state change; a null ability passes
        /// the check and is handed on to the processor and the stored selection.
        /// </summary>
        public void setActiveScroll(AbilityBase ability, uint itemScrollId)
        {
            if (ability != null && !ability.isSpell)
            {
                _log.Error("Try 'setActiveScroll' for not spell abilityId={0}, itemScrollId={1}", ability.id, itemScrollId);
                return;
            }

            arena.abilityProcessor.activateScroll(ability);
            activeScroll.setActiveScroll(ability, itemScrollId);

            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                arena.arenaForm.hotScrollPanel.select(itemScrollId);
            }
        }

        /// <summary>
        /// After clearing the scroll, falls back to the selected unit's default ability when a unit
        /// stack exists and can interact, and highlights the first ability slot only if activation
        /// succeeds; with no usable unit the active ability is cleared instead. arenaForm is not
        /// null-checked on this path.
        /// </summary>
        public void tryDeselectActiveScroll()
        {
            resetActiveScroll();

            if (arena.selectedUnit.stack != null && arena.selectedUnit.canInteraction)
            {
                if (arena.abilityProcessor.tryActivate(arena.selectedUnit.stack.unitStackBase.unitBase.defaultAbility))
                {
                    arena.arenaForm.selectFirstAbilityslot();
                }
            }
            else
            {
                arena.abilityProcessor.resetActiveAbility();
            }
        }

        public void disablePanel()
        {
            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                arena.arenaForm.hotScrollPanel.setEnabled(false);
            }
        }

        /// <summary>
        /// Counts and cooldowns are refreshed before enabling, so the panel shows current data when
        /// it turns on.
        /// </summary>
        public void enablePanel(BattleLogic1.HotSpells hotSpells)
        {
            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                update(hotSpells);

                arena.arenaForm.hotScrollPanel.setEnabled(true);
            }
        }

        /// <summary>
        /// Cooldowns are replaced first, then each listed scroll's count is overridden; scrolls
        /// missing from hotSpells keep whatever count the panel already had.
        /// </summary>
        public void update(BattleLogic1.HotSpells hotSpells)
        {
            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                setCooldownsData(hotSpells.cooldowns);

                foreach (BattleLogic1.HotSpells.HotSpellData i in hotSpells.hotSpells)
                {
                    setHotSpellCount(i.scrollId, (uint) i.count);
                }
            }
        }

        /// <summary>
        /// Looks up the player's upgraded instance of the ability the scroll casts, with the level
        /// capped at maxLevelForPvp when useAdjustLeadership is set (otherwise uint.MaxValue is
        /// passed), and shows that ability's full cooldown on the panel under its id.
        /// </summary>
        public void setDefaultHotSpellCooldown(uint scrollItemId)
        {
            LogicSession session = GameCore.getSession();

            if (session != null && session.playerData != null && session.playerData.description != null
                && session.playerData.description.listUpgradeSpells != null)
            {
                ItemDesc itemDesc = session.itemsCollection.getItemDefaults(scrollItemId);

                if (itemDesc != null)
                {
                    uint spellLevel;
                    uint spellExp;
                    AbilityBase ability = UpgradeSpellManager.getInstanceAbilityByUpgradeData(itemDesc.abilityToCast, session.playerData.description.listUpgradeSpells, out spellLevel, out spellExp, arena.bl.useAdjustLeadership ? arena.bl.maxLevelForPvp : uint.MaxValue);

                    if (ability != null)
                    {
                        arena.arenaForm.hotScrollPanel.setCooldownInfo(ability.id, ability.cooldown);
                    }
                }
            }
        }

        public void setHotSpellCount(uint itemId, uint count)
        {
            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                arena.arenaForm.hotScrollPanel.overrideScrollsCount(itemId, count);
            }
        }

        /// <summary>
        /// For each spellbook scroll with a positive count, subtracts the times it was used in this
        /// battle, e.g. 5 owned and an entry with timesUsed 2 shows 3. Scrolls with a count of 0
        /// are not updated here.
        /// </summary>
        public void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> list)
        {
            if (null == arena) _log.Warn("NULL");

            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                LogicSession session = GameCore.getSession();

                if (session != null && session.playerData != null && session.playerData.description != null
                    && session.playerData.description.spellbook != null && null != session.playerData.description.spellbook.scrolls)
                {
                    foreach (InventoryItemDescription i in session.playerData.description.spellbook.scrolls)
                    {
                        InventoryItemDescription scrollItem = i;

                        if (scrollItem == null)
                        {
                            continue;
                        }

                        ulong spellCount = scrollItem.count;

                        if (0 < spellCount)
                        {
                            // Find returns the first usage entry for this item, or null when the
                            // scroll has not been used, in which case the full count is shown.
                            SpellbookDescription.ScrollUsageInfo found = list.Find(sui => sui.scrollItemId == scrollItem.itemId);

                            if (found != null)
                            {
                                spellCount -= found.timesUsed;
                            }

                            // count is a ulong, so it is clamped before the cast: anything above
                            // uint.MaxValue is shown as uint.MaxValue.
                            setHotSpellCount(scrollItem.itemId, (uint) System.Math.Min(uint.MaxValue, spellCount));
                        }
                    }
                }
            }
        }

        public void setBattleRound(int battleRound)
        {
            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                arena.arenaForm.hotScrollPanel.setBattleRound(battleRound);
            }
        }

        /// <summary>
        /// All cooldowns are removed first, so abilities missing from the new list lose their
        /// display; a null list just clears the panel. Each entry is keyed by ability id with its
        /// remaining value.
        /// </summary>
        public void setCooldownsData(List<AbilCooldownData> hotSpellCooldowns)
        {
            if (arena.arenaForm != null && arena.arenaForm.hotScrollPanel != null)
            {
                HotScrollsWidget panel = arena.arenaForm.hotScrollPanel;
                panel.removeCooldowns();

                if (hotSpellCooldowns != null && hotSpellCooldowns != null)
                {
                    foreach (AbilCooldownData cooldownData in hotSpellCooldowns)
                    {
                        if (cooldownData != null)
                        {
                            panel.setCooldownInfo(cooldownData.abilId, cooldownData.remain);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
