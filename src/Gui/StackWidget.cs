/*
 * Lays out the child widgets in a row along X or in a column along Y, and centres each child on
 * the other axis. OnUpdateState first forces every child to update only itself, so child sizes are
 * current. It then picks one of three modes. With stackResize, the widget takes the children's
 * total size plus spacing and places them from 0. With stackDisperse, the children are spread
 * evenly across the widget's length. Otherwise they keep a fixed stackSpacing and are offset by
 * stackAlign.
 */
using System;
using System.CodeDom;
using System.Linq;
using Geom2d;

namespace Gui
{
	// 工具性Wiget
	public class StackWidget: AnchorWidget
	{
		public const string TypeName = "stack";
		
		// 可设定栈方向
        public enum StackAxis
        {
            X,
            Y,
        }

        // 可设定栈对齐方式
        // 注意：由Head到Tail顺序的一组控件在布局时依然为Head->...->Tail顺序，对齐方式指的是以Head或者以Tail为基准
        public enum StackAlign
        {
            Tail,
            Center, 
            Head,
        }

		public StackWidget()
		{
			// Only an exact StackWidget calls Reset here; derived types skip it.
			if (GetType() == typeof(StackWidget))
			{
				Reset();
			}
		}

		[Widget.BindAttribute("stack_axis")]
		public StackAxis stackAxis { get; set; }
		
		[Widget.BindAttribute("stack_align")]
		public StackAlign stackAlign { get; set; }
		
		[Widget.BindAttribute("stack_spacing")]
		public int stackSpacing { get; set; }
		
		[Widget.BindAttribute("stack_resize")]
		public bool stackResize { get; set; }
		
		[Widget.BindAttribute("stack_disperse")]
		public bool stackDisperse { get; set; }
		
		public override string GetTypeName ()
		{
			return TypeName;
		}
		
		public override void OnUpdateState ()
		{
			_updateChildsState();
			if (stackResize)
			{
				// With no children the widget collapses to an empty size.
				if (ChildCount == 0)
				{
					mRect.Size = Geom2d.Vector.Empty;
				}
				else if (StackAxis.X == stackAxis)
				{
					Geom2d.Vector s = _getChildsSize();
					// Example: widths 20 and 30 with spacing 5 give a width of 20 + 30 + 5 = 55.
					mRect.Size = new Geom2d.Vector(s.X + stackSpacing * (ChildCount - 1), s.Y);
					_arrangeChilds(0, stackSpacing);
				}
				else
				{
					Geom2d.Vector s = _getChildsSize();
					mRect.Size = new Geom2d.Vector(s.X, s.Y + stackSpacing * (ChildCount - 1));
					_arrangeChilds(0, stackSpacing);
				}
				base.OnUpdateState();
			}
			else if (stackDisperse)
			{
				base.OnUpdateState();
				if (ChildCount != 0)
				{
					if (StackAxis.X == stackAxis)
					{
						// The gap is the free length shared among ChildCount - 1 slots. Example:
						// Width 100 and three children 20 wide give (100 - 60) / 2 = 20, placing
						// them at 0, 40 and 80. Math.Max keeps a single child from dividing by
						// zero.
						_arrangeChilds(0, (Width - _getChildsSize().X) / Math.Max(1, ChildCount - 1));
					}
					else
					{
						_arrangeChilds(0, (Height - _getChildsSize().Y) / Math.Max(1, ChildCount - 1));
					}
				}
			}
			else
			{
				base.OnUpdateState();
				if (ChildCount != 0)
				{
					if (StackAxis.X == stackAxis)
					{
						Geom2d.Vector stackSize = _getChildsSize() + new Geom2d.Vector(stackSpacing * (ChildCount - 1), 0);
						int startPos = _getStartPos(stackSize);
						_arrangeChilds(startPos, stackSpacing);
					}
					else
					{
						Geom2d.Vector stackSize = _getChildsSize() + new Geom2d.Vector(0, stackSpacing * (ChildCount - 1));
						int startPos = _getStartPos(stackSize);
						_arrangeChilds(startPos, stackSpacing);
					}
				}
			}
		}

		private void _updateChildsState()
		{
			if (ChildCount == 0)
				return;

			foreach (Widget w in mChilds)
				w.UpdateState(Widget.UpdateOptions.Force | Widget.UpdateOptions.SelfOnly);
		}

		/// <summary>
		/// Sums the children along the stack axis and takes the largest child across it. Example:
		/// for X, sizes 20x10 and 30x15 give (50, 15).
		/// </summary>
		private Geom2d.Vector _getChildsSize()
		{
			if (ChildCount == 0)
			{
				return Geom2d.Vector.Empty;
			}
			else if (StackAxis.X == stackAxis)
			{
				Geom2d.Vector childsSize = Geom2d.Vector.Empty;
				foreach (Widget w in mChilds)
				{
					childsSize.X += w.Width;
					if (childsSize.Y < w.Height)
					{
						childsSize.Y = w.Height;
					}
				}

				return childsSize;
			}
			else
			{
				Geom2d.Vector childsSize = Geom2d.Vector.Empty;
				foreach (Widget w in mChilds)
				{
					childsSize.Y += w.Height;
					if (childsSize.X < w.Width)
					{
						childsSize.X = w.Width;
					}
				}

				return childsSize;
			}
		}

		/// <summary>
		/// Tail returns 0. Head returns the leftover length so the stack ends flush at the far
		/// edge, and Center returns half of it. Example: Width 100 and a stack of 60 give 40 for
		/// Head and 20 for Center, using integer division.
		/// </summary>
		private int _getStartPos(Geom2d.Vector stackSize)
		{
			int startPos = 0;
			if (StackAlign.Tail != stackAlign)
			{
				if (StackAxis.X == stackAxis)
				{
					startPos = Width - stackSize.X;
				}
				else
				{
					startPos = Height - stackSize.Y;
				}

				if (StackAlign.Center == stackAlign)
				{
					startPos /= 2;
				}
			}

			return startPos;
		}

		private void _arrangeChilds(int startPos, int spacing)
		{
			if (ChildCount == 0)
				return;

			if (StackAxis.X == stackAxis)
			{
				foreach (Widget w in mChilds)
				{
					// Centres the child on the cross axis; a child larger than the widget gets a
					// negative offset.
					w.Position = new Geom2d.Vector(startPos, (Height - w.Height) / 2);
					startPos += w.Rect.Width + spacing;
				}
			}
			else
			{
				foreach (Widget w in mChilds)
				{
					w.Position = new Geom2d.Vector((Width - w.Width) / 2, startPos);
					startPos += w.Rect.Height + spacing;
				}
			}
		}
	}
}    
