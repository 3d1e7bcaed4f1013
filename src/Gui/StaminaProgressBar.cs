/*
 * Shows the hero's stamina as a progress bar, a text and a tooltip, refreshed every tick from the
 * session. The maximum is the level's stamina cap after buffs, and the bar value is stamina
 * divided by that maximum, clamped to 1 when full. When the maximum changes, the bar is reset
 * instead of animated. _setStaminaProgressValue, which derived bars can override, also picks the
 * text id for the full or the normal state.
 */
namespace Gui 
{
	public class StaminaProgressBar : CustomWidget
	{
		public new const string TypeName = "staminaProgressBar";

		[Widget.BindWidget( "showStaminaProgressButton" )]
		protected HintAreaWidget _invisibleShowStaminaProgressButton;
		
		[Widget.BindWidget( "showStaminaProgressText" )]
		protected RichTextWidget _txtShowStaminaProgress;
		
		[Widget.BindWidget( "showStaminaProgress" )]
		protected AnimatedChameleonProgressWidget _staminaProgress;

		protected bool _isFull;

		protected uint _staminaMax;

		public StaminaProgressBar()
		{
			if ( GetType () == typeof(StaminaProgressBar) )
				Reset ();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void Reset()
		{
			base.Reset();

			_isFull = false;
			_staminaMax = 0;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			OnTick();
		}

		public override void OnTick()
		{
			base.OnTick();
			
			Logic.LogicSession session = GameCore.getSession();

			if ( session != null && session.playerData != null && session.playerData.description != null )
			{
				var heroDescription = session.playerData.description;
				
				var heroStaminaMax = session.experienceTable.getStaminaMaxByLvl((int) heroDescription.level);
				var buffedStaminaMax = heroDescription.impacts.getBuffedStamina( heroStaminaMax );
				float heroStaminaProgressValue;
				// A maximum below 1 can't be used as a divisor; any positive stamina then counts
				// as full and zero as empty.
				if ( buffedStaminaMax < 1 )
				{
					if ( heroDescription.stamina <= 0)
					{
						_isFull = false;
						heroStaminaProgressValue = 0f;
					}
					else
					{
						_isFull = true;
						heroStaminaProgressValue = 1f;
					}
				}
				else if ( heroDescription.stamina >= buffedStaminaMax )
				{
					_isFull = true;
					heroStaminaProgressValue = 1f;
				}
				else
				{
					_isFull = false;
					// For example, 30 stamina out of 120 gives 0.25.
					heroStaminaProgressValue = (float) heroDescription.stamina / (float) buffedStaminaMax;
				}
				
				// When the maximum differs from the last one seen, such as the first nonzero
				// maximum after Reset, the bar jumps straight to the value with ResetValue.
				if ( _staminaMax == buffedStaminaMax )
					_setStaminaProgressValue( heroStaminaProgressValue, _isFull, false );
				else
				{
					_staminaMax = buffedStaminaMax;
					_setStaminaProgressValue( heroStaminaProgressValue, _isFull, true );
				}
				
				if ( _invisibleShowStaminaProgressButton != null )
				{
					string hint = string.Empty;
					
					// Whole percent; 30 of 120 gives 25. The overloaded text is appended once
					// stamina reaches the maximum.
					int p = (int) System.Math.Round( heroStaminaProgressValue * 100d );
					hint = Common.TextManager.Singleton.ParseAndFormat("BAR_Stamina", heroDescription.stamina, buffedStaminaMax, p);
					
					if (heroDescription.stamina >= buffedStaminaMax)
						hint += Common.TextManager.Singleton.GetText("BAR_StaminaOverloaded");
					
					_invisibleShowStaminaProgressButton.ToolTip.Text = hint;
				}
				
				if ( _txtShowStaminaProgress != null )
				{
					// While the bar animates, the text uses the bar's shown value times the
					// maximum instead of the real stamina, so the number moves with the bar.
					var animated = _staminaProgress.isAnimated();
					var currentStamina = (long)(animated ? buffedStaminaMax * _staminaProgress.Value : heroDescription.stamina);

					_txtShowStaminaProgress.Format(currentStamina, buffedStaminaMax);
				}
			}
		}
		
		protected virtual void _setStaminaProgressValue(float setValue, bool maxValue, bool reset)
		{
			if ( _staminaProgress != null )
			{
				if ( reset )
					_staminaProgress.ResetValue( setValue );
				else
					_staminaProgress.Value =  setValue;
			}
			
			if ( _txtShowStaminaProgress != null)
			{
				if (maxValue)
				{
					_txtShowStaminaProgress.TextId = "StaminaOverloadedProgressBar";
				}
				else
				{
					_txtShowStaminaProgress.TextId = "StaminaProgressBar";
				}
			}
		}
		
	}
}
