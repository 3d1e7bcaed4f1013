/*
 * Shows a two-phase countdown while a battle connects and then loads. OnActivate starts the
 * 30-second connection phase. When that runs out, OnUpdate restarts the bar for the 120-second
 * loading phase and shows the cancel button. Expiry of the second phase, or a cancel click, closes
 * the form and sends a waiting-abort request through the arena given to setArena, so setArena must
 * be called before either can happen.
 */
using Logic;
using ZalsaRio.UnityClient;

using UnityEngine;

namespace Gui
{
    /*
    *    Окно отображается во время соединения со связи битвы и в процессе загрузки битвы.
    */
    public class WaitingLoadBattleForm : Gui.Form
    {
        // Время оставшееся до момента истечения таймаута соединения со связи битвы.
        public  const float  timeWaitConnection = 30;
        // Время оставшееся до момента истечения таймаута загрузки битвы.
        public  const float timeWaitLoading = 120;

        public const string TypeName = "WaitingLoadBattleForm";

        public WaitingLoadBattleForm() : base()
		{
			if (this.GetType() == typeof(WaitingLoadBattleForm))
				Reset();
		}

        [Widget.BindWidget("wait_time_bar")]
        private ProgressWidget _waitTimeProgress;

        [Widget.BindWidget("cancelButton")]
        private ButtonWidget _btnCancel;

		[Widget.BindWidget("text_wait_connection")]
        private RichTextWidget _txtWaitConnect;

		[Widget.BindWidget("text_wait_loading")]
        private RichTextWidget _txtWaitLoad;

		[Widget.BindWidget("time_wait")]
        private RichTextWidget _remainTimeWaitText;

        /// <summary>
        /// Also marks the phase: false during the connection wait and true during the loading wait,
        /// which decides what the next expiry does.
        /// </summary>
        private bool _btnCancelIsShow;
        private Arena _arena; 
        private float _waitProgressTime = float.Epsilon;
        private float _currCommonTime = float.Epsilon;

        public override string GetTypeName() { return TypeName; }
        public override void OnActivate()
        {
            base.OnActivate();
            _waitTimeProgress.SetValue(1);
            // Both the total and the remaining time start at 30 seconds, so the bar begins full.
            _currCommonTime = timeWaitConnection;
            _waitProgressTime = _currCommonTime;
			_remainTimeWaitText.Format(" ");
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (_waitTimeProgress != null)
            {
                _waitProgressTime -= theDelta;
                // Fraction of the phase left; 15 seconds into the connection phase gives 15 / 30 =
                // 0.5. The text shows whole seconds truncated, so 14.7 displays as 14.
                _waitTimeProgress.Value = _waitProgressTime / _currCommonTime;
                // Обновление текста о таймауте.
                if(_remainTimeWaitText != null)
					_remainTimeWaitText.Format((int)_waitProgressTime);
                
                // Written as not-greater-than-epsilon, so it fires once the remaining time drops
                // to epsilon or below, including the first frame it goes negative.
                if (!(_waitProgressTime > float.Epsilon))
                {
                    // Первый такймаут прошел - достигнут таймаут соединения со связи битвы.
                    if(_btnCancelIsShow)
                    {
                        // Second expiry: the form closes first, then the abort request goes out
                        // through _arena, which must already be set.
                        Close(); 
                        _arena.networkHelper.sendWaitingAbortRequest();
                    }
                    else
                    {
						// Переходим в режим ожидания загрузки сцены битвы.
                        _currCommonTime = timeWaitLoading;
                        // Restarting at 120 seconds turns the bar back to full for the loading
                        // phase.
                        _waitProgressTime = _currCommonTime;
                        _waitTimeProgress.Value = 1;
                        _btnCancelIsShow = true;
						if(_remainTimeWaitText != null)
							_remainTimeWaitText.Format((int)_waitProgressTime);
                   
                        if(_btnCancel != null)
                             _btnCancel.Visible = true;
                        if(_txtWaitConnect != null)
                             _txtWaitConnect.Visible = false;
						if(_txtWaitLoad != null)
                             _txtWaitLoad.Visible = true;
                    }
                }
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // Matched by widget name, the same name bound to _btnCancel, which becomes visible
                // only after the first phase ends.
                if (theButton.Name == "cancelButton")
                {
                    Close();
                    _arena.networkHelper.sendWaitingAbortRequest();
                }
            }
        }

        public static WaitingLoadBattleForm Show()
		{
			return Manager.Singleton.ActivateForm(TypeName, true) as WaitingLoadBattleForm;
		}

        public static void Close()
        {
            // Deactivates by type name rather than by instance, so it can be called without a
            // reference to the form.
            Manager.Singleton.DeactivateForm(TypeName);
        }

        internal void setArena(Arena arena)
        {
            _arena = arena;
        }    
    }
}
