/*
 * Sizes a container to fit its first child plus a margin on each side, and places that child inset
 * by the left and top margins before the base anchor update runs.
 */
using Common.Logger;
using Gui;

using RectIndent = Geom2d.RectIndent;
using Size = Geom2d.Size;
using Vector = Geom2d.Vector;

namespace Gui
{
	public class WrapWidget: AnchorWidget
	{
		static Logger _Log = Logger.get<WrapWidget>();

		public const string TypeName = "wrap";

		[Widget.Bind( "wrap_margin" )]
		public RectIndent wrapMargin { get; set; }

		public WrapWidget()
		{
			// Only an exact WrapWidget resets here; derived types skip this call.
			if ( GetType() == typeof( WrapWidget ) )
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnUpdateState()
		{
			if ( ChildCount > 0 )
			{
				if ( ChildCount > 1 )
				{
					_Log.Warn( "This widget contains {0} childs. WrapWidget is designed to wrap a single child thus only first child used.", ChildCount );
				}

				var child = this.FirstChild.Value;
				child.UpdateState( UpdateOptions.Force | UpdateOptions.SelfOnly );

				// For example, a 100x50 child with margins of 5 on every side gives a 110x60
				// widget.
				Size = new Vector( child.Width + wrapMargin.Left + wrapMargin.Right, child.Height + wrapMargin.Top + wrapMargin.Bottom );
				child.Position = new Vector( wrapMargin.Left, wrapMargin.Top );
			}
	
			base.OnUpdateState();
		}
	};
}
