
/*
 * Base for tasks that may run only during normal adventure play: canHandle first asks the base
 * task's check and then requires the session to be initialised, in Adventure mode and in the
 * Normal scene state.
 */
namespace Logic
{
    internal abstract class AdventureTask : LogicTask
    {
        /// <summary>
        /// Defaults to true; some subclasses set it to false in their constructors.
        /// </summary>
        public bool isAdventureAndCastleTask = true;

        protected AdventureTask()
            : base()
        {
        }

        public static bool canHandle_AdventureTask()
        {
            LogicSession logicSession = GameCore.getSession();
            SceneState sceneState = logicSession.sceneState;
            SceneMode sceneMode = logicSession.sceneMode;
            if (sceneMode != SceneMode.Adventure)
                return false;
            if (sceneState == SceneState.Normal && logicSession.bInited)
                return true;
            return false;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }

            return canHandle_AdventureTask();
        }
    }

}
