namespace Gui
{
	using System;

	/// <summary>
	/// Lays out visible children in document order, either wrapping into rows no wider than the
	/// wrap width or stacking one per row, and records the resulting content size in mBound.
	/// </summary>
	public class ContainerWidget : PanelWidget
	{
		/// <summary>
		/// The type name.
		/// </summary>
		public new const string TypeName = "container";

		/// <summary>
		/// Initializes a new instance of the <see cref="Gui.ContainerWidget"/> class.
		/// </summary>
		public ContainerWidget()
		{
			// Reset runs only for the exact type, so a subclass constructor can initialise its own
			// fields before calling Reset itself.
			if (GetType() == typeof(ContainerWidget))
				Reset();
		}
		
		/// <summary>
		/// The m container type.
		/// </summary>
		protected ContainerType mContainerType;

		/// <summary>
		/// The m child spacing.
		/// </summary>
		protected Geom2d.Size mChildSpacing = Geom2d.Size.Empty;

		/// <summary>
		/// The m wrap width.
		/// </summary>
		protected int mWrapWidth;

		/// <summary>
		/// The m attr names.
		/// </summary>
		protected static readonly string[] mAttrNames = new string[] { "container_type", "child_spacing", "wrap_width" };
		
		/// <summary>
		/// Gets or sets the type of the container.
		/// </summary>
		/// <value>The type of the container.</value>
		public ContainerType ContainerType { get { return mContainerType; } set { mContainerType = value; InvalidateBound(); } }

		/// <summary>
		/// Gets or sets the child spacing.
		/// </summary>
		/// <value>The child spacing.</value>
		public Geom2d.Size ChildSpacing { get { return mChildSpacing; } set { mChildSpacing = value; InvalidateBound(); } }

		/// <summary>
		/// Gets or sets the width of the wrap.
		/// </summary>
		/// <value>The width of the wrap.</value>
		public int WrapWidth { get { return mWrapWidth; } set { mWrapWidth = value; InvalidateBound(); } }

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

			ContainerWidget containerWidget = theWidget as ContainerWidget;

			if (containerWidget != null)
			{
				mContainerType = containerWidget.ContainerType;
				mChildSpacing = containerWidget.ChildSpacing;
				mWrapWidth = containerWidget.WrapWidth;
			}

			return this;
		}

		/// <summary>
		/// Reset only this instance.
		/// </summary>
		public override void Reset()
		{
			mContainerType = ContainerType.Wrap;
			mChildSpacing = Geom2d.Size.Empty;
			mWrapWidth = 0;

			base.Reset();
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		/// <returns>The widget.</returns>
		public override Widget Clone()
		{
			return new ContainerWidget().Copy(this);
		}

		/// <summary>
		/// Updates the bound.
		/// </summary>
		public override void OnUpdateBound()
		{
			// 放置子对象到正确位置
			PlaceChilds();
		}

		/// <summary>
		/// Gets the index of the attribute by attribute name.
		/// </summary>
		/// <param name="theName">The theName.</param>
		/// <returns>The attribute index.</returns>
		public override int GetAttributeIndex(string theName)
		{
			for (int i = 0; i < mAttrNames.Length; i++)
				if (mAttrNames[i] == theName)
					return i;

			return base.GetAttributeIndex(theName);
		}

		/// <summary>
		/// Gets the name of the attribute by index.
		/// </summary>
		/// <param name="theIndex">The index.</param>
		/// <returns>The attribute name.</returns>
		public override string GetAttributeName(int theIndex)
		{
			// Container attributes start at index zero here, so this range check assumes the base
			// attributes are numbered after them.
			if (theIndex >= (int)ContainerWidgetAttributes.begin && theIndex < (int)ContainerWidgetAttributes.end)
				return mAttrNames[theIndex];
			return base.GetAttributeName(theIndex);
		}

		/// <summary>
		/// Gets the attrubute count.
		/// </summary>
		/// <returns>The attrubute count.</returns>
		public override int GetAttrubuteCount()
		{
			return (int)ContainerWidgetAttributes.end;
		}

		/// <summary>
		/// Sets the attribute.
		/// </summary>
		/// <returns><c>true</c>, if attribute was set, <c>false</c> otherwise.</returns>
		/// <param name="theIndex">The index.</param>
		/// <param name="theValue">The theValue.</param>
		public override bool SetAttribute(int theIndex, string theValue)
		{
			ContainerWidgetAttributes index = (ContainerWidgetAttributes)theIndex;

			switch (index)
			{
				case ContainerWidgetAttributes.begin:
					// The first attribute slot is the container type, stored as its integer value;
					// a non-numeric string makes Convert.ToInt32 throw.
					mContainerType = (ContainerType)Convert.ToInt32(theValue);
					return true;

				case ContainerWidgetAttributes.child_spacing:
					mChildSpacing = Common.Convert.ToSize(theValue);
					return true;

				case ContainerWidgetAttributes.wrap_width:
					mWrapWidth = Convert.ToInt32(theValue);
					return true;
			}

			return base.SetAttribute(theIndex, theValue);
		}

		/// <summary>
		/// Gets the attribute.
		/// </summary>
		/// <param name="theIndex">The index.</param>
		/// <param name="theValue">Value.</param>
		/// <returns>The attribute.</returns>
		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			ContainerWidgetAttributes index = (ContainerWidgetAttributes)theIndex;

			switch (index)
			{
				case ContainerWidgetAttributes.begin:
					theValue = Convert.ToInt32(mContainerType).ToString();
					return true;

				case ContainerWidgetAttributes.child_spacing:
					theValue = Common.Convert.ToString(mChildSpacing);
					return true;

				case ContainerWidgetAttributes.wrap_width:
					theValue = Convert.ToString(mWrapWidth);
					return true;
			}

			return base.GetAttribute(theIndex, ref theValue);
		}

		/// <summary>
		/// Determines whether this instance is default attribute the specified _index.
		/// </summary>
		/// <returns><c>true</c> if this instance is default attribute the specified _index; otherwise, <c>false</c>.</returns>
		/// <param name="_index">The index.</param>
		public override bool IsDefaultAttribute(int _index)
		{
			ContainerWidgetAttributes index = (ContainerWidgetAttributes)_index;

			switch (index)
			{
				case ContainerWidgetAttributes.begin:
					return mContainerType == ContainerType.Wrap;

				case ContainerWidgetAttributes.child_spacing:
					return mChildSpacing.IsEmpty;

				case ContainerWidgetAttributes.wrap_width:
					return mWrapWidth == 0;
			}

			return base.IsDefaultAttribute(_index);
		}
		
		/// <summary>
		/// Ensures the visible.
		/// </summary>
		/// <param name="theWidget">The widget.</param>
		public override bool EnsureVisible(Widget theWidget)
		{
			if (FindChild(theWidget) == null)
				return false;

			UpdateState();

			Geom2d.Rect rect = theWidget.Rect;
			rect.Offset(mOrigin);

			if (LocalRect.Contains(rect))
				return false;

			bool changed = false;
			// Scrolls so the child keeps one spacing margin from the top; the Max below stops a
			// child taller than the view from being pushed past that top margin.
			if (rect.pt00.y < mChildSpacing.height)
			{
				mOrigin.y += mChildSpacing.height - rect.pt00.y;
				changed = true;
			}
			else if (rect.pt11.y > Height - mChildSpacing.height)
			{
				mOrigin.y += Math.Max(Height - mChildSpacing.height - rect.pt11.y, -(rect.pt00.y - mChildSpacing.height));
				changed = true;
			}
			if (rect.pt00.x < mChildSpacing.width)
			{
				mOrigin.x += mChildSpacing.width - rect.pt00.x;
				changed = true;
			}
			else if (rect.pt11.x > Width - mChildSpacing.width)
			{
				// Same rule horizontally. Example: width 100, spacing 5, child spanning 90 to 110
				// moves the origin by -15, so the child ends at 95.
				mOrigin.x += Math.Max(Width - mChildSpacing.width - rect.pt11.x, -(rect.pt00.x - mChildSpacing.width));
				changed = true;
			}

			if (changed)
				Invalidate();

			return true;
		}

		/// <summary>
		/// Places the children and recomputes the bound.
		/// </summary>
		protected void PlaceChilds()
		{
			// 先重设整个边界
			mBound = Geom2d.Rect.Empty;
			// With no children the bound stays empty, and the layout loop below is skipped.
			if (mChilds.Count == 0)
				return;

			// 初始化位置为间距
			Geom2d.Vector pos = new Geom2d.Vector(mChildSpacing);

			// 当前行的高度
			Geom2d.Size sz = Geom2d.Size.Empty;

			// 初始化宽高都为0
			mBound.Width = 0;
			// The bound grows only from child extents, so it always includes the trailing spacing
			// on the right and bottom.
			mBound.Height = 0;

			// 计算每行的宽度上限
			int lineBreak = mWrapWidth == 0 ? Width : mWrapWidth;

			// 遍历所有子对象
			for (System.Collections.Generic.LinkedListNode<Widget> child = mChilds.First;
				child != null;
				child = child.Next)
			{
				// 判断对象是否可见
				Widget widget = child.Value;
				// Hidden or null children take no space, so toggling visibility changes the layout
				// of later siblings.
				if (widget == null || !widget.Visible)
					continue;

				// 检查是否需要换行
				if (sz.Width > 0)
				{
					bool needNewLine = false;
					switch (mContainerType)
					{
						case ContainerType.Wrap:
							// sz.Width already includes the leading spacing and each placed
							// child's trailing spacing. Example: spacing 4, break 100, row at 70,
							// child 30: 70+30+4 = 104 > 100, so it wraps.
							needNewLine = sz.Width + widget.Width + mChildSpacing.width > lineBreak;
							break;
						case ContainerType.Column:
							// A column puts each visible child after the first on a new row,
							// whatever its width.
							needNewLine = true;
							break;
					}
					if (needNewLine)
					{
						// Wrap it!
						pos.x = mChildSpacing.width;
						pos.y += sz.height + mChildSpacing.height;
						sz = Geom2d.Size.Empty;
					}
				}

				// 设置子对象位置
				widget.Position = pos;
				// The child's size is read right after this, so it must be up to date before it is
				// measured.
				widget.UpdateState();

				if (widget.Height > sz.height)
				{
					sz.height = widget.Height;
					int sumHeight = pos.y + sz.height + mChildSpacing.height;
					if (sumHeight > mBound.Height)
						mBound.Height = sumHeight;
				}

				pos.x += widget.Width + mChildSpacing.width;
				if (pos.x > sz.width)
				{
					sz.width = pos.x;
					if (sz.width > mBound.Width)
						mBound.Width = sz.width;
				}
			}
		}

		/// <summary>
		/// Places to center.
		/// </summary>
		/// <param name="theWidget">The widget.</param>
		public void PlaceToCenter(Widget theWidget)
		{
			UpdateState();

			// When all content already fits, the origin is left alone.
			if (mBound.Height <= Height && mBound.Width <= Width)
				return;

			if (FindChild(theWidget) == null)
				return;

			Geom2d.Rect rect = theWidget.Rect;
			rect.Offset(mOrigin);

			int hHeight = 2 * mChildSpacing.Height + rect.Height;
			int hWidth = 2 * mChildSpacing.Width + rect.Width;

			int yOffset = (Height - hHeight) / 2;
			int xOffset = (Width - hWidth) / 2;

			// 根据偏差调整偏移量
			mOrigin.y += -(rect.pt00.y - yOffset) + mChildSpacing.Height;
			mOrigin.x += -(rect.pt00.x - xOffset) + mChildSpacing.Width;
			// The origin stays between the view size minus the content size and zero, so scrolling
			// never shows space before the first child or past the bound.
			mOrigin.y = Math.Max(mOrigin.y, Height - mBound.Height);
			mOrigin.y = Math.Min(mOrigin.y, 0);
			mOrigin.x = Math.Max(mOrigin.x, Width - mBound.Width);
			mOrigin.x = Math.Min(mOrigin.x, 0);

			Invalidate();
		}
	}
}
