/*
 * Blinks through an AnimationWidget: starting shows and starts it, stopping hides and stops it,
 * and the per-frame update does nothing.
 */
using UnityEngine;

namespace Gui
{
	internal class AnimationBlinkStrategy : BlinkStrategy
	{
		public AnimationBlinkStrategy(AnimationWidget animation)
		{
			this.animation = animation;
		}
		public AnimationWidget animation;
		protected override void startImpl()
		{
			// With a null widget, start and stop do nothing.
			if (animation != null && !animation.IsPlay)
			{
				animation.Visible = true;
				animation.Start();
			}
		}
		protected override void stopImpl()
		{
			if (animation != null && animation.IsPlay)
			{
				animation.Visible = false;
				animation.Stop();
			}
		}
		public override void update(float delta)
		{
		}
	}
}
