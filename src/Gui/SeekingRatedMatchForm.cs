/*
 * Waiting screen shown while a rated PvP match is sought. show activates it, registers it on the
 * session, clears tryRejoinToPvPPool and subscribes onStartBattleFailed; close removes the handler
 * and the registration. Each frame, update refreshes the estimated wait, the elapsed time and the
 * pool size from session.matchMakerStats. Escape or the seek button sets _waitLeavePvPPool, which
 * hides the elapsed timer and disables the button, and asks the session to leave the pool. A later
 * start failure then keeps rejoining off and closes the form.
 */
using UnityEngine;
using System;


namespace Gui {
	public sealed class SeekingRatedMatchForm: Form {
		public new const string TypeName = "SeekingRatedMatchForm";
		
		[BindWidget("playersInPvPPoolText")]
        private RichTextWidget _playersInPvPPoolText;
		
		[BindWidget("timeToFindText")]
        private RichTextWidget _timeToFindText;
		
		[BindWidget("timeConsumedText")]
        private RichTextWidget _timeConsumedText;
		
		[BindWidget("seekRatedMatchBtn")]
        private ButtonWidget   _seekRatedMatchBtn;
		
		/// <summary>
		/// Captured in the constructor, so the elapsed time counts from construction, not from
		/// activation.
		/// </summary>
		private float _seekStartedTime;
		
		/// <summary>
		/// Set by Escape or the button and never cleared in this class.
		/// </summary>
		private bool _waitLeavePvPPool;
		
		public SeekingRatedMatchForm() {
			Reset ();
			this._seekStartedTime = Time.realtimeSinceStartup;
		}
		
		public static SeekingRatedMatchForm show() {
			SeekingRatedMatchForm result = Gui.Manager.Singleton.ActivateForm(SeekingRatedMatchForm.TypeName, true) as SeekingRatedMatchForm;
			if (result != null) {
				Logic.LogicSession session = GameCore.getSession ();
				if (session != null) {
					session.seekingRatedMatchForm  = result;
					session.tryRejoinToPvPPool     = false;
					// This subscription must be matched by close, which removes this handler.
					session.startBattleFailed      += result.onStartBattleFailed;
				}
			}
			return result;
		}
		
		public void close() {
			Logic.LogicSession session = GameCore.getSession ();
			if (session != null) {
				session.startBattleFailed     -= this.onStartBattleFailed;
				session.seekingRatedMatchForm  = null;
			}
			Gui.Manager.Singleton.DeactivateForm (this.GetTypeName ());
		}
		
		public override void OnActivate() {
			base.OnActivate ();
			// Shows zero minutes and zero seconds until the first update.
			this._timeConsumedText.Format (0, 0);
		}
		
		/// <summary>
		/// Per frame update.
		/// </summary>
		public override void OnUpdate(float theDelta) {
			base.OnUpdate (theDelta);
			this.update ();
		}
		
		public void update() {
			Logic.LogicSession session = GameCore.getSession ();
			if (this._timeToFindText != null && session != null) {
				if (session.matchMakerStats == null) {
					this._timeToFindText.TextId = "AS_FindOpponent_TimeToFindChecking";
				} else {
					// Defaults to 7 minutes when avrSeekTime is not above epsilon. Otherwise 1 is
					// added and the result truncated: 83.4 gives 84 s, shown as 1 and "24".
					TimeSpan remainTimeSpan = new TimeSpan (0, 7, 0);
					if (session.matchMakerStats.avrSeekTime > float.Epsilon) {
						remainTimeSpan = new TimeSpan (0, 0, (int) (session.matchMakerStats.avrSeekTime + 1f));
					}
					this._timeToFindText.TextId = "AS_FindOpponent_TimeToFind";
					this._timeToFindText.Format (remainTimeSpan.Minutes, remainTimeSpan.Seconds.ToString ("D2"));
				} 
			}
			if (this._timeConsumedText != null) {
				this._timeConsumedText.Visible = !this._waitLeavePvPPool;
				if (this._timeConsumedText.Visible) {
					float totalSeekingSeconds      = Time.realtimeSinceStartup - this._seekStartedTime;
					// For example, 125.7 s truncates to 125, shown as 2 and "05". Only the minutes
					// part is shown, so 3700 s shows 1 and "40".
					TimeSpan totalSeekingTimeSpan  = new TimeSpan (0, 0, (int) totalSeekingSeconds);
					this._timeConsumedText.Format (totalSeekingTimeSpan.Minutes, totalSeekingTimeSpan.Seconds.ToString ("D2"));
				}
			}
			if (this._playersInPvPPoolText != null && session != null && session.matchMakerStats != null ) {
				// Fewer than 5 players on the server shows the localized "unknown" text instead of
				// the count.
				if (session.matchMakerStats.playersOnServer < 5) {
					this._playersInPvPPoolText.Format (Common.TextManager.Singleton.GetText ("AS_FindOpponent_PlayersInPvPPoolUnknown"));
				} else {
					this._playersInPvPPoolText.Format (session.matchMakerStats.playersOnServer);
				}
				this._playersInPvPPoolText.Visible = true;
			}
			if (this._seekRatedMatchBtn != null) {
				this._seekRatedMatchBtn.Enabled = !this._waitLeavePvPPool;
			}
		}
		
		public override string GetTypeName() {
			return SeekingRatedMatchForm.TypeName;
		}
		
		public override void KeyDown(UnityEngine.KeyCode key) {
			switch (key) {
				case KeyCode.Escape: 
					this._waitLeavePvPPool = true; 
					this.stopWaiting();
					break;
				default:
					base.KeyDown(key);
					break;
			}
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
			base.OnButtonEvent(theButton, theEvent, theParam);
			switch (theEvent) {
				case ButtonEvent.Click:
					if (this._seekRatedMatchBtn == theButton) {
						this._waitLeavePvPPool = true;
						this.stopWaiting();
					}
					break;
			}
		}
		
		public void stopWaiting() {
            Logic.LogicSession session = GameCore.getSession();
            if (session != null) {
				// update runs before leaving the pool, so the timer hides and the button disables
				// immediately.
				this.update();
				session.leavePvPPool();
			}
		}
		
		public void onStartBattleFailed(ZalsaRio.UnityClient.BattleStartErrorCodes errorCode) {
			Logic.LogicSession session = GameCore.getSession();
			if (session != null && this._waitLeavePvPPool) {
				// Rejoining stays off only when the failure follows a leave request; the form
				// closes in every case.
				session.tryRejoinToPvPPool = false;
			}
			this.close();
		}
		
	}
}
