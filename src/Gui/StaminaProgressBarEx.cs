/*
 * Adds to the stamina bar a countdown to the next stamina increment and a button that opens the
 * stamina shop. Each tick it reads the session's increment timer, caching the increment time only
 * when the timer object changes; -1 means no timer is running and hides the countdown. The time
 * left is the cached unix time minus the current unix time, floored at zero, shown as minutes and
 * two-digit seconds.
 */
using ZENRAVIA.Server.Times;

namespace Gui
{
	public sealed class StaminaProgressBarEx : StaminaProgressBar
	{
		public new const string TypeName = "staminaProgressBarEx";
		
		[Widget.BindWidget( "btnStaminaProgressExAddStamina" )]
		private ButtonWidget _btnAddStamina;
		
		[Widget.BindWidget( "txtStaminaTimeToNextIncrement" )]
		private RichTextWidget _txtTimeToNextInc;
		
		[Widget.BindWidget( "staminaTimePlank" )]
		private ImageWidget _staminaTimePlank;
		
		private SharedTypes.StaminaIncrementTimer _wasStaminaTimer;
		
		private int _staminaIncTime = -1;
		
		public StaminaProgressBarEx()
		{
			// The base constructor skips Reset because this type isn't exactly StaminaProgressBar,
			// so this sealed class calls Reset itself.
			Reset();
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_btnAddStamina.Listener += OnButtonEventAddStamina;
		}
		
		public override void OnTick()
		{
			base.OnTick();
			
			var currentTime = UnityEngine.Time.realtimeSinceStartup;
			
			var session = GameCore.getSession();
			
			if (session != null && session.playerData != null && session.playerData.staminaIncTimer != null && _wasStaminaTimer != session.playerData.staminaIncTimer)
			{
				_wasStaminaTimer = session.playerData.staminaIncTimer;
			
				if (session.playerData.staminaIncTimer.isTimerRunning)
				{
					_staminaIncTime = session.playerData.staminaIncTimer.incrementTime;
				}
				else
				{
					_staminaIncTime = -1;
				}
			}
			
			if (_txtTimeToNextInc != null)
			{
				if (_staminaIncTime < 0)
				{
					_staminaTimePlank.Visible = false;
					_txtTimeToNextInc.Visible = false;
				}
				else
				{
					// For example, 125 seconds left shows 2 and "05"; a time already past shows 0
					// and "00".
					var span = new System.TimeSpan(0, 0, 0, System.Math.Max(0, _staminaIncTime - TimeManager.getUnixTime()), 0);
					
					_txtTimeToNextInc.Format((int) span.TotalMinutes, span.Seconds.ToString("D2"));
					
					_staminaTimePlank.Visible = true;
					_txtTimeToNextInc.Visible = true;
				}
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
	
		/// <summary>
		/// Unlike the countdown text, this value isn't floored at zero, so it goes negative once
		/// the time has passed.
		/// </summary>
		public float GetTimeLeft()
		{
			return _staminaIncTime - TimeManager.getUnixTime();
		}
		
		public void OnButtonEventAddStamina(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				OSXNative.LogStrW("Gui.ButtonEvent.Click: btn = " + theButton);
				
				if (theButton == _btnAddStamina)
				{
					StaminaMinishopForm.show(null, null);
				}
			}
		}
	}
}
