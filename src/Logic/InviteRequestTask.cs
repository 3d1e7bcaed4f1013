/*
 * Shows an invitation from another player and sends back the answer. handleTask marks the task
 * with the BLOCK_LOAD_SCENE flag and asks the neighbour manager for the inviter's description. The
 * callback checks that description, loads the avatar through the social network API when one
 * exists, and then opens InviteRequestForm. Closing the form turns the button into YES or NO,
 * passes it with the request id to the caller's delegate, and removes the task, which clears the
 * flags. If canHandle or _showMessage finds that inviting is not allowed right now, the task
 * answers No on its own.
 */
using Common.Logger;

using System.Collections.Generic;

using Protocol;

using Gui;


namespace Logic
{
	internal class InviteRequestTask : AdventureTask
	{
        private static Logger _log = Logger.get(typeof(InviteRequestTask));

        private Protocol.ObjectId _heroId = Protocol.ObjectId.invalidId;
        private int _playerId = -1;

        /// <summary>
        /// Only InviteToBattle sets a message text in _showMessage; the other modes open the form
        /// with an empty text.
        /// </summary>
        private Mode _mode = Mode.Unknown;

        /// <summary>
        /// May be null, in which case the answer is dropped and the task is only removed.
        /// </summary>
        private responseDelegate _callback;

        private SimpleHeroDescription _shd;

        private Graphics.Image _texture;

        /// <summary>
        /// Not read by the task itself; it is handed back unchanged as the first argument of
        /// _callback.
        /// </summary>
        private int _requestId = -1;

        public Protocol.ObjectId heroId { get { return _heroId; } }

        public enum Mode
        {
            Unknown = -1,
            InviteToBattle = 0,
            InviteToNeighbour = 1,
            NeighbourState = 2
        };

        public enum RequestResultId
        {
            YES,
            NO
        };

        /// <summary>
        /// result is a RequestResultId cast to int; the enum has no explicit values, so YES is 0
        /// and NO is 1.
        /// </summary>
        public delegate void responseDelegate(int requestId, int result);

		public InviteRequestTask(Mode mode, int requestId, responseDelegate callback) 
            : base()
		{
            _mode = mode;
            _requestId = requestId;
            _callback = callback;
		}

        public InviteRequestTask(Mode mode, Protocol.ObjectId heroId, int requestId, responseDelegate callback)
            : this(mode, requestId, callback)
        {
            _heroId = heroId;
        }

        /// <summary>
        /// Static, so one flag is shared by every InviteRequestTask instance rather than kept per
        /// task.
        /// </summary>
        protected static bool _executing
        {
            get;
            set;
        }
		
		public override bool isExecuting
		{
			get
			{
				return _executing;
			}
			set
			{
				_executing = value;
			}
		}
		
		public override bool canHandle()
		{
            if (!base.canHandle())
			{
				return false;
			}

            // When inviting is blocked, the task does not wait; _msgBoxClosed answers NO through
            // the callback and removes the task.
            if (!_isCanBeInvitedNow())
            {
                _msgBoxClosed(InviteRequestForm.Button.No);
                return false;
            }

			// Пока не будем начинать выполнять задачу если происходит загрузка сцены (иначе грузиться на сцене - на экране неведомая фигня)
            if ( GameCore.getSession().hasExecutingTask(BLOCK_LOAD_SCENE) )
            {
                return false;
            }
			return true;
		}

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            // The flag stays on this task until removeTask clears _flags, so the flag is released
            // on every removal path.
            _flags.Init(BLOCK_LOAD_SCENE, true);

            // The neighbour manager takes a list, so the single hero id is wrapped in a
            // one-element list; the result arrives later in _getInfoCallbackFunc.
            if (_heroId != Protocol.ObjectId.invalidId)
            {
                List<ulong> hero_ids = new List<ulong>();
                hero_ids.Add(_heroId.value);
                GameCore.getSession().neighbourManager.getInfoByHeroId(hero_ids, _getInfoCallbackFunc);
            }
            else if (_playerId != -1)
            {
                List<uint> client_ids = new List<uint>();
                client_ids.Add((uint)_playerId);
                GameCore.getSession().neighbourManager.getInfoByClientId(client_ids, _getInfoCallbackFunc);
            }
            else
            {
                // Neither id is usable, so the task ends at once without showing anything or
                // calling the callback.
                _log.Error("Incorrect player or hero Id");
                return true;
            }
            // False keeps the task alive while the lookup runs; removeTask is called later from
            // the callback or from _msgBoxClosed.
            return false;
        }

        /// <summary>
        /// Inviting is refused while the location is moving or about to start moving, while the
        /// session waits for a battle to start, and while the tutorial's final part is enabled or
        /// any tutorial has started.
        /// </summary>
        protected bool _isCanBeInvitedNow()
        {
            LogicSession session = GameCore.getSession();
            
            bool isCanBeInvitedNow = true;
            
            // Приглашать нельзя если непрекращаемое перемещение на локации
            if ((session.location != null && (session.location.isMoving || session.location.startMoving))
               // третий способ определить, что идет бой
               || session.waitingForStartBattle
               // нельзя приглашать во время и после обучения 
               || Gui.TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) || Gui.TutorialManager.Singleton.Started)
               isCanBeInvitedNow = false; 
            return isCanBeInvitedNow;
        }

        protected void _getInfoCallbackFunc(List<SimpleHeroDescription> result, int status)
        {
            // A non-zero status is handled like an empty result: the task is removed and the
            // caller's delegate is never called.
            if (status != 0)
            {
                UnityEngine.Debug.LogError(string.Format("Callback {0} called with error status {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, status));
                result = null;
            }
            if (result == null || result.Count == 0)
            {
                removeTask();
                return;
            }
            SimpleHeroDescription shd = result[0];
            // Only the first entry is checked, and it is accepted if either id matches. For
            // example, with _heroId set and shd.heroId equal to it, the entry passes; if the hero
            // id differs and _playerId is -1, the task is dropped.
            if ((_heroId == Protocol.ObjectId.invalidId || shd.heroId != _heroId)
                 && (_playerId == -1 || result[0].clientId != _playerId))
            {
                _log.Error("Incorrect SimpleHeroDescription");
                removeTask();
                return;
            }

            _shd = shd;

            SocialNetworkApi socialNetApi = GameCore.getSocialNetworkApi();
            // Without a social network API the form opens at once with _texture still null.
            if (socialNetApi != null)
                socialNetApi.LoadAvatar(_shd.avatar, _shd.sex, _onPlayerFaceImageLoaded, true, null);
            else
                _showMessage();
        }

        private void _onPlayerFaceImageLoaded(object param, Graphics.Image texture)
        {            
            // A null texture is only logged; the form is still shown, without an avatar.
            if(texture == null) {
                UnityEngine.Debug.Log("Why texture is null ???");
            }
            _texture = texture;
            _showMessage();
        }

        private void _showMessage()
        {
            // The task may have been removed while the avatar was loading; nothing is shown then.
            if (isRemoving)
                return;

            // Отменяем приглашение, если оно пришло во время прекращаемого перемещения
            if (!_isCanBeInvitedNow())
            {
                _msgBoxClosed(InviteRequestForm.Button.No);
                return;
            }

            // These defaults apply to every mode not listed in the switch, so those modes get an
            // empty text, the YesNoCancel buttons and auto-rejecting.
            string text = string.Empty;
            bool close_btn_enable = true;
            bool auto_rejecting = true;
            switch(_mode)
            {
                case Mode.InviteToBattle:
                    text = "MT_JoinToBattle";
                    close_btn_enable = true;
                    auto_rejecting = true;
                    break;
            }
            InviteRequestForm.Show(_shd, text,
                close_btn_enable ? InviteRequestForm.ButtonsMode.YesNoCancel : InviteRequestForm.ButtonsMode.YesNo, 
                auto_rejecting,
                _msgBoxClosed, _texture);
        }

        protected void _msgBoxClosed(InviteRequestForm.Button btn)
        {
            // Every button other than No counts as YES.
            RequestResultId result = RequestResultId.YES;
            if (btn == InviteRequestForm.Button.No)
            {
                result = RequestResultId.NO;
            }

            // AbortRequest closes the request without sending any answer; the task is still
            // removed.
            if (btn != InviteRequestForm.Button.AbortRequest && _callback != null)
            {
                _callback((int)_requestId, (int)result);
            }

            removeTask();
        }

        public override void removeTask()
        {
            // Clearing the flags first releases BLOCK_LOAD_SCENE, which canHandle of other tasks
            // checks through hasExecutingTask.
            _flags.Clear();
            base.removeTask();
        }
    }



}
