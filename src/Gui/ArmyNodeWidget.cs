/*
 * Displays one map army as a button with an avatar, a level label, a stamina cost and a tooltip.
 * Its kind comes either from a type-name string, whose index in TypeNames equals its ArmyType
 * value, or from ArmyData.parseArmy, which classifies a node army description. update fills the
 * visuals from the session's army template when the widget is attached and again after each 60 of
 * accumulated update delta. A click opens ArmyInfoForm when the player stands on the army's node.
 * Otherwise a travel confirmation appears; accepting it chains one-shot handlers on nodeReached
 * and then armiesChanged, which find the matching quest army at the destination and open its form.
 */
#region using directives

using System;
using System.Collections.Generic;
using Common;
using Logic;
using UnityEngine;

#endregion

namespace Gui
{
	public class ArmyNodeWidget : JointWidget
	{
		/// <summary>
		/// The order must match ArmyData.ArmyType, from Normal at index 0 to Competition at index
		/// 5. For example, "army_node_dungeon" sits at index 3 and maps to ArmyType.Dungeon.
		/// </summary>
		public static string[] TypeNames
			= new string[]
				{
					"army_node_normal",
					"army_node_quest",
					"army_node_daily",
					"army_node_dungeon",
					"army_node_story",
					"army_node_competition"
				};

		public ArmyData data { get; private set; }

		#region Constructors

		public ArmyNodeWidget(string typeName)
		{
			data = new ArmyData();
			// An unknown type name is logged and leaves armyType Invalid, for which GetTypeName
			// returns an empty string.
			data.armyType = _DetermineArmyType(typeName);
			if (data.armyType == ArmyData.ArmyType.Invalid)
			{
				_log.Error("ArmyNodeWidget does not support typename \"{0}\".", typeName);
			}

			// Reset runs only when the object is exactly this type, not for derived classes.
			if (GetType() == typeof (ArmyNodeWidget))
			{
				Reset();
			}
		}

		public ArmyNodeWidget(ArmyData data)
		{
			// The given ArmyData is used as it is, without checking its armyType.
			this.data = data;

			if (GetType() == typeof (ArmyNodeWidget))
			{
				Reset();
			}
		}

		#endregion // Constructors

		#region Private Members

		public override string GetTypeName()
		{
			string typeName = string.Empty;
			if (data.armyType != ArmyData.ArmyType.Invalid)
			{
				// Looks the name up by enum value, which relies on TypeNames being ordered like
				// ArmyType.
				typeName = TypeNames[(int) data.armyType];
			}

			return typeName;
		}

		public static bool IsSupportedTypeName(string typeName)
		{
			return _DetermineArmyType(typeName) != ArmyData.ArmyType.Invalid;
		}

		static ArmyData.ArmyType _DetermineArmyType(string typeName)
		{
			// Linear search for an exact, case-sensitive match. The index of the first match is
			// cast straight to ArmyType.
			for (int i = 0; i < TypeNames.Length; i++)
			{
				if (TypeNames[i] == typeName)
				{
					return (ArmyData.ArmyType) i;
				}
			}
			return ArmyData.ArmyType.Invalid;
		}

		/// <summary>
		/// Called when the widget has been added to its parent.  Use this to perform any parent dependent initialization
		/// </summary>
		public ButtonWidget getArmyButton()
		{
			// Returns the normal button, not the one shown during cooldown.
			return _armyButton;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// Subscribes both buttons before the first update sets their visibility and tooltip.
			_initialize();
			update();
		}

		void _initialize()
		{
			_armyButton.Listener += _onArmyButtonEvent;
			// The normal and cooldown buttons share one handler, so a click behaves the same
			// whichever of them is visible.
			_armyButtonCooldown.Listener += _onArmyButtonEvent;
		}

		public override void OnUpdate(float delta)
		{
			base.OnUpdate(delta);
			// Refreshes once the accumulated delta exceeds 60. The counter is reset to zero, so
			// any overshoot past 60 is dropped.
			_timeAccumulator += delta;
			if (_timeAccumulator > 60.0f)
			{
				_timeAccumulator = 0.0f;
				update();
			}
		}

		void _onArmyButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				LogicSession session = GameCore.getSession();
				if (session == null)
				{
					return;
				}

				// A click does nothing unless both the army's node and the player's current node
				// are known. Equal uids mean the player is already on the army's node.
				bool bEnabled = data.parentNode != null && session.location.currentNode != null;
				if (bEnabled && data.parentNode.uid == session.location.currentNode.uid)
				{
					// Locally show army menu.
					ArmyInfoForm.Show(data);
				}
				else if (bEnabled)
				{
					// Show remote travel dialog.
					_showTravelDialog();
				}
			}
			else if (theEvent == ButtonEvent.MouseMove || theEvent == ButtonEvent.MouseEnter)
			{
				// The glow is hidden during cooldown, so hovering over an army in cooldown plays
				// no glow animation.
				if (_armyGlowEffect.Visible)
				{
					_armyGlowEffect.StartAnimation(1);
				}
			}
		}

		void _showTravelDialog()
		{
			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}

			// When the session has no template for this army id, the method only logs and returns.
			ArmyTemplate armyTemplate = session.armiesContainer.getArmy(data.armyDesc.army.armyId);
			if (armyTemplate == null)
			{
				Debug.LogError("\nNot found army template:" + data.armyDesc.army.armyId);
				return;
			}

			InfoMessageTask infoMessage
				= new InfoMessageTask(
					InfoMessageForm.DialogMode.YesNo,
					InfoMessageForm.BackType.Princess,
					delegate(InfoMessageForm.InfoButton button)
						{
							if (button == InfoMessageForm.InfoButton.Yes)
							{
								// The handler is registered before tryNodeSelect, so a nodeReached
								// raised during the selection itself is still caught.
								_setOnNodeReachedActions();
								session.location.tryNodeSelect(data.parentNode.uid, false);
							}
						}
					);
			// The stamina cost comes from NodeBehaviour for the graph path between the current
			// node and the army's node. The dialog text receives the template name, the node label
			// and that cost.
			long staminaCost = NodeBehaviour.getStaminaNeed(
				session.location.graph.makePath(
					session.location.currentNode.uid,
					data.parentNode.uid,
					session.location));
			infoMessage.setText("AN_TravelToNodeText", armyTemplate.name, data.parentNode.label,
				staminaCost);
			infoMessage.setTitle("MT_WalkToNodTitle");
			session.addTask(infoMessage);
		}

		void _setOnNodeReachedActions()
		{
			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}

			// Declared as null first so the lambda can refer to itself and unsubscribe. It fires
			// once, on the next nodeReached for any node, because the node argument is not
			// checked.
			Action<NodeDescription> onNodeReached = null;
			onNodeReached = (NodeDescription node) =>
			{
				session.nodeReached -= onNodeReached;
				_setOnArmiesUpdatedActions();
			};
			session.nodeReached += onNodeReached;
		}

		void _setOnArmiesUpdatedActions()
		{
			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}

			// Same self-removing pattern: it handles only the first armiesChanged after the node
			// is reached.
			Action<List<SharedTypes.NodeArmyDescription>, List<SharedTypes.NodeArmyDescription>> onNodeArmiesSet = null;
			onNodeArmiesSet = (List<SharedTypes.NodeArmyDescription> normalArmies, List<SharedTypes.NodeArmyDescription> dungeonArmies) =>
			{
				session.armiesChanged -= onNodeArmiesSet;

				ArmyData actualArmyData = null;

				// Takes the first quest id of the clicked army whose template is primary. If none
				// is primary, List.Find returns 0.
				uint curretArmyQuestId = data.armyDesc.army.quests.Find(
					questId =>
					{
						CQuest quest = session.questTemplates.Find(questId);
						return quest != null && quest.IsPrimary();
					});

				// A destination army matches when it is a quest army on the same node id, with the
				// same army id, and still lists that quest.
				Predicate<SharedTypes.NodeArmyDescription> isSameQuestArmy =
					army =>
					army != null
					&& army.army.isQuestArmy
					&& army.nodeId == data.armyDesc.nodeId
					&& army.army.armyId == data.armyDesc.army.armyId
					&& army.army.quests.Contains(curretArmyQuestId);

				SharedTypes.NodeArmyDescription actualArmy = null;
				// Normal armies are searched before dungeon armies, and the first match wins.
				if (normalArmies != null && normalArmies.Count > 0)
				{
					actualArmy = normalArmies.Find(isSameQuestArmy);
				}

				if (actualArmy == null
				    && dungeonArmies != null && dungeonArmies.Count > 0)
				{
					actualArmy = dungeonArmies.Find(isSameQuestArmy);
				}

				if (actualArmy != null)
				{
					actualArmyData = new ArmyData(actualArmy);
				}

				if (actualArmyData != null)
				{
					ArmyInfoForm.Show(actualArmyData);
				}
				else
				{
					// Without a match no form opens; only the quest id is logged.
					_log.Error(string.Format("Failed to find same army in destination node for story quest {0}.", curretArmyQuestId));
				}
			};
			session.armiesChanged += onNodeArmiesSet;
		}

		public virtual void playAppearanceEffect()
		{
			_armyAppearanceEffect.StartEffectEx();
		}

		public virtual void update()
		{
			// Stops after setting Name when there is no session, and before touching any visual
			// when the army template is missing.
			if (data == null)
			{
				return;
			}

			Name = "army_node_" + data.armyId;

			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}

			ArmyTemplate armyTemplate = session.armiesContainer.getArmy(data.armyId);
			if (armyTemplate == null)
			{
				_log.Error("Army template {0} not found.", data.armyId);
				return;
			}

			_armyAvatar.ImageId = "textures/units_avatars/" + armyTemplate.icon;

			// The level label is built from this army's weight, the weight of the player's active
			// army and this army's level.
			ulong characterLevel = Helper.getArmyLevel(data.armyDesc.army);

			ulong playerArmyWeight =
				Helper.getArmyWeight(session.playerData.description.activeArmyDescription);
			ulong thisArmyWeight = Helper.getArmyWeight(data.armyDesc.army);

			_armyLevel.TextId = "AN_ArmyLevelTmpl";
			_armyLevel.Format(Helper.getArmyWeightLevelLabel(
								  thisArmyWeight,
								  playerArmyWeight,
								  characterLevel)
			                  );
			_staminaQuantity.TextId = "AN_ArmyStaminaTmpl";
			_staminaQuantity.Format(data.reqStamina);

			// Make tooltips.
			string strTooltip = TextManager.Singleton.ParseAndFormat("AN_TooltipArmyName", armyTemplate.name);
			// The tooltip is assembled in order: army name, a separator line, then a line keyed by
			// the enum name, such as AN_TooltipArmyDungeon.
			strTooltip += TextManager.Singleton.GetText("AN_TooltipLine");
			strTooltip += TextManager.Singleton.GetText("AN_TooltipArmy" + data.armyType);

			// Check if army is quest army.
			if (data.armyDesc.army.isQuestArmy)
			{
				bool bIsStoryQuest = false;
				string strQuestNames = string.Empty;
                // Quests without a template are skipped. Found names are joined with the delimiter
                // text, and a single primary quest switches the header icon to the story icon.
                foreach (uint questId in data.armyDesc.army.quests)
				{
					CQuest quest = session.questTemplates.Find(questId);
					if (quest != null)
					{
						if (quest.IsPrimary())

						{
							bIsStoryQuest = true;
						}

						if (!string.IsNullOrEmpty(strQuestNames))
						{
							strQuestNames += TextManager.Singleton.GetText("AN_TooltipQuestNameDelimeter");
						}

						strQuestNames += TextManager.Singleton.ParseAndFormat("AN_TooltipQuestName", quest.NameLabel);
					}
				}

                strTooltip +=
					TextManager.Singleton.ParseAndFormat("AN_TooltipQuests", bIsStoryQuest ? "quest_icon_story_normal" : "quest_icon_normal_normal")
					+ strQuestNames;
			}

			// Cooldown is active while cooldownEnd is later than server time. The tooltip mentions
			// it only for Normal armies, but every type switches to the cooldown button and hides
			// the glow.
			bool bBattleRepeatCooldown = data.cooldownEnd > session.serverTime;
			if (bBattleRepeatCooldown && data.armyType == ArmyData.ArmyType.Normal)
			{
				strTooltip += TextManager.Singleton.GetText("AN_TooltipArmyCooldown");
			}

			_armyButton.ToolTip.Text = strTooltip;

			_armyButtonCooldown.Visible = bBattleRepeatCooldown;
			_armyButton.Visible = !bBattleRepeatCooldown;
			_armyGlowEffect.Visible = !bBattleRepeatCooldown;
			updateButtonState();
		}

		/// <summary>
		/// Both buttons are disabled while the session waits for a battle to start. A button field
		/// that is null is skipped.
		/// </summary>
		public virtual void updateButtonState()
		{
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				if (_armyButton != null)
				{
					_armyButton.Enabled = !session.waitingForStartBattle;
				}

				if (_armyButtonCooldown != null)
				{
					_armyButtonCooldown.Enabled = !session.waitingForStartBattle;
				}
			}
		}

		#endregion

		#region Widget Components

		[Widget.BindWidget("army_image")]
		protected ImageWidget _armyAvatar;

		[Widget.BindWidget("army_button")]
		protected ButtonWidget _armyButton;

		[Widget.BindWidget("army_button_cooldown")]
		protected ButtonWidget _armyButtonCooldown;

		[Widget.BindWidget("stamina_quantity")]
		protected RichTextWidget _staminaQuantity;

		[Widget.BindWidget("army_level")]
		protected RichTextWidget _armyLevel;

		[Widget.BindWidget("army_glow")]
		protected MaterialDrawerWidget _armyGlowEffect;

		[Widget.BindWidget("effect_appearance")]
		protected ParticleEmitterWidget _armyAppearanceEffect;

		#endregion // Widget Components

		#region Fields

		protected Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ArmyNodeWidget));

		/// <summary>
		/// Delta accumulated since the last periodic update; see OnUpdate.
		/// </summary>
		float _timeAccumulator;

		#endregion // Fields

		#region Classes

		/// <summary>
		/// Describes one army on a node: its description, its entry in the node's normal or dungeon
		/// army list, and its derived type.
		/// </summary>
		public class ArmyData
		{
			public enum ArmyType
			{
				Invalid = -1,
				Normal,
				Quest,
				DailyQuest,
				Dungeon,
				StoryQuest,
				Competition
			}

			public ArmyData()
			{
			}

			public ArmyData(SharedTypes.NodeArmyDescription nodeArmy)
			{
				parseArmy(nodeArmy);
			}

			public ArmyType armyType { get; set; }

			public SharedTypes.NodeArmyDescription armyDesc { get; set; }

			public NodeArmyInfo normalArmyInfo { get; set; }
			public NodeDungeonArmyInfo dungeonArmyInfo { get; set; }

			public NodeDescription parentNode { get; set; }

			/// <summary>
			/// These accessors fall back when armyDesc is null: armyId gives UInt32.MaxValue,
			/// reqStamina 0, cooldownEnd DateTime.MaxValue and cooldown TimeSpan.Zero.
			/// </summary>
			public UInt32 armyId
			{
				get
				{
					return armyDesc != null ? armyDesc.army.armyId : UInt32.MaxValue;
				}
			}

			/// <summary>
			/// Uses the normal army entry's index when present, else the dungeon entry's index,
			/// else 0.
			/// </summary>
			public int subNodeIndex
			{
				get
				{
					if (normalArmyInfo != null)
					{
						return normalArmyInfo.index;
					}
					if (dungeonArmyInfo != null)
					{
						return dungeonArmyInfo.index;
					}
					return 0;
				}
			}

			public int reqStamina
			{
				get
				{
					return armyDesc != null ? armyDesc.stamina : 0;
				}
			}

			public DateTime cooldownEnd
			{
				get
				{
					// cooldownTime holds a DateTime in ToBinary form, while cooldownPeriod below
					// is a number of seconds.
					return armyDesc != null ? DateTime.FromBinary(armyDesc.cooldownTime) : DateTime.MaxValue;
				}
			}

			public TimeSpan cooldown
			{
				get
				{
					return armyDesc != null ? TimeSpan.FromSeconds(armyDesc.cooldownPeriod) : TimeSpan.Zero;
				}
			}

			public void parseArmy(SharedTypes.NodeArmyDescription nodeArmy)
			{
                // Without Location.instance or a session nothing changes, not even armyDesc. A
                // null nodeArmy clears armyDesc and stops there.
                LogicSession session = GameCore.getSession();
				if (Location.instance == null
                    || session == null)
				{
					return;
				}

				armyDesc = nodeArmy;

				// Check arg.
				if (nodeArmy == null)
				{
					return;
				}

				parentNode = Location.instance.nodes.getNodeInfo(nodeArmy.nodeId);
				if (parentNode != null)
				{
					normalArmyInfo = parentNode.armyInfo == null
						? null
							: parentNode.armyInfo.Find(
							a => a.armyId == nodeArmy.army.armyId);
					dungeonArmyInfo = parentNode.dungeonArmyInfo == null
						? null
							: parentNode.dungeonArmyInfo.Find(
							a => a.armyId == nodeArmy.army.armyId);

					// Sanity check.
					if (normalArmyInfo == null
						&& dungeonArmyInfo == null)
					{
						return;
					}
				}

				bool bIsQuestArmy = nodeArmy.army.isQuestArmy;
				bool bIsDaily = false;
				bool bIsStoryQuest = false;
				if (bIsQuestArmy)
				{
					// Any primary quest marks a story army. Daily is recorded only for quests that
					// are not primary.
					foreach (UInt32 questId in nodeArmy.army.quests)
					{
						CQuest quest = session.questTemplates.Find(questId);
						if (quest != null)
						{
							if (quest.IsPrimary())
							{
								bIsStoryQuest = true;

							}
							else
							if (quest.isDaily)
							{
								bIsDaily = true;
							}
						}
					}
				}

				// A normal entry is typed by priority: StoryQuest, then DailyQuest, then Quest,
				// then Normal. A dungeon entry alone gives Dungeon whatever its quests are.
				// Competition and Invalid are never assigned here.
				if (normalArmyInfo != null)
				{
					if (bIsStoryQuest)
					{
						armyType = ArmyType.StoryQuest;
					}
					else
					if (bIsDaily)
					{
						armyType = ArmyType.DailyQuest;
					}
					else
					if (bIsQuestArmy)
					{
						armyType = ArmyType.Quest;
					}
					else
					{
						armyType = ArmyType.Normal;
					}
				}
				else
				if (dungeonArmyInfo != null)
				{
					armyType = ArmyType.Dungeon;
				}
			}
		}

		#endregion // Classes
	}
}
