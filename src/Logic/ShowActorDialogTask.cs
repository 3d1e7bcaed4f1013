/*
 * Opens or closes the actor dialog in a single step. A chat session id of -1 closes
 * ActorDialogForm; any other id shows the given chat content for that session. Null content is
 * logged and nothing is shown.
 */
using Common.Logger;


namespace Logic
{
    internal class ShowActorDialogTask : AdventureTask
    {
        /// <summary>
        /// Static, so one executing flag is shared by all ShowActorDialogTask instances.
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

        private SharedTypes.ChatDataDescription _content;
        private int _chatSessionId;
        private static Logger _log = Logger.get(typeof(ShowActorDialogTask));

        public ShowActorDialogTask(SharedTypes.ChatDataDescription content, int chatSessionId)
            : base()
        {
            _content = content;
            _chatSessionId = chatSessionId;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            // The close case is checked before the content, so a close request needs no chat
            // content.
            if (_chatSessionId == -1)
            {
                Gui.ActorDialogForm.Close();
                return true;
            }

            if (_content == null)
            {
                _log.ErrorA("Empty chat content");
                return true;
            }

            Gui.ActorDialogForm.Show(_content, _chatSessionId);
            // True in every case, because showing or closing the form happens within this single
            // call.
            return true;
        }
    }
}
