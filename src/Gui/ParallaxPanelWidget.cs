using Geom2d;

namespace Gui
{
	/// <summary>
	/// Scrolling panel whose Layer children move at their own pace: a layer with factor 0.5 moves
	/// half as far as the panel scrolls, 1 moves with it, 0 stays put.
	/// </summary>
	public class ParallaxPanelWidget : PanelWidget
	{
		public new const string TypeName = "parallax_panel";

		/// <summary>
		/// One depth plane of the panel ("parallax_panel.layer"); its children are its picture.
		/// </summary>
		public class Layer : Widget
		{
			public new const string TypeName = "parallax_panel.layer";

			private float mFactor = 1.0f;

			public Layer()
			{
				if (GetType() == typeof(Layer))
					Reset();
			}

			/// <summary>
			/// Share of the panel's scroll that the layer follows.
			/// </summary>
			[Widget.BindAttribute("factor")]
			public float Factor
			{
				get { return mFactor; }
				set { mFactor = value; }
			}

			public override string GetTypeName()
			{
				return TypeName;
			}
		}

		public ParallaxPanelWidget()
		{
			if (GetType() == typeof(ParallaxPanelWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// The panel's origin moves every child by the whole scroll; each layer takes back the
		/// share it does not follow.
		/// </summary>
		public override void OnUpdateState()
		{
			base.OnUpdateState();
			for (System.Collections.Generic.LinkedListNode<Widget> child = FirstChild; child != null; child = child.Next)
			{
				Layer layer = child.Value as Layer;
				if (layer != null)
					layer.Origin = mOrigin * (layer.Factor - 1.0f);
			}
		}
	}
}
