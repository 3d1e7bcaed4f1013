// config/tutorial grammar:
//
//   <tutorial>
//       <part name="Start" next="Battle" params="10,20" global_disable="true">
//           <step type="MessageBox" title="TextId" text="TextId" button="TextId"/>
//           <step type="ToolTip" form="AdventurePanel" widget="bag_button" subwidget="" title=".." text=".."/>
//           <step type="ArenaToolTip" round="1" step="1" unit="shortcut" aftermove="false" possiblecell="12" .../>
//       </part>
//   </tutorial>
//
// - part: name is a TutorialPart name; next (optional) the part shown when this one ends; params
//   (optional) a comma list read by GetParam; global_disable (default true) makes the part follow
//   SetGlobalDisabled. Whether a part is finished is kept by the session (getTutorialDisabled), the
//   global switch under TutorialPart.AllParts.
// - step: the attributes of TutorialData (type, title, text, button, form, widget, subwidget, round,
//   step, unit, aftermove, pause, mouseclick, possiblecell, possibleunit, horz_align, vert_align,
//   condition, statistics, crafteditem). title/text/button are text ids.
// - The steps of a part run in file order. Show(part) runs the steps without a round; a battle
//   runs the steps of its round (step="-1") on each new round, those of round, turn, unit and
//   aftermove on each move, and those with round="-1" from Show(part, arena, null). A part whose
//   steps have no round ends after its last step.
// - Step types: MessageBox and MapDescription open TutorialDescriptionForm (with an arrow at the
//   widget when form/widget are set); PrincessBox opens TutorialBigForm; ToolTip and Arrow open
//   TutorialToolTipForm or TutorialArrowForm at the widget, closed by a click on it; ArenaToolTip
//   points at the unit of the step in the arena; Block opens TutorialBlockerForm until the widget
//   named by "widget" appears; PauseIfNotExist waits like Block only while that widget is missing;
//   CameraAnimation and PrincessAnimation play the scene's cinematic or princess clip;
//   NewUnitAnimation fades in the step's unit with the effect prefab named by "form"; Pause, Heal
//   and LogicAnchor wait for the game to call ShowNext.
// - A part named AllParts holds the question "play the tutorial?" that AskSkip shows (its first
//   step's title and text, with yes/no); without it AskSkip does not ask.
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

using Common;

namespace Gui
{
	/// <summary>
	/// Parameter indexes of the tutorial parts that name them.
	/// </summary>
	public enum TutorialLocDescEnum
	{
		QuestId = 0,
	}

	/// <summary>
	/// Runs the tutorial: loads its parts and steps from config/tutorial and shows each step with
	/// the Tutorial*Form screens. One part runs at a time.
	/// </summary>
	public class TutorialManager
	{
		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TutorialManager));

		public static readonly TutorialManager Singleton = new TutorialManager();

		private Dictionary<TutorialPart, TutorialDescription> mParts = new Dictionary<TutorialPart, TutorialDescription>();

		private TutorialPart mCurrentPart = TutorialPart.End;
		private int mCurrentIndex = -1;
		private TutorialData mCurrentStep = null;
		private bool mWaitingForWidget = false;

		// The trigger the current steps belong to.
		private int mRound = -1;
		private int mTurn = -1;
		private string mUnit = string.Empty;
		private bool mAfterMove = false;
		private Arena mArena = null;

		private bool mCanAskSkip = true;
		private bool mAsking = false;
		private List<Action> mAskSkipCallbacks = new List<Action>();
		private bool mFullscreenListener = false;

		protected TutorialManager()
		{
		}

		#region Loading

		public bool Load(string theFileName)
		{
			TextAsset anAsset = ResourcesEx.LoadResources<TextAsset>(theFileName);
			if (anAsset == null)
				return false;

			XmlTextReader aReader = new XmlTextReader(new System.IO.MemoryStream(anAsset.bytes, false));
			aReader.XmlResolver = null;
			aReader.WhitespaceHandling = WhitespaceHandling.None;
			TutorialDescription aPart = null;
			while (aReader.Read())
			{
				if (aReader.NodeType != XmlNodeType.Element)
					continue;

				if (aReader.Name == "part")
				{
					aPart = ReadPart(aReader);
				}
				else if (aReader.Name == "step" && aPart != null)
				{
					TutorialData aStep = new TutorialData();
					if (aReader.MoveToFirstAttribute())
					{
						do
						{
							aStep.SetAttribute(aReader.Name, aReader.Value);
						}
						while (aReader.MoveToNextAttribute());
						aReader.MoveToElement();
					}
					aPart.TutorialDataList.Add(aStep);
				}
			}
			aReader.Close();
			return true;
		}

		private TutorialDescription ReadPart(XmlTextReader theReader)
		{
			TutorialPart aPart = ParsePart(theReader.GetAttribute("name"));
			TutorialPart aNext = ParsePart(theReader.GetAttribute("next"));
			List<string> aParams = new List<string>();
			string aParamsValue = theReader.GetAttribute("params");
			if (!string.IsNullOrEmpty(aParamsValue))
			{
				foreach (string aParam in aParamsValue.Split(','))
					aParams.Add(aParam.Trim());
			}
			string aGlobal = theReader.GetAttribute("global_disable");
			bool aCheckGlobal = string.IsNullOrEmpty(aGlobal) || System.Convert.ToBoolean(aGlobal);
			if (aPart == TutorialPart.End)
			{
				_log.Error("Unknown tutorial part \"{0}\".", theReader.GetAttribute("name"));
				return null;
			}
			TutorialDescription aDescription = new TutorialDescription(aPart, aNext, aParams, aCheckGlobal);
			mParts[aPart] = aDescription;
			return aDescription;
		}

		private static TutorialPart ParsePart(string theName)
		{
			if (string.IsNullOrEmpty(theName) || !Enum.IsDefined(typeof(TutorialPart), theName))
				return TutorialPart.End;
			return (TutorialPart)Enum.Parse(typeof(TutorialPart), theName);
		}

		#endregion

		#region State

		/// <summary>
		/// True while a part is running.
		/// </summary>
		public bool Started
		{
			get { return mCurrentPart != TutorialPart.End; }
		}

		/// <summary>
		/// True when no loaded part is left to show.
		/// </summary>
		public bool Finished
		{
			get
			{
				foreach (TutorialPart aPart in mParts.Keys)
				{
					if (aPart != TutorialPart.AllParts && Enabled(aPart))
						return false;
				}
				return true;
			}
		}

		public bool CanAskSkip
		{
			get { return mCanAskSkip; }
			set { mCanAskSkip = value; }
		}

		/// <summary>
		/// Lets clicks through the open tutorial hint, or stops them again.
		/// </summary>
		public bool MouseTransparent
		{
			set
			{
				TutorialToolTipForm aToolTip = Manager.Singleton.FindForm(TutorialToolTipForm.TypeName) as TutorialToolTipForm;
				if (aToolTip != null)
					aToolTip.MouseTransparent = value;
				TutorialArrowForm anArrow = Manager.Singleton.FindForm(TutorialArrowForm.TypeName) as TutorialArrowForm;
				if (anArrow != null)
					anArrow.MouseTransparent = value;
				TutorialDescriptionForm aDescription = Manager.Singleton.FindForm(TutorialDescriptionForm.TypeName) as TutorialDescriptionForm;
				if (aDescription != null)
					aDescription.MouseTransparent = value;
			}
		}

		/// <summary>
		/// True when the part is loaded and neither finished nor switched off with the whole
		/// tutorial.
		/// </summary>
		public bool Enabled(TutorialPart thePart)
		{
			TutorialDescription aPart;
			if (!mParts.TryGetValue(thePart, out aPart))
				return false;
			if (aPart.Disabled)
				return false;
			if (aPart.CheckGlobalDisable && GlobalDisabled)
				return false;
			return true;
		}

		private bool GlobalDisabled
		{
			get
			{
				Logic.LogicSession aSession = GameCore.getSession();
				return aSession != null && aSession.getTutorialDisabled(TutorialPart.AllParts);
			}
		}

		public void SetGlobalDisabled(bool theDisabled)
		{
			Logic.LogicSession aSession = GameCore.getSession();
			if (aSession != null)
				aSession.setTutorialDisabled(TutorialPart.AllParts, theDisabled);
			if (theDisabled)
				Stop();
		}

		/// <summary>
		/// Parameter theIndex of the part's params, or null.
		/// </summary>
		public string GetParam(TutorialPart thePart, int theIndex)
		{
			TutorialDescription aPart;
			if (!mParts.TryGetValue(thePart, out aPart) || theIndex < 0 || theIndex >= aPart.Params.Count)
				return null;
			return aPart.Params[theIndex];
		}

		public string GetParam(TutorialPart thePart, TutorialLocDescEnum theIndex)
		{
			return GetParam(thePart, (int)theIndex);
		}

		/// <summary>
		/// Marks the part done; when it is running it stops.
		/// </summary>
		public void SetFinished(TutorialPart thePart)
		{
			TutorialDescription aPart;
			if (mParts.TryGetValue(thePart, out aPart))
				aPart.Disabled = true;
			if (mCurrentPart == thePart)
				Stop();
		}

		public void Finish(TutorialPart thePart)
		{
			SetFinished(thePart);
		}

		/// <summary>
		/// Ends the part early when it is running and has steps left; false otherwise.
		/// </summary>
		public bool FinishIfNotLast(TutorialPart thePart)
		{
			if (mCurrentPart != thePart || FindNextStep(mCurrentIndex + 1) < 0)
				return false;
			SetFinished(thePart);
			return true;
		}

		/// <summary>
		/// Forgets the running part and any pending question; used when the connection is lost.
		/// </summary>
		public void Reset()
		{
			Stop();
			mAsking = false;
			mAskSkipCallbacks.Clear();
			mCanAskSkip = true;
		}

		public string GetCurrentWidgetName()
		{
			return mCurrentStep != null ? mCurrentStep.Widget : string.Empty;
		}

		/// <summary>
		/// In a tutorial battle only the cell of the current step may be clicked; any cell when the
		/// step names none.
		/// </summary>
		public bool PossibleCell(int theCellId)
		{
			if (mCurrentStep == null || mCurrentStep.PossibleCellID < 0)
				return true;
			return mCurrentStep.PossibleCellID == theCellId;
		}

		/// <summary>
		/// The spell book shows in a tutorial battle from the first step with the Spell condition on.
		/// </summary>
		public bool SpellBookEnabled(int theRound, int theTurn)
		{
			TutorialDescription aPart;
			if (!mParts.TryGetValue(mCurrentPart, out aPart))
				return true;
			foreach (TutorialData aStep in aPart.TutorialDataList)
			{
				if (aStep.Condition != TutorialData.TutorialCondition.Spell)
					continue;
				if (aStep.Round < theRound || aStep.Round == theRound && aStep.Step <= theTurn)
					return true;
			}
			return false;
		}

		#endregion

		#region Asking to skip

		/// <summary>
		/// Asks once whether to play the tutorial; theCallback gets true to go on. Without a question
		/// to ask the answer is true, or false when the tutorial is switched off.
		/// </summary>
		public void AskSkip(Action<bool> theCallback)
		{
			TutorialDescription aQuestion;
			if (mCanAskSkip && !GlobalDisabled && mParts.TryGetValue(TutorialPart.AllParts, out aQuestion) && aQuestion.TutorialDataList.Count > 0)
			{
				mCanAskSkip = false;
				mAsking = true;
				TutorialData aStep = aQuestion.TutorialDataList[0];
				TutorialBigForm.Show(Text(aStep.TitleId), Text(aStep.TextId), null, false, true, delegate(bool theApply)
				{
					mAsking = false;
					if (!theApply)
						SetGlobalDisabled(true);
					if (theCallback != null)
						theCallback(theApply);
					RunAskSkipCallbacks();
				});
				return;
			}
			if (mAsking)
			{
				AddAskSkipCallback(delegate() { if (theCallback != null) theCallback(!GlobalDisabled); });
				return;
			}
			if (theCallback != null)
				theCallback(!GlobalDisabled);
		}

		/// <summary>
		/// Runs theCallback once the question is answered, or now when none is open.
		/// </summary>
		public void AddAskSkipCallback(Action theCallback)
		{
			if (mAsking)
				mAskSkipCallbacks.Add(theCallback);
			else if (theCallback != null)
				theCallback();
		}

		private void RunAskSkipCallbacks()
		{
			List<Action> aCallbacks = new List<Action>(mAskSkipCallbacks);
			mAskSkipCallbacks.Clear();
			foreach (Action aCallback in aCallbacks)
			{
				if (aCallback != null)
					aCallback();
			}
		}

		/// <summary>
		/// From now on a switch of the screen mode ends a step with the FullScreen condition.
		/// </summary>
		public void SetFullscreenListener()
		{
			if (mFullscreenListener)
				return;
			mFullscreenListener = true;
			Manager.Singleton.Listener += OnManagerEvent;
		}

		private void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
		{
			if (theEvent == ManagerEvent.ScreenMode && mCurrentStep != null && mCurrentStep.Condition == TutorialData.TutorialCondition.FullScreen)
			{
				CloseForms();
				ShowNext();
			}
		}

		#endregion

		#region Showing

		public bool Show(TutorialPart thePart)
		{
			return Start(thePart, -1, -1, string.Empty, false, null);
		}

		/// <summary>
		/// The steps of a new battle round.
		/// </summary>
		public bool Show(TutorialPart thePart, int theRound, Arena theArena)
		{
			return Start(thePart, theRound, -1, string.Empty, false, theArena);
		}

		/// <summary>
		/// The steps of a move: round, turn, moving unit and whether it has moved.
		/// </summary>
		public bool Show(TutorialPart thePart, int theRound, int theTurn, string theUnit, bool theAfterMove, Arena theArena)
		{
			return Start(thePart, theRound, theTurn, theUnit, theAfterMove, theArena);
		}

		/// <summary>
		/// The steps at the start of a battle, before its first round.
		/// </summary>
		public bool Show(TutorialPart thePart, Arena theArena, TutorialData theAfter)
		{
			return Start(thePart, -1, -1, string.Empty, false, theArena);
		}

		/// <summary>
		/// Goes on to the next step of the running part.
		/// </summary>
		public void ShowNext()
		{
			if (!Started)
				return;
			mWaitingForWidget = false;
			// The screens of the step that ends close first (a blocker, or a hint the game moved
			// past), without going on twice.
			CloseForms();
			int aNext = FindNextStep(mCurrentIndex + 1);
			if (aNext >= 0)
			{
				ShowStep(aNext);
				return;
			}
			mCurrentStep = null;
			mCurrentIndex = CurrentDescription() != null ? CurrentDescription().TutorialDataList.Count : -1;
			if (!IsBattlePart(mCurrentPart))
				EndPart();
		}

		/// <summary>
		/// Shows the next step when thePart is running; true when there was one.
		/// </summary>
		public bool ShowNext(TutorialPart thePart)
		{
			if (mCurrentPart != thePart)
				return false;
			if (FindNextStep(mCurrentIndex + 1) < 0)
				return false;
			ShowNext();
			return true;
		}

		/// <summary>
		/// Keeps the hint at its widget; while the widget is missing it is looked for again.
		/// </summary>
		public void OnUpdateState()
		{
			if (mCurrentStep == null)
				return;
			if (mWaitingForWidget)
			{
				UpdateCurrentToolTip(true);
				return;
			}
			UpdateCurrentToolTip(false);
		}

		/// <summary>
		/// Moves the open hint to where its widget is now; with theForce the step is shown again.
		/// </summary>
		public void UpdateCurrentToolTip(bool theForce)
		{
			if (mCurrentStep == null)
				return;
			if (mCurrentStep.Type != TutorialData.TutorialType.ToolTip && mCurrentStep.Type != TutorialData.TutorialType.Arrow)
				return;
			Widget aWidget = FindStepWidget(mCurrentStep);
			if (aWidget == null)
				return;
			if (theForce || mWaitingForWidget)
			{
				mWaitingForWidget = false;
				ShowStep(mCurrentIndex);
				return;
			}
			TutorialToolTipForm aToolTip = Manager.Singleton.FindForm(TutorialToolTipForm.TypeName) as TutorialToolTipForm;
			if (aToolTip != null && aToolTip.Camera == null && aToolTip.OwnerRect != aWidget.WorldRect)
				aToolTip.OwnerRect = aWidget.WorldRect;
			TutorialArrowForm anArrow = Manager.Singleton.FindForm(TutorialArrowForm.TypeName) as TutorialArrowForm;
			if (anArrow != null && anArrow.Camera == null && anArrow.OwnerRect != aWidget.WorldRect)
				anArrow.OwnerRect = aWidget.WorldRect;
		}

		private bool Start(TutorialPart thePart, int theRound, int theTurn, string theUnit, bool theAfterMove, Arena theArena)
		{
			if (!Enabled(thePart))
				return false;
			// Another part keeps the screen while one of its steps shows; a battle part gets its new
			// trigger.
			if (Started && mCurrentPart != thePart && mCurrentStep != null)
				return false;

			CloseForms();
			mCurrentPart = thePart;
			mCurrentIndex = -1;
			mCurrentStep = null;
			mRound = theRound;
			mTurn = theTurn;
			mUnit = theUnit != null ? theUnit : string.Empty;
			mAfterMove = theAfterMove;
			if (theArena != null)
				mArena = theArena;

			int aFirst = FindNextStep(0);
			if (aFirst < 0)
			{
				// A battle part stays started between its rounds; any other part has nothing to do.
				if (!IsBattlePart(thePart))
					mCurrentPart = TutorialPart.End;
				return false;
			}
			ShowStep(aFirst);
			return true;
		}

		private TutorialDescription CurrentDescription()
		{
			TutorialDescription aPart;
			mParts.TryGetValue(mCurrentPart, out aPart);
			return aPart;
		}

		private static bool IsBattlePart(TutorialDescription thePart)
		{
			foreach (TutorialData aStep in thePart.TutorialDataList)
			{
				if (aStep.Round >= 0)
					return true;
			}
			return false;
		}

		private bool IsBattlePart(TutorialPart thePart)
		{
			TutorialDescription aPart;
			return mParts.TryGetValue(thePart, out aPart) && IsBattlePart(aPart);
		}

		/// <summary>
		/// The first step from theIndex on that belongs to the current trigger, or -1.
		/// </summary>
		private int FindNextStep(int theIndex)
		{
			TutorialDescription aPart = CurrentDescription();
			if (aPart == null)
				return -1;
			// A new trigger of the running part starts over from the beginning.
			List<TutorialData> aSteps = aPart.TutorialDataList;
			for (int i = Math.Max(theIndex, 0); i < aSteps.Count; ++i)
			{
				if (Matches(aSteps[i]))
					return i;
			}
			return -1;
		}

		private bool Matches(TutorialData theStep)
		{
			if (theStep.Round != mRound || theStep.Step != mTurn)
				return false;
			if (mTurn < 0)
				return true;
			return (string.IsNullOrEmpty(theStep.Unit) || theStep.Unit == mUnit) && theStep.AfterMove == mAfterMove;
		}

		private void EndPart()
		{
			TutorialPart aPart = mCurrentPart;
			TutorialDescription aDescription = CurrentDescription();
			SetFinished(aPart);
			if (aDescription != null && aDescription.NextPart != TutorialPart.End)
				Show(aDescription.NextPart);
		}

		/// <summary>
		/// Leaves the running part and closes its screens.
		/// </summary>
		private void Stop()
		{
			mCurrentPart = TutorialPart.End;
			mCurrentIndex = -1;
			mCurrentStep = null;
			mWaitingForWidget = false;
			mArena = null;
			CloseForms();
		}

		/// <summary>
		/// Closes the tutorial screens without going on: the step is cleared first, so their
		/// closing does not show the next one.
		/// </summary>
		private void CloseForms()
		{
			TutorialData aStep = mCurrentStep;
			TutorialPart aPart = mCurrentPart;
			mCurrentPart = TutorialPart.End;
			Manager.Singleton.DeactivateForm(TutorialToolTipForm.TypeName);
			Manager.Singleton.DeactivateForm(TutorialArrowForm.TypeName);
			Manager.Singleton.DeactivateForm(TutorialDescriptionForm.TypeName);
			Manager.Singleton.DeactivateForm(TutorialBlockerForm.TypeName);
			mCurrentPart = aPart;
			mCurrentStep = aStep;
		}

		/// <summary>
		/// A step's text, looked up when the step shows: config/tutorial is read at start, before the game's texts
		/// arrive.
		/// </summary>
		private static string Text(string theId)
		{
			return TextManager.Singleton.GetText(theId);
		}

		private Widget FindStepWidget(TutorialData theStep)
		{
			if (string.IsNullOrEmpty(theStep.Form) || string.IsNullOrEmpty(theStep.Widget))
				return null;
			Form aForm = Manager.Singleton.FindForm(theStep.Form);
			if (aForm == null)
				return null;
			Widget aWidget = aForm.FindWidget(theStep.Widget);
			if (aWidget != null && !string.IsNullOrEmpty(theStep.SubWidget))
				aWidget = aWidget.FindWidget(theStep.SubWidget);
			if (aWidget == null || !aWidget.WorldVisible)
				return null;
			return aWidget;
		}

		private void ShowStep(int theIndex)
		{
			TutorialDescription aPart = CurrentDescription();
			TutorialData aStep = aPart.TutorialDataList[theIndex];
			mCurrentIndex = theIndex;
			mCurrentStep = aStep;
			mWaitingForWidget = false;

			Widget aWidget = FindStepWidget(aStep);
			switch (aStep.Type)
			{
			case TutorialData.TutorialType.MessageBox:
			case TutorialData.TutorialType.MapDescription:
				TutorialDescriptionForm.Show(Text(aStep.TitleId), Text(aStep.TextId), Text(aStep.ButtonId),
					aWidget != null ? aWidget.WorldRect : Manager.Singleton.ScaledRect, aWidget != null, false);
				break;

			case TutorialData.TutorialType.PrincessBox:
				TutorialBigForm.Show(Text(aStep.TitleId), Text(aStep.TextId), null, false, false, delegate(bool theApply) { ShowNext(); });
				break;

			case TutorialData.TutorialType.ToolTip:
				if (aWidget == null)
				{
					mWaitingForWidget = true;
					break;
				}
				Watch(aWidget, TutorialToolTipForm.Show(Text(aStep.TitleId), Text(aStep.TextId), aWidget.WorldRect, false));
				break;

			case TutorialData.TutorialType.Arrow:
				if (aWidget == null)
				{
					mWaitingForWidget = true;
					break;
				}
				Watch(aWidget, TutorialArrowForm.Show(aWidget.WorldRect, false));
				break;

			case TutorialData.TutorialType.ArenaToolTip:
				ShowArenaToolTip(aStep);
				break;

			case TutorialData.TutorialType.Block:
				TutorialBlockerForm.Show();
				TutorialBlockerForm.WaitForWidgetName = aStep.Widget;
				break;

			case TutorialData.TutorialType.PauseIfNotExist:
				if (aWidget != null)
				{
					ShowNext();
					break;
				}
				TutorialBlockerForm.Show();
				TutorialBlockerForm.WaitForWidgetName = aStep.Widget;
				break;

			case TutorialData.TutorialType.CameraAnimation:
				CameraCinematics aCinematics = Camera.main != null ? Camera.main.GetComponent<CameraCinematics>() : null;
				if (aCinematics == null)
				{
					ShowNext();
					break;
				}
				aCinematics.init();
				aCinematics.start();
				break;

			case TutorialData.TutorialType.PrincessAnimation:
				PlayListPrincess aPrincess = UnityEngine.Object.FindObjectOfType(typeof(PlayListPrincess)) as PlayListPrincess;
				if (aPrincess == null)
				{
					ShowNext();
					break;
				}
				aPrincess.StartTutorial();
				break;

			case TutorialData.TutorialType.NewUnitAnimation:
				if (mArena == null)
				{
					ShowNext();
					break;
				}
				mArena.smoothShow(ResourcesEx.LoadResources<GameObject>(aStep.Form), aStep.Unit);
				break;

			default:
				// Pause, Heal and LogicAnchor wait for the game to go on.
				break;
			}
		}

		/// <summary>
		/// A click on the widget closes the hint, and its closing shows the next step.
		/// </summary>
		private void Watch(Widget theWidget, Form theForm)
		{
			TutorialToolTipForm aToolTip = theForm as TutorialToolTipForm;
			TutorialArrowForm anArrow = theForm as TutorialArrowForm;
			ButtonWidget aButton = theWidget as ButtonWidget;
			CheckboxWidget aCheckbox = theWidget as CheckboxWidget;
			// Removed first, so a step shown again watches its widget once.
			if (aButton != null)
			{
				if (aToolTip != null)
				{
					aButton.Listener -= aToolTip.ButtonListener;
					aButton.Listener += aToolTip.ButtonListener;
				}
				if (anArrow != null)
				{
					aButton.Listener -= anArrow.ButtonListener;
					aButton.Listener += anArrow.ButtonListener;
				}
			}
			else if (aCheckbox != null)
			{
				if (aToolTip != null)
				{
					aCheckbox.Listener -= aToolTip.CheckboxListener;
					aCheckbox.Listener += aToolTip.CheckboxListener;
				}
				if (anArrow != null)
				{
					aCheckbox.Listener -= anArrow.CheckboxListener;
					aCheckbox.Listener += anArrow.CheckboxListener;
				}
			}
		}

		private void ShowArenaToolTip(TutorialData theStep)
		{
			Vector3 aPosition = Vector3.zero;
			bool aFound = false;
			if (mArena != null && mArena.bl != null && !string.IsNullOrEmpty(theStep.Unit))
			{
				mArena.bl.stackContainer.enumStacks(
					(u) => { return u.unitBase.unitDescription.shortcut == theStep.Unit; },
					(u) => { aPosition = u.unitModel.player.transform.position; aFound = true; },
					true);
			}
			if (aFound && mArena.arenaCamera != null)
				TutorialToolTipForm.Show(Text(theStep.TitleId), Text(theStep.TextId), mArena.arenaCamera, aPosition, false);
			else
				TutorialToolTipForm.Show(Text(theStep.TitleId), Text(theStep.TextId), Geom2d.Rect.Empty, false);
		}

		#endregion
	}
}
