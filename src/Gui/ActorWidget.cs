/*
 * Shows one actor as a portrait button with quest-type and quest-state icons and a cooldown label,
 * and turns a click into a talk request or a travel offer. The portrait, decorators and cooldown
 * are first drawn when the widget is added to a parent, which also hooks the click listener once.
 * After that the cooldown counts down on every tick. Per-widget values live in the nested Data
 * object. The read flag is not stored there: it sits in a static set keyed by actor uid and shared
 * by every Data instance.
 */
using Common;
using UnityEngine;

namespace Gui
{
	using Battle;
	using Common;
	using Logic;
	using Protocol;
	using System.Collections.Generic;

	public class ActorWidget : CustomWidget
	{
		#region Data
		public class Data
		{
			public enum QuestState
			{
				Invalid				= -1,
				Normal				= 0,
				New					= 1,
				InProgress			= 2,
				Completed			= 3,
			}
			
			public enum QuestType
			{
				Invalid				= -1,

				Story				= 0,
				Normal				= 1,
				Dialy				= 2,
			}

			/// <summary>
			/// Invalid type and state hide the story, daily and state icons until real values are
			/// set.
			/// </summary>
			public Data()
			{
				this.actorUid		= 0;
				this.questType		= QuestType.Invalid;
				this.questState		= QuestState.Invalid;
				this.cooldown		= 0;
				this.nodeId			= uint.MaxValue;
			}

			/// <summary>
			/// Shared by all Data instances, so two Data objects with the same actorUid share one
			/// read flag, and the flag outlives any widget.
			/// </summary>
			private static HashSet<uint> _ReadedActors = new HashSet<uint>();

			public uint		actorUid		{ get; set; }
			public QuestType	questType		{ get; set; }
			public QuestState	questState		{
				get; 
				set; 
			}
			public CQuest.DifficultyType	questDifficulty	{
				get; 
				set;
			}
			public uint		cooldown		{ get; set; }
			public uint		nodeId			{ get; set; }
			/// <summary>
			/// Reads and writes the shared set by actorUid; clearing a uid that is not in the set
			/// does nothing.
			/// </summary>
			public bool 	isReaded
			{
				get { return _ReadedActors.Contains(actorUid); }
				set 
				{ 
					if(value)
					{
						_ReadedActors.Add(actorUid);
					}
					else
					{
						_ReadedActors.Remove(actorUid);
					}
				}
			}
		}
		#endregion
		
		#region Member Factories
		static private Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ActorWidget));
		#endregion

		#region Constants
		public const string TypeName = "actor";
		#endregion

		#region Widgets
		[Widget.BindWidget("actor_button")]
		private ButtonWidget	_actorButton		= null;

		[Widget.BindWidget("quest_type")]
		private ImageWidget		_questTypeBorder	= null;

		[Widget.BindWidget("story_quest_icon")]
		private ImageWidget 	_storyQuestIcon		= null;
		
		[Widget.BindWidget("dialy_quest_icon")]
		private ImageWidget 	_dialyQuestIcon		= null;

		[Widget.BindWidget("quest_state_icon")]
		private ImageWidget 	_questState			= null;

		[Widget.BindWidget("quest_cooldown_panel")]
		private Widget 			_cooldownPanel		= null;

		[Widget.BindWidget("quest_cooldown_text")]
		private RichTextWidget 	_cooldownPanelText	= null;
		#endregion

		#region Members
		private bool		_isInitialized			= false;
		private Data		_data					= new Data();
		#endregion
		
		#region Properties
		public ButtonWidget actorButton
		{
			get { return _actorButton; }
		}
		/// <summary>
		/// Assigning a non-null Data clears the read flag for its actorUid; assigning null stores
		/// null and skips the reset.
		/// </summary>
		public Data data
		{
			get { return _data; }
			set { 
				_data = value; 
				if(_data != null) 
				{ 
					data.isReaded = false;
				}
			}
		}
		#endregion
		
		#region Constructor/Destructor
		/// <summary>
		/// Reset runs only for this exact type, so subclass constructors handle their own reset.
		/// </summary>
		public ActorWidget()
		{
			this.data		= new Data();
			if (this.GetType() == typeof(ActorWidget)) 
			{
				this.Reset();
			}
		}
		
		/// <summary>
		/// this() has already cleared the flag for uid 0; the read flag for the new actorUid is
		/// left as it was.
		/// </summary>
		public ActorWidget(uint actorUid, Data.QuestState questState, Data.QuestType questType) : this()
		{
			this.data.actorUid		= actorUid;
			this.data.questState	= questState;
			this.data.questType		= questType;
		}
		
		public ActorWidget(Data actorWidgetData) : this()
		{
			this.data			= actorWidgetData;
			// The panel's tutorial hook looks up actor widgets by this name, for example
			// "actor_task_7" for uid 7.
			this.Name			= "actor_task_" + actorWidgetData.actorUid;
		}
		#endregion
		
		#region Widget Life
		public override string GetTypeName() 
		{
			return TypeName;
		}
		/// <summary>
		/// initialize must come before update so the click listener exists by the time the button
		/// is first drawn.
		/// </summary>
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			this.initialize();
			this.update();
		}
		/// <summary>
		/// Counts down by one per tick and stops at 0, so the unsigned value never wraps; the label
		/// is refreshed on every tick either way.
		/// </summary>
		public override void OnTick()
		{
			base.OnTick();
			
			// Decrease quest timeout period
			if(this.data.cooldown > 0)
			{
				this.data.cooldown--;
			}
			
			this.updateCooldown();
		}
		#endregion

		#region Operations
		protected virtual void initialize()
		{
			// Guard so that re-adding the widget to a parent does not subscribe the click handler
			// a second time.
			if(this._isInitialized)
			{
				return;
			}
			
			this._actorButton.Listener += this._actorClicked;
			
			this._isInitialized = true;
		}
		
		/// <summary>
		/// Each step is independent; updateActor and updateDecorators return early when there is no
		/// session.
		/// </summary>
		public virtual void update()
		{
			// Update actor portrait
			this.updateActor();
			
			// Update decorators
			this.updateDecorators();
			
			// Update cooldown
			this.updateCooldown();
		}
		
		protected void updateDecorators()
		{
			LogicSession session = GameCore.getSession();
			if(session == null)
			{
				return;
			}
			
			bool isStoryTask					= (this.data.questType == Data.QuestType.Story);
			bool isDailyTask					= (this.data.questType == Data.QuestType.Dialy);
			
			// The frame index is the enum value: Story 0, Normal 1, Dialy 2.
			this._questTypeBorder.ImageFrame	= (uint)(int)(this.data.questType);
			// The type icons show only while no cooldown is running.
			this._storyQuestIcon.Visible		= (this.data.cooldown == 0) && (isStoryTask);
			this._dialyQuestIcon.Visible		= (this.data.cooldown == 0) && (isDailyTask);
			
			bool isQuestNew						= (this.data.questState == Data.QuestState.New);
			bool isQuestCompleted				= (this.data.questState == Data.QuestState.Completed);
			bool isQuestInProgress				= (this.data.questState == Data.QuestState.InProgress);
			// For Normal or Invalid state the icon is hidden, although the final else branch below
			// still assigns it an image.
			this._questState.Visible			= (isQuestNew || isQuestCompleted || isQuestInProgress);
			
			if(isQuestNew)
			{
				// Find quest
				CQuest.DifficultyType difficulty = CQuest.DifficultyType.Easy;
				List<CQuest> quests = new List<CQuest>(session.questTemplates.FindAll(quest => quest.ActorUID == this.data.actorUid));
				if(quests != null && quests.Count > 0)
				{
					uint playerLevel = session.playerData.description.level;
					foreach(CQuest questTmp in quests)
					{
						if(questTmp == null)
						{
							continue;
						}
						
						CQuest.DifficultyType questDiff	= questTmp.getRelativeDifficulty(playerLevel);
						if(questDiff > difficulty)
						{
							difficulty = questDiff;
						}
					}
				}
				
				
				// The enum name is appended, so a difficulty named Easy gives "questStateNewEasy".
				this._questState.ImageId = "questStateNew" + data.questDifficulty;
			}
			else if(isQuestInProgress)
			{
				this._questState.ImageId = "questStateInProgress";
			}
			else
			{
				this._questState.ImageId = "questStateCompleted";
			}
		}
		
		protected void updateCooldown()
		{
			// Setup active timeout
			if(this._cooldownPanel == null)
			{
				return;
			}
			
			// The panel shows whenever any cooldown remains; the null check above lets layouts
			// that lack the panel skip all of this.
			this._cooldownPanel.Visible			= (this.data.cooldown != 0);

			if(!this._cooldownPanel.Visible)
			{
				return;
			}
			
			Debug.LogError(this.data.cooldown);
			
			// Adding 59 seconds rounds a partial minute up. For example, with the origin time at
			// midnight, a cooldown of 61 s becomes 120 s, which reads as 0 h 2 min. Hour and
			// Minute are time-of-day parts of the resulting date.
			System.DateTime date = ZENRAVIA.Server.Times.TimeManager.originTime.AddSeconds(this.data.cooldown + 59);
			
			int cooldownHour		= date.Hour;
			int cooldownMinute		= date.Minute;
			
			// Rounds partial hours up: 1 h 30 min shows "2" hours, an exact 2 h 00 min stays 2,
			// and anything under an hour shows minutes instead.
			if(cooldownHour > 0 && cooldownMinute > 0)
			{
				++cooldownHour;
			}
			
			string text = TextManager.Singleton.ParseAndFormat(cooldownHour > 0 ? "AW_CooldownHours" : "AW_CooldownMinutes", cooldownHour > 0 ? cooldownHour.ToString() : cooldownMinute.ToString());
			
			this._cooldownPanelText.Text		= text;
		}
		
		protected void updateActor()
		{
			LogicSession session = GameCore.getSession();
			if(session == null)
			{
				return;
			}
			
			// Get Actor info
			CActor actor = session.actorsContainer.getActor( this.data.actorUid );
			if(actor == null)
			{
				return;
			}
			
			uint cols;
			// Get Actor image
			string actorImageId			= actor.getActorImage(true, out cols);
			this._actorButton.ImageId	= actorImageId;
			this._actorButton.Image.Cols = cols;
			
			// Update actor labels
			this._actorButton.ToolTip.Text = TextManager.Singleton.ParseAndFormat("AP_ActorTooltip", actor.nameLabel, actor.descLabel);
		}
		#endregion

		#region Event Handlers
		private void _actorClicked(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			// Finish if it is not click
			if(theEvent != ButtonEvent.Click)
			{
				return;
			}
			LogicSession session = GameCore.getSession();
			if(session == null)
			{
				return;
			}
			
			NodeDescription actorNode = session.location.nodes.getNodeInfo(data.nodeId);

			// Check if player is in the battle
			if(session.waitingForStartBattle || session.location.currentNode == null || actorNode == null)
			{
				return;
			}
			
			// Get Node, Actor and Mob
			ObjectId objId				= ObjectId.getObjectIdByMobUid(actorNode.uid);
			string stringData			= data.actorUid.ToString();
			// Completed quests keep their read state; other quests are marked read before any
			// message is sent, which lets the panel's accent stop.
			if(this.data.questState != Data.QuestState.Completed)
			{
				this.data.isReaded = true;
			}
			// Check if player is in node
			bool isPlayerInNode			= (session.location.currentNode != null && actorNode != null);
			// If the actor is on the player's current node, the talk request is sent at once.
			if(isPlayerInNode && actorNode.uid == session.location.currentNode.uid)
			{
				session.sendMessage(StageInteract.talkToActor, objId, stringData);
			}
			else if(isPlayerInNode)
			{
				// Otherwise the player is asked to travel. On Yes, a one-shot handler is attached
				// for the next node-reached event, and node selection is started after it.
				InfoMessageTask	messageTask	= new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,    delegate(InfoMessageForm.InfoButton button)
				    {
						if(button == InfoMessageForm.InfoButton.Yes)
						{
							// Attach listeners
							System.Action<NodeDescription>	onNodeReached = null;
							// Assigning the handler inside the same expression lets it unsubscribe
							// itself before sending the talk request.
							session.nodeReached			+= onNodeReached = delegate(NodeDescription nodes)
							{								
								session.nodeReached			-= onNodeReached;
								session.sendMessage(StageInteract.talkToActor, objId, stringData);
							};
							
							// Travel to mob node
							session.location.tryNodeSelect(actorNode.uid, false);
						}
					});
				
				long stamina		= 0;
				// The path is computed before the dialog is queued; with no path, an error is
				// logged and no dialog appears, although the read flag is already set.
				AI.WorldGraph.MultiLink path = session.location.graph.makePath(session.location.currentNode.uid, actorNode.uid, (AI.WorldGraph.IWorldGraphUser)session.location);
				if( path == null)
				{
					_log.Error("ActorWidget._actorClicked(): can't find path between nodes, srcNodeId={0}, dstNodeId={1}", session.location.currentNode.uid, actorNode.uid);
					return;
				}
				// The stamina cost of the path fills the dialog text along with the node label.
				stamina				= NodeBehaviour.getStaminaNeed(path);
				
				messageTask.setTitle("MT_WalkToNodTitle");
				messageTask.setText("AW_TravelToNodeText", actorNode.label, stamina);
				
				session.addTask(messageTask);
			}
		}
		#endregion
	}
}
