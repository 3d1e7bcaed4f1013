using System;

using Common;
using Logic;
using PatrolMode;
using SharedTypes;

namespace Gui
{
    /// <summary>
    /// A running patrol: a progress bar with the time left and the log of the patrol's events as
    /// the server reports them; once the patrol is over, its result line and an OK button that
    /// closes the patrol. Only one instance is open at a time.
    /// </summary>
    public class PatrolModeProcessForm : Form
    {
        public new const string TypeName = "PatrolModeProcessForm";

        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(PatrolModeProcessForm));

        private static PatrolModeProcessForm _form = null;

        [Widget.BindWidget("list")]
        protected ListViewWidget _list;

        [Widget.BindWidget("progress")]
        protected ProgressWidget _progress;

        [Widget.BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft;

        [Widget.BindWidget("abortBtn")]
        protected ButtonWidget _abortBtn;

        [Widget.BindWidget("okBtn")]
        protected ButtonWidget _okBtn;

        private DateTime _startTime;
        private TimeSpan _duration;

        /// <summary>
        /// While set, every frame moves the progress bar and the time left on.
        /// </summary>
        public bool needUpdate { get; set; }

        public PatrolModeProcessForm()
        {
            if (GetType() == typeof(PatrolModeProcessForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static PatrolModeProcessForm Show()
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as PatrolModeProcessForm;
                if (_form != null)
                {
                    _form._setFinished(false);
                    Goto.GotoManager.instance.onShowPatrolProcessForm();
                }
            }
            return _form;
        }

        public static void Close()
        {
            if (_form != null)
                Manager.Singleton.DeactivateForm(_form);
        }

        /// <summary>
        /// Shows the hero's patrol, already over, with its whole log and result (the value is not
        /// used; it lets the call be queued as a ShowPatrolModeFormTask).
        /// </summary>
        public static void showAsFinish(int unused)
        {
            HeroDescription hero = _hero();
            if (hero != null)
                showAsFinish(hero.patrolModeData);
        }

        public static void showAsFinish(PatrolModeData data)
        {
            if (data == null)
                return;
            PatrolModeProcessForm form = _showWithLog(data, data.listRewards.Count - 1);
            if (form == null)
                return;
            long duration = (DateTime.FromBinary(data.timeClosePatrol) - DateTime.FromBinary(data.startTime)).Ticks;
            form.finish(PatrolModeDataParser.getFinishItem(duration, data.doubleReward, data.finishMoney));
        }

        /// <summary>
        /// Shows the hero's running patrol with its log up to and including the event at index.
        /// </summary>
        public static void showToIndex(int index)
        {
            HeroDescription hero = _hero();
            if (hero == null || hero.patrolModeData == null)
                return;
            PatrolModeProcessForm form = _showWithLog(hero.patrolModeData, index);
            if (form != null)
                form.needUpdate = true;
        }

        private static PatrolModeProcessForm _showWithLog(PatrolModeData data, int lastIndex)
        {
            PatrolModeProcessForm form = Show();
            if (form == null)
                return null;
            form._list.RemoveAllItems(true);
            form._startTime = DateTime.FromBinary(data.startTime);
            form._duration = _lengthToDuration(data.length);
            for (int i = 0; i <= lastIndex && i < data.listRewards.Count; ++i)
            {
                ListViewInitData item = PatrolModeDataParser.getDataByIndex(data, i);
                if (item != null)
                    form.addItem(item, false);
            }
            form._updateProgress();
            return form;
        }

        private static HeroDescription _hero()
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.playerData == null)
                return null;
            return session.playerData.description;
        }

        /// <summary>
        /// The patrol lengths the start form offers, as PatrolModeLength values, in real time.
        /// </summary>
        private static TimeSpan _lengthToDuration(uint length)
        {
            switch ((PatrolModeLength)length)
            {
                case PatrolModeLength.OneHour: return TimeSpan.FromHours(1);
                case PatrolModeLength.ThreeHours: return TimeSpan.FromHours(3);
                case PatrolModeLength.SixHours: return TimeSpan.FromHours(6);
                case PatrolModeLength.TwelveHours: return TimeSpan.FromHours(12);
                case PatrolModeLength.Day: return TimeSpan.FromHours(24);
            }
            _log.Error("Unknown patrol length {0}", length);
            return TimeSpan.Zero;
        }

        /// <summary>
        /// A patrol of this length starts now: the bar and the log start empty.
        /// </summary>
        public void resetProgressPatrolTime(uint length)
        {
            _list.RemoveAllItems(true);
            _startTime = GameCore.getSession().serverTime;
            _duration = _lengthToDuration(length);
            _setFinished(false);
            _updateProgress();
        }

        /// <summary>
        /// Adds one event line at the end of the log.
        /// </summary>
        public void addItem(ListViewInitData data, bool immediately)
        {
            PatrolModeListVeiwItem item = Factory.Singleton.CreateWidget(PatrolModeListVeiwItem.TypeName) as PatrolModeListVeiwItem;
            if (item == null)
                return;
            item.init(data);
            _list.AddItem(item, immediately);
            _list.EnsureVisible(item);
        }

        /// <summary>
        /// The patrol is over: its result line ends the log and only OK is left.
        /// </summary>
        public void finish(ListViewInitData time)
        {
            needUpdate = false;
            _progress.Value = 1.0f;
            _timeLeft.Text = string.Empty;
            if (time != null)
                addItem(time, true);
            _setFinished(true);
        }

        public override void OnDeactivate()
        {
            _form = null;
            base.OnDeactivate();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (needUpdate)
                _updateProgress();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent != ButtonEvent.Click)
                return;

            // Both end the patrol on the server, which answers by closing this form.
            if (theButton == _abortBtn || theButton == _okBtn)
            {
                LogicSession session = GameCore.getSession();
                if (session.serverLocation != null)
                    session.serverLocation.patrolModeEndRequest();
                else
                    Close();
            }
        }

        /// <summary>
        /// Escape does not leave a patrol; only the buttons do.
        /// </summary>
        public override void KeyDown(UnityEngine.KeyCode key)
        {
        }

        private void _setFinished(bool finished)
        {
            _abortBtn.Visible = !finished;
            _okBtn.Visible = finished;
        }

        private void _updateProgress()
        {
            if (_duration <= TimeSpan.Zero)
                return;
            TimeSpan passed = GameCore.getSession().serverTime - _startTime;
            if (passed < TimeSpan.Zero)
                passed = TimeSpan.Zero;
            if (passed > _duration)
                passed = _duration;
            _progress.Value = (float)(passed.TotalSeconds / _duration.TotalSeconds);
            _timeLeft.Text = TimeFormat.round(_duration - passed);
        }
    }
}
