/*
 * Runs the battle screen's heads-up display: it binds its child widgets by name, turns the battle
 * state it is fed into labels, bars, buttons and fly texts, and sends the player's clicks and keys
 * back to the arena. The owner calls setArena (and sets Camera) before activation, because most
 * handlers and OnUpdate use _arena and mCamera without checking them. During binding, OnBindWidget
 * gathers the ability slots and event art. OnActivate wires listeners, chat, music and the
 * hot-scroll panel, and OnDeactivate unwinds most of that. Each turn, OnNextTurn resets the turn
 * clock, which OnUpdate counts down, and refreshes every attached unit, while ability choices pass
 * through SelectAbility and the arena's ability processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using UnityEngine;
using Battle;
using Battle1;
using Network;

using BattleClientProtocol;
using Common;
using Graphics;
using Geom2d;
using Loot;
using RPG;
using Shared;
using Shared.GlobalImpacts;
using Gui.Customs;
using Gui.Tablet;
using SharedTypes;


namespace Gui
{
	public class ArenaForm : Form
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ArenaForm));
		public const string TypeName = "ArenaForm";

		/// <summary>
		/// Name of the tooltip form used for ability slots; OnAbilityEvent shows it on mouse enter
		/// and hides it by the same name on mouse leave.
		/// </summary>
		public const string ABILITY_TOOLTIP_FORM = "ToolTip2Form";

		/// <summary>
		/// Name prefix that marks a child as an ability slot. OnBindWidget and OnAbilityEvent both
		/// match it with a case-sensitive StartsWith.
		/// </summary>
		public const string ABILITY_SLOT_NAME = "slot";

		public const bool HOTSPELLS_VISIBLE_ON_DEFAULT = true;

		[BindAttribute("fly_velocity_fast")]
		public Vector2 flyVelocityFast = new Vector2(0.0f, -5.0f);

		[BindAttribute("fly_velocity_slow")]
		public Vector2 flyVelocitySlow = new Vector2(0.0f, -1.0f);

		[BindAttribute("fly_text_unit_offset")]
		public Vector2 flyTextUnitOffset = new Vector2(0f, -1f);

		[BindAttribute("fly_text_unit_life_time")]
		public float flyTextUnitLifeTime = 1f;

		[BindWidget("collection_notifier")]
		public WorkshopNotifierWidget collectionNotifier { get; private set; }
		public AttackWidget AttackWidget { get { return _attackWidget; } }

		/// <summary>
		/// Passed to every UnitData.UpdateUnitInfo call and to the current-unit widget, so a change
		/// shows up only on the next unit refresh.
		/// </summary>
		public bool healthBarsVisible { get; set; }
		protected int mUnitInfoLeftCount = 0;
		protected int mUnitInfoRightCount = 0;

		public delegate void OnMouseEvent();

		/// <summary>
		/// Only one handler is held for each direction: setMouseEnterDelegate and
		/// setMouseLeaveDelegate replace it rather than add to it.
		/// </summary>
		protected OnMouseEvent mMouseEnterListener;

		protected OnMouseEvent mMouseLeaveListener;
		/// <summary>
		/// Slots are kept in binding order, and that order gives keyboard keys 1 to 4 their meaning
		/// and decides which ability lands in which slot in setAbilities.
		/// </summary>
		protected List<AbilitySlotData> mAbilitySlots = new List<AbilitySlotData>();

		/// <summary>
		/// Only visible units
		/// </summary>
		protected Dictionary<uint, UnitData> mUnits = new Dictionary<uint, UnitData>();

		/// <summary>
		/// Set through setArena. The handlers for skip, shield, escape, turns and ability selection
		/// read it without a null check.
		/// </summary>
		protected Arena _arena = null;

		protected UnityEngine.Camera mCamera;

		protected StepData mStepData;

		/// <summary>
		/// Seconds left in the current turn. OnNextTurn loads it, and OnUpdate counts it down while
		/// it is positive and the bar is not frozen.
		/// </summary>
		protected float mStepTime;

		/// <summary>
		/// Full length of the current turn, used only as the divisor for the progress bar in
		/// UpdateStepTime.
		/// </summary>
		protected float commonStepTime;

		/// <summary>
		/// Id of the stack that moves now. It starts at uint.MaxValue, so the first OnNextTurn
		/// always counts as a change of mover.
		/// </summary>
		protected uint mCurrUnitId = uint.MaxValue;

		/// <summary>
		/// Round shown on screen. It stays 0 until UpdateRoundInfo receives a different round.
		/// </summary>
		protected int mCurrRound = 0;

		/// <summary>
		/// Seconds left in the pre-battle countdown, set by StartCountDown and decremented once for
		/// each posted OnCountDownEvent.
		/// </summary>
		protected int mCountDownSeconds = 3;

		[BindWidget("left_player_name")]
		protected RichTextWidget mLeftPlayerName;

		[BindWidget("right_player_name")]
		protected RichTextWidget mRightPlayerName;

		[BindWidget("left_player_face")]
		protected ImageWidget mLeftPlayerFace;

		[BindWidget("right_player_face")]
		protected ImageWidget mRightPlayerFace;

		[BindWidget("left_player_level_gizmo")]
		private ImageWidget _leftPlayerLevelGizmo;

		[BindWidget("right_player_level_gizmo")]
		private ImageWidget _rightPlayerLevelGizmo;

		[BindWidget("left_mover")]
		private MovingWidget _leftMovingWidget = null;

		[BindWidget("right_mover")]
		private MovingWidget _rightMovingWidget = null;

		[BindWidget("left_mover_hint")]
		private HintAreaWidget _leftMovingHintWidget = null;

		[BindWidget("right_mover_hint")]
		private HintAreaWidget _rightMovingHintWidget = null;

		[BindWidget("left_player_level")]
		protected RichTextWidget mLeftPlayerLevel;

		[BindWidget("right_player_level")]
		protected RichTextWidget mRightPlayerLevel;

		[BindWidget("left_player_platform")]
		protected ImageWidget _mLeftPlayerPlatform;

		[BindWidget("right_player_platform")]
		protected ImageWidget _mRightPlayerPlatform;

		// Bonus panels (special effects, equipment, buffs)
		[BindWidget("left_bonus")]
		protected BonusInfoWidget _mLeftEquipPanel;

		[BindWidget("right_bonus")]
		protected BonusInfoWidget _mRightEquipPanel;

		//Chat
		[BindWidget("ArenaFormLog")]
		public ChatWidget chatWidget;

		[BindWidget("help_menu_item")]
		protected CheckboxWidget mHelpCheckbox;

		[BindWidget("setting")]
		private ButtonExWidget _btnSettings;

		[BindWidget("settingPanel")]
		private SettingsWidget _mSettingsWidget;

		[BindWidget("step_time_bar")]
		protected ProgressWidget mStepTimeProgress;

		[BindWidget("step_time_text")]
		protected RichTextWidget mStepTimeText;

		// Menu Step Panel 
		[BindWidget("menu_step_time_panel")]
		protected CheckboxWidget mMenuStepTime;
		[BindWidget("step_time_panel")]
		protected ImageWidget mStepTimePanel;
		// Menu Step Panel 

		[BindWidget("round")]
		protected RichTextWidget mRoundText;

		[BindWidget("turn")]
		protected RichTextWidget mSideTurn;

		[BindWidget("curr_unit_info")]
		protected ArenaUnitInfoWidget mCurrUnitWidget;

		[BindWidget("run")]
		protected ButtonWidget _btnEscape;

		[BindWidget("shield")]
		protected ButtonWidget _btnShield;

		[BindWidget("skip")]
		protected ButtonWidget _btnSkip;

		[BindWidget("fly_info")]
		protected FlyTextEmitterWidget _flyInfoWidget;

		[BindWidget("fly_info_321go")]
		protected FlyTextEmitterWidget mFlyInfoWidget321Go;

		[BindWidget("joystick_rotation")]
		protected JoystickAnalogWidget mRotationView;

		[BindWidget("FriendsPanel")]
		public FriendsWidget friendsPanel;

		[BindWidget("informer")]
		public MessageInformerWidget informer;

		[BindWidget("collection_notifier_anchor")]
		public AnchorWidget collectionNotifierAnchor;

		[BindWidget("BottomPanel")]
		protected AnchorWidget _bottomPanel;

		[BindWidget("FriendPanel")]
		protected AnchorWidget _friendPanel;

		[BindWidget("attack_widget")]
		protected AttackWidget _attackWidget;

		[BindWidget("FriendHSButton")]
		protected CheckboxCompositeWidget _btnFriendHS;

		[BindWidget("friendsCount")]
		protected RichTextWidget _friendsCount;

		protected bool mCountDownRun = false;

		/// <summary>
		/// While true, OnUpdate stops decrementing mStepTime. OnNextTurn sets it on every turn, to
		/// true only in tutorial battles.
		/// </summary>
		protected bool _timeBarFreeze;

		protected float mSoundVolume = 0;
		/// <summary>
		/// Raised when an ability slot or a hot scroll is chosen by a key press instead of a click.
		/// </summary>
		public bool selectAbilityFromKeyboard = false;

		/// <summary>
		/// Chosen in OnActivate from one of the widgets hotScrollPanel1 to hotScrollPanel3. It
		/// stays null if the session has no player description.
		/// </summary>
		public HotScrollsWidget hotScrollPanel { get; private set; }

		/// <summary>
		/// Children whose names contain both "event" and "art". They are hidden at binding and
		/// revealed in OnActivate only when their name contains the current event's name.
		/// </summary>
		private List<Widget> _specialArt = new List<Widget>();

		/// <summary>
		/// Last value reported by the rotation joystick, stored unchanged by
		/// RotateViewStateChanged.
		/// </summary>
		protected Int16 iRotationKeyState = 0;

		public Int16 RotationKeyState
		{
			get { return iRotationKeyState; }
			set { iRotationKeyState = value; }
		}

		public Arena arena
		{
			get
			{
				return _arena;
			}
		}

		public UnityEngine.Camera Camera
		{
			get
			{
				return mCamera;
			}

			set
			{
				mCamera = value;
			}
		}

		/// <summary>
		/// Must be called before activation and before any turn or ability call, because those
		/// paths dereference _arena directly.
		/// </summary>
		public void setArena(Arena arena)
		{
			_arena = arena;
		}

		/// <summary>
		/// Tutorial battles always hide the step-time panel. Otherwise the stored preference
		/// decides: 1 shows it and the default 0 hides it. OnCheckboxEvent writes the same key.
		/// </summary>
		public void initStepTimePanel()
		{
			bool isShowStepTimePanel = !arena.bl.isTutorialBattle && PlayerPrefs.GetInt("step_time_panel", 0) == 1;
			mMenuStepTime.Checked = isShowStepTimePanel;
			mStepTimePanel.Visible = isShowStepTimePanel;
		}

		public int getVisibleRoundNum()
		{
			return mCurrRound;
		}

		/// <summary>
		/// Can dip slightly below zero, because OnUpdate subtracts a whole frame delta whenever the
		/// value is still positive. For example, 0.01 minus a 0.016 frame gives -0.006.
		/// </summary>
		public float getRemainTurnTime()
		{
			return mStepTime;
		}

		/// <summary>
		/// Reset runs here only when the object is exactly an ArenaForm, so a subclass does not get
		/// this call from this constructor.
		/// </summary>
		public ArenaForm()
		{
			if (GetType() == typeof(ArenaForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			var widget = theWidget as ArenaForm;
			if (widget != null)
			{
			}
			return this;
		}

		/// <summary>
		/// Builds a fresh ArenaForm and copies into it only the state that the base Copy handles.
		/// None of this class's own fields are transferred.
		/// </summary>
		public override Widget Clone()
		{
			return new ArenaForm().Copy(this);
		}

		/// <summary>
		/// Runs every frame. It advances the turn clock, hides the attack widget while the middle
		/// mouse button is held, and resizes the camera's scissor to the friend panel's clipped
		/// height. Because of that last step, Camera must be assigned before the first update.
		/// </summary>
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			if (mStepTime > 0 && !_timeBarFreeze)
			{
				mStepTime -= theDelta;
				UpdateStepTime();
			}
			_updateAttackWidgetPosition();
			mCamera.GetComponent<MovableCamera>().SetScissorSize(_friendPanel.WorldClippingRect.Height);
		}

		/// <summary>
		/// On that one social network only, shows the app-rating form again when more than 3600
		/// seconds of unix time have passed since its last showing.
		/// </summary>
		public override void OnTick()
		{
			base.OnTick();
			if (GameCore.socialNetworkID == SocialNetworkApi.SocialNetworkId.SocialNetworkAvocado)
			{
				if (ZENRAVIA.Server.Times.TimeManager.getUnixTime() - AvocadoAppRatingForm.lastShowTime > 3600)
				{
					AvocadoAppRatingForm.showFor(3);
				}
			}
		}

		/// <summary>
		/// The event-art test comes first and ignores case, so a "slot…" child whose name also
		/// contains "event" and "art" is treated as art. slotIndex is the count after the add,
		/// which makes it 1-based: the first slot gets 1 even though it sits at index 0.
		/// </summary>
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			if (theChild.Name.ToLower().Contains("event") && theChild.Name.ToLower().Contains("art"))
			{
				theChild.Visible = false;
				_specialArt.Add(theChild);
			}

			else if (theChild.Name.StartsWith(ABILITY_SLOT_NAME))
			{
				AbilityWidget theWidget = theChild as AbilityWidget;
				if (theWidget != null)
				{
					mAbilitySlots.Add(new AbilitySlotData(theWidget));
					theWidget.Listener += OnAbilityEvent;
					theWidget.slotIndex = mAbilitySlots.Count;
				}
			}
		}
		/// <summary>
		/// Walks up from the checkbox itself through its parents to the nearest TranslocateWidget.
		/// The box ends up checked only when that panel is fully Hided, so a panel that is still
		/// Hiding leaves it unchecked.
		/// </summary>
		private void _checkByChild(CheckboxCompositeWidget compositeCheckBox)
		{
			if (compositeCheckBox == null)
				return;
			for (Widget w = compositeCheckBox; w != null; w = w.Parent)
			{
				TranslocateWidget translocateWidget = w as TranslocateWidget;
				if (translocateWidget != null)
				{
					compositeCheckBox.Checked = translocateWidget.State == TranslocateStates.Hided;
					break;
				}
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// Init Form
			mRoundText.Visible = false;
			mSideTurn.Visible = false;
			_friendsCount.Format(0);
			mStepTimeProgress.SetValue(mStepTime);

			// On scaled screens narrower than 850 units, the notifier anchor grows 25 taller and
			// the notifier moves 25 to the right.
			if (Manager.Singleton.ScaledSize.width < 850)
			{
				collectionNotifierAnchor.Height += 25;
				collectionNotifier.X += 25;
			}

			// These two subscriptions are removed in OnDeactivate. Keeping the pairs balanced
			// stops a second activation from adding each handler twice.
			_leftMovingHintWidget.Listener += onHintAreaWidgetMouseEvent;
			_rightMovingHintWidget.Listener += onHintAreaWidgetMouseEvent;

			_checkByChild(_btnFriendHS);

			informer.initMessages(GameCore.getSession()._informer);

			if (mRotationView != null)
			{
				mRotationView.JoystickListener += RotateViewStateChanged;
			}

			// Grab the reference to the chat widget and update reference in chatClient
			// to be sure we have chatCtrl in correct state
			var nwClient = GameCore.getNetworkClient();
			// The global tab is always added. The battle tab is added only when a network client
			// exists and reports battle chat as available. The global tab is selected at the end,
			// after the chat client has received this widget.
			if (chatWidget != null)
			{
				chatWidget.AddTabByIds("chat_tab_1", "chat_tab_tool_tip1", (uint)ChatChannel.GLOBAL_CHANNEL);
				if (nwClient != null && nwClient.chatClient.IsBattleChatAvailable())
				{
					chatWidget.AddTabByIds("chat_tab_0", "chat_tab_tool_tip0", (uint)ChatChannel.BATTLE_CHANNEL);
				}
			}
			if (nwClient != null)
			{
				nwClient.chatClient.setChatCtrl(chatWidget);
			}
			if (chatWidget != null)
			{
				chatWidget.SelectTab((uint)ChatChannel.GLOBAL_CHANNEL);
			}

			//HotSpells
			var logic = GameCore.getSession();
			if (logic != null && logic.playerData != null && logic.playerData.description != null)
			{
				// Clamps the stored row count to the range 1 to 3 and picks the matching panel by
				// name. For example, 0 becomes hotScrollPanel1, 5 becomes hotScrollPanel3 and 2
				// stays hotScrollPanel2.
				int rowsCnt = Math.Min(Math.Max(1, logic.playerData.description.hotSpellsRows), 3);
				hotScrollPanel = FindWidget(("hotScrollPanel" + rowsCnt)) as HotScrollsWidget;
				if (hotScrollPanel != null)
				{
					hotScrollPanel.setArenaForm(this);
				}
				else
				{
					_log.Error("Can't get the hot scoll's panel");
				}
			}

			// In the final tutorial part, the bottom panel is forced hidden, and the friend button
			// is re-synced so its check state matches the hidden panel.
			if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart))
			{
				TranslocateWidget translocateWidget = _bottomPanel as TranslocateWidget;
				if (translocateWidget != null)
				{
					translocateWidget.forceHide();
					_checkByChild(_btnFriendHS);
				}
			}

			if (logic != null && logic.currentEvent != SharedTypes.EventType.None)
			{
				foreach (Widget w in _specialArt)
				{
					// A lowercase substring match, so any art widget whose name contains the
					// event's enum name is shown. Several widgets can match.
					if (w.Name.ToLower().Contains(logic.currentEvent.ToString().ToLower()))
					{
						w.Visible = true;
					}
				}
			}

			Manager.Singleton.Listener += OnManagerEvent;

			// Play battle music
			string musicName = "battle_music" + RandomStatic.Next(1, 3);
			MusicManager.Singleton.Play(musicName);

			if (logic != null)
			{
				// Only logic is null-checked here, while playerData is dereferenced.
				logic.playerData.inventoryHelper.isHolded = true;
			}

			GameSettings.SubscribeOnOptionChange(onOptionChange);

			// Called last, once the widgets, listeners, chat and music are in place.
			GameCore.SetDoneLoading();
		}

		/// <summary>
		/// Reverses the activation steps: it unsubscribes from options and manager events, detaches
		/// chat, stops music, drops the hint listeners and merges the movable camera.
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();

			GameSettings.UnsubscribeOnOptionChange(onOptionChange);

			var nwClient = GameCore.getNetworkClient();
			if (nwClient != null)
			{
				nwClient.chatClient.setChatCtrl(null);
			}

			Manager.Singleton.Listener -= OnManagerEvent;

			MusicManager.Singleton.Stop();

			if (_leftMovingHintWidget != null)
			{
				_leftMovingHintWidget.Listener -= onHintAreaWidgetMouseEvent;
			}
			if (_rightMovingHintWidget != null)
			{
				_rightMovingHintWidget.Listener -= onHintAreaWidgetMouseEvent;
			}

			MovableCamera mcamera = mCamera.GetComponent<MovableCamera>();
			if (mcamera != null)
			{
				mcamera.MergeCamera();
			}
		}

		protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
		{
			DisplayModeChangeManager.OnManagerEvent(theManager, theEvent, theParam0, theParam1);
		}

		/// <summary>
		/// A click on either ruby hint area pushes the same ruby info fly text.
		/// </summary>
		public void onHintAreaWidgetMouseEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
		{
			if (theWidget == _leftMovingHintWidget || theWidget == _rightMovingHintWidget)
			{
				if (theEvent == HintAreaEvent.MouseClick)
				{
					PushInfoText("AF_Ruby_Info");
				}
			}
		}

		/// <summary>
		/// Only clicks are handled, checked in this order: escape, shield, skip, then the settings
		/// toggle. Any other button is traced up to a friend item, and a match arms or cancels that
		/// friend's spell by hero id.
		/// </summary>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			switch (theEvent)
			{
				case ButtonEvent.Click:
					{
						if (theButton == _btnEscape)
						{
							// The informer is frozen before the escape attempt.
							informer.isFreeze = true;
							_arena.arenaHelper.tryEscapeFromBattle();
						}
						else if (theButton == _btnShield)
						{
							OnShieldButtonClick();
						}
						else if (theButton == _btnSkip)
						{
							OnSkipButtonClick();
						}
						else
						{
							if (theButton == _btnSettings)
							{
								if (_mSettingsWidget != null)
								{
									if (_mSettingsWidget.Visible)
									{
										_mSettingsWidget.hide();
									}
									else
									{
										_mSettingsWidget.show();
									}
								}
							}
							else
							{
								// A click on a friend of the friends widget arms or cancels that friend's spell.
								FriendItemWidget friendItem = _findFriendItem(theButton);
								if (friendItem != null && friendItem.item != null)
								{
									_arena.friendSpellManager.OnMouseClick(friendItem.item.heroId);
								}
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// Toggles the bottom panel, then mirrors its new state on the friend button: Hided or
		/// Hiding checks it, Showed or Showing unchecks it, and any other state leaves it as it
		/// was.
		/// </summary>
		private void OnFriendHSButtonClick()
		{
			if (_bottomPanel != null)
			{
				TranslocateWidget translocateWidget = _bottomPanel as TranslocateWidget;
				if (translocateWidget != null)
				{
					translocateWidget.ActualTranslocate();
					if (_btnFriendHS != null)
					{
						switch (translocateWidget.State)
						{
							case TranslocateStates.Hided:
							case TranslocateStates.Hiding:
								_btnFriendHS.Checked = true;
								break;
							case TranslocateStates.Showed:
							case TranslocateStates.Showing:
								_btnFriendHS.Checked = false;
								break;

						}
					}
				}
			}
		}

		/// <summary>
		/// Only Changed events are handled. The step-time choice is neither stored nor applied
		/// during tutorial battles, which matches initStepTimePanel always hiding the panel there.
		/// </summary>
		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theButton, theEvent);
			if (theEvent != CheckboxEvent.Changed)
			{
				return;
			}
			if (theButton == mMenuStepTime)
			{
				if (!arena.bl.isTutorialBattle)
				{
					bool showStepTimePanel = theButton.Checked;
					PlayerPrefs.SetInt("step_time_panel", showStepTimePanel ? 1 : 0);
					// Writes the preference to storage right away instead of waiting for the usual
					// PlayerPrefs flush.
					PlayerPrefs.Save(); // IOS fix
					if (mStepTimePanel != null)
					{
						mStepTimePanel.Visible = showStepTimePanel;
					}
				}
			}
			else if (theButton == _btnFriendHS)
			{
				OnFriendHSButtonClick();
			}
		}

		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);

			if (theEvent != SliderEvent.Change)
			{
				return;
			}
		}

		/// <summary>
		/// Only the left mouse button closes open tool forms when pressed over this form.
		/// </summary>
		public override bool NeedRemoveToolFormsOnMouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			return (theKey == KeyCode.Mouse0);
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			if (mMouseEnterListener != null)
				mMouseEnterListener();
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			if (mMouseLeaveListener != null)
				mMouseLeaveListener();
		}

		/// <summary>
		/// Keys 1 to 4 pick slots 0 to 3. F1 to F6 pick hot scrolls 0 to 5 by subtracting
		/// KeyCode.F1, which relies on Unity's function-key codes being consecutive: F3 minus F1 is
		/// 2. Space defends without checking the shield button, while W skips only when the skip
		/// button is enabled. Keys with no mapping go to the settings widget and then to
		/// base.KeyPress.
		/// </summary>
		public override void KeyDown(KeyCode keyCode)
		{
			switch (keyCode)
			{
				case KeyCode.Alpha1:
					_trySelectAbilitySlot(0);
					break;
				case KeyCode.Alpha2:
					_trySelectAbilitySlot(1);
					break;
				case KeyCode.Alpha3:
					_trySelectAbilitySlot(2);
					break;
				case KeyCode.Alpha4:
					_trySelectAbilitySlot(3);
					break;
				case KeyCode.F1:
				case KeyCode.F2:
				case KeyCode.F3:
				case KeyCode.F4:
				case KeyCode.F5:
				case KeyCode.F6:
					if (hotScrollPanel != null && hotScrollPanel.Visible)
					{
						hotScrollPanel.onQuickScrollClick(keyCode - KeyCode.F1);
						selectAbilityFromKeyboard = true;
					}
					break;
				case KeyCode.Space:
					OnShieldButtonClick();
					break;
				case KeyCode.W:
					if (_btnSkip != null && _btnSkip.Enabled)
					{
						OnSkipButtonClick();
					}
					break;
				case KeyCode.Escape:
				case KeyCode.L:
					global::Tablet.showExitGameMenu();
					break;
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					chatWidget.SetFocus();
					break;
				default:
					if (_mSettingsWidget != null)
					{
						_mSettingsWidget.onFormKeyDown(keyCode);
					}
					base.KeyPress(keyCode);
					break;
			}
		}
		
		/// <summary>
		/// A key does nothing when the slot is out of range, has no data or ability, is hidden, or
		/// is not in the Enable state. For example, key 4 with only three bound slots asks for
		/// index 3 and is ignored.
		/// </summary>
		private void _trySelectAbilitySlot(int index)
		{
			if (mAbilitySlots != null)
			{
				AbilitySlotData slot = null;
				if (index < mAbilitySlots.Count)
				{
					slot = mAbilitySlots[index];
				}
				if (slot != null && slot.Data != null
						&& slot.Data.state == AbilityBtnState.Enable
						&& slot.Widget != null && slot.Widget.Visible && slot.Ability != null)
				{
					SelectAbility(slot);
					if (null != _arena)
					{
						_arena.arenaHelper.onMouseClickFromAbilitySlot(slot);
						selectAbilityFromKeyboard = true;
					}
				}
			}	
		}

		/// <summary>
		/// The slot is found by the widget's name. On press, SelectAbility runs first, then the
		/// arena is told of the click and the click sound plays. The tooltip is shown and hidden on
		/// hover even when no slot matches.
		/// </summary>
		public void OnAbilityEvent(AbilityWidget theAbility, AbilityEvent theEvent, object theParam)
		{
			AbilitySlotData currentSlot = null;
			if (theAbility.Name.StartsWith(ABILITY_SLOT_NAME))
			{
				currentSlot = mAbilitySlots.Find(
				delegate(AbilitySlotData sd)
				{
					return sd.Widget.Name == theAbility.Name;
				});
			}
			switch (theEvent)
			{
				case AbilityEvent.Press:
					if (theAbility.Name.StartsWith(ABILITY_SLOT_NAME))
					{
						if (currentSlot != null)
						{
							SelectAbility(currentSlot);
							if (null != _arena)
							{
								_arena.arenaHelper.onMouseClickFromAbilitySlot(currentSlot);
								SoundManager.Singleton.PlaySound("button_click");
							}
						}
					}
					break;
				case AbilityEvent.MouseEnter:
					{
						ToolTip.Show(theAbility, ABILITY_TOOLTIP_FORM, mToolTipDelay);
						if (currentSlot != null && null != _arena)
						{
							_arena.arenaHelper.onMouseEnterToAbilitySlot(currentSlot);
						}
					}
					break;
				case AbilityEvent.MouseLeave:
					{
						ToolTip.Hide(ABILITY_TOOLTIP_FORM);
						if (currentSlot != null && null != _arena)
						{
							_arena.arenaHelper.onMouseLeaveFromAbilitySlot(currentSlot);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Postpones the turn of the current mover's stack, but only when the battle logic allows
		/// it.
		/// </summary>
		public void OnSkipButtonClick()
		{
			if (_arena.bl.isCanPostponementTurn())
			{
				_arena.bl.actionPostPonementTurn(_arena.bl.roundSystem.currMover.stack.id);
			}
		}

		public void OnLeaveButtonClick()
		{
			_arena.arenaHelper.tryEscapeFromBattle();
		}

		/// <summary>
		/// The opened argument is not used. During the Battle tutorial part the panel stays hidden
		/// whatever value is passed.
		/// </summary>
		public void setHotSpellsVisible(bool value, bool opened)
		{
			if (hotScrollPanel != null)
			{
				hotScrollPanel.Visible = value && !TutorialManager.Singleton.Enabled(TutorialPart.Battle);
			}
		}

		private void _formsListener(Form theForm, FormEvent theEvent, object theParam)
		{
		}

		/// <summary>
		/// Defends with the selected unit only when it may interact, has a stack, and that stack is
		/// alive. Space and the shield button both end up here.
		/// </summary>
		public void OnShieldButtonClick()
		{
			if (_arena.selectedUnit.canInteraction && _arena.selectedUnit.stack != null && !_arena.selectedUnit.stack.isDead)
			{
				_arena.bl.actionDefence(_arena.selectedUnit.stack.unitStackBase);
			}
		}

		/// <summary>
		/// Clears the processor's active ability and refreshes every slot from it before trying the
		/// new one, so the previously active slot no longer shows as active. If activation fails,
		/// the chosen slot is reset instead of taking the processor's state.
		/// </summary>
		private void SelectAbility(AbilitySlotData theSlotData)
		{
			/* No ability can be actived after the round is finished */
			_arena.abilityProcessor.resetActiveAbility();
			theSlotData.ResetState();

			foreach (AbilitySlotData slot in mAbilitySlots)
			{
				slot.SetState(_arena.abilityProcessor.getState(slot.Ability));
			}
			AbilityBase ability = theSlotData.Ability;
			/* try to activate ability. we need check any rules in arena processor */
			if (_arena.abilityProcessor.tryActivate(ability))
			{
				theSlotData.SetState(_arena.abilityProcessor.getState(ability));
			}
			else
			{
				theSlotData.ResetState();
			}
		}

		/// <summary>
		/// Only marks the first slot as Active on screen. It does not go through the ability
		/// processor the way SelectAbility does.
		/// </summary>
		public void selectFirstAbilityslot()
		{
			if (mAbilitySlots != null && mAbilitySlots.Count > 0)
			{
				mAbilitySlots[0].SetState(AbilityBtnState.Active);
			}
		}

		public void setMouseEnterDelegate(OnMouseEvent deleg)
		{
			mMouseEnterListener = deleg;
		}

		public void setMouseLeaveDelegate(OnMouseEvent deleg)
		{
			mMouseLeaveListener = deleg;
		}

		public void resetAbilitySlots()
		{
			if (mAbilitySlots == null)
			{
				return;
			}
			foreach (AbilitySlotData slot in mAbilitySlots)
			{
				slot.Reset();
			}
		}

		/// <summary>
		/// Re-applies each slot's cached Data.state without asking the processor again. Slots that
		/// have no data are skipped.
		/// </summary>
		public void updateStateAbilitySlots()
		{
			if (mAbilitySlots == null || arena == null)
			{
				return;
			}
			foreach (AbilitySlotData slot in mAbilitySlots)
			{
				if (slot != null && slot.Data != null)
				{
					slot.SetState(slot.Data.state);
				}
			}
		}

		/// <summary>
		/// Fills the slots in order with the abilities in order, and stops once the abilities run
		/// out. For example, 5 slots and 3 abilities fill slots 0 to 2, while slots 3 and 4 keep
		/// the state from resetAbilitySlots. If the requested ability is enabled, only its slot is
		/// selected. Otherwise the first ability is selected when it is enabled.
		/// </summary>
		public void setAbilities(List<AbilityBase> theAbilities, AbilityBase tryActivateAbil)
		{
			resetAbilitySlots();
			if (mAbilitySlots == null || theAbilities == null || arena == null)
			{
				return;
			}

			int nAbility = 0;
			int abilsCount = theAbilities.Count;
			if (nAbility >= abilsCount)
			{
				return;
			}

			bool isTryAciveAbilityIstAvaiable = false;
			if (tryActivateAbil != null)
			{
				AbilityProcessor.CurrData data = _arena.abilityProcessor.getData(tryActivateAbil.id);
				if (data != null)
				{
					isTryAciveAbilityIstAvaiable = AbilityBtnState.Enable == data.state;
				}
			}

			foreach (AbilitySlotData theSlot in mAbilitySlots)
			{
				AbilityProcessor.CurrData data = _arena.abilityProcessor.getData(theAbilities[nAbility].id);

				if (data == null)
				{
					continue;
				}
				theSlot.Data = data;
				theSlot.Ability = theAbilities[nAbility];
				theSlot.SetState(data.state);

				if (isTryAciveAbilityIstAvaiable)
				{
					if (theSlot.Ability.id == tryActivateAbil.id)
					{
						SelectAbility(theSlot);
					}
				}
				else if (nAbility == 0 && data.state == AbilityBtnState.Enable)
				{
					SelectAbility(theSlot);
				}

				AbilityBase ability = theAbilities[nAbility];
				if (ability != null)
				{
					// An ability with no icon path gets the placeholder icon, and its tooltip
					// template is not set here.
					if (string.IsNullOrEmpty(ability.iconPath))
					{
						theSlot.Widget.IconId = "textures/abilities/invalidicon";
					}
					else
					{
						theSlot.Widget.IconId = ability.iconPath;
						
						// Slots with no cooldown data count as 0 remaining, which chooses a normal
						// template in setAbilityTooltip.
						int cooldown_remain = data.cooldownData != null ? data.cooldownData.remainStep : 0;
						setAbilityTooltip(theSlot.Widget.ToolTip, ability, cooldown_remain);
					}
				}
				nAbility++;

				if (nAbility >= abilsCount)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Any remaining cooldown wins: for example, 2 steps left gives the cooldown template. With
		/// 0 left, abilities with unlimited shots get the normal template and the rest get the
		/// limited-shot template.
		/// </summary>
		public static void setAbilityTooltip(ToolTipData toolTipData, AbilityBase ability, int cooldown_remain)
		{
			if (cooldown_remain > 0)
			{
				// cooldown
				toolTipData.TextId = UnitFullInfoForm.abilityCooldownTemplate;
			}
			else
			{
				toolTipData.TextId = ability.isUnlimitedShotCount ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate;
			}
		}

		/// <summary>
		/// Does nothing when the fly-text widget is not bound. The arguments are passed on for
		/// formatting the text.
		/// </summary>
		public void PushInfoText(string theTextId, params object[] theArgs)
		{
			if (_flyInfoWidget != null)
			{
				_flyInfoWidget.PushText(theTextId, theArgs);
			}
		}

		public void PushInfoText321Go(string theTextId, params object[] theArgs)
		{
			if (mFlyInfoWidget321Go == null)
			{
				return;
			}

			mFlyInfoWidget321Go.PushText(theTextId, theArgs);
		}

		public void OnNewRound(int roundNum)
		{
			UpdateRoundInfo(roundNum);
		}

		/// <summary>
		/// A frozen time bar takes precedence over isMystep, and its tooltip shows no time. The
		/// other two cases format time through ArenaHelper.formatTimeMinSec.
		/// </summary>
		public void setTimeStepTooltip(float time, bool isMystep, bool freezeTime)
		{
			if (mMenuStepTime == null)
			{
				return;
			}

			if (freezeTime)
			{
				mMenuStepTime.ToolTip.TextId = "ArenaTimeBarToolTipFreeze";
			}
			else if (isMystep)
			{
				mMenuStepTime.ToolTip.TextId = "ArenaTimeBarToolTipSelf";
				mMenuStepTime.ToolTip.Format(Battle.ArenaHelper.formatTimeMinSec(time));
			}
			else
			{
				mMenuStepTime.ToolTip.TextId = "ArenaTimeBarToolTipEnemy";
				mMenuStepTime.ToolTip.Format(Battle.ArenaHelper.formatTimeMinSec(time));
			}
		}

		public void OnNextTurn(TurnInfo turnInfo)
		{
			var rs = _arena.bl.roundSystem;

			// commonStepTime becomes the denominator of the progress bar, and the countdown starts
			// from the remainTurnTime in the turn info.
			commonStepTime = turnInfo.commonTurnTime;
			float commonTime = arena.bl.commonBattleTime - turnInfo.stratTurnServerTime;
			mStepTime = commonStepTime - commonTime;
			mStepTime = turnInfo.remainTurnTime;

			// Runs only when the mover changes. "Your turn" appears when the stack can step, is
			// owned by this player and has no separate controller. UpdateRoundInfo gets the same
			// round, so it refreshes the label and escape button without pushing a new round fly
			// text.
			if (mCurrUnitId != rs.currMover.stack.id)
			{
				bool isYourTurn = rs.currMover.stack.canStep && rs.currMover.stack.owner == _arena.currPlayer.objectId && Protocol.ObjectId.invalidId == rs.currMover.stack.controllerId;
				if (isYourTurn)
				{
					PushInfoText("ArenaYourTurn");
				}
				UpdateRoundInfo(mCurrRound);
			}
			mCurrUnitId = rs.currMover.stack.id;

			// The clock is redrawn first, then every unit, then the buttons, which read
			// mCurrUnitId as set just above. The bar is frozen only in tutorial battles, and the
			// layout is invalidated last.
			UpdateStepTime();
			UpdateAllUnitInfo();
			updateButtonsBarState();
			setTimeBarFreeze(_arena.bl.isTutorialBattle);
			Manager.Singleton.InvalidateLayout();
		}

		private void updateButtonsBarState()
		{
			if (_btnSkip != null)
			{
				_btnSkip.Enabled = _arena.bl.isCanPostponementTurn();
			}

			UnitData currentUnit = null;
			if (arena != null && mUnits.TryGetValue(mCurrUnitId, out currentUnit))
			{
				bool isMyMover = currentUnit.UnitStack.unitStackBase.controllerId == Protocol.ObjectId.invalidId ?
					(currentUnit.UnitStack.ownerObjId == arena.currPlayer.objectId) :
					(currentUnit.UnitStack.unitStackBase.controllerId == arena.currPlayer.objectId);
				_btnSkip.Visible = isMyMover;
				_btnEscape.Visible = isMyMover;
				_btnShield.Visible = isMyMover;
				_btnShield.Enabled = isMyMover;
				UpdateSideTurn(isMyMover);

				if (hotScrollPanel != null && !hotScrollPanel.hideBecausePvPBattle)
				{
					// Outside tutorials the panel is shown unless hidden for PvP. In tutorial
					// battles the round number and player turn number decide through
					// SpellBookEnabled.
					hotScrollPanel.Visible = (!arena.bl.isTutorialBattle) ||
					                         TutorialManager.Singleton.SpellBookEnabled(_arena.bl.roundSystem.number, (int)_arena.bl.roundSystem.playerTurnNum);
				}
			}
		}

		/// <summary>
		/// Reuses the UnitData for an id that is already attached. It builds a pawn bar or a unit
		/// bar plus a fly widget, then hooks the stack's update and animation callbacks back into
		/// this form so later changes refresh its bars.
		/// </summary>
		public void AttachUnitData(UnitStack theUnit, Transform theObjectTransform)
		{
			UnitData unitData;
			if (!mUnits.TryGetValue(theUnit.id, out unitData))
			{
				unitData = new UnitData();
				mUnits.Add(theUnit.id, unitData);
			}
			unitData.UnitStack = theUnit;
			if (theUnit.unitStackBase.isPawn)
			{
				unitData.createPawnBarWidget(theObjectTransform, mCamera, this);
			}
			else
			{
				unitData.createUnitBarWidget(theObjectTransform, mCamera, this);
			}

			unitData.createFlyWidget(theObjectTransform, mCamera, this);
			theUnit.updateStackData = UnitUpdateInfoEvent;
			theUnit.stackAnimationListener = UnitAnimationEvent;
			UpdateUnitInfo(theUnit.id);
		}	

		/// <summary>
		/// Example: 125.7 seconds gives min 2 and sec 125 % 60 = 5, shown as "02:05". With a
		/// 30-second turn and 15 seconds left, the bar reads 0.5. With commonStepTime at zero, the
		/// float division gives infinity or NaN instead of throwing.
		/// </summary>
		public void UpdateStepTime()
		{
			if (mStepTimeText != null)
			{
				int min = (int)(mStepTime / 60);
				int sec = (int)mStepTime % 60;
				mStepTimeText.Text = string.Format("{0:00}:{1:00}", min, sec);
			}
			if (mStepTimeProgress != null)
			{
				mStepTimeProgress.Value = mStepTime / commonStepTime;
			}
		}

		/// <summary>
		/// The round fly text is pushed only when the round actually changes. The label text and
		/// the escape button are refreshed on every call.
		/// </summary>
		public void UpdateRoundInfo(int theRound)
		{
			if (mCurrRound != theRound)
			{
				mCurrRound = theRound;
				PushInfoText("ArenaFlyRound", mCurrRound);
				mRoundText.Visible = true;
			}

			mRoundText.TextId = "ArenaRound";
			mRoundText.Format(mCurrRound);
			
			updateEscapeBtnState();
		}
		
		/// <summary>
		/// Tutorial battles disable escape and show the tutorial tip. A player whose escape is
		/// locked, or an async PvP battle, disables it with the lock tip. Every other case enables
		/// escape.
		/// </summary>
		public void updateEscapeBtnState()
		{
			bool isEnableToEscape = false;
			string tip = string.Empty;
			
			if (_arena.bl.isTutorialBattle)
			{
				tip = _getEscapeFromBattleTooltip(true, false);
			}
			// check blocking escapes by ability effects
			else if (_arena.currPlayer.player.isLockedEscapeFromBattle || _arena.bl.isAsyncPvp)
			{
				tip = _getEscapeFromBattleTooltip(false, true);
			}
			else
			{
				tip = _getEscapeFromBattleTooltip(false, false);
				isEnableToEscape = true;
			}

			_btnEscape.Enabled = isEnableToEscape;
			_btnEscape.ToolTip.TextId = tip;
		}

		private string _getEscapeFromBattleTooltip(bool isTutorial, bool isLockEscape)
		{
			if (isTutorial)
			{
				return "AP_RunAway_Lock_Tutorial_Tablets";
			}
			else if (isLockEscape)
			{
				return "AP_RunAway_Lock_Escape_Tablets";
			}
			return "AP_RunAway_Tablets";
		}

		public void UpdateSideTurn(bool isMyTurn)
		{
			if (mSideTurn != null)
			{
				mSideTurn.TextId = isMyTurn ? "ArenaYourTurnText" : "ArenaEnemyTurnText";
				mSideTurn.Visible = true;
			}
		}

		public void UnitUpdateInfoEvent(uint theUnitId)
		{
			UpdateUnitInfo(theUnitId);
		}

		/// <summary>
		/// Units that were never attached are ignored. The queue position is 1-based: with queue
		/// [7, 3, 9], unit 3 gets 2, a unit missing from the queue gets 0, and an empty queue gives
		/// -1.
		/// </summary>
		public void UpdateUnitInfo(uint theUnitId)
		{
			UnitData unitData;
			if (!mUnits.TryGetValue(theUnitId, out unitData))
			{
				return;
			}

			int queuePosition = -1;
			if (_arena.bl.roundSystem.queueSteps.queueIds.Count > 0)
			{
				// begin nice queue
				queuePosition = _arena.bl.roundSystem.queueSteps.queueIds.FindIndex(
					delegate(uint id) {
							return id == theUnitId;
					}
				);
				queuePosition ++;
			}

			// The first argument marks units owned by the current player.
			unitData.UpdateUnitInfo(_arena.currPlayer.objectId == unitData.UnitStack.ownerObjId, queuePosition, healthBarsVisible);
			if (theUnitId == mCurrUnitId && mCurrUnitWidget != null)
			{
				mCurrUnitWidget.Update(unitData.UnitStack, healthBarsVisible);
			}
		}

		/// <summary>
		/// Walks every stack in the arena. UpdateUnitInfo drops any stack without attached
		/// UnitData.
		/// </summary>
		public void UpdateAllUnitInfo()
		{
			if (_arena == null)
			{
				return;
			}
			foreach (UnitStack theUnit in _arena.units.stackUnits)
			{
				UpdateUnitInfo(theUnit.id);
			}
		}

		public void UnitAnimationEvent(uint theUintId, bool theStart)
		{
			UnitData unitData;
			if (mUnits.TryGetValue(theUintId, out unitData))
			{
				unitData.unitAnimationEvent(theStart);
			}
		}

		/// <summary>
		/// Shows the starting number at once, then posts OnCountDownEvent every 1.0. Starting from
		/// 3 the sequence is 3, 2, 1, then the Go text. Starting from 1 it is 1, then Go.
		/// </summary>
		public void StartCountDown(int theTime)
		{
			mCountDownSeconds = theTime;
			PushInfoText321Go("ArenaCountDown", mCountDownSeconds);
			Common.CommandManager.Singleton.Post(OnCountDownEvent, this, null, 1.0f);
			mCountDownRun = true;
		}

		protected void OnCountDownEvent(object theSender, object theData)
		{
			mCountDownSeconds--;
			if (mCountDownSeconds > 0)
			{
				PushInfoText321Go("ArenaCountDown", mCountDownSeconds);
				Common.CommandManager.Singleton.Post(OnCountDownEvent, this, null, 1.0f);
			}
			else
			{
				PushInfoText321Go("ArenaCountDownGo");
			}
		}

		public void setTimeBarFreeze(bool bFreeze)
		{
			_timeBarFreeze = bFreeze;
		}

		public void setLeftPlayerName(string name, bool isPlayer)
		{
			Helper.setEllipsisWidgetText(mLeftPlayerName, name, !isPlayer, 1);
		}

		public string GetLeftPlayerName()
		{
			return mLeftPlayerName.Text;
		}

		public void setRightPlayerName(string name, bool isPlayer)
		{
			Helper.setEllipsisWidgetText(mRightPlayerName, name, !isPlayer, 1);
		}

		public string GetRightPlayerName()
		{
			return mRightPlayerName.Text;
		}

		/// <summary>
		/// Scales the image to the widget's width, keeping its aspect ratio, and keeps the bottom
		/// edge fixed. For example, a 64x64 widget given a 128x192 image scales by 0.5 to a height
		/// of 96, so Y moves by 64 - 96 = -32.
		/// </summary>
		public void setRightPlayerFace(Image image)
		{
			mRightPlayerFace.Image = image;

			float scaleDown = (float)mRightPlayerFace.Width / mRightPlayerFace.Image.Width;
			int newHeight = (int)(scaleDown * (float)mRightPlayerFace.Image.Height);

			mRightPlayerFace.Y += mRightPlayerFace.Height - newHeight;
			mRightPlayerFace.Height = newHeight;
			mRightPlayerFace.Invalidate();
		}

		public Image GetRightPlayerFace()
		{
			return mRightPlayerFace.Image;
		}

		public void setLeftPlayerFace(Image image)
		{
			mLeftPlayerFace.Image = image;

			float scaleDown = (float)mLeftPlayerFace.Width / mLeftPlayerFace.Image.Width;
			int newHeight = (int)(scaleDown * (float)mLeftPlayerFace.Image.Height);

			mLeftPlayerFace.Y += mLeftPlayerFace.Height - newHeight;
			mLeftPlayerFace.Height = newHeight;
			mLeftPlayerFace.Invalidate();
		}

		public Image GetLeftPlayerFace()
		{
			return mLeftPlayerFace.Image;
		}

		/// <summary>
		/// Uses the same width-fit and bottom-anchoring rule as the Image overload. An empty or
		/// null name clears the image id.
		/// </summary>
		public void setRightPlayerFace(string image)
		{
			if (mRightPlayerFace != null)
			{
				if (!string.IsNullOrEmpty(image))
				{
					mRightPlayerFace.ImageId = image;
				}
				else
				{
					mRightPlayerFace.ImageId = string.Empty;
				}
				
				float scaleDown = (float)mRightPlayerFace.Width / mRightPlayerFace.Image.Width;
				int newHeight = (int)(scaleDown * (float)mRightPlayerFace.Image.Height);

				mRightPlayerFace.Y += mRightPlayerFace.Height - newHeight;
				mRightPlayerFace.Height = newHeight;
			}
		}

		/// <summary>
		/// An empty or null name falls back to the default female face texture before the same
		/// width-fit and bottom-anchoring step runs.
		/// </summary>
		public void setLeftPlayerFace(string image)
		{
			if (!string.IsNullOrEmpty(image))
			{
				mLeftPlayerFace.ImageId = image;
			}
			else
			{
				mLeftPlayerFace.ImageId = "textures/faces_avatars/face_female";
			}

			float scaleDown = (float)mLeftPlayerFace.Width / mLeftPlayerFace.Image.Width;
			int newHeight = (int)(scaleDown * (float)mLeftPlayerFace.Image.Height);

			mLeftPlayerFace.Y += mLeftPlayerFace.Height - newHeight;
			mLeftPlayerFace.Height = newHeight;
		}

		/// <summary>
		/// uint.MaxValue hides the label, but its text is still set to that number.
		/// </summary>
		public void setRightPlayerLevel(uint level)
		{
			if (mRightPlayerLevel != null)
			{
				mRightPlayerLevel.Visible = (level != uint.MaxValue);
				mRightPlayerLevel.Text = level.ToString();
			}
		}

		public void setLeftPlayerLevel(uint level)
		{
			if (mLeftPlayerLevel != null)
			{
				mLeftPlayerLevel.Visible = (level != uint.MaxValue);
				mLeftPlayerLevel.Text = level.ToString();
			}
		}

		/// <summary>
		/// On Android, subtype 1 gets the Kindle icon and any other subtype the Android icon. Web
		/// player and unlisted device types hide the platform icon.
		/// </summary>
		public void setLeftPlayerPlatform(SharedTypes.DEVICE_TYPE deviceType, int deviceSubType)
		{
			switch (deviceType)
			{
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_ANDROID:
					if (deviceSubType == 1)
						_mLeftPlayerPlatform.ImageId = "textures/interface/common/icons/kindle_ico";
					else
						_mLeftPlayerPlatform.ImageId = "textures/interface/common/icons/android_26x30";
					_mLeftPlayerPlatform.Visible = true;
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_IPAD:
					_mLeftPlayerPlatform.ImageId = "textures/interface/common/icons/apple_26x30";
					_mLeftPlayerPlatform.Visible = true;
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_MACOS_STANDALONE:
					_mLeftPlayerPlatform.ImageId = "textures/interface/common/icons/macosx_26x30";
					_mLeftPlayerPlatform.Visible = true;
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER:
				default:
					_mLeftPlayerPlatform.Visible = false;
					break;
			}
		}

		public void setRightPlayerPlatform(SharedTypes.DEVICE_TYPE deviceType, int deviceSubType)
		{
			switch (deviceType)
			{
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_ANDROID:
					if (deviceSubType == 1)
						_mRightPlayerPlatform.ImageId = "textures/interface/common/icons/kindle_ico";
					else
						_mRightPlayerPlatform.ImageId = "textures/interface/common/icons/android_26x30";
					_mRightPlayerPlatform.Visible = true;
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_IPAD:
					_mRightPlayerPlatform.ImageId = "textures/interface/common/icons/apple_26x30";
					_mRightPlayerPlatform.Visible = true;
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_MACOS_STANDALONE:
					_mRightPlayerPlatform.ImageId = "textures/interface/common/icons/macosx_26x30";
					_mRightPlayerPlatform.Visible = true;
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER:
				default:
					_mRightPlayerPlatform.Visible = false;
					break;
			}
		}

		/// <summary>
		/// The level gizmo follows premium status. Equipment, license buffs and global buffs are
		/// all added to the same left bonus panel, in that order.
		/// </summary>
		public void setLeftBonusData(BattleHeroDescription hero)
		{
			// for equipBar
			bool isHero = PremiumLicenseHelper.HavePremium(hero);
			_leftPlayerLevelGizmo.Visible = isHero;
			_setEquipBonus(_mLeftEquipPanel, hero.equipment);
			_setBuffsBonus(_mLeftEquipPanel, hero.licenses);
			_setBuffsBonus(_mLeftEquipPanel, hero.global_buffs);
		}

		public void addLeftRuneBonus(BattleLogic1.RuneAction runeData, bool withEffect)
		{
			_addRuneBonus(_mLeftEquipPanel, runeData, withEffect);
		}

		public void setRightBonusData(BattleHeroDescription hero, List<BattleClientProtocol.ClientAPvpInfo.BuffInfo> aPvpBuffsList)
		{
			// for equipBar
			bool isHero = PremiumLicenseHelper.HavePremium(hero);
			_rightPlayerLevelGizmo.Visible = isHero;
			_setEquipBonus(_mRightEquipPanel, hero.equipment);
			_setBuffsBonus(_mRightEquipPanel, hero.licenses);
			_setBuffsBonus(_mRightEquipPanel, hero.global_buffs);

			// Only wall structures from the async PvP buff list add a shield buff row. Any other
			// structure type is logged as an error and skipped.
			if (aPvpBuffsList != null)
			{
				aPvpBuffsList.ForEach(inf =>
				{
					if (inf.structureType == CastleStructureType.Wall)
					{
						_mRightEquipPanel.addRawData(BonusInfoWidget.RowType.Buff, "textures/items/HeroItem_Shield_01", 
							"APVP_Tower_DefenceBuff_tooltip");
					}
					else
					{
						_log.Error("ArenaForm.setRightBonusData(): unknown structure type='{0}'", inf.structureType);
					}
				});
			}
		}

		public void addRightRuneBonus(BattleLogic1.RuneAction runeData, bool withEffect)
		{
			_addRuneBonus(_mRightEquipPanel, runeData, withEffect);
		}

		private void _setEquipBonus(BonusInfoWidget widget, HeroEquipment equip)
		{
			// equipBar
			var logic = GameCore.getSession();

			if (logic != null && equip != null && equip.items != null)
			{
				if (equip.items.Count >= 1)
				{
					foreach (var itemDesc in equip.items)
					{
						// Items whose id is uint.MaxValue, and ids unknown to the session's item
						// collection, add nothing.
						if (itemDesc.itemId != uint.MaxValue)
						{
							var itemtest = logic.itemsCollection.getItemDefaults(itemDesc.itemId);
							if (itemtest != null)
							{
								widget.addEquip(itemtest);
							}
						}
					}
				}
			}
		}

		private void _setBuffsBonus(BonusInfoWidget widget, List<SharedTypes.GlobalImpacts.GlobalImpactDescription> list)
		{
			var logic = GameCore.getSession();
			if (logic != null && list != null && list.Count != 0)
			{
				foreach (var itemDesc in list)
				{
					var impact = GlobalImpactsCollection.the.getGlobalImpact(itemDesc.impactId);
					// An impact is listed only when it is flagged for the buffs bar and its
					// absolute or relative leadership modifier is positive.
					if (impact.showInBuffsBar)
						if (impact.getLeadershipAbsModifer(itemDesc.impactId) > 0 || impact.getLeadershipRelModifer(itemDesc.impactId) > 0)
							widget.addBuff(itemDesc);
				}
			}
		}

		private void _addRuneBonus(BonusInfoWidget widget, BattleLogic1.RuneAction runeData, bool withEffect)
		{
			if (runeData != null)
			{
				widget.addRune(runeData, withEffect);
			}
		}

		/// <summary>
		/// Set by showRuby and cleared by _removeRuby. It blocks a second showRuby until the ruby
		/// is removed.
		/// </summary>
		public bool rubyIsShown { get; private set; }

		/// <summary>
		/// Enables and shows every child of the chosen side's mover and starts any particle
		/// emitters. It then slides the mover horizontally by the layout's delta_x_pos over
		/// move_time. For example, X 10 with a delta of 120 ends at X 130.
		/// </summary>
		public void showRuby(bool right)
		{
			if (rubyIsShown)
			{
				_log.Error("ArenaForm.showRuby(): ruby already shown");
				return;
			}

			MovingWidget target = null;
			if (right)
			{
				target = _rightMovingWidget;
			}
			else
			{
				target = _leftMovingWidget;
			}

			if (target == null)
			{
				_log.Error("ArenaForm.showRuby(): can't find {0} moving widget.", right? "right" : "left");
				return;
			}
			target.ForEachChild(false, w => 
			{	
				if (w != null)
				{
					w.Enabled = true;
					w.Visible = true;

					if (w is ParticleEmitterWidget)
					{
						((ParticleEmitterWidget)w).StartEffect();
					}
				}
			});

			var delta = GetUserAttributeHelper.getAsInt(target, "delta_x_pos");
			var moveTime = GetUserAttributeHelper.getAsInt(target, "move_time");

			var aPos = target.Position;
			var endPos = new Geom2d.Vector(aPos.X + delta, aPos.Y);

			target.move(aPos, endPos, moveTime);

			rubyIsShown = true;
		}
		/// <summary>
		/// Clears both sides whichever one was shown. Each mover is placed at X = -delta_x_pos, its
		/// particle effects are released and its children are disabled and hidden.
		/// </summary>
		internal void _removeRuby()
		{
			var delta = GetUserAttributeHelper.getAsInt(_rightMovingWidget, "delta_x_pos");
			_rightMovingWidget.Position = new Geom2d.Vector( -delta, _rightMovingWidget.Position.Y);
			_rightMovingWidget.ForEachChild(false, w =>
			{
				if (w != null)
				{
					if (w is ParticleEmitterWidget)
					{
						((ParticleEmitterWidget)w).ReleaseEffect();
					}
					w.Enabled = false;
					w.Visible = false;
				}
			});

			delta = GetUserAttributeHelper.getAsInt(_leftMovingWidget, "delta_x_pos");
			_leftMovingWidget.Position = new Geom2d.Vector(-delta, _leftMovingWidget.Position.Y);
			_leftMovingWidget.ForEachChild(false, w =>
			{
				if (w != null)
				{
					if (w is ParticleEmitterWidget)
					{
						((ParticleEmitterWidget)w).ReleaseEffect();
					}
					w.Enabled = false;
					w.Visible = false;
				}
			});
			rubyIsShown = false;
		}
		
		/// <summary>
		/// The parameter is unboxed as Int16, so a boxed value of any other type throws
		/// InvalidCastException.
		/// </summary>
		public void RotateViewStateChanged(JoystickAnalogWidget theWidget, JoystickAnalogEvents theEvent, object theParam)
		{
			RotationKeyState = (Int16)theParam;
		}

		/// <summary>
		/// Set by setBlockInput. While true, cell clicks no longer reach the attack widget.
		/// </summary>
		private bool _blockCellClick;
		/// <summary>
		/// Only cells the tutorial manager allows are handled. In a running tutorial, the tooltip
		/// form is closed, and the arrow form is closed only when closing the tooltip returns
		/// false.
		/// </summary>
		public void OnCellClick(Cell cell)
		{
			if (TutorialManager.Singleton.PossibleCell(cell.id))
			{
                if (TutorialManager.Singleton.Started)
                {
                    if (!TutorialToolTipForm.Close())
                    {
                        TutorialArrowForm.Close();
                    }
                }
            
                if (!_blockCellClick && _attackWidget != null)
				{
					_attackWidget.OnCellClick(cell);
					cell.setMouseSelect();
				}
			}
		}

		/// <summary>
		/// Called every frame from OnUpdate. Holding the middle mouse button hides the attack
		/// widget, except while a tutorial is running.
		/// </summary>
		private void _updateAttackWidgetPosition()
		{
			if (Input.GetMouseButton(2) && 
				!TutorialManager.Singleton.Started)
			{
				_attackWidget.Hide();
			}
		}

		public void InitFriendsWidget()
		{
			friendsPanel.Init(arena);
		}

		/// <summary>
		/// Walks up from the clicked widget and stops at the friends panel itself, so only buttons
		/// nested inside a FriendItemWidget match.
		/// </summary>
		private FriendItemWidget _findFriendItem(Widget theWidget)
		{
			for (Widget w = theWidget; w != null && w != friendsPanel; w = w.Parent)
			{
				FriendItemWidget friendItem = w as FriendItemWidget;
				if (friendItem != null)
				{
					return friendItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Each option change is reported to statistics, then passed to the settings widget when it
		/// is bound, and always to the display-mode manager.
		/// </summary>
		private void onOptionChange(GameSettings.Options option, object newValue)
		{
			Common.Statistics.Statistics.OnGameSettingsEvent(option, newValue);

			if (_mSettingsWidget != null)
			{
				_mSettingsWidget.onChangeSetting(option, newValue);
			}
			DisplayModeChangeManager.onChangeSetting(option, newValue);
		}

		public bool SettingsShown()
		{
			return _mSettingsWidget == null ? false : _mSettingsWidget.Visible;
		}

		/// <summary>
		/// Blocks cell clicks and shows the blocker form, or unblocks them and closes it.
		/// </summary>
		public void setBlockInput(bool block)
		{
			_blockCellClick = block;
			if (block)
				BlockerForm.Show();
			else
				BlockerForm.Close();
		}

		/// <summary>
		/// Formats the count into the friends label, which OnActivate first formats with 0.
		/// </summary>
		public void onFriendsSpellCount(uint spellCount)
		{
			_friendsCount.Format(spellCount);
		}
	}
}
