/*
 * Chooses and runs at most one guidance script for a quest, and passes game and GUI events on to
 * it. tryStartScript checks the quest, then _getScript picks a stage and scans its counters. Each
 * counter name is classified by _getScriptTypeByCounterType and the _parse... chain into a
 * ScriptType, which _createScriptByType turns into a concrete script. _setNewScript stops the
 * previous script before starting the new one, so the single _activeScript field is the only state
 * kept between calls. logicFrame and the on... methods go through _onEvent, which forwards only
 * while that script reports isRunning.
 */
using System;
using Logic;
using Common;
using Common.Logger;

namespace Goto
{
    public class GotoManager
    {
        static private GotoManager _instance = null;
        static readonly private Logger _log = Logger.get(typeof(GotoManager));

        /// <summary>
        /// The one script this manager owns. It is replaced only by _setNewScript and is still
        /// referenced after it stops, so _onEvent and needStartNewScript test isRunning as well as
        /// null.
        /// </summary>
        private ScriptBase _activeScript = null;

        /// <summary>
        /// Returns the shared instance created by the static constructor.
        /// </summary>
        static public GotoManager instance
        {
            get 
            {
                return _instance; 
            }            
        }

        /// <summary>
        /// Runs before the type is first used, so instance is already set when any caller reads it.
        /// </summary>
        static GotoManager()
        {
            _instance = new GotoManager();
        }

        public GotoManager()
        {            
        }

        /// <summary>
        /// Starts script from the quest's beginning
        /// </summary>
        public void tryStartScript(Logic.CQuest quest, bool isBeginQuest)
        {
            // Each rejected input leaves the current active script untouched. Only a non-null
            // script found by _getScript replaces it.
            if (quest == null)
            {
                _log.Error("tryStartScript(): not set quest instance.");
                return;
            }

            // A quest without stages cannot yield a script, and _getScript reads the first stage
            // without checking for this.
            if (quest.StageList == null || quest.StageList.Count == 0)
            {
                _log.Error("tryStartScript(): empty quest 'StageList', quest id={0}.", quest.UID);
                return;
            }

            // When resuming (isBeginQuest false), only a running quest is considered. At quest
            // begin the state is not checked, and _getScript then takes the first stage whatever
            // its state.
            if (isBeginQuest == false)
            {
                if (quest.QState != eQuestState.QUEST_RUNNING)
                {
                    return;
                }
            }

            // A null result keeps whatever script is already active.
            ScriptBase scr = _getScript(quest, isBeginQuest);
            if (scr != null)
            {
                _setNewScript(scr);
            }
            
        }

        /// <summary>
        /// Per-frame tick that passes the elapsed time on unchanged. It is skipped when there is no
        /// active script or it is not running.
        /// </summary>
        public void logicFrame(float dTime)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.logicFrame(dTime);    
            });
        }

        /// <summary>
        /// The old script must be stopped before the field is overwritten, because afterwards this
        /// manager can no longer reach it. tryStartScript passes only non-null scripts, so start is
        /// always reached from there.
        /// </summary>
        private void _setNewScript(ScriptBase newScript)
        {
            if (_activeScript != null)
            {
                _activeScript.stop();
            }

            _activeScript = newScript;
            if (newScript != null)
            {
                _activeScript.start();
            }
        }

        /// <summary>
        /// Narrower selector than _getScript that accepts only single-stage quests. Every counter
        /// path ends in null: a counter with a known type returns null, and otherwise the loop
        /// falls through to null. A script can come only from TalkActor.create, which is reached
        /// when the quest has no counters and its stage has exactly one actor. With getFirst false,
        /// that stage must also be QSS_ENABLED.
        /// </summary>
        private ScriptBase _getScriptOld(CQuest quest, bool getFirst)
        {
            if (quest.StageList.Count != 1)
            {
                return null;
            }

            CQuestStage stage = quest.StageList.Items[0];

            if (getFirst == false)
            {
                if (stage.state != eQuestStageState.QSS_ENABLED)
                {
                    return null;
                }
            }

            if (quest.counters != null && quest.counters.Count > 0)
            {
                foreach (Logic.CCounter counter in quest.counters)
                {
                    if (counter.stageUID != stage.uid)
                    {
                        continue;
                    }

                    if (counter.isCounterComplete())
                    {
                        continue;
                    }

                    ScriptType scrType = _getScriptTypeByCounterType(counter);
                    if (scrType != ScriptType.Unknown)
                    {
                        return null;
                    }
                }
            }
            else if (stage.actors != null && stage.actors.Count == 1)
            {
                return TalkActor.create(quest, stage, stage.actors[0]);
            }
            
            return null;
        }

        /// <summary>
        /// Picks the stage first. When getFirst is true it takes the first item, since
        /// tryStartScript has already rejected an empty StageList. Otherwise it takes the first
        /// stage in list order whose state is QSS_ENABLED. If no stage is enabled the result is
        /// null.
        /// </summary>
        private ScriptBase _getScript(CQuest quest, bool getFirst)
        {
            CQuestStage stage = null;
            if (getFirst == true)
            {
                stage = quest.StageList.Items[0];
            }
            else
            {
                foreach (CQuestStage st in quest.StageList.Items)
                {
                    if (st.state == eQuestStageState.QSS_ENABLED)
                    {
                        stage = st;
                        break;
                    }
                }
            }

            if (stage == null)
            {
                return null;
            }

            // Makes two passes over the counters in list order: first incomplete counters bound to
            // the chosen stage, then incomplete common counters (stageUID -1). The first counter
            // whose name maps to a known ScriptType ends the search, even if _createScriptByType
            // yields null for it. Example: with stage uid 5 and counters [A on stage 5 complete, B
            // on stage 5 item, C common kill-army], A is skipped, B gives a GetItem script and C
            // is never examined.
            if (quest.counters != null && quest.counters.Count > 0)
            {
                foreach (Logic.CCounter counter in quest.counters)
                {
                    if (counter.stageUID != stage.uid)
                    {
                        continue;
                    }

                    if (counter.isCounterComplete())
                    {
                        continue;
                    }

                    // Only the stage pass applies this quest-specific filter; common counters in
                    // the second pass bypass it.
                    if (this._checkUpgradeQuestCounter(quest, counter) == false)
                    {
                        continue;
                    }

                    ScriptType scrType = _getScriptTypeByCounterType(counter);
                    if (scrType != ScriptType.Unknown)
                    {
                        return _createScriptByType(scrType, quest, stage, counter);
                    }                                                            
                }

                // Common counters are reached only when no stage counter produced a known type.
                foreach (Logic.CCounter counter in quest.counters)
                {
                    if (counter.stageUID != -1)
                    {
                        continue;
                    }

                    if (counter.isCounterComplete())
                    {
                        continue;
                    }

                    ScriptType scrType = _getScriptTypeByCounterType(counter);
                    if (scrType != ScriptType.Unknown)
                    {
                        return _createScriptByType(scrType, quest, stage, counter);
                    }
                }
            }
            else if (stage.actors != null && stage.actors.Count == 1)
            {
                // Without counters every path returns null, whether or not the quest is primary.
                if (quest.IsPrimary() == true)
                {
                    // уберем для этого типа квестов вызов формы диалога
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returning false makes _getScript skip the counter. This applies only to quest UID
        /// 1447033091 and the two counter names below: each stays eligible only while its linked
        /// spell or creature upgrade level is still 0. Any other quest or counter name gives true.
        /// Upgrade levels are read from the hero description of GameCore's current session.
        /// </summary>
        private bool _checkUpgradeQuestCounter(Logic.CQuest quest, Logic.CCounter counter)
        {
            bool result = true;
            
            // для квест 1447033091 бывают ситуации когда оба возможных объекта прокаченны, например, престарелый фиалк и р-р душ.
            // в этом случае при обработке квеста возникают ошибки т.к. аписание квеста подразумевает что присутствует только 
            // один объект требующий апгрейда 
            if (quest.UID != 1447033091)
            {
                return result;
            }

            SharedTypes.HeroDescription hdesc = GameCore.getSession().playerData.description;
            if (counter.name == "param_13_0_6")
            {
                result = hdesc.listUpgradeSpells.getCurrUpgradeLevel(1156955815) == 0;
            }
            else if (counter.name == "param_13_0_5")
            {
                result = hdesc.listUpgradeCreatures.getCreatureUpgradeLevel(1343820848) == 0;
            }
            
            return result;
        }

        /// <summary>
        /// Maps a ScriptType to its script factory. Only KillArmy, KillUnit and GetItem receive the
        /// counter. CreatureBuy and SpellBuy share the shop purchase script, and the final flag
        /// (true for spells) tells it which one. Types without a case here, such as StoreUnit,
        /// Equip, Kraft and PvpWins, return null.
        /// </summary>
        private ScriptBase _createScriptByType(ScriptType scrType, CQuest quest, 
                                                            CQuestStage questStage, CCounter counter)
        {
            ScriptBase script = null;
            switch (scrType)
            {
                case ScriptType.KilledArmy:
                    script = KillArmy.create(quest, questStage, counter);
                    break;
                case ScriptType.KilledUnit:
                    script = KillUnit.create(quest, questStage, counter);
                    break;
                case ScriptType.GetItem:
                    script = GetItem.create(quest, questStage, counter);
                    break;
                case ScriptType.CreatureBuy:
                    script = NodeshopPurchase.create(quest, questStage, false);
                    break;
                case ScriptType.SpellBuy:
                    script = NodeshopPurchase.create(quest, questStage, true);
                    break;
                case ScriptType.Resurrect:
                    script = ResurrectUnit.create(quest, questStage);
                    break;
                case ScriptType.SpellUpgrade:
                    script = SpellUpgrade.create(quest, questStage);
                    break;
                case ScriptType.CreatureUpgrade:
                    script = CreatureUpgrade.create(quest, questStage);
                    break;
                case ScriptType.Patrol:
                    script = Patrol.create(quest, questStage);
                    break;
                case ScriptType.PvpTotalBattles:
                    script = Duel.create(quest, questStage);
                    break;
                case ScriptType.Gift:
                    script = SendGift.create(quest, questStage);
                    break;
                default:
                    ;
                    break;
            }

            return script;
        }

        /// <summary>
        /// Tests the counter name against predicates in a fixed order, and the first match wins, so
        /// the order decides the kind. Param counters need further parsing of their numeric tokens.
        /// Anything unrecognised stays Unknown, which _getScript treats as a signal to move on to
        /// the next counter.
        /// </summary>
        private ScriptType _getScriptTypeByCounterType(Logic.CCounter counter)
        {
            ScriptType type = ScriptType.Unknown;
            if (Logic.CCounter.isItem(counter.name))
            {
                type = ScriptType.GetItem;
            }
            else if (Logic.CCounter.isKilledArmy(counter.name))
            {
                type = ScriptType.KilledArmy;
            }
            else if (Logic.CCounter.isKilledUnit(counter.name))
            {
                type = ScriptType.KilledUnit;
            }
            else if (Logic.CCounter.isParam(counter.name))
            {
                type = _parseParamCounterSt1(counter.name);
            }
            else if (Logic.CCounter.isStoreUnit(counter.name))
            {
                type = ScriptType.StoreUnit;
            }
            
            return type;
        }

        /// <summary>
        /// Every relay passes through this gate: the action runs only if a script exists and
        /// isRunning is true. Events that arrive after a script stopped are dropped silently.
        /// </summary>
        private void _onEvent(System.Action<ScriptBase> action)
        {
            if(_activeScript != null && _activeScript.isRunning)
            {
                action(_activeScript);
            }
        }

        /// <summary>
        /// Returns false when nothing is running; otherwise the running script decides whether this
        /// counter calls for a new script.
        /// </summary>
        public bool needStartNewScript(Logic.CCounter counter)
        {
            return _activeScript != null && _activeScript.isRunning && _activeScript.needStartNewScript(counter);
        }

        /// <summary>
        /// Diagnostic dump of a quest, all written at Error level. It logs one line with id and
        /// state, one line listing common counters (stageUID -1), then one line per stage.
        /// </summary>
        private void _showQuestData(Logic.CQuest quest)
        {
            _log.Error("quest id={0}, state={1}", quest.UID, quest.QState);
            // Quotes a counter name and marks global counters. For example, name k with isGlobal
            // true gives 'k isGlobal'.
            Func<Logic.CCounter, string> getCounterDesc = (Logic.CCounter c) =>
            {
                string desc = c.name;

                if (c.isGlobal == true)
                {
                    desc += " isGlobal";
                }              

                return "'" + desc + "'";
            };

            if (quest.counters != null && quest.counters.Count > 0)
            {
                // Stays null until the first common counter is found, so the Common counters line
                // is omitted when there are none. Two counters a and b give 'a', 'b'.
                string comCntrDesc = null;
                for (int ind = 0; ind < quest.counters.Count; ++ind)
                {
                    Logic.CCounter counter = quest.counters.getCounter(ind);
                    if (counter.stageUID == -1)
                    {
                        if (comCntrDesc == null)
                        {
                            comCntrDesc = getCounterDesc(counter);
                        }
                        else
                        {
                            comCntrDesc += ", ";
                            comCntrDesc += getCounterDesc(counter);
                        }
                    }              
                }

                if (comCntrDesc != null)
                {
                    _log.Error("Common counters: {0}", comCntrDesc);
                }
            }

            quest.StageList.Items.ForEach((CQuestStage st) => 
            {               
                string stageName = Common.TextManager.Singleton.GetText(st.label);
                
                // Actor ids not found in the session's actors container are skipped without a
                // placeholder. The first name found is added without a leading comma.
                string actorsName = string.Empty;
                if (st.actors == null)
                {
                    actorsName = "notSet";
                }
                else
                {
                    st.actors.ForEach((uint a) =>
                    {
                        CActor actor = GameCore.getSession().actorsContainer.getActor(a);
                        if (actor != null)
                        {
                            string n = Common.TextManager.Singleton.GetText(actor.nameLabel);
                            if (string.IsNullOrEmpty(actorsName) == false)
                            {
                                actorsName += ", ";
                            }

                            actorsName += n;
                        }                                              
                    });
                }                

                // Counter summary for this stage: null for no counter list, 0 for an empty one,
                // notFound when none belong to the stage, otherwise the comma-joined descriptions.
                string cDesc = string.Empty;
                if (quest.counters == null)
                {
                    cDesc = "null";
                }
                else if (quest.counters.Count == 0)
                {
                    cDesc = "0";
                }
                else
                {
                    for (int ind = 0; ind < quest.counters.Count; ++ind)
                    {
                        Logic.CCounter counter = quest.counters.getCounter(ind);
                        if (st.uid == counter.stageUID)
                        {
                            if (string.IsNullOrEmpty(cDesc) == false)
                            {
                                cDesc += ", ";
                            }

                            cDesc += getCounterDesc(counter);
                        }
                    }

                    if (string.IsNullOrEmpty(cDesc) == true)
                    {
                        cDesc = "notFound";
                    }
                }             

                _log.Error("stageState={0}  stageLabel='{1}'  stageActors='{2}'  counters='{3}'", st.state, stageName, actorsName, cDesc);
            });

        }

        /// <summary>
        /// The on... methods from here on are thin relays. Each wraps its arguments in a lambda for
        /// _onEvent, so none of them acts unless a script is running.
        /// </summary>
        public void onUpdateActorsPanel()
        {
            _onEvent((ScriptBase scr) => 
            {
                scr.onUpdateActorsPanel();
            });
        }

        public void onShowMessageBox(Gui.InfoMessageForm msgBox)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowMessageBox(msgBox);
            });
        }

        /// <summary>
        /// The pressed button is forwarded together with the box.
        /// </summary>
        public void onCloseMessageBox(Gui.InfoMessageForm msgBox, Gui.InfoMessageForm.InfoButton button)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onCloseMessageBox(msgBox, button);
            });
        }

        public void onClickActorButton(uint actorId)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickActorButton(actorId);
            });
        }

        /// <summary>
        /// KillSomeone uses this signal to search again for its army widget while that widget is
        /// still missing or the camera is moving toward it.
        /// </summary>
        public void onUpdateSubNodes()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onUpdateSubNodes();
            });
        }

        /// <summary>
        /// Stops only a running script. _activeScript still refers to it afterwards, and the next
        /// _setNewScript calls stop on it again.
        /// </summary>
        public void stopScript()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.stop();
            });
        }
                
        /// <summary>
        /// KillSomeone acts on this only when the form shows its target army; it then blinks the
        /// start-battle button.
        /// </summary>
        public void onShowArmyInfoForm(Gui.ArmyInfoForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowArmyInfoForm(form);
            });
        }       

        /// <summary>
        /// For KillSomeone this finishes the script, whatever stage it is in.
        /// </summary>
        public void onClickStartBattleArmyInfoForm()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickStartBattleArmyInfoForm();
            });
        }

        public void onShowNodeShopForm(Gui.NodeShopForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowNodeShopForm(form);
            });
        }

        public void onSelectNodeShopItem(uint itemId)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onSelectNodeShopItem(itemId);
            });
        }

        public void onShowSelectCountDialog(Gui.UnitCountForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowSelectCountDialog(form);
            });
        }

        public void onCloseSelectCountDialog(bool okClicked)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onCloseSelectCountDialog(okClicked);
            });
        }

        /// <summary>
        /// KillArmy's invite follow-up begins here by blinking the invite button.
        /// </summary>
        public void onShowDungeonFriendsForm(Gui.DungeonFriendsForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowDungeonFriendsForm(form);
            });
        }

        /// <summary>
        /// The widget may be null, in which case KillArmy shows a warning and stops.
        /// </summary>
        public void onGetFirstInviteDungeonFriend(Gui.FriendListItemWidget widget)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onGetFirstInviteDungeonFriend(widget);
            });
        }

        public void onShowArmyManagerForm(Gui.ArmyManagerForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowArmyManagerForm(form);
            });
        }

        public void onShowGraveyardTab(Gui.ArmyManagerForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowGraveyardTab(form);
            });
        }

        public void onSelectArmyManagerUnit(Gui.ArmyManagerForm form, Gui.StoreUnitWidget widget)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onSelectArmyManagerUnit(form, widget);
            });
        }

        public void onShowUpgradeCreatureForm(Gui.UpgradeCreatureForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowUpgradeCreatureForm(form);
            });
        }

        public void onUpgradeCreature(uint creatureId)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onUpgradeCreature(creatureId);
            });
        }

        public void onShowSpellbookForm(Gui.SpellbookForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowSpellbookForm(form);
            });
        }

        public void onShowUpgradeSpellForm(Gui.UpgradeSpellForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowUpgradeSpellForm(form);
            });
        }

        public void onUpgradeSpell()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onUpgradeSpell();
            });
        }

        /// <summary>
        /// KillArmy stops unless the clicked friend is the one it highlighted.
        /// </summary>
        public void onClickFriendListItemWidget(Gui.Invite50FriendsForm form, Gui.FriendListItemWidget widget)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickFriendListItemWidget(form, widget);
            });
        }

        /// <summary>
        /// Ends KillArmy after it sends its statistic.
        /// </summary>
        public void onClickInviteDungeonFriend()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickInviteDungeonFriend();
            });
        }

        public void onShowPatrolStartForm(Gui.PatrolModeStartForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowPatrolStartForm(form);
            });
        }

        public void onPatrolTimeSelected(Gui.PatrolModeStartForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onPatrolTimeSelected(form);
            });
        }

        public void onShowPatrolProcessForm()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowPatrolProcessForm();
            });
        }

        public void onShowDuelStartForm(Gui.ArmySelectorForm form)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowDuelStartForm(form);
            });
        }

        public void onClickStartDuel()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickStartDuel();
            });
        }

        public void onShowFriendBoard()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onShowFriendBoard();
            });
        }

        public void onMouseEnterFriendBoardFriend(Gui.FriendItemWidget friend)
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onMouseEnterFriendBoardFriend(friend);
            });
        }

        public void onClickSendGift()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickSendGift();
            });
        }

        public void onClickFriendBoardInvite()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickFriendBoardInvite();
            });
        }
        
        public void onClickResurrectUnitButton()
        {
            _onEvent((ScriptBase scr) =>
            {
                scr.onClickResurrectUnitButton();
            });
        }
                
        /// <summary>
        /// First step of decoding a param counter name: split on '_' and read token 1 as the player
        /// param type. Example: p_1_2_3 splits into p, 1, 2, 3, and token 1 is parsed as an integer
        /// and cast. A name without an underscore has fewer than two tokens and is logged as
        /// malformed. A non-numeric token 1 also yields Unknown.
        /// </summary>
        private ScriptType _parseParamCounterSt1(string counterName)
        {
            ScriptType type = ScriptType.Unknown;

            string[] prms = counterName.Split('_');
            if (prms == null || prms.Length < 2)
            {
                _log.Error("GotoManager._parseParamCounterSt1(): incorrect param counter, counter name = {0}", counterName);
            }
            else
            {
                int iPtype;
                if (int.TryParse(prms[1], out iPtype) == false)
                {
                    _log.Error("GotoManager._parseParamCounterSt1(): can't parse param type, counter name = {0}", counterName);
                    return ScriptType.Unknown;
                }
                // The cast accepts any integer; values without a case in _parseParamCounterSt2 end
                // up as Unknown.
                Logic.ePlayerParamType paramType = (Logic.ePlayerParamType)iPtype;

                type = _parseParamCounterSt2(paramType, prms, counterName);
            }

            return type;
        }

        /// <summary>
        /// Only the Events and PvP param types lead further; every other type stays Unknown without
        /// logging.
        /// </summary>
        private ScriptType _parseParamCounterSt2(Logic.ePlayerParamType paramType, string[] prms, string counterName)
        {
            ScriptType type = ScriptType.Unknown;

            switch (paramType)
            {
                case Logic.ePlayerParamType.Events:
                    type = _parseEventsParamCounterSt1(prms, counterName);
                    break;
                case Logic.ePlayerParamType.PvP:
                    type = _parsePvpParamCounterSt1(prms, counterName);
                    break;
            }

            return type;
        }

        /// <summary>
        /// Token 2 selects the event kind; in p_1_2_3 that is 2. Fewer than three tokens, or a
        /// non-numeric token, is logged and gives Unknown.
        /// </summary>
        private ScriptType _parseEventsParamCounterSt1(string[] prms, string counterName)
        {
            ScriptType type = ScriptType.Unknown;

            if (prms.Length < 3)
            {
                _log.Error("GotoManager._parseEventsParamCounterSt1(): few params count for 'Events param', {0}", counterName);
            }
            else
            {
                int iEtype;
                if (int.TryParse(prms[2], out iEtype) == false)
                {
                    _log.Error("GotoManager._parseEventsParamCounterSt1(): can't parse event type, {0}", counterName);
                }
                else
                {
                    Logic.eEventsParam eventType = (Logic.eEventsParam)iEtype;
                    type = _parseEventsParamCounterSt2(eventType, prms, counterName);
                }                                
            }

            return type;
        }

        /// <summary>
        /// Only tutorial events go on to map to scripts; other event kinds give Unknown.
        /// </summary>
        private ScriptType _parseEventsParamCounterSt2(Logic.eEventsParam eventType, string[] prms, string counterName)
        {
            ScriptType type = ScriptType.Unknown;

            if (eventType == eEventsParam.Tutorial)
            {
                type = _parseTutorialEventsParamCounterSt1(prms, counterName);
            }

            return type;
        }

        /// <summary>
        /// Token 3 selects the tutorial event, so tutorial counters need at least four tokens, as
        /// in p_1_2_3.
        /// </summary>
        private ScriptType _parseTutorialEventsParamCounterSt1(string[] prms, string counterName)
        {
            ScriptType type = ScriptType.Unknown;

            if (prms.Length < 4)
            {
                _log.Error("GotoManager._parseTutorialEventsParamCounterSt1(): few params count for 'Tutorial Events param', {0}", counterName);
            }
            else
            {
                int iTType;
                if (int.TryParse(prms[3], out iTType) == false)
                {
                    _log.Error("GotoManager._parseTutorialEventsParamCounterSt1(): can't parse tutorial event type, {0}", counterName);
                }
                else
                {
                    Logic.eEventsTutorialParam tutorialEventType = (Logic.eEventsTutorialParam)iTType;
                    type = _parseTutorialEventsParamCounterSt2(tutorialEventType);
                }
            }

            return type;
        }

        /// <summary>
        /// Translates tutorial events one to one into ScriptType; the Resurect member maps to
        /// ScriptType.Resurrect. Equip and Kraft get a type here, but _createScriptByType has no
        /// case for them.
        /// </summary>
        private ScriptType _parseTutorialEventsParamCounterSt2(Logic.eEventsTutorialParam tutorialEventType)
        {
            ScriptType type = ScriptType.Unknown;

            switch (tutorialEventType)
            {
                case Logic.eEventsTutorialParam.CreatureBuy:
                    type = ScriptType.CreatureBuy;
                    break;
                case Logic.eEventsTutorialParam.SpellBuy:
                    type = ScriptType.SpellBuy;
                    break;
                case Logic.eEventsTutorialParam.CreatureUpgrade:
                    type = ScriptType.CreatureUpgrade;
                    break;
                case Logic.eEventsTutorialParam.Equip:
                    type = ScriptType.Equip;
                    break;
                case Logic.eEventsTutorialParam.Gift:
                    type = ScriptType.Gift;
                    break;
                case Logic.eEventsTutorialParam.Kraft:
                    type = ScriptType.Kraft;
                    break;
                case Logic.eEventsTutorialParam.Patrol:
                    type = ScriptType.Patrol;
                    break;
                case Logic.eEventsTutorialParam.Resurect:
                    type = ScriptType.Resurrect;
                    break;
                case Logic.eEventsTutorialParam.SpellUpgrade:
                    type = ScriptType.SpellUpgrade;
                    break;
                default:
                    ;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Reads the same token 2 position as the events path, but as the PvP param type, with the
        /// same length and parse checks.
        /// </summary>
        private ScriptType _parsePvpParamCounterSt1(string[] prms, string counterName)
        {
            ScriptType type = ScriptType.Unknown;

            if (prms.Length < 3)
            {
                _log.Error("GotoManager._parsePvpParamCounterSt1(): few params count for 'Pvp param', {0}", counterName);
            }
            else
            {
                int iPtype;
                if (int.TryParse(prms[2], out iPtype) == false)
                {
                    _log.Error("GotoManager._parsePvpParamCounterSt1(): can't parse Pvp param type, {0}", counterName);
                }
                else
                {
                    Logic.ePvPParamType pvpParamType = (Logic.ePvPParamType)iPtype;
                    type = _parsePvpParamCounterSt2(pvpParamType);
                }
            }

            return type;
        }

        /// <summary>
        /// Wins and TotalBattles are the only PvP kinds recognised. Of the two, only
        /// PvpTotalBattles has a factory (Duel) in _createScriptByType.
        /// </summary>
        private ScriptType _parsePvpParamCounterSt2(Logic.ePvPParamType pvpParamType)
        {
            ScriptType type = ScriptType.Unknown;

            switch (pvpParamType)
            {
                case Logic.ePvPParamType.Wins:
                    type = ScriptType.PvpWins;
                    break;
                case Logic.ePvPParamType.TotalBattles:
                    type = ScriptType.PvpTotalBattles;
                    break;
            }

            return type;
        }        
    }
}
