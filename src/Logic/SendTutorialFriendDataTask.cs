/*
 * Passes tutorial friend data (two names, an avatar URL and a sex value) to the server location in
 * a single step, but only in the normal adventure scene and only once a server location exists.
 */
namespace Logic
{
	internal class SendTutorialFriendDataTask : AdventureTask
	{
        private string _name1st;
        private string _name2st;
        private string _avatarUrl;
        /// <summary>
        /// The -1 default is always replaced, since the only constructor assigns it.
        /// </summary>
        private int _sex = -1;

        public SendTutorialFriendDataTask(string name1st, string name2st, string avatarUrl, int sex)
            : base()
		{
            _name1st = name1st;
            _name2st = name2st;
            _avatarUrl = avatarUrl;
            _sex = sex;
		}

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
            LogicSession logicSession = GameCore.getSession();
            SceneState sceneState = logicSession.sceneState;
            SceneMode sceneMode = logicSession.sceneMode;
            // Repeats the scene checks of AdventureTask and adds the serverLocation check, because
            // handleTask uses serverLocation without testing it.
            if (sceneState != SceneState.Normal || sceneMode != SceneMode.Adventure)
                return false;
            return (null != logicSession.serverLocation);
        }

        public override bool handleTask()
		{
            if (base.handleTask())
            {
                return true;
            }
            LogicSession logicSession = GameCore.getSession();
            logicSession.serverLocation.setTutorialFriendData(_name1st, _name2st, _avatarUrl, _sex);
            // True because the data is handed over in this single call.
            return true;
		}
	}
}
