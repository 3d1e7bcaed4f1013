/*
 * Stretches each child to fill this widget: after the base anchor update, and only when the size
 * has changed, every non-null child is moved to the origin and given this widget's width and
 * height.
 */
using System.Collections.Generic;
using Geom2d;

namespace Gui
{
	public class SpreadChildWidget : AnchorWidget
	{
		new public const string TypeName = "SpreadChild";

		public SpreadChildWidget()
		{
			if ( GetType () == typeof(SpreadChildWidget) )
				Reset ();
		}

		public override void OnUpdateState()
		{
			Size oldSize = Size;

			base.OnUpdateState();

			if ( Size != oldSize )
			{
				for ( LinkedListNode<Widget> node = FirstChild; node != null; node = node.Next )
				{
					Widget child = node.Value;
					if ( child != null )
					{
						child.Position = new Vector ( 0, 0 );
						child.Width = Width;
						child.Height = Height;
					}
				}
			}
		}
	}
}
