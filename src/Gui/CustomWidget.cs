namespace Gui
{
	/// <summary>
	/// Custom widget.
	/// </summary>
	public class CustomWidget : AnchorWidget
	{
		/// <summary>
		/// The type name.
		/// </summary>
		public new const string TypeName = "custom";

		/// <summary>
		/// Initializes a new instance of the <see cref="Gui.CustomWidget"/> class.
		/// </summary>
		public CustomWidget()
		{
			// Reset runs only for the exact type, so subclasses call it themselves.
			if (GetType() == typeof(CustomWidget))
				Reset();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Gui.CustomWidget"/> class.
		/// </summary>
		/// <param name="theAlias">The alias.</param>
		public CustomWidget(string theAlias)
		{
			// The alias is set before Reset, so the template loaded in the constructor is the
			// alias's one.
			mAlias = theAlias;

			if (GetType() == typeof(CustomWidget))
				Reset();
		}

		/// <summary>
		/// The alias.
		/// </summary>
		protected string mAlias = string.Empty;
		
		/// <summary>
		/// Gets or sets the alias.
		/// </summary>
		/// <value>The alias.</value>
		public string Alias { get { return mAlias; } protected set { mAlias = value; } }

		/// <summary>
		/// Gets the name of the type.
		/// </summary>
		/// <returns>The type name.</returns>
		public override string GetTypeName() { return TypeName; }

		/// <summary>
		/// Copy the specified theWidget.
		/// </summary>
		/// <param name="theWidget">The widget.</param>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			CustomWidget customWidget = theWidget as CustomWidget;

			if (customWidget != null)
			{
			}

			return this;
		}

		/// <summary>
		/// Reset only this instance.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			// Builds the children from the named template, using the alias when one is set and the
			// type name otherwise, and then binds them.
			Manager.Singleton.LoadCustomWidget(this, !string.IsNullOrEmpty(mAlias) ? mAlias : GetTypeName());

			BindWidgets(this);
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		/// <returns>The widget.</returns>
		public override Widget Clone()
		{
			return new CustomWidget().Copy(this);
		}

		/// <summary>
		/// Walks the widget tree depth-first, binding each named widget that is wanted and calling
		/// OnBindWidget on every node, including this widget.
		/// </summary>
		public void BindWidgets(Widget theWidget)
		{
			if (theWidget != null && wantWidget(theWidget.Name))
			{
				bindWidget(theWidget.Name, theWidget);
			}

			OnBindWidget(theWidget);

			// A null theWidget passes the check above but fails here when its children are read.
			for (System.Collections.Generic.LinkedListNode<Widget> child = theWidget.FirstChild;
				child != null;
				child = child.Next)
			{
				BindWidgets(child.Value);
			}
		}

		public virtual void OnBindWidget(Widget theChild)
		{
		}
	}
}
