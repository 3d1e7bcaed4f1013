/*
 * Base for tasks that may run only during a battle. canHandle adds to the base check a scene state
 * of Locked or Normal and a scene mode of Battle.
 */
using Logic;

namespace Logic {
	// --------------------------------------
	internal abstract class ArenaTask : LogicTask {
		// --------------------------------------
		protected ArenaTask() : base() {
		}

		// --------------------------------------
		public static bool canHandle_ArenaTask() {
			var sceneState = GameCore.getSession( ).sceneState;
			var sceneMode = GameCore.getSession( ).sceneMode;
			return ( sceneState == SceneState.Locked || sceneState == SceneState.Normal ) && ( sceneMode == SceneMode.Battle );
		}

		// --------------------------------------
		public override bool canHandle() {
			if( !base.canHandle() )
				return false;

			// Evaluated only after the base check passes.
			return canHandle_ArenaTask( );
		}
	}

}
