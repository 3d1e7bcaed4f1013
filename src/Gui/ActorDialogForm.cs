/*
 * Runs the actor dialog window. Show reuses one static instance, and _init clears it, reads the
 * incoming ChatDataDescription, shows the actor and stores the answers. It then builds either a
 * grouped list of answer buttons (ChatMode) or a quest panel with task text, rewards and
 * selectable rewards. Every choice ends in _onAnswer or _onClose, which send a CHAT message with
 * "chat/answer[/reward]" or an empty string, plus the stored session id. The reward checkboxes,
 * the buttons and the tutorial checks share the form's fields, so rewards must be filled before
 * _setButtonsState reads _rewardSelected.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SharedTypes;
using Common;
using Logic;
using Loot;


namespace Gui
{

	public class ActorDialogForm : Form
	{
		/// <summary>
		/// The numeric order matters because _sortAnswers walks these values upward from the
		/// smallest one present, so Talk answers come before quest answers and Service comes last.
		/// </summary>
		public enum AnswerState
		{
			Unknown = -1,
			Talk = 0,
			BeginQuest,
			BeginQuestEasy,
			BeginQuestHard,
			EndQuest,
			EndQuestUndef,
			Service
		};

		/// <summary>
		/// Values are cast straight from the incoming questState. ChatMode is the only state that
		/// shows a plain answer list; the others build the quest panel.
		/// </summary>
		public enum ChatFormState
		{
			ChatMode = 0,
			QuestBegin = 1,
			QuestEnd = 2,
			QuestTalk = 3,
			QuestStageComplete = 4
		};

		public const string TypeName = "ActorDialogForm";

		[BindWidget("actorIcon")]	private ImageWidget		_actorIcon;
		[BindWidget("actorName")]	private RichTextWidget	_actorName;
		[BindWidget("actorDisloc")]	private RichTextWidget	_actorDisloc;
		[BindWidget("applyBtn")]	private ButtonWidget	_applyBtn;
		[BindWidget("closeBtn")]	private ButtonWidget	_closeBtn;
		[BindWidget("globalCloseBtn")]	private ButtonWidget	_closeFormBtn;
		[BindWidget("info")]		private PanelWidget		_infoPanel;

		/// <summary>
		/// Holds -1 until _init accepts data, and is passed as the last argument of every CHAT
		/// message this form sends.
		/// </summary>
		private int _sessionId = -1;
		private uint _actorId;
		private string _question;
		/// <summary>
		/// One answer option. Its id is its position in the incoming list, assigned before any
		/// sorting, and answer button names and close ids refer to it.
		/// </summary>
		private class AnswerDescription
		{
			public AnswerDescription(int _id, uint _chat, uint _answer, string _label, int _state)
			{
				id = _id;
				chat = _chat;
				answer = _answer;
				label = _label;
				state = (AnswerState)_state;
			}

			public int id;
			public uint chat;
			public uint answer;
			public string label;
			public AnswerState state;
		};
		/// <summary>
		/// In ChatMode _sortAnswers reorders this list. In quest states it stays in arrival order,
		/// so a list index equals the answer id there.
		/// </summary>
		private List<AnswerDescription> _answers = new List<AnswerDescription>();

		private uint _questId;
		private ActorDialogForm.ChatFormState _chatFormState;
		/// <summary>
		/// Index of the chosen reward in quest.Rewards, counting non-selectable rewards too, or -1
		/// when none is chosen. It is appended to the answer only in QuestEnd.
		/// </summary>
		private int _sel_item = -1;
		/// <summary>
		/// Starts true so the apply button is enabled. _fillSelectableRewards2 sets it to false
		/// when it adds a choice, and OnRewardEvent sets it back to true on selection.
		/// </summary>
		private bool _rewardSelected = true;
		private List<CheckBoxComplexWidget> _selectableRewards = new List<CheckBoxComplexWidget>();
		// Daily quests events start-stop info
		private bool _bShowDailyQuestsTimeout;
		/// <summary>
		/// Seconds left in the day, shown as an hours:minutes timeout in ChatMode when
		/// _bShowDailyQuestsTimeout is set.
		/// </summary>
		private uint _seconsToEndDay;

		/// <summary>
		/// The single live instance. Show sets it and OnDeactivate clears it to null.
		/// </summary>
		private static ActorDialogForm _form;
		/// <summary>
		/// Answer ids that close the form after they are sent, parsed from the '/'-separated close
		/// string.
		/// </summary>
		private List<int> _close_answers = new List<int>();
		private bool _bHasCloseAnswers = false;
		private int _firstCloseAnswerId = -1;
		/// <summary>
		/// Initialised true and not changed in this class, so QuestTalk renders the same task,
		/// reward and description block as QuestBegin.
		/// </summary>
		private bool	_questTalkSameQuestBegin	= true;

		private CQuest _viewQuest = null;
		/// <summary>
		/// Captured when the form object is built, whereas _onClose and _onAnswer fetch the session
		/// again at send time.
		/// </summary>
		private LogicSession	_session			= GameCore.getSession();

		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ActorDialogForm));
		private static string _answerNameTmpl = "answer_";
		private static string _btnSelectorName = "textures/interface/ActorDialog/dialog_answer_button";

		public ActorDialogForm() : base()
		{
			// Reset runs here only when the runtime type is exactly this class, not for a derived
			// type.
			if (GetType() == typeof(ActorDialogForm))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		internal static new ActorDialogForm Show(ChatDataDescription data, int sessionId)
		{
			// Reuses the active instance when there is one, so a second Show while the form is
			// open just re-runs _init with the new data.
			if (_form == null)
				_form = Manager.Singleton.ActivateForm(TypeName, true) as ActorDialogForm;

			_form._init(data, sessionId);

			return _form;
		}

		internal static void Close()
		{
			// Acts on the static instance, which OnDeactivate then clears.
			Manager.Singleton.DeactivateForm(_form);
		}

		private static void _Clear()
		{
			_form = null;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			_Clear();
		}

		public override void KeyDown(KeyCode key)
		{
			// Escape is consumed even when a tutorial step blocks closing, so it never reaches the
			// base handler.
			if (key == KeyCode.Escape)
			{
				if (_checkTutorialFinished())
				{
					_onClose();
				}
				return;
			}
			base.KeyDown(key);
		}

		/// <summary>
		/// Resets every per-dialog field and empties the info panel, so a reused instance keeps
		/// nothing from the previous conversation.
		/// </summary>
		private void _clear()
		{
			_sessionId		= -1;
			_actorId		= 0;
			_question		= String.Empty;
			_bShowDailyQuestsTimeout = false;
			_seconsToEndDay	 = 0;
			_questId		= 0;
			_chatFormState	= ChatFormState.ChatMode;
			_sel_item		= -1;
			_viewQuest		= null;
			_close_answers.Clear();
			_answers.Clear();
			_selectableRewards.Clear();
			_rewardSelected	= true;

			// clear actor-info
			_actorIcon.ImageId = String.Empty;
			_actorIcon.Visible = false;
			_actorName.Visible = false;
			_actorDisloc.Visible = false;

			_infoPanel.RemoveAllChilds();
			_infoPanel.InvalidateBound();
			_infoPanel.OnUpdateBound();
		}

		protected void _init(ChatDataDescription data, int sessionId)
		{
			_clear();
			_questId		= data.questUid;
			_chatFormState	= (ChatFormState)data.questState;

			// A non-zero quest in ChatMode is rejected after _clear has run, which leaves an empty
			// form with _sessionId still -1.
			if (_questId != 0 && _chatFormState == ChatFormState.ChatMode)
			{
				_log.ErrorA("Quest for ChatMode must be 0");
                return;
			}

			_sessionId		= sessionId;
			_actorId		= data.actorUid;
			_question		= data.header;
			_bShowDailyQuestsTimeout = data.showDailyQuestsRestartInfo;
			_seconsToEndDay			 = data.seconsToEndDay;

			// _fillAnswers must run before both builders, because _fillChatInfo renders _answers
			// and _setButtonsState depends on the close ids.
			_showActorInfo();
			_fillAnswers(data);

			if (_chatFormState == ChatFormState.ChatMode)
			{
				_fillChatInfo();
			}
			else
			{
				_initQuest();
			}
			// Runs last because the QuestEnd enabled state depends on _rewardSelected as the
			// selectable-reward builder left it.
			_setButtonsState();
			Manager.Singleton.SetFocus(_infoPanel);
			Invalidate();
		}

		private void _fillAnswers(ChatDataDescription data)
		{
			foreach (ChatAnswerDataDescription answer in data.answers)
			{
				_answers.Add(new AnswerDescription(_answers.Count,
						answer.chatId, answer.answerId, answer.answerLabel, answer.answerState));
			}
			_bHasCloseAnswers = false;
			_firstCloseAnswerId = -1;
			// Convert.ToInt32 throws on any non-numeric part. For example, "2/5" gives close ids 2
			// and 5 and sets _firstCloseAnswerId to 2.
			if (!String.IsNullOrEmpty(data.close))
			{
				string[] answerIds = data.close.Split('/');
				foreach (string aId in answerIds)
				{
					_close_answers.Add(System.Convert.ToInt32(aId));
				}
			}
			_bHasCloseAnswers = (_close_answers.Count == 0 ? false : true);
			if (_bHasCloseAnswers)
			{
				_firstCloseAnswerId = _close_answers[0];
			}
		}

		private void _showActorInfo()
		{
			// Without an actor id or a session, the icon, name and location stay hidden as _clear
			// left them.
			if (_actorId == 0 || _session == null)
				return;

			CActor actor = _session.actorsContainer.getActor(_actorId);
			if (actor == null)
			{
				_log.ErrorA("Actor with id {0} not found", _actorId);
				return;
			}

			_actorIcon.Visible = true;
			_actorName.Visible = true;
			_actorDisloc.Visible = true;

			uint cols = 1;
			// The out value sets how many columns the icon image is split into.
			_actorIcon.ImageId = actor.getActorImage(false, out cols);
			_actorIcon.Image.Cols = cols;
			_actorName.Format(actor.nameLabel);

			String locName = String.Empty;
			// Shows the label of the actor's node for the current location, or an empty string
			// when no node is returned.
			NodeDescription locDesc = actor.getActorDislocation(Location.instance.locationName, out locName);
			_actorDisloc.Format(locDesc != null ? locDesc.label : String.Empty);
		}

		/// <summary>
		/// Searches linearly by id, because after sorting the list position no longer matches the
		/// id. Logs an error and returns null when no answer matches.
		/// </summary>
		private AnswerDescription _getAnswer(int id)
		{
			foreach (AnswerDescription ans in _answers)
			{
				if (ans.id == id)
				{
					return ans;
				}
			}
			_log.ErrorA("Incorrect answer id {0}", id);
			return null;
		}

		/// <summary>
		/// ShowNext returning true means a quest tutorial step was shown, which blocks closing. The
		/// parts are tried in order and the first one shown ends the check.
		/// </summary>
		private bool _checkTutorialFinished()
		{
			if (TutorialManager.Singleton.ShowNext(TutorialPart.Quest))
				return false;

			if (TutorialManager.Singleton.ShowNext(TutorialPart.Quest_Pass))
				return false;

			if (TutorialManager.Singleton.ShowNext(TutorialPart.Quest_2))
				return false;

			if (TutorialManager.Singleton.ShowNext(TutorialPart.Quest_2_Pass))
				return false;

			if (TutorialManager.Singleton.ShowNext(TutorialPart.Quest_3))
				return false;
			return true;
		}


		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _closeFormBtn)
				{
					if (_checkTutorialFinished())
					{
						_onClose();
					}
					return;
				}
				// In QuestTalk with close answers, this button sends the first close answer
				// instead of an empty reply. _onAnswer then closes the form because that id is in
				// the close list.
				if (theButton == _closeBtn)
				{
					if (_checkTutorialFinished())
					{
						if (_chatFormState == ChatFormState.QuestTalk && _bHasCloseAnswers)
						{
							_applyAnswer(_firstCloseAnswerId);
						}
						else
						{
							_onClose();
						}
					}
					return;
				}
				if (theButton.Name.StartsWith(_answerNameTmpl))
				{
					// The id follows the "answer_" prefix set in _addAnswerItem, so "answer_3"
					// gives 3.
					int aId = System.Convert.ToInt32(theButton.Name.Substring(_answerNameTmpl.Length));
					AnswerDescription desc = _getAnswer(aId);
					_onAnswer(desc);
				}
				if (theButton == _applyBtn)
				{
					// Sends the answer at list index 0, which in quest states is the first answer
					// received. The nested ifs below then finish the first quest tutorial part for
					// which FinishIfNotLast returns true and skip the rest.
					_applyAnswer();
					// handling cases where only few tutorial parts should be processed
					if (!TutorialManager.Singleton.FinishIfNotLast(TutorialPart.Quest))
					if (!TutorialManager.Singleton.FinishIfNotLast(TutorialPart.Quest_Pass))
					if (!TutorialManager.Singleton.FinishIfNotLast(TutorialPart.Quest_2))
					if (!TutorialManager.Singleton.FinishIfNotLast(TutorialPart.Quest_2_Pass))
						TutorialManager.Singleton.FinishIfNotLast(TutorialPart.Quest_3);
					return;
				}
			}
		}

		private void _applyAnswer()
		{
			_applyAnswer(0);
		}

		/// <summary>
		/// Takes a list index, not an id. An empty list, or an index outside 0..Count-1, logs an
		/// error and closes the form with an empty reply.
		/// </summary>
		private void _applyAnswer(int answerId)
		{
			if (_answers == null || _answers.Count == 0)
			{
				_log.ErrorA("Answers not found");
				_onClose();
				return;
			}
			if (answerId < 0 || _answers.Count <= answerId)
			{
				_log.ErrorA("Incorrect answer index {0}", answerId);
				_onClose();
				return;
			}
			AnswerDescription desc = _answers[answerId];
			_onAnswer(desc);
		}

		/// <summary>
		/// Makes the reward checkboxes act as a radio group. Checking one unchecks the others and
		/// records its index from the "reward_N" name; unchecking the selected box re-checks it, so
		/// the current choice cannot be cleared.
		/// </summary>
		public void OnRewardEvent(CheckboxWidget reward, CheckboxEvent theEvent)
		{
			if (theEvent == CheckboxEvent.Changed && reward.Name.StartsWith("reward_"))
			{
				int rewardIdx = System.Convert.ToInt32(reward.Name.Substring("reward_".Length));
				if (reward.Checked)
				{
					foreach(CheckBoxComplexWidget cbxw in _selectableRewards)
					{
						if (cbxw != reward)
						{
							cbxw.Checked = false;
							cbxw.Invalidate();
						}
					}
					_sel_item = rewardIdx;
					_rewardSelected = true;
					_setButtonsState();
				}
				if (!reward.Checked && _sel_item == rewardIdx)
				{
					reward.Checked = true;
				}
			}
		}

		/// <summary>
		/// Apply is hidden in ChatMode, and in QuestTalk with close answers where the close button
		/// sends the close answer instead. In QuestEnd it is enabled only once a reward is selected
		/// or when none has to be chosen.
		/// </summary>
		private void _setButtonsState()
		{
			_applyBtn.Visible = _chatFormState != ChatFormState.ChatMode;
			_applyBtn.Enabled = true;
			if (_chatFormState == ChatFormState.QuestTalk && _bHasCloseAnswers)
			{
				_applyBtn.Visible = false;
			}
			String applyLabel = String.Empty;
			String closeLabel = "CloseButton";
			switch (_chatFormState)
			{
				case ChatFormState.QuestBegin:
					applyLabel = "DLG_Quest_Accept";
					closeLabel = "DeclineButton";
					break;
				case ChatFormState.QuestEnd:
					applyLabel = "DLG_Quest_Complete";
					_applyBtn.Enabled = _rewardSelected;
					closeLabel = "DeclineButton";
					break;
				case ChatFormState.QuestTalk:
					applyLabel = "DLG_Quest_Talk";
					break;
				case ChatFormState.QuestStageComplete:
					applyLabel = "DLG_Quest_Stage_Complete";
					break;
			}
			_applyBtn.Format(applyLabel);
			_closeBtn.Format(closeLabel);
		}

		/// <summary>
		/// Builds the ChatMode panel: the question text, then the optional daily-quest timeout,
		/// then the grouped answer buttons.
		/// </summary>
		private void _fillChatInfo()
		{
			SizerWidget sizer = new SizerWidget(SizerWidget.Type.Vertical, this).SetMaxWidth(_infoPanel.Width);
			_infoPanel.AddChild<SizerWidget>(sizer);
			sizer.AddText("DLG_Text", _question);
			if (_bShowDailyQuestsTimeout)
			{
				sizer.AddSpacer(20);
				// Adding 59 rounds a partial minute up. With an originTime at midnight, 3661 s (1
				// h 1 min 1 s) becomes 3720 s and shows as 1:02 instead of 1:01.
				uint montToEnd = _seconsToEndDay + 59; // NOTE: ROUND UP seconds!!!
				System.DateTime dateTime = ZENRAVIA.Server.Times.TimeManager.originTime.AddSeconds((double)((int)montToEnd));
				int Hours = dateTime.Hour;
				int Minutes = dateTime.Minute;
				sizer.AddText("DLG_DailyQuestsTimeout", Hours, Minutes.ToString("00"));
			}
			_fillAnswers(sizer);
			sizer.UpdateSize();
		}

		private void _fillAnswers(SizerWidget sizer)
		{

			// Sorting first keeps equal states next to each other, so spacers appear only at group
			// borders. For example, Talk, Talk, BeginQuest, BeginQuestHard, EndQuest gets a spacer
			// before the first Talk (Unknown differs from every state), before BeginQuest and
			// before EndQuest.
			_sortAnswers();
			AnswerState lastState = AnswerState.Unknown;
			foreach (AnswerDescription desc in _answers)
			{
				AnswerState curState = desc.state;
				if (lastState != curState)
				{
					if (_isNeewAnswersSpacer(lastState, curState))
					{
						sizer.AddSpacer(10);
					}
				}
				lastState = curState;

                _addAnswerItem(sizer, desc);
			}
		}

		private void _addAnswerItem(SizerWidget sizer, AnswerDescription desc)
		{
			AnswerState curState = desc.state;
			// The Name ties a click back to desc.id, and the Listener routes clicks to
			// OnButtonEvent.
			ButtonComplexWidget answerBtn = new ButtonComplexWidget();
			answerBtn.CursorName = "kg_take";
			answerBtn.Name = _answerNameTmpl + desc.id;
			answerBtn.ImageId = _btnSelectorName;
			answerBtn.Image.Rows = 4;
			answerBtn.Listener += OnButtonEvent;
			SizerWidget btnContent = answerBtn.contentSizer;
			btnContent.SetMaxWidth(sizer.getMaxWidth());

			ImageWidget icon = new ImageWidget();
			icon.ImageId = _getAnswerStateImage(curState);
			icon.SetActualSize();
			btnContent.AddChild(icon).SetFlexible(false);
			btnContent.AddSpacer(5);
			RichTextWidget text = new RichTextWidget();
			// The text gets the width left after the icon and spacer, and its height is measured
			// at that width so long labels wrap and size the button.
			text.Width = btnContent.getMaxWidth() - btnContent.Width;
			text.FontId = String.Empty;
			text.TextId = "DLG_AnswerTextTmpl";
			text.Format(desc.label);
			text.Height = text.GetActualSize(text.Width).height;
			text.InvalidateText();
			btnContent.AddChild(text);
			answerBtn.setSizeByContent();
			sizer.AddSpacer(2);
			sizer.AddChild(answerBtn);
		}

		/// <summary>
		/// Returns false for equal states and for moves within the begin-quest group or within the
		/// end-quest group, and true otherwise.
		/// </summary>
		private bool _isNeewAnswersSpacer(AnswerState curState, AnswerState state)
		{
			if (curState == state)
			{
				return false;
			}
			if (curState == AnswerState.BeginQuest || curState == AnswerState.BeginQuestHard || curState == AnswerState.BeginQuestEasy)
			{
				if (state == AnswerState.BeginQuest || state == AnswerState.BeginQuestHard || state == AnswerState.BeginQuestEasy)
				{
					return false;
				}
			}
			if (curState == AnswerState.EndQuest || curState == AnswerState.EndQuestUndef)
			{
				if (state == AnswerState.EndQuest || state == AnswerState.EndQuestUndef)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Unknown or out-of-range states yield an empty image id.
		/// </summary>
		private string _getAnswerStateImage(AnswerState curState)
		{
			String imageName = String.Empty;
			switch (curState)
			{
				case AnswerState.Talk:
					imageName = "actorTalk";
					break;
				case AnswerState.BeginQuest:
					imageName = "questStateNewNormal";
					break;
				case AnswerState.BeginQuestEasy:
					imageName = "questStateNewEasy";
					break;
				case AnswerState.BeginQuestHard:
					imageName = "questStateNewHard";
					break;
				case AnswerState.EndQuest:
					imageName = "questStateCompleted";
					break;
				case AnswerState.EndQuestUndef:
					imageName = "questStateInProgress";
					break;
				case AnswerState.Service:
					imageName = "actorService";
					break;
			}

			return imageName;
		}

		/// <summary>
		/// Sorts stably by state. It finds the smallest state present, moves every answer with that
		/// state into _answers, then steps the state up by one until no answers remain. For
		/// example, Service, Talk, EndQuest, Talk becomes Talk, Talk, EndQuest, Service, with
		/// arrival order kept within a state. The loop ends because every state is at least the
		/// starting minimum.
		/// </summary>
		private void _sortAnswers()
		{
			List<AnswerDescription> answersByQuests = new List<AnswerDescription>(_answers.Count);
			foreach (AnswerDescription desc in _answers)
			{
				answersByQuests.Add(desc);
			}
			_answers.Clear();

			AnswerState curState = AnswerState.Unknown;
			for (int i = 0; i < answersByQuests.Count; ++i)
			{
				AnswerDescription desc = answersByQuests[i];
				if (i == 0)
				{
					curState = desc.state;
				}
				else
				{
					if (curState > desc.state)
					{
						curState = desc.state;
					}
				}
			}

			while (answersByQuests.Count > 0)
			{
				int i = 0;
				while (i < answersByQuests.Count)
				{
					AnswerDescription desc = answersByQuests[i];
					if (curState == desc.state)
					{
						_answers.Add(desc);
						answersByQuests.RemoveAt(i);
					}
					else
					{
						++i;
					}
				}

				curState = curState + 1;
			}
		}

		private void _initQuest()
		{
			// Builds a fresh quest instance from its template. If that fails, the panel stays
			// empty and _viewQuest stays null.
			CQuest quest		= _session.questTemplates.GetNewInstance(_questId);
			if (quest == null)
			{
				_log.ErrorA("Quest id {0} not found", _questId);
				return;
			}

			// A new quest takes the player's current level. Other states restore progress from the
			// player's active quest, and a failed restore leaves the panel empty.
			if (_chatFormState == ChatFormState.QuestBegin)
			{
				quest.StartPlayerLevel = _session.playerData.description.level;
			}
			else if(!quest.initByActiveQuestDescription(_session.playerData.getActiveQuestDesc(_questId)))
			{
				return;
			}

			_viewQuest = quest;

			SizerWidget sizer = new SizerWidget(SizerWidget.Type.Vertical, this)
				.SetMaxWidth(_infoPanel.Width);
			_infoPanel.AddChild<SizerWidget>(sizer);

			if (_chatFormState == ChatFormState.QuestEnd)
			{
				sizer.AddText("DLG_TextTitle", quest.NameLabel);
			}

			// Rewards here are listed with fillRewards' third argument set to true; in QuestEnd
			// they are listed further down with false.
			if (_chatFormState == ChatFormState.QuestBegin
			 || (_questTalkSameQuestBegin && _chatFormState == ChatFormState.QuestTalk))
			{
				if (!String.IsNullOrEmpty(quest.TaskLabel))
				{
					sizer.AddText("DLG_TextTitle", quest.NameLabel);
					sizer.AddText("DLG_Text", quest.TaskLabel);
				}
				QuestJournalForm.fillRewards(quest, sizer, true);
				if (!String.IsNullOrEmpty(quest.DescLabel))
				{
					sizer.AddText("DLG_TextTitle", "QstDescTitle");
					RichTextWidget descText = sizer.AddText("DLG_Text", quest.DescLabel);
				}
			}
			else if (_chatFormState == ChatFormState.QuestEnd)
			{
				if (!String.IsNullOrEmpty(quest.DoneLabel))
				{
					sizer.AddText("DLG_Text", quest.DoneLabel);
				}
				else
				{
					sizer.AddText("DLG_Text", quest.TaskLabel);
				}
			}
			else if (!_questTalkSameQuestBegin && _chatFormState == ChatFormState.QuestTalk
					|| _chatFormState == ChatFormState.QuestStageComplete)
			{
				// With _questTalkSameQuestBegin true, only QuestStageComplete reaches this branch,
				// and it shows the header text from the data.
				sizer.AddText("DLG_Text", _question);
			}

			//// collect and show quest rewards  ////////////////////////////////////////
			if (_chatFormState == ChatFormState.QuestEnd)
			{
				bool hasRewards = false;
				// In QuestEnd the fixed rewards come first, then a spacer if any were listed, then
				// the selectable choices.
				hasRewards = QuestJournalForm.fillRewards(quest, sizer, false);
				if (hasRewards)
					sizer.AddSpacer(5);
				hasRewards = _fillSelectableRewards2(quest, sizer);
			}

			sizer.UpdateSize();
		}

		/// <summary>
		/// Returns false when the quest has no rewards or none flagged for selection. Otherwise it
		/// adds a title and one horizontal line of checkboxes, and returns true.
		/// </summary>
		private bool _fillSelectableRewards2(CQuest quest, SizerWidget mainSizer)
		{
			if (quest == null || quest.Rewards.isEmpty())
				return false;

			// find a special quest rewards flagged "selectable"
			List<CReward> specRewards = QuestJournalForm.getSpecificRewards(quest, QuestJournalForm.RewardBlockType.SELECT);
			if (specRewards.Count == 0)
				return false;

			int orTitleWidth = 40;
			CheckBoxComplexWidget firstChkBox = null;
			int rindex = -1;
			long flags = 0L;
			mainSizer.AddSpacer(5);
			mainSizer.AddText("DLG_TextTitle", "QstRwdSelTitle");

			SizerWidget rewardLine = new SizerWidget(SizerWidget.Type.Horizontal, null)
				.SetMaxWidth(mainSizer.getMaxWidth());
			foreach (CReward rwReward in quest.Rewards)
			{
				// rindex counts every reward, selectable or not, so the "reward_N" name and
				// _sel_item index quest.Rewards directly.
				rindex++;
				if (rwReward.Selectable == false)
					continue;
				// Selectable rewards that hasReward rejects are logged with their flags and
				// skipped.
				if (!QuestJournalForm.hasReward(rwReward, quest, out flags))
				{
					_log.Warn("Reward {0} is {1}", rwReward.getReadableName(true), flags);
					continue;
				}
				CheckBoxComplexWidget checkItem = QuestJournalForm.addRewardSel(rewardLine, rwReward, quest, OnRewardEvent);
				checkItem.Name = "reward_" + rindex;
				_selectableRewards.Add(checkItem);
				checkItem.signForChildEvents();
				if (firstChkBox == null)
				{
					firstChkBox = checkItem;
					// The "or" label is added after the first checkbox only.
					RichTextWidget orTextLabel = rewardLine.AddText("DLG_RewardOrSel", "QstRwdOrTitle");
					orTextLabel.Width = orTitleWidth;
				}
				// Any added choice means QuestEnd needs an explicit selection before it can be
				// completed.
				_rewardSelected = false;
			}
			mainSizer.AddChild(rewardLine);
			if (firstChkBox != null)
			{
				// Pre-checking the first box and firing Changed through its Listener runs the same
				// selection handling as a click. When that handler is OnRewardEvent, this sets
				// _sel_item and _rewardSelected.
				firstChkBox.Checked = true;
				firstChkBox.Listener(firstChkBox, CheckboxEvent.Changed);
			}
			return true;
		}

		private void _onClose()
		{
			// An empty answer text reports a dismissal. Without a session nothing is sent, but the
			// form still closes.
			if (GameCore.getSession() != null)
				// send empty answer
				GameCore.getSession().sendMessage(Protocol.Command.CHAT, Protocol.ObjectId.invalidId, String.Empty, _sessionId);

			Close();
		}

		private void _onAnswer(AnswerDescription desc)
		{
			if (GameCore.getSession() != null)
			{
				// For example, chat 12 and answer 3 in QuestEnd with reward 1 selected sends
				// "12/3/1"; other states send "12/3".
				string answr = desc.chat.ToString() + "/" + desc.answer.ToString();
				if (_chatFormState == ChatFormState.QuestEnd)
				{
					// +++ Reward added, if needed
					answr += "/" + _sel_item.ToString();
				}
				GameCore.getSession().sendMessage(Protocol.Command.CHAT, Protocol.ObjectId.invalidId, answr, _sessionId);
			}
			// statistics
			UInt32 questUID = 0;
			if (_viewQuest != null)
			{
				questUID = _viewQuest.UID;
			}
			// Statistics receive quest UID 0 when no quest was built.
			Common.Statistics.Statistics.OnQuestEvent(questUID, _chatFormState);

			// The form closes only when the chosen id is one of the close ids; otherwise it stays
			// open.
			foreach (int answerId in _close_answers)
			{
				if (desc.id == answerId)
				{
					Close();
					break;
				}
			}
		}

		private static string _delabelizate(string tag, params object[] list)
		{
			return TextManager.Singleton.ParseAndFormat(tag, list);
		}

		private void _showTitledText(SizerWidget sizer, string titleId, string textId)
		{
			sizer.AddText("DLG_TextTitle", titleId);
			sizer.AddText("DLG_Text", textId);
		}

		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			// _viewQuest can be null in ChatMode or after a failed quest build.
			Helper.GetQuestContextParam(_viewQuest, theName, ref theValue, ref theResult);
		}
	}

}
