/*
 * Base for tasks that run only while the session scene state is Normal or Locked, after the base
 * check.
 */
namespace Logic {
	public abstract class CommonTask : LogicTask {
		protected CommonTask( ) : base( ) {
		}

		public override bool canHandle() {
			if( !base.canHandle( ) )
				return false;

			var sceneState = GameCore.getSession( ).sceneState;
			return ( sceneState == SceneState.Normal ) || ( sceneState == SceneState.Locked );
		}
	}
}
