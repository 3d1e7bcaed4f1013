/*
 * Keeps a vertical column of actor slots: a ruby entry first, then current text events, then quest
 * actors. setActors builds that combined list and runs an animated coroutine. The coroutine slides
 * stale slots out to the left, inserts new ones off-screen, moves every slot into its row, and
 * then marks the most urgent actor with an arrow. Only one pass runs at a time. Calls made during
 * a pass just replace the pending list, and the completion callback re-runs setActors from the
 * last caller list if it changed. The static currentActorsPanelWidget points at the panel while it
 * is attached.
 */
using Common;
using ZENRAVIA.Server;
using Logic;
using SharedTypes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Gui
{
	public class ActorsPanelWidget : AnchorWidget
	{
		#region Private slot class
		/// <summary>
		/// The constructor picks the widget subclass from the data type: plain quest actor, ruby
		/// actor or text-event actor. Null data throws.
		/// </summary>
		public class ActorSlot : MovingWidget
		{
			public ActorSlot(ActorWidget.Data actorData)
			{
				if(actorData == null) {
					throw new ArgumentNullException("actorData");
				}
				
				this.actorWidget = new ActorWidget( actorData );
			}
			
			public ActorSlot(RubyInfo actorData)
			{
				if(actorData == null) {
					throw new ArgumentNullException("actorData");
				}
				
				this.actorWidget = new RedBrilliantActorWidget( actorData );
			}
			
			public ActorSlot(TextEventActorWidget.TextEventActorData actorData)
			{
				if(actorData == null) {
					throw new ArgumentNullException("actorData");
				}
				
				this.actorWidget = new TextEventActorWidget( actorData );
			}
			
			public ActorWidget actorWidget
			{
				get;
				private set;
			}
			
			/// <summary>
			/// The actor widget is only added and centered once the slot itself is attached.
			/// </summary>
			public override void OnAddedToParent()
			{
				base.OnAddedToParent();
				
				this.AddChild(actorWidget);
				actorWidget.HorzAnchor = WidgetHorzAnchor.Center;
				actorWidget.VertAnchor = WidgetVertAnchor.Center;
			}
		}
		#endregion
		
		#region Constants
		public const string TypeName = "actors_row";
		#endregion
		
		#region Widgets
		/// <summary>
		/// Row pitch: slot i rests at y = _slotHeight * i.
		/// </summary>
		[Widget.BindAttribute("slot_height")]
		private int							_slotHeight						= 0;
		
		private ActorAccentArrowWidget		_slotAccent						= null;
		#endregion
		
		#region Members
		/// <summary>
		/// Delay between starting one slot's move and the next, which staggers the animation.
		/// </summary>
		[Widget.BindAttribute("sleep_time")]
		private float						_sleepTime						= 0.1f;
		
		[Widget.BindAttribute("move_time")]
		private float						_moveTime						= 0.3f;
		
		[Widget.BindAttribute("ease_type")]
		private Easing.Type					_easeType						= Easing.Type.InOutSine;
		
		private List<ActorSlot>				_slots							= new List<ActorSlot>();
		
		/// <summary>
		/// Cleared when the accented actor is read, and set again on reaching a node.
		/// </summary>
		private bool						_needToShowAccent				= true;
		
		/// <summary>
		/// Copy of the caller's last list, used by the parameterless setActors and by the re-run
		/// after a pass.
		/// </summary>
		private List<ActorWidget.Data>		lastActors;
		/// <summary>
		/// Non-null while a pass is running, and holds the newest requested list.
		/// </summary>
		private List<ActorWidget.Data>		currentActors = null;
		#endregion
		
		#region Constructor/Destructor
		public ActorsPanelWidget()
		{
			if (this.GetType() == typeof(ActorsPanelWidget)) 
			{
				this.Reset();
			}
		}
		#endregion
		
		#region Widget Life
		public override string GetTypeName() 
		{
			return TypeName;
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent ();
			
			// The subscription is removed in OnRemovedFromParent so a detached panel stops
			// reacting.
			GameCore.getSession().nodeReached	+= this._onNodeReached;
			
			currentActorsPanelWidget = this;
		}
		
		public override void OnRemovedFromParent()
		{
			GameCore.getSession().nodeReached	-= this._onNodeReached;
			
			base.OnRemovedFromParent();
			
			currentActorsPanelWidget = null;
		}
		#endregion
		/// <summary>
		/// Last attached panel, set to null when it is removed.
		/// </summary>
		public static ActorsPanelWidget currentActorsPanelWidget = null; 
		#region Operations
		/// <summary>
		/// The slot of the quest actor with this id, or null; ruby and text event slots never match.
		/// </summary>
		public ActorSlot findSlotByActorId(uint actorId)
		{
			return _slots.Find(s => !((s.actorWidget is RedBrilliantActorWidget) || (s.actorWidget is TextEventActorWidget)) && s.actorWidget.data.actorUid == actorId);
		}

		/// <summary>
		/// Rebuilds from the last caller list, so the ruby and text-event entries are re-checked
		/// against the current server time; does nothing before the first call.
		/// </summary>
		public void setActors()
		{
			if(this.lastActors != null)
			{
				this.setActors(this.lastActors);
			}
		}
		public void setActors(List<ActorWidget.Data> actors)
		{
			// Copied so that later changes to the caller's list do not alter what is re-run.
			this.lastActors = new List<ActorWidget.Data>(actors);
			List<ActorWidget.Data> actorsCache = new List<ActorWidget.Data>();
			if(GameCore.getSession().playerData.description.rubyInfo.isPresent(GameCore.getSession().serverTime))
					actorsCache.Insert(0, new RedBrilliantActorWidget.RedBrilliantActorData());
			List<uint> textEventId = new	List<uint>();
			foreach (TextEventInfoSimple info in  GameCore.getSession().currentEvents)
			{
				if(info.isActual(GameCore.getSession().serverTime))
				{
					// Repeated event ids are logged and skipped, so each event gets at most one
					// slot.
					if(textEventId.Contains(info.eventId))
					{
						Debug.LogError(string.Format("duplicate TextEventInfoSimple!!!"));
						continue;
					}
					
					textEventId.Add(info.eventId);
					actorsCache.Add(new TextEventActorWidget.TextEventActorData(info));
				}
			}
			actorsCache.AddRange(actors);
			// A pass is running: only the pending list is replaced, and the callback picks it up.
			if(this.currentActors != null)
			{
				currentActors = actorsCache;
				return;
			}
			
			currentActors = actorsCache;
			Action<List<ActorWidget.Data>> callback = delegate(List<ActorWidget.Data> _actors)
			{
				// This is a reference comparison. If list A is animating and a call with B
				// arrives, the callback sees B is not A, clears the marker and re-runs setActors()
				// from B's input.
				bool needToReRead = _actors != currentActors;
				currentActors = null;
				if(needToReRead)
					setActors();
			};
			GameCore.instance.StartCoroutine(_updateActorsRoutine(currentActors, callback));
		}
		
		private IEnumerator _updateActorsRoutine(List<ActorWidget.Data> actors, Action<List<ActorWidget.Data>> callback)
		{
			// A snapshot is needed because _slots shrinks inside the loop, and the insert checks
			// below need the contents as they were before removal.
			List<ActorSlot> slotsCache = new List<ActorSlot>(this._slots);
			
			// Remove old actors
			for(int i = 0; i < slotsCache.Count; i++)
			{
				ActorSlot slot = slotsCache[i];
								
				if(!actors.Exists(actor =>
				{
					// Quest slots match by actor uid, a ruby slot matches any ruby data, and a
					// text-event slot matches only via isEquals, which also refreshes that widget
					// in place.
					bool found = (!((slot.actorWidget is RedBrilliantActorWidget)||(slot.actorWidget is TextEventActorWidget))&&actor.actorUid == slot.actorWidget.data.actorUid)
						|| (actor is RedBrilliantActorWidget.RedBrilliantActorData && slot.actorWidget is RedBrilliantActorWidget);
					if(actor is TextEventActorWidget.TextEventActorData && slot.actorWidget is TextEventActorWidget)
					{
						TextEventActorWidget.TextEventActorData actorEventData	= actor as TextEventActorWidget.TextEventActorData;
						TextEventActorWidget eventWidget						= slot.actorWidget as TextEventActorWidget;
						if(actorEventData.isEquals(eventWidget.EventData))
						{
							found = true;
							eventWidget.update();
						}
					}
					return found;
				}))
				{					
					_slots.Remove(slot);
					
					// Slides the slot left to x = -(Width + X), then detaches it when the move
					// ends.
					slot.move(slot.Position, new Geom2d.Vector(-(this.Width + this.X), slot.Position.Y), _moveTime, delegate(MovingWidget removed)
					{
						removed.DetachSelf();
					});
					
					yield return new WaitForSeconds(_sleepTime);
				}
			}
			
			// Set new slots
			for(int i = 0; i < actors.Count; i++)
			{
				// Same matching rules as the removal pass, so surviving slots are reused rather
				// than recreated.
				ActorSlot slot = _slots.Find(
					s => (!((s.actorWidget is RedBrilliantActorWidget) ||(s.actorWidget is TextEventActorWidget))&& s.actorWidget.data.actorUid == actors[i].actorUid)
					|| (s.actorWidget.data is RedBrilliantActorWidget.RedBrilliantActorData && actors[i] is RedBrilliantActorWidget.RedBrilliantActorData)
					|| ((s.actorWidget.data is TextEventActorWidget.TextEventActorData) && (actors[i] is TextEventActorWidget.TextEventActorData) &&
					((s.actorWidget.data as TextEventActorWidget.TextEventActorData).isEquals(actors[i] as TextEventActorWidget.TextEventActorData))
					)
				);
				if(slot != null)
				{
					// Update slot
					slot.actorWidget.data = actors[i];
					slot.actorWidget.update();
				}
				else 
				{
					if(actors[i] is RedBrilliantActorWidget.RedBrilliantActorData)
					{
						// A ruby slot is created only if none existed before this pass; a
						// surviving one was already found above.
						if(!slotsCache.Exists(slotItem => slotItem.actorWidget is RedBrilliantActorWidget))
						{
							// Insert slot
							ActorSlot newSlot	= this.AddChild( new ActorSlot( GameCore.getSession().playerData.description.rubyInfo ) );
							newSlot.easeType	= _easeType;
							newSlot.Clip		= false;
							newSlot.Width		= Width;
							newSlot.Height		= _slotHeight;
							// Starts off to the left at its final row, so the panel move below
							// slides it in.
							newSlot.Position	= new Geom2d.Vector(-(this.Width + this.X), _slotHeight * i);
							// Inserting at i keeps _slots in the same order as actors.
							_slots.Insert(i, newSlot);
							
							yield return new WaitForSeconds(_sleepTime);
						}
					}else
					if(actors[i] is TextEventActorWidget.TextEventActorData)
					{
						TextEventActorWidget.TextEventActorData eventData = actors[i] as TextEventActorWidget.TextEventActorData;
						if(!slotsCache.Exists(slotItem => (slotItem.actorWidget as TextEventActorWidget) != null && (slotItem.actorWidget as TextEventActorWidget).EventData.isEquals(eventData)))
						{
							// Insert slot
							ActorSlot newSlot	= this.AddChild( new ActorSlot( eventData ) );
							newSlot.easeType	= _easeType;
							newSlot.Clip		= false;
							newSlot.Width		= Width;
							newSlot.Height		= _slotHeight;
							newSlot.Position	= new Geom2d.Vector(-(this.Width + this.X), _slotHeight * i);
							_slots.Insert(i, newSlot);
							
							yield return new WaitForSeconds(_sleepTime);
							
							int currTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
							
							TextEventActorWidget teaw = newSlot.actorWidget as TextEventActorWidget;
							
							// Opens the event automatically only for show-on-start events, when
							// the stored next time has passed and the tutorial's final part is not
							// enabled.
							if(teaw != null && eventData.showOnGameStart && currTime > GameSettings.GetIntOption(GameSettings.Options.TEXT_EVENT_LAST_TIME) && !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart))
							{
								// The timeout is in hours: for example, 12 stores a next allowed
								// time 43200 seconds from now.
								GameSettings.SetIntOption(GameSettings.Options.TEXT_EVENT_LAST_TIME, currTime + GameCore.getSession().baseCoefficients.textEventTimeout * 3600);
								teaw.clickSignal();
							}
						}
					}else
					{	
						// Insert slot
						ActorSlot newSlot	= this.AddChild( new ActorSlot(actors[i]) );
						newSlot.easeType	= _easeType;
						newSlot.Clip		= false;
						newSlot.Width		= Width;
						newSlot.Height		= _slotHeight;
						newSlot.Position	= new Geom2d.Vector(-(this.Width + this.X), _slotHeight * i);
						_slots.Insert(i, newSlot);
						
						yield return new WaitForSeconds(_sleepTime);
					}
				}
			}
			
			// Update panel
			for(int i = 0; i < _slots.Count; i++)
			{
				// Every slot, including those already in place, moves to x 0 at its row.
				_slots[i].move(_slots[i].Position, new Geom2d.Vector(0, _slotHeight * i),
					_moveTime, delegate(MovingWidget showed)
				{
					// Inform of slot is showed
					if(TutorialManager.Singleton.Started && TutorialBlockerForm.WaitForWidgetName != string.Empty)
					{
						// If the tutorial is waiting for an actor widget by name and this slot
						// holds it, the tutorial advances.
						if(showed.FindWidget<ActorWidget>(actor => actor.Name == TutorialBlockerForm.WaitForWidgetName) != null)
						{
							TutorialManager.Singleton.ShowNext();
						}
					}
				});
				
				yield return new WaitForSeconds(_sleepTime);
			}
			
			// Show new-actor accent
			this._showActorAccent();
			
			if(callback != null)
				callback(actors);
		}
		
		/// <summary>
		/// Removes any existing arrow, then, if accents are on, points a new one at the
		/// highest-scoring slot.
		/// </summary>
		private void _showActorAccent()
		{
			// Detach accent if exists
			if(this._slotAccent != null)
			{
				this._slotAccent.DetachSelf();
				this._slotAccent = null;
			}
			
			// Finish if don't need to show actor
			if(!this._needToShowAccent)
			{
				return;
			}

			// The weights are bit-like: Normal 1, Dialy 2, Story 4, New 8, Completed 16 and unread
			// 32.
			int maxScore			= 0;
			int maxIndex			= 0;
			for(int i = 0; i < this._slots.Count; i++)
			{
				int questScore		= 0;
				ActorWidget.Data dat = this._slots[i].actorWidget.data;
				if(dat != null)
				{
				
					if(dat.questType == ActorWidget.Data.QuestType.Normal)
					{
						questScore++;
					}
					
					if(dat.questType == ActorWidget.Data.QuestType.Dialy)
					{
						questScore += 2;
					}
					
					if(dat.questType == ActorWidget.Data.QuestType.Story)
					{
						questScore += 4;
					}
					
					if(dat.questState == ActorWidget.Data.QuestState.New)
					{
						questScore += 8;
					}
					
					if(dat.questState == ActorWidget.Data.QuestState.Completed)
					{
						questScore += 16;
					}
					
					if(!dat.isReaded)
					{						
						questScore += 32;						
					}
					
					
				}
				
				// Strict comparison keeps the first slot on ties.
				if(questScore > maxScore)
				{
					maxScore	= questScore;
					maxIndex	= i;
				}
			}
			
			// Create slot accent if need to
			if((maxScore > 39) && this._needToShowAccent)
			{
				ActorWidget activeActorWidget	= this._slots[maxIndex].actorWidget;
				
				if(activeActorWidget != null)
				{
					ButtonListener onActorButtonEvent = null;
					// On any event from that button, once the actor is read or the panel is
					// detached, the listener is removed, accents are switched off until a node is
					// reached, and recomputing removes the arrow.
					activeActorWidget.actorButton.Listener += onActorButtonEvent = delegate(ButtonWidget b, ButtonEvent e, object p)
					{
						if(activeActorWidget.data.isReaded || Parent == null)
						{
							activeActorWidget.actorButton.Listener -= onActorButtonEvent;
							this._needToShowAccent = false;
							this._showActorAccent ();
						}
					};
					this._slotAccent 			= this.AddChild( new ActorAccentArrowWidget() );
					// The arrow sits just right of the panel, centered vertically in the chosen
					// row.
					this._slotAccent.Position	= new Geom2d.Vector(Width, _slotHeight * maxIndex + (_slotHeight - this._slotAccent.Height) / 2);
					
					switch (
					    activeActorWidget.data.questState) {
					// Only New and Completed set a label on the arrow.
					case ActorWidget.Data.QuestState.New:
						this._slotAccent.text	= Common.TextManager.Singleton.GetText ("AW_NewQuest");
						break;
					case ActorWidget.Data.QuestState.Completed:
						this._slotAccent.text	= Common.TextManager.Singleton.GetText ("AW_CompletedQuest");
						break;
					}
				}
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Takes effect on the next _showActorAccent call.
		/// </summary>
		private void _onNodeReached(NodeDescription node)
		{
			// Update actor pointers
			this._needToShowAccent	= true;
		}
		#endregion
	}
}
