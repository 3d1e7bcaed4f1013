/*
 * Shows a countdown before a battle starts and closes itself either when the countdown runs out or
 * when the session reports that starting the battle failed. show subscribes to the session's
 * failure event and stores a callback, and close deactivates the form, drops that subscription and
 * then runs the callback.
 */
using System;
using System.Linq;

using Common;
using Logic;

using UnityEngine;

namespace Gui
{
    public sealed class StartBattleTimerForm : Form
    {
        public const string TypeName = "StartBattleTimerForm";
        public readonly TimeSpan TOTAL_TIME = new TimeSpan(0, 0, 4);
        public delegate void onCloseFormFunc();

        float _startTime = 0.0f;
        onCloseFormFunc _onCloseFormFunc = null;

        #region widgets
        [Widget.BindWidget("countdownText")]
        RichTextWidget _countdownText = null;
        #endregion

        public StartBattleTimerForm()
        {
            Reset();
            // The countdown is measured from when this instance is constructed, using unscaled
            // real time.
            _startTime = Time.realtimeSinceStartup;
        }

        public static StartBattleTimerForm show(onCloseFormFunc func)
        {
            var form = Manager.Singleton.ActivateForm(TypeName, true) as StartBattleTimerForm;
            form._onCloseFormFunc = func;
            var session = GameCore.getSession();
            if (session != null)
            {
                session.startBattleFailed += form.onStartBattleFailed;
            }
            return form;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this.GetTypeName());
            var session = GameCore.getSession();
            if (session != null)
            {
                session.startBattleFailed -= onStartBattleFailed;
            }
            if (_onCloseFormFunc != null)
            {
                _onCloseFormFunc();
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            update();
        }

        public void update()
        {
            float curTime = Time.realtimeSinceStartup - _startTime;
            // Elapsed time is truncated to whole seconds, so the form closes only once 5 full
            // seconds have passed (5 > 4). Before that, 0 to 0.99 s shows 4, then 3, 2 and 1, and
            // at 4 s the zero left over is raised to 1 by Math.Max.
            var checkValue = new TimeSpan(0, 0, (int)curTime);

            if (checkValue > TOTAL_TIME)
            {
                close();
            }
			else if(_countdownText != null)
			{
				_countdownText.Visible = true;
				var deltaTime = TOTAL_TIME - checkValue;
				_countdownText.Format(Math.Max(1,deltaTime.Seconds));
			}
        }

        public void onStartBattleFailed(ZalsaRio.UnityClient.BattleStartErrorCodes errorCode)
        {
            close();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
