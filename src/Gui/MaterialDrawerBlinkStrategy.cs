/*
 * Blinks by running the animation of the MaterialDrawerWidget held in the public field. Start
 * begins the animation if the drawer exists and isn't playing, stop ends it if it is playing, and
 * the per-frame update does nothing.
 */
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Replaces the default animation with "drawer" one.
	/// </summary>
	internal class MaterialDrawerBlinkStrategy : BlinkStrategy
	{
		//###############################################################################################################
		#region Data
		//###############################################################################################################

		/// <summary>
		/// Store instance of <see cref="MaterialDrawerWidget"/>.
		/// </summary>
		public MaterialDrawerWidget materialDrawer;

		//###############################################################################################################
		#endregion
		#region Constructors
		//###############################################################################################################

		private MaterialDrawerBlinkStrategy() { }

		#endregion

		//###############################################################################################################
		#region BlinkStrategy overriden implementation
		//###############################################################################################################
		
		protected override void startImpl()
		{
			// A null drawer makes start and stop do nothing, though BlinkStrategy still flips its
			// started flag.
			if (materialDrawer != null && !materialDrawer.IsPlaying)
			{
				materialDrawer.StartAnimation(-1);
			}
		}

		protected override void stopImpl()
		{
			if (materialDrawer != null && materialDrawer.IsPlaying)
			{
				materialDrawer.StopAnimation(false);
			}
		}

		/// <summary>
		/// There is no per-frame work, so calling update every frame has no effect.
		/// </summary>
		public override void update(float delta) { }

		#endregion
	}
}
