/*
 * Fans each start, stop and per-frame update out to every added child strategy in insertion order,
 * so several blink effects run together as one.
 */
using System.Collections.Generic;

namespace Gui
{
	internal class CompositeBlinkStrategy : BlinkStrategy
	{
		readonly List<BlinkStrategy> _components = new List<BlinkStrategy>();

		protected override void startImpl()
		{
			_components.ForEach(strategy => strategy.start());
		}
		
		protected override void stopImpl()
		{
			_components.ForEach(strategy => strategy.stop());
		}
		
		public override void update(float delta)
		{
			_components.ForEach(strategy => strategy.update(delta));
		}

		public void AddComponent(BlinkStrategy strategy)
		{
			_components.Add(strategy);
		}
	}
}
