/*
 * Shows the player's quest journal: a list of active quests, optionally followed by finished ones,
 * and a detail panel for the quest picked from the list. _init pulls both lists from the player's
 * persistent data, sorts them, and _fillQuests builds one list item per quest, naming each item by
 * kind and UID. A click on an item parses that name back to a UID, and the matching
 * _show*QuestInfo method rebuilds the detail panel from nested sizers. The current selection and
 * the history toggle are kept in static fields, so they survive closing and reopening the form.
 * The static reward helpers can also be called without an open form.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections.Generic;

using AI;
using Debug = UnityEngine.Debug;

namespace Gui
{
    public class QuestJournalForm : Form
    {
        public const string TypeName = "QuestJournalForm";

        /// <summary>
        /// Joined with a Mode value's enum name to form image and text keys; for example, KillArmy
        /// gives the image key QJ_QuestVM_Image_KillArmy.
        /// </summary>
        private const string _questVM_ImageName = "QJ_QuestVM_Image_";
        private const string _questVM_TextName = "QJ_QuestVM_Text_";
        private const string _questVM_TemplateName = "QJ_QuestTemplateTitle";
        private const string _questVM_SimpleName = "QJ_QuestSimpleTitle";
        /// <summary>
        /// Prefixes for list item names, followed by the quest UID. OnListEvent parses these back,
        /// so the two prefixes must not be prefixes of each other.
        /// </summary>
        private const string _qstItmActive = "qstItmAct_";
        private const string _qstItmHist = "qstItmHist_";

        /// <summary>
        /// Picks the layout of an active quest's stage area. _calcVisualMode chooses it, and
        /// anything except Common applies only to a quest with a single enabled stage.
        /// </summary>
        public enum Mode
        {
            Common = 0,
            KillUnits,
            KillArmy,
            ActorTalk,
            SpecialSingleStage
        }

        [Widget.BindWidget("questTitle")]                        private RichTextWidget      _questTitle = null;
        [Widget.BindWidget("actorTitle")]                        private RichTextWidget      _actorTitle = null;
        [Widget.BindWidget("actorIcon")]                         private ImageWidget         _actorIcon = null;
        [Widget.BindWidget("questInfoPanel")]                    private PanelWidget         _questInfoPanel = null;
        [Widget.BindWidget("questsList")]                        private ListViewWidget      _questList = null;
        [Widget.BindWidget("showCompleted")]                     private CheckboxExWidget    _showCompleted = null;

        /// <summary>
        /// Captured once, when the form is built; the methods that look up actors use it. _init and
        /// the static helpers fetch the session again on every call.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();
        /// <summary>
        /// Filled by _init from the player data and re-sorted on each refresh; the _get*QuestDesc
        /// lookups search these lists by UID.
        /// </summary>
        private List<SharedTypes.ArchiveQuest> _qstHist;
        private List<SharedTypes.ActiveQuestDescription> _qstAct;

        /// <summary>
        /// The quest shown in the detail panel, or null when the panel is empty. The goto button
        /// and OnContextParam read it.
        /// </summary>
        private Logic.CQuest _viewQuest = null;


        public QuestJournalForm()
        {
            // Reset runs only when the object is exactly this class, not a subclass.
            if (GetType() == typeof(QuestJournalForm))
            {
                Reset();
            }
        }

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(QuestJournalForm));
        /// <summary>
        /// Set by Show and cleared in OnDeactivate, so it is non-null only while the journal is
        /// open. The static hint handler uses it to refocus the info panel.
        /// </summary>
        private static QuestJournalForm _form = null;
        public static QuestJournalForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }

        /// <summary>
        /// List position of the last clicked item, taken from the list event's parameter. It starts
        /// at -1 and is the base for keyboard stepping in _selectQuest.
        /// </summary>
        private int _selPos = -1;
        /// <summary>
        /// These static fields outlive any one form instance. On reopening, the last selected
        /// quest, its kind (active or history) and the history checkbox state are restored.
        /// MaxValue means no selection.
        /// </summary>
        private static UInt32 _selUid = UInt32.MaxValue;
        private static bool _isActiveQuest = false;
        private static bool _isHistShow = false;

        /// <summary>
        /// Works as a toggle. When no journal is open it activates one and returns it; when one is
        /// open it closes that one and returns null.
        /// </summary>
        internal static QuestJournalForm Show()
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as QuestJournalForm;
                return _form;
            }
            else
                _form.close();

            return null;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Listeners are attached on each activation, before the forced update and the fill, so
            // the list can be built with its handlers already in place.
            _questInfoPanel.panelListener += OnPanelEvent;
            _questList.Listener += OnListEvent;
            _showCompleted.Listener += onCheck;
            
            UpdateState(Widget.UpdateOptions.Force);
            _init();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Clearing the static reference lets the next Show open a new journal instead of
            // closing this one.
            _form = null;
        }

        public void updateInfo()
        {
            _init();
        }

        /// <summary>
        /// Rebuilds everything from scratch: it clears the list and the detail panel, reloads both
        /// quest lists, sorts them, then refreshes the history checkbox before refilling the list.
        /// With no session, the form stays empty.
        /// </summary>
        protected void _init()
        {
            _clear();
            
            Logic.LogicSession session = GameCore.getSession();
            if (session == null)
                return;

            Logic.PlayerPersistentData playerData = session.playerData;
            playerData.getQuestsInfo(out _qstHist, out _qstAct);
            _sortQuests();

            // The checkbox is usable only when there is history, and its label is formatted with
            // the history count. The saved toggle is reapplied so a reopened form matches the last
            // choice.
            _showCompleted.Enabled = (_qstHist.Count != 0);
            _showCompleted.Format(_qstHist.Count);
            _showCompleted.Checked = _isHistShow;
            _fillQuests();
        }

        /// <summary>
        /// Comparer for the active list. Primary quests go first, and within each group a higher
        /// orderID comes first. For example, with primary quests at orderIDs 3 and 7 and a
        /// secondary one at 9, the order is 7, 3, 9. Equal orderIDs and missing templates both give
        /// 1.
        /// </summary>
        public static int activeQuestsSort(SharedTypes.ActiveQuestDescription q1, SharedTypes.ActiveQuestDescription q2)
        {
            Logic.CQuest qPrimary1 = GameCore.getSession().questTemplates.Find(q1.UID);
            if (qPrimary1 == null)
            {
                _log.ErrorA("Quest {0} not found", q1.UID);
                return 1;
            }
            
            Logic.CQuest qPrimary2 = GameCore.getSession().questTemplates.Find(q2.UID);
            if (qPrimary2 == null)
            {
                _log.ErrorA("Quest {0} not found", q2.UID);
                return 1;
            }

            if (qPrimary1.IsPrimary() && !qPrimary2.IsPrimary())
                return -1;

            if (!qPrimary1.IsPrimary() && qPrimary2.IsPrimary())
                return 1;

            if (q1.orderID > q2.orderID)
                return -1;
            
            return 1;
        }

        /// <summary>
        /// Newest first by orderID: an archive entry with orderID 12 sorts before one with orderID
        /// 5. Equal orderIDs give 1.
        /// </summary>
        public static int historyQuestsSort(SharedTypes.ArchiveQuest q1, SharedTypes.ArchiveQuest q2)
        {
            if (q1.orderID > q2.orderID)
                return -1;
            
            return 1;
        }

        private void _sortQuests()
        {
            _qstHist.Sort(historyQuestsSort);
            _qstAct.Sort(activeQuestsSort);
        }

        /// <summary>
        /// Adds active quests first, then, when the toggle is on, succeeded or failed history
        /// quests. It then chooses the selection. If the stored selection was added again, it is
        /// kept; otherwise the first added item becomes selected. The selection is then applied to
        /// the list by the item name.
        /// </summary>
        private void _fillQuests()
        {
            bool hasNewAdded = false;
            UInt32 firstUid = UInt32.MaxValue;
            bool firstIsActive = false;
            bool blinking = false;
            foreach (SharedTypes.ActiveQuestDescription qD in _qstAct)
            {
                // Each description gets its own template instance, initialised from the saved
                // state, because the item widget reads stage and counter progress from it. A
                // missing template or a failed init returns from the method at once.
                Logic.CQuest newInstance = GameCore.getSession().questTemplates.GetNewInstance(qD.UID);
                if (newInstance == null)
                {
                    _log.ErrorA("Quest id {0} not found", qD.UID);
                    return;
                }
                if (!newInstance.initByActiveQuestDescription(qD))
                    return;

                // The return value is true only for the item matching the stored _selUid and kind,
                // so hasNewAdded records whether the previous selection is still in the list.
                hasNewAdded |= _addQuestItem(newInstance, true, 0, blinking);
                if (firstUid == UInt32.MaxValue)
                {
                    firstUid = qD.UID;
                    firstIsActive = true;
                }
            }

            if (_isHistShow)
            {
                foreach (SharedTypes.ArchiveQuest qD in _qstHist)
                {
                    // Only finished quests are listed; other archive states are passed over.
                    // runCount is passed to the item as its count.
                    switch ((Logic.eQuestState)qD.qState)
                    {
                        case Logic.eQuestState.QUEST_SUCCEED:
                        case Logic.eQuestState.QUEST_FAILED:
                        {
                            Logic.CQuest newInstance = GameCore.getSession().questTemplates.GetNewInstance(qD.UID);
                            if (newInstance == null)
                            {
                                _log.ErrorA("Quest id {0} not found", qD.UID);
                                return;
                            }
                            hasNewAdded |= _addQuestItem(newInstance, false, qD.runCount, false);
                            if (firstUid == UInt32.MaxValue)
                            {
                                firstUid = qD.UID;
                                firstIsActive = false;
                            }
                        }
                            break;
                    }
                }
            }

            _questList.ResizeAllItemToMaxWidth();
            _questList.InvalidateBound();
            _questList.UpdateState(UpdateOptions.Force);

            // A stale selection, or none, falls back to the first item. Active quests come first,
            // so the first active quest is chosen when there is one. An empty list leaves the
            // stored selection untouched.
            if (!hasNewAdded && firstUid != UInt32.MaxValue)
            {
                _selUid = firstUid;
                _isActiveQuest = firstIsActive;
            }

            if (_selUid != UInt32.MaxValue)
                _questList.SelectItemByName(_getQstItemName(_selUid, _isActiveQuest));
        }

        /// <summary>
        /// Builds one list row. The name is set from the quest UID and kind so clicks can be mapped
        /// back. It returns whether this row matches the stored selection. Completion comes from
        /// _isQuestCompleete, which can be true only for the single-stage counter modes.
        /// </summary>
        private bool _addQuestItem(Logic.CQuest quest, bool isActiveQuest, UInt32 count, bool blinking)
        {
            bool ret = false;

            QuestListItemWidget qItem = new QuestListItemWidget();
            bool isCompleete = _isQuestCompleete(quest);
            qItem.init(quest, isActiveQuest, isCompleete, count, blinking);
            _questList.AddItem(qItem, false);
            qItem.Name = _getQstItemName(quest.UID, isActiveQuest);

            if (_isActiveQuest == isActiveQuest && _selUid == quest.UID)
                ret = true;


            return ret;
        }

        public void onCheck(CheckboxWidget theWidget, CheckboxEvent theEvent)
        {
            // Reacts only to a real change of the checked state, so setting Checked inside _init
            // does not cause another rebuild.
            if (theEvent == CheckboxEvent.Changed && _isHistShow != theWidget.Checked)
            {
                _isHistShow = theWidget.Checked;
                _init();
            }
        }

        /// <summary>
        /// For example, UID 42 gives qstItmAct_42 for an active quest and qstItmHist_42 for a
        /// history quest. The same UID can appear once in each form.
        /// </summary>
        private string _getQstItemName(UInt32 uid, bool isActive)
        {
            return (isActive ? _qstItmActive : _qstItmHist) + uid;
        }

        private void _clear()
        {
            _questList.RemoveAllChilds();
            _questList.InvalidateBound();
            _questList.OnUpdateBound();
            _clearQuestInfo();
        }

        /// <summary>
        /// Empties the detail panel and hides the title, actor name and actor icon. The show
        /// methods turn them back on only once a quest has been found.
        /// </summary>
        private void _clearQuestInfo()
        {
            _questInfoPanel.RemoveAllChilds();
            _questInfoPanel.InvalidateBound();
            _questInfoPanel.OnUpdateBound();

            _questTitle.Visible = false;
            _actorTitle.Visible = false;
            _actorIcon.Visible = false;

            _viewQuest = null;
        }
        
        public void OnPanelEvent(PanelWidget theWidget, PanelEvent theEvent, object param)
        {
            if (theWidget == null)
                return;

            if (theEvent == PanelEvent.MouseEnter)
            {
                Manager.Singleton.SetFocus(theWidget);
            }
        }

        /// <summary>
        /// Mouse-over on the list or on an item gives the list focus. Only an item click changes
        /// the selection.
        /// </summary>
        public void OnListEvent(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object param)
        {
            if (theEvent == ListViewEvent.MouseEnter)
            {
                Manager.Singleton.SetFocus(theWidget);
            }
            else if (theEvent == ListViewEvent.ItemMouseEnter)
            {
                Manager.Singleton.SetFocus(theWidget);
            }
            
            if (theItem == null)
                return;

            if (theEvent == ListViewEvent.ItemMouseClick)
            {
                UInt32 newUid = UInt32.MaxValue;
                // Reverses _getQstItemName: qstItmHist_17 gives UID 17 and marks the selection as
                // history. A name with neither prefix leaves newUid at MaxValue, so the show
                // method below just clears the panel.
                if (theItem.Name.StartsWith(_qstItmActive))
                {
                    newUid = Convert.ToUInt32(theItem.Name.Substring(_qstItmActive.Length));
                    _isActiveQuest = true;
                }
                else if (theItem.Name.StartsWith(_qstItmHist))
                {
                    newUid = Convert.ToUInt32(theItem.Name.Substring(_qstItmHist.Length));
                    _isActiveQuest = false;
                }
                
                _selUid = newUid;
                // The list passes the clicked item's position as the event parameter; it is kept
                // as the base for arrow and page key moves.
                _selPos = (int) param;
                if (_isActiveQuest)
                    _showActiveQuestInfo(_selUid);
                else
                    _showHistQuestInfo(_selUid);
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton.Name == "globalCloseBtn" || 
                    theButton.Name == "closeBtn2")
                    close();   
                // The quest's guide (Goto scripts) leads the hero to its target.
                else if (theButton.Name == "gotoBtn" && _viewQuest != null && _isActiveQuest)
                {
                    Goto.GotoManager.instance.tryStartScript(_viewQuest, false);
                    close();
                }
            }
        }

        /// <summary>
        /// Detail view for a finished quest. It shows the title and actor, the outcome row, the
        /// target text and the description, with no stage or reward sections. The quest is a new
        /// template instance, so it is not initialised from saved progress.
        /// </summary>
        private void _showHistQuestInfo(UInt32 uid)
        {
            _clearQuestInfo();

            if (uid == UInt32.MaxValue)
                return;

            SharedTypes.ArchiveQuest desc = _getHistQuestDesc(uid);
            if (desc == null)
                return;

            Logic.CQuest quest = GameCore.getSession().questTemplates.GetNewInstance(desc.UID);
            if (quest == null)
            {
                _log.ErrorA("Quest id {0} not found", desc.UID);
                return;
            }
            
            _viewQuest = quest;
            _questTitle.Visible = true;
            _actorTitle.Visible = true;
            _actorIcon.Visible = true;

            Manager.Singleton.SetFocus(_questInfoPanel);
            _showQuestTitleInfo(quest);

            // The vertical sizer is capped at the panel width, and every nested sizer below takes
            // its own cap from this one.
            SizerWidget mainSizer = new SizerWidget(SizerWidget.Type.Vertical, this).SetMaxWidth(_questInfoPanel.Width);
            _questInfoPanel.AddChild(mainSizer);

            _showQuestCompleteState(desc, mainSizer);
            mainSizer.AddSpacer(10);
            _showTitledText(mainSizer, "QstTargetTitle", quest.TaskLabel);
            mainSizer.AddSpacer(5);
            _showTitledText(mainSizer, "QstDescTitle", quest.DescLabel);

            mainSizer.UpdateSize();
        }

        /// <summary>
        /// Shows an outcome row, icon and text, for succeeded or failed quests. Any other state
        /// leaves both ids unset. The text widget's height is set from its measured size after
        /// formatting, so it can wrap.
        /// </summary>
        private void _showQuestCompleteState(SharedTypes.ArchiveQuest desc, SizerWidget mainSizer)
        {
            string imgId = string.Empty;
            string txtId = string.Empty;
            switch ((Logic.eQuestState)desc.qState)
            {
                case Logic.eQuestState.QUEST_SUCCEED:
                {
                    txtId = "QJ_QuestComplete_Success";
                    imgId = "QJ_QuestComplete_Image_Success";
                }
                    break;
                case Logic.eQuestState.QUEST_FAILED:
                {
                    txtId = "QJ_QuestComplete_Failed";
                    imgId = "QJ_QuestComplete_Image_Failed";
                }
                    break;
            }

            SizerWidget complStateSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(mainSizer.getMaxWidth());
            mainSizer.AddChild(complStateSizer);
            
            RichTextWidget txtCompletedCounter = _showIconText(complStateSizer, 
                                                            complStateSizer.getMaxWidth(),
                                                            imgId);
            txtCompletedCounter.TextId = "QJ_TextTitle";
            txtCompletedCounter.Format(txtId);
            txtCompletedCounter.Height = txtCompletedCounter.GetActualSize().height;
            
            complStateSizer.UpdateSize();
        }

        /// <summary>
        /// Detail view for an active quest. The quest is rebuilt from its saved description,
        /// _calcVisualMode picks the stage layout, and the panel is filled top to bottom: mode
        /// header, stage area indented by 10, target, rewards including the selectable block, then
        /// description.
        /// </summary>
        private void _showActiveQuestInfo(UInt32 uid)
        {
            _clearQuestInfo();
            
            if (uid == UInt32.MaxValue)
                return;

            SharedTypes.ActiveQuestDescription desc = _getActiveQuestDesc(uid);
            if (desc == null)
                return;

            Logic.CQuest quest = GameCore.getSession().questTemplates.GetNewInstance(desc.UID);
            if (quest == null)
            {
                _log.ErrorA("Quest id {0} not found", desc.UID);
                return;
            }
            if (!quest.initByActiveQuestDescription(desc))
                return;

            _viewQuest = quest;
            _questTitle.Visible = true;
            _actorTitle.Visible = true;
            _actorIcon.Visible = true;

            Manager.Singleton.SetFocus(_questInfoPanel);
            // The returned node is the quest owner's place in the current location; it is passed
            // on so counter rows can show where to go.
            Logic.NodeDescription nodeQuestActor = _showQuestTitleInfo(quest);

            UInt32 activeActor = UInt32.MaxValue;
            Mode visualMode = Mode.Common;
            Logic.CQuestStage stage = _calcVisualMode(quest, out visualMode, out activeActor);
            
            SizerWidget mainSizer = new SizerWidget(SizerWidget.Type.Vertical, this).SetMaxWidth(_questInfoPanel.Width);
            _questInfoPanel.AddChild(mainSizer);

            _showQuestModeInfo(mainSizer, visualMode, stage);
            mainSizer.AddSpacer(2);
            
            SizerWidget horSizer = new SizerWidget(SizerWidget.Type.Horizontal, this).SetMaxWidth(_questInfoPanel.Width);
            mainSizer.AddChild(horSizer);
            horSizer.AddSpacer(10);
            
            // ActorTalk shows who to talk to. The kill and special modes show the single stage's
            // counters or its completion. Common lists every stage by state.
            switch (visualMode)
            {
                case Mode.ActorTalk:
                    _showActorTalkTemplateStages(quest, activeActor, stage, horSizer);
                    break;
                case Mode.KillUnits:
                case Mode.KillArmy:
                case Mode.SpecialSingleStage:
                    _showSingleStageTemplate(quest, activeActor, stage, nodeQuestActor, horSizer);
                    break;
                case Mode.Common:
                    _fillStagesInfo(quest, nodeQuestActor, horSizer);
                    break;
            }
            
            horSizer.UpdateSize();

            mainSizer.AddSpacer(10);
            _showTitledText(mainSizer, "QstTargetTitle", quest.TaskLabel);
            mainSizer.AddSpacer(5);
            fillRewards(quest, mainSizer, true);
            mainSizer.AddSpacer(5);
            _showTitledText(mainSizer, "QstDescTitle", quest.DescLabel);
            mainSizer.UpdateSize();
        }

        /// <summary>
        /// Filters the quest's rewards for one block. NORMAL takes the non-selectable rewards,
        /// while SELECT and CHOICE both take the selectable ones. Rewards whose computed value is
        /// zero are left out, with a debug log.
        /// </summary>
        internal static List<Logic.CReward> getSpecificRewards(Logic.CQuest quest, RewardBlockType rType)
        {
            List<Logic.CReward> selectableRwds = new List<Logic.CReward>();
            long tmpValueVar = 0;
            foreach (Logic.CReward rwd in quest.Rewards)
            {
                if ((rwd.Selectable && (rType == RewardBlockType.SELECT || rType == RewardBlockType.CHOICE)) ||
                    (!rwd.Selectable && rType == RewardBlockType.NORMAL))
                {
                    if (!hasReward(rwd, quest,out tmpValueVar))
                    {
                        _log.Debug("Reward {0} is {1}", rwd.getReadableName(false), tmpValueVar);
                        continue;
                    }

                    selectableRwds.Add(rwd);
                }
            }

            return selectableRwds;
        }

        /// <summary>
        /// Adds the fixed rewards and, when fillSelectable is set, the choice block. It returns
        /// false when there is no quest, no rewards, or no reward with a non-zero value. Otherwise
        /// it returns true, even if the choice block was not drawn.
        /// </summary>
        internal static bool fillRewards(Logic.CQuest quest, SizerWidget sizer, bool fillSelectable)
        {
            if (quest == null || quest.Rewards.isEmpty())
                return false;

            List<Logic.CReward> normalRwds = getSpecificRewards(quest, RewardBlockType.NORMAL);
            List<Logic.CReward> commonRwds = getSpecificRewards(quest, RewardBlockType.CHOICE);
            if (normalRwds.Count == 0 && commonRwds.Count == 0)
                return false;

            fillRewardBlock(sizer, normalRwds, "DLG_TextTitle", "QstRwdTitle", quest, RewardBlockType.NORMAL);
            if (fillSelectable)
            {
                // The extra spacer goes only between two non-empty blocks; fillRewardBlock already
                // adds its own leading spacer.
                if (normalRwds.Count > 0 && commonRwds.Count > 0)
                    sizer.AddSpacer(5);

                fillRewardBlock(sizer, commonRwds, "DLG_TextTitle", "QstRwdSelTitle", quest, RewardBlockType.CHOICE);
            }

            return true;
        }

        /// <summary>
        /// Adds a title and a block of reward planks. An empty or null list adds nothing at all,
        /// not even the title.
        /// </summary>
        internal static void fillRewardBlock(SizerWidget sizer, List<Logic.CReward> commonRewards, string titleId, string titleTmpl, Logic.CQuest quest, RewardBlockType rType)
        {
            if (commonRewards == null || commonRewards.Count == 0)
                return;

            sizer.AddSpacer(5);
            sizer.AddText(titleId, titleTmpl);
            sizer.AddSpacer(2);

            if (rType == RewardBlockType.CHOICE || rType == RewardBlockType.SELECT)
            {
                // The choice layout is laid out as first reward, an "or" label 40 wide, then
                // second reward. Any other count logs an error and leaves only the title.
                if (commonRewards.Count != 2)
                {
                    _log.Error("Selectable reward count != 2");
                    return;
                }

                int selectMargin = 40;
                SizerWidget selectRewardSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(sizer.getMaxWidth());
                addReward(selectRewardSizer, commonRewards[0], quest, rType);
                selectRewardSizer.AddText("DLG_RewardOrSel", "QstRwdOrTitle").Width = selectMargin;
                addReward(selectRewardSizer, commonRewards[1], quest, rType);
                sizer.AddChild(selectRewardSizer);
            }
            else
            {
                // Fixed rewards wrap once, after the fourth. With 6 rewards the first row holds
                // indices 0 to 3 and the second row holds 4 and 5. With 10 rewards the second row
                // holds all six after the fourth.
                int wrapCount = commonRewards.Count;
                SizerWidget rewardSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(sizer.getMaxWidth());
                for (int i=0; i<wrapCount; ++i)
                {
                    Logic.CReward rwd = commonRewards[i];
                    if (wrapCount > 4 && i == 4)
                    {
                        sizer.AddChild(rewardSizer);
                        sizer.AddSpacer(2);
                        rewardSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(sizer.getMaxWidth());
                    }

                    addReward(rewardSizer, rwd, quest, rType);
                }
                sizer.AddChild(rewardSizer);
            }
        }

        /// <summary>
        /// The value depends on the quest's difficulty and the player level when the quest started.
        /// Zero counts as no reward, and negative values are kept; they are shown with the minus
        /// format.
        /// </summary>
        internal static bool hasReward(Logic.CReward rwd, Logic.CQuest quest, out long rewardValue)
        {
            rewardValue = rwd.GetRewardValue(quest.Difficulty, quest.StartPlayerLevel);
            return rewardValue != 0;
        }
        
        /// <summary>
        /// Sends tooltip parameter lookups to the item tooltip helper, with the item and, for
        /// scrolls, the ability to describe.
        /// </summary>
        internal static void _OnContextParam(Loot.ItemDesc itemDesc, RPG.AbilityBase ability, string theName, ref string theValue, ref bool theResult)
        {
            Common.ItemTooltipHelper.OnContextParam(itemDesc, ability, null, null, theName, ref theValue, ref theResult);
        }

        /// <summary>
        /// Shared handler for reward and counter hint areas. The widget name is the counter name,
        /// from which the counter ID is taken. Only store-unit names show a unit tooltip, placed at
        /// the widget's right edge. Mouse-leave hides that tooltip type.
        /// </summary>
        public static void onHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, System.Object theParam2, System.Object theParam3)
        {
            if (theEvent == HintAreaEvent.MouseEnter)
            {
                UInt32 refID = Logic.CCounter.extractCounterID(theWidget.Name);
                
                Geom2d.Vector pos = theWidget.WorldPosition;
                pos.X += theWidget.Width;

                if (Logic.CCounter.isStoreUnit(theWidget.Name))
                {
                    DataStructs.ArmyUnit curCreature = DataStructs.ArmyUnit.getDescByCreatureId(refID);
                    if (curCreature != null)
                    {   
                        UnitInfoTooltipForm theUnitInfoTooltip = ToolTip.ForceShow(theWidget, pos, UnitInfoTooltipForm.TypeName, 0.5f) as UnitInfoTooltipForm;
                        theUnitInfoTooltip.setUnitDescription(curCreature, null, null,  false, false, false);
                    }
                }
                // Focus goes back to the detail panel only while a journal is open; the helpers
                // can build hint areas for other forms too.
                if (_form != null)
                {
                    Manager.Singleton.SetFocus(_form._questInfoPanel);
                }

            }
            else if (theEvent == HintAreaEvent.MouseLeave)
            {
                ToolTip.Hide(UnitInfoTooltipForm.TypeName); 
            }
        }

        /// <summary>
        /// Builds one fixed or choice reward plank: a 32-pixel icon and a signed value label on a
        /// background image. It returns false, adding nothing, when the reward's value is zero.
        /// Unit and kill counters, and some item categories, get an overlay border.
        /// </summary>
        internal static bool addReward(SizerWidget rewardSizer, Logic.CReward rwd, Logic.CQuest quest, RewardBlockType rType)
        {
            int iconSize = 32;
            long rewardValue = 0;
            if (!hasReward(rwd, quest, out rewardValue))
            {
                _log.Error("Reward {0} is {1}", rwd.getReadableName(false), rewardValue);
                return false;
            }

            ImageWidget rewardIcon = new ImageWidget();
            UInt32 totalCount = 1;
            // The counter image can be a strip of frames; the column count from the lookup is
            // applied before sizing, and then the icon is forced to 32 by 32.
            rewardIcon.ImageId = Logic.CCounter.getCounterImageName(rwd.Name, out totalCount);
            rewardIcon.Image.Cols = totalCount;
            rewardIcon.SetActualSize();
            rewardIcon.MouseVisible = false;
            rewardIcon.Width = rewardIcon.Height = iconSize;
            bool bNeedBorder = (Logic.CCounter.isStoreUnit(rwd.Name) || Logic.CCounter.isKilledUnit(rwd.Name) || Logic.CCounter.isKilledArmy(rwd.Name));
            if (bNeedBorder)
                _addRewardIconBorder(rewardIcon);

            // Item rewards get a hover tooltip only when the item has a description. Equipment,
            // collection and crystal items also get the border here.
            if (Logic.CCounter.isItem(rwd.Name))
            {
                Loot.ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(Logic.CCounter.extractCounterID(rwd.Name));
                if (itemDesc == null)
                {
                    _log.ErrorA("Item description {0} not found", Logic.CCounter.extractCounterID(rwd.Name));
                }
                else
                {
                    string compTooltip = itemDesc.textDescription;
                    if (!string.IsNullOrEmpty(compTooltip))
                    {
                        if (itemDesc.category == Loot.ItemDecl.ItemCategories.Equipment ||
                            itemDesc.category == Loot.ItemDecl.ItemCategories.Collection ||
                            itemDesc.category == Loot.ItemDecl.ItemCategories.Crystal)
                        {
                            _addRewardIconBorder(rewardIcon);
                        }

                        HintAreaWidget iconHintArea = new HintAreaWidget();
                        RPG.AbilityBase ability = null;
                        // A scroll's tooltip describes the spell it casts, preferring the player's
                        // upgraded copy of the ability when there is one. Other items use the
                        // generic name-and-description template.
                        if (itemDesc.category == Loot.ItemDecl.ItemCategories.Consumable &&
                            itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
                        {
                            RPG.AbilityBase origAbility = RPG.AbilityBase.getAbilityById(itemDesc.abilityToCast);
                            RPG.AbilityBase edittedAbility = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(itemDesc.abilityToCast);
                            ability = edittedAbility != null ? edittedAbility : origAbility;

                            iconHintArea.ToolTip.TextId = "SH_ScrollTooltip";
                        }
                        else
                        {
                            iconHintArea.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("InventoryForm_ItemTooltip", new object[] { itemDesc.name, itemDesc.textDescription });
                        }
                        rewardIcon.AddChild(iconHintArea);

                        iconHintArea.Size = rewardIcon.Size;
                        iconHintArea.Name = rwd.Name;
                        iconHintArea.Listener += new HintAreaListener(onHintAreaEvent);
                        iconHintArea.WantFocus = false;
                        iconHintArea.MouseVisible = true;
                        // The delegate captures this item and ability, so each icon's tooltip
                        // resolves its own parameters.
                        iconHintArea.ToolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
                                                        {
                                                            _OnContextParam(itemDesc, ability, theName, ref theValue, ref theResult);
                                                        };
                    }
                }
            }
            if (Logic.CCounter.isStoreUnit(rwd.Name))
            {
                HintAreaWidget iconHintArea = new HintAreaWidget();
                rewardIcon.AddChild(iconHintArea);
                iconHintArea.Size = rewardIcon.Size;
                iconHintArea.Name = rwd.Name;
                iconHintArea.Listener += new HintAreaListener(onHintAreaEvent);
                iconHintArea.WantFocus = false;
            }

            ImageWidget rewardSizerBack = new ImageWidget();
            int counterWidth = 50;
            int border = 3;
            RichTextWidget counterValue = new RichTextWidget();
            counterValue.TextId = "QJ_RewardCounterValue";
            counterValue.Format( (rewardValue >= 0 ? "QJ_RewardCounterPlusValue" : "QJ_RewardCounterMinusValue"), rewardValue);
            counterValue.Width = counterWidth;
            counterValue.MouseVisible = false;

            if (rType == RewardBlockType.CHOICE)
            {
                rewardSizerBack.ImageId = Common.TextManager.Singleton.ParseAndFormat("QJ_QuestVM_Image_RewardPlank_167");
                rewardSizerBack.SetActualSize();
                // The choice plank centres the icon and value around its middle. With border 3,
                // integer division makes border/2 equal 1, so the icon ends 1 pixel left of centre
                // and the value starts 2 pixels right of it.
                rewardIcon.X = rewardSizerBack.Width / 2 - rewardIcon.Width - border / 2;
            }
            else if (rType == RewardBlockType.NORMAL)
            {
                rewardSizerBack.ImageId = Common.TextManager.Singleton.ParseAndFormat("QJ_QuestVM_Image_RewardPlank_92");
                rewardSizerBack.SetActualSize();
                // On the fixed plank the icon sits 3 pixels in and the value starts at 3 + 32 + 3
                // = 38.
                rewardIcon.X = border;
            }
            
            counterValue.X = rewardIcon.X + rewardIcon.Width + border;
            rewardIcon.Y = rewardSizerBack.Height / 2 - rewardIcon.Height / 2;
            // The value label is given the icon's top, not its own centred offset, so text and
            // icon share a top edge.
            counterValue.Y = rewardSizerBack.Height / 2 - rewardIcon.Height / 2;

            rewardSizerBack.AddChild(rewardIcon);
            rewardSizerBack.AddChild(counterValue);
            
            rewardSizer.AddChild(rewardSizerBack);
            rewardSizer.AddSpacer(border);

            return true;
        }

        /// <summary>
        /// Like addReward, but builds a pickable plank with a checkbox at the left; it returns that
        /// checkbox, or null for a zero-value reward. The caller's listener is attached so it can
        /// learn which reward was picked.
        /// </summary>
        internal static CheckBoxComplexWidget addRewardSel(SizerWidget rewardSizer, Logic.CReward rwd, Logic.CQuest quest, CheckboxListener onRewardEvent)
        {
            int iconSize = 32;
            long rewardValue = 0;
            if (!hasReward(rwd, quest, out rewardValue))
            {
                _log.Error("Reward {0} is {1}", rwd.getReadableName(false), rewardValue);
                return null;
            }
            
            ImageWidget rewardIcon = new ImageWidget();
            UInt32 totalCount = 1;
            rewardIcon.ImageId = Logic.CCounter.getCounterImageName(rwd.Name, out totalCount);
            rewardIcon.Image.Cols = totalCount;
            rewardIcon.SetActualSize();
            rewardIcon.MouseVisible = false;
            rewardIcon.Width = rewardIcon.Height = iconSize;
            bool bNeedBorder = (Logic.CCounter.isStoreUnit(rwd.Name) || Logic.CCounter.isKilledUnit(rwd.Name) || Logic.CCounter.isKilledArmy(rwd.Name));
            if (bNeedBorder)
                _addRewardIconBorder(rewardIcon);

            if (Logic.CCounter.isItem(rwd.Name))
            {
                Loot.ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(Logic.CCounter.extractCounterID(rwd.Name));
                if (itemDesc == null)
                {
                    _log.ErrorA("Item description {0} not found", Logic.CCounter.extractCounterID(rwd.Name));
                }
                else
                {
                    string compTooltip = itemDesc.textDescription;
                    if (!string.IsNullOrEmpty(compTooltip))
                    {
                        // Unlike addReward, crystal items get no border here.
                        if (itemDesc.category == Loot.ItemDecl.ItemCategories.Equipment ||
                            itemDesc.category == Loot.ItemDecl.ItemCategories.Collection)
                        {
                            _addRewardIconBorder(rewardIcon);
                        }

                        HintAreaWidget iconHintArea = new HintAreaWidget();
                        RPG.AbilityBase ability = null;
                        if (itemDesc.category == Loot.ItemDecl.ItemCategories.Consumable &&
                            itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
                        {
                            RPG.AbilityBase origAbility = RPG.AbilityBase.getAbilityById(itemDesc.abilityToCast);
                            RPG.AbilityBase edittedAbility = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(itemDesc.abilityToCast);
                            ability = edittedAbility != null ? edittedAbility : origAbility;

                            iconHintArea.ToolTip.TextId = "SH_ScrollTooltip";
                        }
                        else
                        {
                            iconHintArea.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("InventoryForm_ItemTooltip", new object[] { itemDesc.name, itemDesc.textDescription });
                        }
                        rewardIcon.AddChild(iconHintArea);
                        iconHintArea.Size = rewardIcon.Size;
                        iconHintArea.Name = rwd.Name;
                        iconHintArea.Listener += new HintAreaListener(onHintAreaEvent);
                        iconHintArea.WantFocus = false;
                        iconHintArea.MouseVisible = true;
                        iconHintArea.ToolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
                        {
                            _OnContextParam(itemDesc, ability, theName, ref theValue, ref theResult);
                        };
                    }
                }
            }
            if (Logic.CCounter.isStoreUnit(rwd.Name))
            {
                Debug.Log("CCounter.isStoreUnit(rwd.Name) == true\n");
                HintAreaWidget iconHintArea = new HintAreaWidget();
                rewardIcon.AddChild(iconHintArea);
                iconHintArea.Size = rewardIcon.Size;
                iconHintArea.Name = rwd.Name;
                iconHintArea.Listener += new HintAreaListener(onHintAreaEvent);
                iconHintArea.WantFocus = false;
            }

            // The checkbox is a square 5 pixels inside the plank's top and bottom edges: a plank
            // 40 high gives a 30-pixel box at X 5. The icon follows at 5 + 30 + 5 = 40, and the
            // value takes the rest of the width minus 5.
            int border = 5;
            ImageWidget itemSizer = new ImageWidget();
            itemSizer.ImageId = Common.TextManager.Singleton.ParseAndFormat("QJ_QuestVM_Image_RewardPlank_117");
            itemSizer.SetActualSize();
            CheckBoxComplexWidget pickUpCheckBox = new CheckBoxComplexWidget();
            pickUpCheckBox.ImageId = "checkbox_yellow_25x25";
            pickUpCheckBox.CursorName = "kg_take";
            pickUpCheckBox.Listener += onRewardEvent;
            pickUpCheckBox.Width = itemSizer.Height - 2 * border;
            pickUpCheckBox.Height = pickUpCheckBox.Width;
            pickUpCheckBox.X = border;
            pickUpCheckBox.Y = (itemSizer.Height - pickUpCheckBox.Height) / 2;
            itemSizer.AddChild(pickUpCheckBox);
            rewardIcon.X = pickUpCheckBox.X + pickUpCheckBox.Width + border;
            rewardIcon.Y = (itemSizer.Height - rewardIcon.Height) / 2;
            itemSizer.AddChild(rewardIcon);
            RichTextWidget counterValue = new RichTextWidget();
            // Icon height stands in for its width here; the two are equal because the icon was
            // made 32 by 32 above.
            counterValue.X = rewardIcon.X + rewardIcon.Height + border;
            counterValue.Height = itemSizer.Height;
            counterValue.Width = itemSizer.Width - counterValue.X - border;
            counterValue.TextId = "QJ_RewardCounterValue";
            counterValue.Format((rewardValue >= 0 ? "QJ_RewardCounterPlusValue" : "QJ_RewardCounterMinusValue"), rewardValue);
            counterValue.MouseVisible = false;
            itemSizer.AddChild(counterValue);
            rewardSizer.AddChild(itemSizer);
            rewardSizer.AddSpacer(border);
            return pickUpCheckBox;
        }

        /// <summary>
        /// Lays a border image of the same size as a child over an icon; it must be called after
        /// the icon's final size is set.
        /// </summary>
        private static void _addRewardIconBorder(ImageWidget img)
        {
            ImageWidget imgBorder = new ImageWidget();
            img.AddChild(imgBorder);
            imgBorder.Size = img.Size;
            imgBorder.ImageId = Common.TextManager.Singleton.ParseAndFormat("QJ_QuestVM_Image_CounterBorder");
            imgBorder.MouseVisible = false;
        }

        private void _showTitledText(SizerWidget sizer, string title, string textId)
        {
            sizer.AddText("QJ_TextTitle", title).MouseVisible = false;
            sizer.AddText("QJ_Text", textId).MouseVisible = false;
        }

        /// <summary>
        /// Used for list rows. It is true only in the single-stage counter modes, when every
        /// counter tied to that stage is complete; a stage with no counters counts as complete.
        /// Common and ActorTalk quests always give false here.
        /// </summary>
        private bool _isQuestCompleete(Logic.CQuest quest)
        {
            UInt32 activeActor = UInt32.MaxValue;
            Mode visualMode = Mode.Common;
            Logic.CQuestStage stage = _calcVisualMode(quest, out visualMode, out activeActor);

            if (visualMode == Mode.KillArmy ||
               visualMode == Mode.KillUnits ||
               visualMode == Mode.SpecialSingleStage)
            {
                bool bStateComplete = true;
                foreach (Logic.CCounter counter in quest.counters)
                {
                    if (stage.uid == counter.stageUID)
                    {
                        if (!counter.isCounterComplete())
                        {
                            bStateComplete = false;
                            break;
                        }
                    }
                }
                return bStateComplete;
            }

            return false;
        }

        /// <summary>
        /// For a single-stage quest, it shows either a completion message or the stage's counters.
        /// When all the stage's counters are done and the stage names an actor other than the quest
        /// owner, the message tells the player to go to that actor, with the actor's place in the
        /// current location.
        /// </summary>
        private void _showSingleStageTemplate(    Logic.CQuest quest, 
                                                    uint activeActor, 
                                                    Logic.CQuestStage stage, 
                                                    Logic.NodeDescription node, 
                                                    SizerWidget sizer)
        {
            bool bStateComplete = true;
            foreach (Logic.CCounter counter in quest.counters)
            {
                if (stage.uid == counter.stageUID &&
                    !counter.isCounterComplete())
                {
                    bStateComplete = false;
                    break;
                }
            }

            if (bStateComplete)
            {
                if (activeActor != UInt32.MaxValue && 
                    activeActor != quest.ActorUID)
                {
                    ImageWidget statusIcon = new ImageWidget();
                    statusIcon.ImageId = delabelizate("QJ_QuestVM_Image_StageActive");
                    statusIcon.SetActualSize();
                    statusIcon.MouseVisible = false;
                    sizer.AddChild(statusIcon).SetFlexible(false);
                    
                    CActor questActor = _session.actorsContainer.getActor(activeActor);
                    if (questActor == null)
                    {
                        _log.ErrorA("Actor {0} not found", activeActor);
                        return;
                    }

                    string actorLoc = string.Empty;
                    // The incoming node is replaced by the active actor's place, because the
                    // message points to that actor rather than to the quest owner.
                    node = questActor.getActorDislocation(Location.instance.locationName, out actorLoc);

                    RichTextWidget txtActorImageText = _showActor(questActor, sizer);
                    txtActorImageText.TextId = "QJ_QuestVM_Stage_Complete_Actor";
                    if (node == null)
                        txtActorImageText.Format("QJ_QuestVM_Stage_Complete_To_Text", questActor.nameLabel, string.Empty);
                    else
                        txtActorImageText.Format("QJ_QuestVM_Stage_Complete_To_Text", questActor.nameLabel, "QJ_QuestVM_Actor_Disloc", node.label);

                    txtActorImageText.Height = txtActorImageText.GetActualSize().height;
                }
                else
                {
                    RichTextWidget txtActorImageText = _showIconText(sizer, sizer.getMaxWidth(), "QJ_QuestVM_Image_StageActive");
                    txtActorImageText.TextId = "QJ_QuestVM_Stage_CompleteTmpl";
                    txtActorImageText.Format("QJ_QuestVM_Stage_CompleteText");
                    txtActorImageText.Height = txtActorImageText.GetActualSize().height;
                }
            }
            else
            {
                // The counter column gets the space left after the 10-pixel indent the caller
                // added to the horizontal sizer.
                SizerWidget counterFillSizer = new SizerWidget(SizerWidget.Type.Vertical).SetMaxWidth(sizer.getMaxWidth() - sizer.Width);
                sizer.AddChild(counterFillSizer);
                _fillStageCounters(counterFillSizer, quest, stage, node, true);
                counterFillSizer.UpdateSize();
            }
        }

        /// <summary>
        /// Draws the counter rows that match: common counters (stageUID -1) when bDrawCommon is
        /// set, and those of the given stage. It makes two passes, so finished counters come first
        /// in the done style, followed by those still running. It returns whether any row was
        /// drawn.
        /// </summary>
        private bool _fillStageCounters(SizerWidget sizer, 
                                        Logic.CQuest quest, 
                                        Logic.CQuestStage stage, 
                                        Logic.NodeDescription node,
                                        bool bDrawCommon)
        {
            if (quest.counters == null)
                return false;

            bool firstCounter = true;
            bool bCounterInfoReplace = false;

            foreach (Logic.CCounter counter in quest.counters)
            {
                // Common counters pass this test only when bDrawCommon is set; a stage's own
                // counters pass whenever stage is non-null.
                if ((bDrawCommon && counter.stageUID == -1) || (stage != null && counter.stageUID == stage.uid))
                {
                    bool bSkipValue = false;
                    if (stage != null)
                    {
                        // A counter counts as still running when its stage is enabled, or, for
                        // common counters, when the quest is running, and the counter is not
                        // complete. Running counters are skipped in this first pass.
                        bSkipValue = (stage.state == Logic.eQuestStageState.QSS_ENABLED && !counter.isCounterComplete()) ? true : false;
                    }
                    else
                    {
                        bSkipValue = ((quest.QState == Logic.eQuestState.QUEST_RUNNING) && !counter.isCounterComplete()) ? true : false;
                    }

                    if (bSkipValue)
                        continue;

                    if (!firstCounter)
                        sizer.AddSpacer(5);
                    _fillStageCounterInfo(sizer, counter, node, false);
                    firstCounter = false;
                    bCounterInfoReplace = true;
                }
            }

            foreach (Logic.CCounter counter in quest.counters)
            {
                if ((bDrawCommon && counter.stageUID == -1) || (stage != null  && counter.stageUID == stage.uid))
                {
                    bool bSkipValue = false;
                    if (stage != null)
                    {
                        bSkipValue = (stage.state == Logic.eQuestStageState.QSS_ENABLED && !counter.isCounterComplete()) ? true : false;
                    }
                    else
                    {
                        bSkipValue = ((quest.QState == Logic.eQuestState.QUEST_RUNNING) && !counter.isCounterComplete()) ? true : false;
                    }

                    // The second pass is the mirror of the first: it keeps only the running
                    // counters and draws them in the enabled style.
                    if (!bSkipValue)
                        continue;

                    if (!firstCounter)
                        sizer.AddSpacer(5);
                    _fillStageCounterInfo(sizer, counter, node, true);
                    firstCounter = false;
                    bCounterInfoReplace = true;
                }
            }
            return bCounterInfoReplace;
        }

        /// <summary>
        /// Builds one counter row: an icon, then a rich text line from the done or run template.
        /// bEnable picks the run template and location colour.
        /// </summary>
        private void _fillStageCounterInfo(SizerWidget sizer, 
                                            Logic.CCounter counter, 
                                            Logic.NodeDescription node,
                                            bool bEnable)
        {
            int iconSize = 32;

            SizerWidget counterSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(sizer.getMaxWidth());
            sizer.AddChild(counterSizer);

            string textIdString = string.Empty;
            string tmplName = bEnable ? "QJ_QuestStageCounterRun" : "QJ_QuestStageCounterDone";
            
            string counterDesc = Common.TextManager.Singleton.GetText(counter.description);
            // The localised description wins; when it resolves to nothing, the counter's readable
            // name is used.
            string counterName = string.IsNullOrEmpty(counterDesc) ? Logic.CCounter.getReadableCounterName(counter.name) : counterDesc;
            string counterValue = string.Empty;
            // Progress is shown only for targets above 1. A complete counter shows its target as
            // the current value, so 7 of 5 displays as 5 of 5, and 3 of 5 displays as 3.
            if (counter.checkValue > 1)
            {
                long counterValueVar = counter.isCounterComplete() ? counter.checkValue : counter.value;
                counterValue = delabelizate("QJ_StageCounterValue", counterValueVar, counter.checkValue);
            }

            // Non-global counters include the location label when node is known.
            if (counter.isGlobal || node == null)
            {
                textIdString = delabelizate(tmplName, counterName, counterValue, string.Empty, string.Empty);
            }
            else
            {
                textIdString = delabelizate(tmplName, counterName, counterValue, "QJ_CounterLocation",
                                            bEnable ? "QJ_CounterLocationColor" : "QJ_CounterColorDone", node.label);
            }

            int counterWidth = sizer.getMaxWidth();
            UInt32 totalCount = 1;
            ImageWidget counterIcon = new ImageWidget();
            counterIcon.ImageId = Logic.CCounter.getCounterImageName(counter.name, out totalCount);
            counterIcon.Image.Cols = totalCount;
            counterIcon.SetActualSize();
            counterIcon.MouseVisible = false;
            counterIcon.Width = counterIcon.Height = iconSize;
            bool bNeedBorder = (Logic.CCounter.isItem(counter.name) || Logic.CCounter.isStoreUnit(counter.name) || Logic.CCounter.isKilledUnit(counter.name) || Logic.CCounter.isKilledArmy(counter.name));
            if (bNeedBorder)
            {
                ImageWidget imgBorder = new ImageWidget();
                counterIcon.AddChild(imgBorder);
                imgBorder.Size = counterIcon.Size;
                imgBorder.ImageId = delabelizate("QJ_QuestVM_Image_CounterBorder");
                imgBorder.MouseVisible = false;
            }            

            counterSizer.AddChild(counterIcon).SetFlexible(false);
            counterSizer.AddSpacer(5);
            RichTextWidget txtActorImageText = new RichTextWidget();
            // The text takes what remains of the row after the icon and spacer, so it is set after
            // those are added.
            txtActorImageText.Width = counterWidth - counterSizer.Width;
            txtActorImageText.FontId = string.Empty;
            txtActorImageText.Text = textIdString;
            txtActorImageText.Height = txtActorImageText.GetActualSize().height;
            txtActorImageText.MouseVisible = false;
            counterSizer.AddChild(txtActorImageText);

            sizer.UpdateSize();
        }

        /// <summary>
        /// For ActorTalk, it names the actor to visit when the stage's actor is not the quest
        /// owner. Otherwise it shows the stage label with the active-stage icon.
        /// </summary>
        private void _showActorTalkTemplateStages(Logic.CQuest quest, uint activeActor, Logic.CQuestStage stage, SizerWidget sizer)
        {
            if (activeActor != quest.ActorUID && 
                activeActor != UInt32.MaxValue)
            {
                CActor questActor = _session.actorsContainer.getActor(activeActor);
                if (questActor == null)
                {
                    _log.ErrorA("Actor {0} not found", activeActor);
                    return;
                }

                string actorLoc = string.Empty;
                Logic.NodeDescription loc = questActor.getActorDislocation(Location.instance.locationName, out actorLoc);

                RichTextWidget txtActorImageText = _showActor(questActor, sizer);
                txtActorImageText.TextId = "QJ_QuestVM_Stage_Actor";
                if (loc == null)
                    txtActorImageText.Format(questActor.nameLabel, string.Empty);
                else
                    txtActorImageText.Format(questActor.nameLabel, "QJ_QuestVM_Actor_Disloc", loc.label);

                txtActorImageText.Height = txtActorImageText.GetActualSize().height;
            }
            else
            {
                RichTextWidget txtActorImageText = _showIconText(sizer, sizer.getMaxWidth(), "QJ_QuestVM_Image_StageActive");
                txtActorImageText.TextId = "QJ_QuestVM_Stage_Simple";
                txtActorImageText.Format(stage.label);
                txtActorImageText.Height = txtActorImageText.GetActualSize().height;
            }
        }

        /// <summary>
        /// Adds a fixed-size icon and a spacer, then an empty text widget that fills the remaining
        /// width. The caller sets its TextId, formats it, then sets its height from the measured
        /// size.
        /// </summary>
        private RichTextWidget _showIconText(SizerWidget sizer, int maxWidth, string iconName)
        {
            ImageWidget statusIcon = new ImageWidget();
            statusIcon.ImageId = delabelizate(iconName);
            statusIcon.SetActualSize();
            statusIcon.MouseVisible = false;
            sizer.AddChild(statusIcon).SetFlexible(false);
            sizer.AddSpacer(5);
            
            RichTextWidget textWidget = new RichTextWidget();
            textWidget.Width = maxWidth - sizer.Width;
            textWidget.FontId = string.Empty;
            textWidget.MouseVisible = false;
            sizer.AddChild(textWidget);
            return textWidget;
        }
        
        /// <summary>
        /// Adds the actor's portrait, using the frame count from the image lookup, then a text
        /// widget sized to the rest of the detail panel's width rather than the sizer's cap.
        /// </summary>
        private RichTextWidget _showActor(CActor actor, SizerWidget horSizer)
        {
            UInt32 totalCount = 1;
            string imageActorId = actor.getActorImage(true, out totalCount);
            ImageWidget imgActor = new ImageWidget();
            imgActor.ImageId = imageActorId;
            imgActor.Image.Cols = totalCount;
            imgActor.SetActualSize();
            imgActor.MouseVisible = false;
            horSizer.AddChild(imgActor).SetFlexible(false);
            horSizer.AddSpacer(5);

            RichTextWidget actorDescText = new RichTextWidget();
            actorDescText.Width = _questInfoPanel.Width - horSizer.Width;
            actorDescText.FontId = string.Empty;
            actorDescText.MouseVisible = false;
            horSizer.AddChild(actorDescText);

            return actorDescText;
        }

        private void _showQuestModeInfo(SizerWidget sizer, Mode mode, Logic.CQuestStage stage)
        {
            int maxWidth = _questInfoPanel.Width;

            SizerWidget titleSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(maxWidth);
            sizer.AddChild(titleSizer);

            ImageWidget statusIcon = new ImageWidget();
            statusIcon.ImageId = delabelizate(_questVM_ImageName + mode);
            statusIcon.SetActualSize();
            statusIcon.MouseVisible = false;
            titleSizer.AddChild(statusIcon).SetFlexible(false);
            titleSizer.AddSpacer(5);

            RichTextWidget questModeText = new RichTextWidget();
            questModeText.Width = maxWidth - titleSizer.Width;
            questModeText.FontId = string.Empty;
            questModeText.TextId = _questVM_TemplateName;
            // SpecialSingleStage titles the header with the stage's own label; other modes use the
            // per-mode text key. stage is read only in that branch, so it can be null for Common.
            questModeText.Format((mode == Mode.SpecialSingleStage) ? stage.label : _questVM_TextName + mode);
            questModeText.Height = questModeText.GetActualSize().height;
            questModeText.MouseVisible = false;
            titleSizer.AddChild(questModeText);
        }

        /// <summary>
        /// Works out the layout for an active quest. Any quest without exactly one stage, or whose
        /// only stage is not enabled, gets Common and a null stage. Otherwise the mode follows from
        /// the quest's counters, and the single stage is returned.
        /// </summary>
        private static Logic.CQuestStage _calcVisualMode(Logic.CQuest quest, out Mode mode, out UInt32 activeActor)
        {
            Logic.CQuestStage stage = null;
            mode = Mode.Common;
            activeActor = UInt32.MaxValue;

            if (quest == null)
                return null;

            if (quest.StageList.Count != 1)
                return null;

            stage = quest.StageList.Items[0];
            if (stage.state != Logic.eQuestStageState.QSS_ENABLED)
                return null;

            // A stage with no actors leaves activeActor at MaxValue.
            activeActor = (stage.actors != null && stage.actors.Count > 0) ? stage.actors[0] : UInt32.MaxValue;

            bool hasCounters = false;
            bool counterKilledArmy = false;
            bool counterKilledUnits = false;
            if (quest.counters != null)
            {
                foreach (Logic.CCounter counter in quest.counters)
                {
                    // The counter flags cover every counter of the quest, not only those of the
                    // single stage.
                    hasCounters = true;
                    string cName = counter.name;
                    counterKilledArmy |= Logic.CCounter.isKilledArmy(cName);
                    counterKilledUnits |= Logic.CCounter.isKilledUnit(cName);
                }
            }
            
            // With no counters, the quest is ActorTalk only if the stage names exactly one actor.
            // Only army-kill counters give KillArmy, and only unit-kill counters give KillUnits. A
            // mix of both, or neither kind among other counters, gives SpecialSingleStage.
            if (!hasCounters)
            {
                if (stage.actors == null || stage.actors.Count != 1)
                    return null;
                mode = Mode.ActorTalk;
            }
            else if (counterKilledArmy && !counterKilledUnits)
                mode = Mode.KillArmy;
            else if (!counterKilledArmy && counterKilledUnits)
                mode = Mode.KillUnits;
            else
                mode = Mode.SpecialSingleStage;

            return stage;
        }

        /// <summary>
        /// Fills the quest title and, when the quest has an owner, the owner's name, location and
        /// icon. It returns the owner's place in the current location, or null when there is no
        /// owner, the actor is not found, or it has no place here.
        /// </summary>
        private Logic.NodeDescription _showQuestTitleInfo(Logic.CQuest quest)
        {
            Logic.NodeDescription node = null;

            if (quest == null)
                return node;
            
            _questTitle.Format(quest.NameLabel);
            if (quest.ActorUID != UInt32.MaxValue)
            {
                CActor actor = _session.actorsContainer.getActor(quest.ActorUID);
                if (actor == null)
                {
                    _log.ErrorA("Actor {0} not found", quest.ActorUID);
                    return node;
                }

                string actorLoc = string.Empty;
                node = actor.getActorDislocation(Location.instance.locationName, out actorLoc);
                _actorTitle.Format(actor.nameLabel, node != null ? node.label : string.Empty);

                UInt32 totalCount = 1;
                string imageActorId = actor.getActorImage(true, out totalCount);
                _actorIcon.ImageId = imageActorId;
                _actorIcon.Image.Cols = totalCount;
            }

            return node;
        }

        /// <summary>
        /// Common layout: completed stages, then failed stages, then enabled stages, each with its
        /// counters. Common counters are drawn under the first enabled stage. When there is no
        /// enabled stage they are drawn on their own at the end, because drawCommon is then still
        /// true.
        /// </summary>
        private void _fillStagesInfo(Logic.CQuest quest, Logic.NodeDescription node, SizerWidget sizer)
        {
            SizerWidget stagesSizer = new SizerWidget(SizerWidget.Type.Vertical).SetMaxWidth(sizer.getMaxWidth() - sizer.Width);
            sizer.AddChild(stagesSizer);

            bool drawCommon = false;
            bool needSpacer = false;
            int sizerWidth = sizer.getMaxWidth() - sizer.Width;
            // needSpacer carries between the passes whether a 2-pixel gap should come before the
            // next stage row; it is inverted after the completed and failed passes.
            needSpacer = !_fillStages(stagesSizer, quest, node, Logic.eQuestStageState.QSS_COMPLETED, ref drawCommon, needSpacer, sizerWidth);
            needSpacer = !_fillStages(stagesSizer, quest, node, Logic.eQuestStageState.QSS_FAILED, ref drawCommon, needSpacer, sizerWidth);

            drawCommon = true;
            needSpacer = _fillStages(stagesSizer, quest, node, Logic.eQuestStageState.QSS_ENABLED, ref drawCommon, needSpacer, sizerWidth);
            if (drawCommon)
                needSpacer = _fillStageCounters(stagesSizer, quest, null, node, drawCommon);

            stagesSizer.UpdateSize();
        }

        /// <summary>
        /// Draws every stage in the given state as an icon-and-label row. When counters were drawn,
        /// they follow in a column indented by 10. The first stage drawn takes the common counters
        /// and clears bDrawCommon, so no later stage takes them. It returns whether the last stage
        /// drawn had counters, or needSpacer unchanged when no stage matched.
        /// </summary>
        private bool _fillStages(SizerWidget sizer, Logic.CQuest quest, Logic.NodeDescription node, Logic.eQuestStageState state, ref bool bDrawCommon, bool needSpacer, int maxWidth)
        {
            foreach (Logic.CQuestStage stage in quest.StageList)
            {
                if (stage.state == state)
                {
                    SizerWidget stageSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(maxWidth);
                    if (needSpacer)
                        sizer.AddSpacer(2);
                    needSpacer = false;
                    sizer.AddChild(stageSizer);
                    
                    string imageIcon = string.Empty;
                    string stateText = string.Empty;
                    switch (state)
                    {
                        case Logic.eQuestStageState.QSS_COMPLETED:
                            stateText = "QJ_StageDone";
                            imageIcon = "QJ_QuestVM_Image_StageComplete";
                            break;
                        case Logic.eQuestStageState.QSS_FAILED:
                            stateText = "QJ_StageFail";
                            imageIcon = "QJ_QuestVM_Image_StageFailed";
                            break;
                        case Logic.eQuestStageState.QSS_ENABLED:
                            stateText = "QJ_StageRun";
                            imageIcon = "QJ_QuestVM_Image_StageEnable";
                            break;
                    }

                    RichTextWidget stageSizerMain = _showIconText(stageSizer, stageSizer.getMaxWidth(), imageIcon);

                    stageSizerMain.TextId = stateText;
                    stageSizerMain.Format(stage.label);
                    stageSizerMain.Height = stageSizerMain.GetActualSize().height;
                    stageSizer.UpdateSize();
                    SizerWidget tabSizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth(maxWidth);
                    tabSizer.AddSpacer(10);
                    SizerWidget countersSizer = new SizerWidget(SizerWidget.Type.Vertical).SetMaxWidth(tabSizer.getMaxWidth() - tabSizer.Width);
                    tabSizer.AddChild(countersSizer);
                    countersSizer.AddSpacer(2);

                    if (_fillStageCounters(countersSizer, quest, stage, node, bDrawCommon))
                    {
                        needSpacer = true;
                        countersSizer.UpdateSize();
                        tabSizer.UpdateSize();
                        // The indented counter block is added only when something was drawn, so
                        // stages without visible counters leave no empty gap.
                        sizer.AddChild(tabSizer);
                    }

                    if (bDrawCommon)
                        bDrawCommon = false;
                }
            }

            sizer.UpdateSize();
            return needSpacer;
        }

        /// <summary>
        /// Returns the first archive entry with this UID, or null; the same rule applies to active
        /// descriptions below.
        /// </summary>
        private SharedTypes.ArchiveQuest _getHistQuestDesc(UInt32 uid)
        {
            foreach (SharedTypes.ArchiveQuest quest in _qstHist)
            {
                if(quest.UID == uid)
                    return quest;
            }
            return null;
        }

        private SharedTypes.ActiveQuestDescription _getActiveQuestDesc(UInt32 uid)
        {
            foreach (SharedTypes.ActiveQuestDescription quest in _qstAct)
            {
                if (quest.UID == uid)
                    return quest;
            }
            return null;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        /// <summary>
        /// Looks up the tag in the text manager and formats it with the arguments; image ids are
        /// resolved through it too.
        /// </summary>
        public string delabelizate(string tag, params object[] list)
        {
             return Common.TextManager.Singleton.ParseAndFormat(tag, list);
        }

        /// <summary>
        /// Supplies text parameters for the quest in the detail panel; with nothing shown,
        /// _viewQuest is null.
        /// </summary>
        public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            Helper.GetQuestContextParam(_viewQuest, theName, ref theValue, ref theResult);
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // At most one key is handled per frame: the arrows move one item, and Page Up or Page
            // Down move 15.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                _selectQuest(-1);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                _selectQuest(1);
            }
            else if (Input.GetKeyDown(KeyCode.PageUp))
            {
                _selectQuest(-15);
            }
            else if (Input.GetKeyDown(KeyCode.PageDown))
            {
                _selectQuest(15);
            }
        }

        /// <summary>
        /// Moves from the last clicked position, clamped to the list. With _selPos 3, step 15 and
        /// 10 items, it selects index 9. Starting from -1, Down selects index 0.
        /// </summary>
        private void _selectQuest(int step)
        {
            int maxItemCount = _questList.GetItemCount();
            int newIndex = _selPos + step;
            if (newIndex < 0)
                newIndex = 0;
            if (newIndex >= maxItemCount)
                newIndex = maxItemCount - 1;

            _questList.SelectItemByPos(newIndex);
        }

        /// <summary>
        /// Reports whether the first actor of the quest's single enabled stage is the quest's
        /// owner. Unknown quests, no session, a missing template or a failed init all give false.
        /// </summary>
        public static bool isActiveActorQuestOwner(UInt32 quiestId)
        {
            bool ret = false;

            if(quiestId == UInt32.MaxValue)
                return false;

            Logic.LogicSession session = GameCore.getSession();
            if (session == null || session.playerData == null)
                return false;

            SharedTypes.ActiveQuestDescription desc = session.playerData.getActiveQuestDesc(quiestId);
            if (desc == null)
                return false;

            Logic.CQuest quest = session.questTemplates.GetNewInstance(desc.UID);
            if (quest == null)
            {
                _log.ErrorA("Quest id {0} not found", desc.UID);
                return false;
            }
            if(!quest.initByActiveQuestDescription(desc))
                return false;

            UInt32 actorId = quest.ActorUID;
            UInt32 activeActor = UInt32.MaxValue;
            Mode visualMode = Mode.Common;
            Logic.CQuestStage stage = _calcVisualMode(quest, out visualMode, out activeActor);

            ret = (activeActor == actorId);
            return ret;
        }

        /// <summary>
        /// SELECT and CHOICE choose the same selectable rewards. Only CHOICE gets the wide plank in
        /// addReward; NORMAL gets the narrow one.
        /// </summary>
        internal enum RewardBlockType
        {
            NORMAL  = 0,
            SELECT  = 1,
            CHOICE  = 2
        }
    }
}
