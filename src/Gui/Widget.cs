/*
 * Builds a tree of UI nodes, each holding a rectangle relative to its parent, an ordered child
 * list, and world-space state derived from its ancestors. Reflection tables, cached per runtime
 * type, map string keys to fields and properties marked with BindWidget or BindAttribute. Property
 * setters only mark the subtree invalid. UpdateData and UpdateState later recompute the invalid
 * nodes top-down, rebuild and clip the image sequence, and push it to BatchedRender when the node
 * is in the render queue. Draw walks children first-to-last, threading a geometry id so each draw
 * places after the previous one, while HitTest walks last-to-first. Graying is a counter added
 * through the whole subtree, and the owning Form is assigned on attach and cleared on detach.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common;
using Gui.Interfaces;
using Graphics;
using Common.Logger;
using UnityEngine;

namespace Gui
{
	public class Widget : IAttributes
	{
		public const string TypeName = "widget";

		#region Private variables

		/// <summary>
		/// Both tables stay null until getBindings runs; while null, bindWidget and bindAttribute
		/// do nothing and the want methods return false.
		/// </summary>
		private WidgetBindings _widgetBindings = null;
		private AttributeBindings _attributeBindings = null;

		/// <summary>
		/// When true, UpdateState allocates and refreshes geometry; the InRenderQueue setter pushes
		/// the value down the whole subtree.
		/// </summary>
		protected Boolean mInRenderQueue;
		protected Boolean mIsMouseDown;
		protected Boolean mIsMouseOver;
		protected Boolean mHasFocus;
		[BindAttribute("want_focus")]
		protected Boolean mWantFocus;
		protected System.Object mTag;
		/// <summary>
		/// Graying nesting count: the widget counts as grayed only while this is above zero, and
		/// each child carries its parent's count added to its own.
		/// </summary>
		protected Int32 mGrayedTimes;

		/// <summary>
		/// Accumulated update delta; once it reaches 1 it is reset to 0 and OnTick runs, so any
		/// excess beyond 1 is dropped.
		/// </summary>
		private Single _onTickTimeAcc = 0;

		#endregion

		////////////////////////////////////////////////////////////////////////////////////////////////////

		#region User properties

		[BindAttribute("name")]
		protected String mName;
		private Widget mParent;
		[BindAttribute("rect")]
		protected Geom2d.Rect mRect = Geom2d.Rect.Empty;
		/// <summary>
		/// Added to the world position to form WorldOrigin, the point children's rectangles are
		/// offset from.
		/// </summary>
		protected Geom2d.Vector mOrigin = Geom2d.Vector.Empty;
		[BindAttribute("mouse_visible")]
		protected Boolean mMouseVisible = true;
		[BindAttribute("visible")]
		protected Boolean mVisible = true;
		[BindAttribute("enable")]
		protected Boolean mEnabled = true;
		[BindAttribute("clip")]
		protected Boolean mClip = true;
		/// <summary>
		/// Receives every attribute that the base SetAttribute does not accept.
		/// </summary>
		protected Dictionary<string, string> mUserAttrs = new Dictionary<string, string>();

		[BindAttribute("cursor")]
		protected string mCursorName = String.Empty;

		#endregion
		#region System properties

		/// <summary>
		/// Both dirty flags start true so the first UpdateState and UpdateData passes always run.
		/// </summary>
		protected Boolean mInvalid = true;
		protected Boolean mInvalidData = true;

		/// <summary>
		/// This widget's rectangle in world space, intersected with the clipping rectangle of the
		/// nearest ancestor whose Clip is set.
		/// </summary>
		protected Geom2d.Rect mWorldClippingRect = Geom2d.Rect.Empty;
		protected Geom2d.Vector mWorldPosition = Geom2d.Vector.Empty;
		protected Boolean mWorldVisible = true;
		protected Boolean mWorldEnabled = true;

		/// <summary>
		/// Cleared at the start of each state update, filled by OnUpdateSequence, then clipped and
		/// handed to BatchedRender.
		/// </summary>
		protected List<ImageRect> mSequence = new List<ImageRect>(1);

		/// <summary>
		/// When set, every state update shifts the widget so its world rectangle lies within
		/// Manager.Singleton.ScaledRect.
		/// </summary>
		[BindAttribute("ensure_visible")]
		public Boolean ensureVisible
		{
			get; private set;
		}

		#endregion
		#region Geometry properties

		/// <summary>
		/// -1 means no geometry is allocated; CreateGeometry and FreeGeometry move between the two
		/// states.
		/// </summary>
		private Int32 mGeometryID = -1;

		/// <summary>
		/// Order matters: Draw walks first-to-last, so later children draw after earlier ones, and
		/// HitTest walks last-to-first, so later children are hit first.
		/// </summary>
		protected LinkedList<Widget> mChilds = new LinkedList<Widget>();

		#endregion

		/// <summary>
		/// Force runs the update even when the widget is clean and leaves its dirty flag set
		/// afterwards; SelfOnly skips the recursion into children.
		/// </summary>
		[Flags]
		public enum UpdateOptions
		{
			Default = 0,
			Force = 1,
			SelfOnly = 2,
		}

		#region Bindings
		/// <summary>
		/// Marks a member that bindWidget assigns a Widget instance to, found by its key.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
		protected sealed class BindWidget : BindingAttribute
		{
			public BindWidget(string bindingKey)
			{
				this.bindingKey = bindingKey;
			}
		}
		/// <summary>
		/// Marks a member that bindAttribute fills by parsing a string into the member's type.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
		protected sealed class BindAttribute : BindingAttribute
		{
			public BindAttribute(string bindingKey)
			{
				this.bindingKey = bindingKey;
			}
		}

		/// <summary>
		/// Table from binding key to the BindWidget-marked member of one type, kept in a static
		/// cache so the reflection scan runs once per type.
		/// </summary>
		private sealed class WidgetBindings
		{
			private static Logger _Log = Logger.@get(typeof(WidgetBindings));
			private static Dictionary<Type, Dictionary<string, MarkedMember<BindWidget>>> _Cache = new Dictionary<Type, Dictionary<string, MarkedMember<BindWidget>>>();
			private Dictionary<String, MarkedMember<BindWidget>> _bindings;

			public WidgetBindings(Type type)
			{
				// A cached table is shared by every instance of the type.
				if (_Cache.ContainsKey(type))
				{
					_bindings = _Cache[type];
				}
				else
				{
					_bindings = new Dictionary<String, MarkedMember<BindWidget>>();
					foreach (var mm in MarkedMember<BindWidget>.GetMarkedMembers(type))
					{
						// Members with empty keys are skipped; when two members share a key, the
						// first one met is kept and the rest are logged.
						if (String.IsNullOrEmpty(mm.attribute.bindingKey))
						{
							_Log.Error("{0}.{1} binding attribute skipped. Empty binding key.", type, mm.member.Name);
						}
						else if (_bindings.ContainsKey(mm.attribute.bindingKey))
						{
							_Log.Error("{0}.{1} binding attribute skipped. Duplicate key \"{2}\".", type, mm.member.Name, mm.attribute.bindingKey);
						}
						else
						{
							_bindings.Add(mm.attribute.bindingKey, mm);
						}
					}
					// The table is cached even when empty, so types without bindings are not
					// scanned again.
					_Cache.Add(type, _bindings);
				}
			}

			public Boolean contains(String bindingKey)
			{
				return !String.IsNullOrEmpty(bindingKey) && !(_bindings.Count == 0) && _bindings.ContainsKey(bindingKey);
			}

			/// <summary>
			/// Every failure is logged rather than thrown, including reflection exceptions. The
			/// value is assigned unconverted, so it must already fit the member's type.
			/// </summary>
			public void bind(String bindingKey, object acceptor, object value)
			{
				if (String.IsNullOrEmpty(bindingKey))
				{
					_Log.Error("Failed to bind widget. Empty binding key.");
				}
				else if (acceptor == null)
				{
					_Log.Error("Failed to bind widget. Acceptor is null.");
				}
				else if (!contains(bindingKey))
				{
					_Log.Warn("Failed to bind widget. Binding key \"{0}\" not found.", bindingKey);
				}
				else
				{
					try
					{
						MarkedMember<BindWidget> mm = _bindings[bindingKey];
						if (mm.member.MemberType == MemberTypes.Field)
						{
							FieldInfo fi = (FieldInfo)mm.member;
							fi.SetValue(acceptor, value);
						}
						else if (mm.member.MemberType == MemberTypes.Property)
						{
							PropertyInfo pi = (PropertyInfo)mm.member;
							pi.SetValue(acceptor, value, null);
						}
						else
						{
							_Log.Error("Failed to bind widget \"{0}\". {1}.{2} must be a data member.", bindingKey, mm.member.ReflectedType, mm.member.Name);
						}
					}
					catch (Exception e)
					{
						_Log.Error("Failed to bind widget \"{0}\". {1}", bindingKey, e.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Same per-type cached table as WidgetBindings, but for BindAttribute members, whose
		/// values arrive as strings and are parsed before assignment.
		/// </summary>
		private sealed class AttributeBindings
		{
			private static Logger _Log = Logger.@get(typeof(AttributeBindings));
			private static Dictionary<Type, Dictionary<string, MarkedMember<BindAttribute>>> _Cache = new Dictionary<Type, Dictionary<string, MarkedMember<BindAttribute>>>();
			private Dictionary<String, MarkedMember<BindAttribute>> _bindings;

			public AttributeBindings(Type type)
			{
				if (_Cache.ContainsKey(type))
				{
					_bindings = _Cache[type];
				}
				else
				{
					_bindings = new Dictionary<String, MarkedMember<BindAttribute>>();
					foreach (var mm in MarkedMember<BindAttribute>.GetMarkedMembers(type))
					{
						if (String.IsNullOrEmpty(mm.attribute.bindingKey))
						{
							_Log.Error("{0}.{1} binding attribute skipped. Empty binding key.", type, mm.member.Name);
						}
						else if (_bindings.ContainsKey(mm.attribute.bindingKey))
						{
							_Log.Error("{0}.{1} binding attribute skipped. Duplicate key \"{2}\".", type, mm.member.Name, mm.attribute.bindingKey);
						}
						else
						{
							_bindings.Add(mm.attribute.bindingKey, mm);
						}
					}
					_Cache.Add(type, _bindings);
				}
			}

			public Boolean contains(String bindingKey)
			{
				return !String.IsNullOrEmpty(bindingKey) && !(_bindings.Count == 0) && _bindings.ContainsKey(bindingKey);
			}

			public void bind(String bindingKey, object acceptor, object value)
			{
				if (String.IsNullOrEmpty(bindingKey))
				{
					_Log.Error("Failed to bind attribute. Empty binding key.");
				}
				else if (acceptor == null)
				{
					_Log.Error("Failed to bind attribute \"{0}\". Acceptor is null.", bindingKey);
				}
				else if (!contains(bindingKey))
				{
					_Log.Warn("Failed to bind attribute. Binding key \"{0}\" not found.", bindingKey);
				}
				else
				{
					try
					{
						MarkedMember<BindAttribute> mm = _bindings[bindingKey];
						if (mm.member.MemberType == MemberTypes.Field)
						{
							FieldInfo fi = (FieldInfo)mm.member;
							// The value is cast to string, and Common.Convert.Parse turns it into
							// the field's type; a cast or parse error lands in the catch below.
							fi.SetValue(acceptor, Common.Convert.Parse(fi.FieldType, (string)value));
						}
						else if (mm.member.MemberType == MemberTypes.Property)
						{
							PropertyInfo pi = (PropertyInfo)mm.member;
							pi.SetValue(acceptor, Common.Convert.Parse(pi.PropertyType, (string)value), null);
						}
						else
						{
							_Log.Error("Failed to bind attribute\"{0}\". {1}.{2} must be a data member.", bindingKey, mm.member.ReflectedType, mm.member.Name);
						}
					}
					catch (Exception e)
					{
						_Log.Error("Failed to bind attribute \"{0}\". {1}", bindingKey, e.ToString());
					}
				}
			}
		}
		#endregion

		#region Constructor / destructor

		/// <summary>
		/// Bindings use GetType(), so they reflect the derived runtime type. Reset is called here
		/// only when the exact type is Widget; derived types do not get it from this constructor.
		/// </summary>
		public Widget()
		{
			getBindings();
			if (GetType() == typeof(Widget))
			{
				Reset();
			}
		}

		/// <summary>
		/// Builds each table at most once per instance, so calling it again does nothing.
		/// </summary>
		public void getBindings()
		{
			Type t = GetType();
			if (_widgetBindings == null)
			{
				_widgetBindings = new WidgetBindings(t);
			}
			if (_attributeBindings == null)
			{
				_attributeBindings = new AttributeBindings(t);
			}
		}

		public void bindWidget(String widgetName, Widget widget)
		{
			if (_widgetBindings != null)
			{
				_widgetBindings.bind(widgetName, this, widget);
			}
		}

		public void bindAttribute(String attributeName, String value)
		{
			if (_attributeBindings != null)
			{
				_attributeBindings.bind(attributeName, this, value);
			}
		}

		public Boolean wantAttribute(String attributeName)
		{
			return _attributeBindings != null && _attributeBindings.contains(attributeName);
		}

		public Boolean wantWidget(String widgetName)
		{
			return _widgetBindings != null && _widgetBindings.contains(widgetName);
		}

		public Boolean isInvalid
		{
			get { return mInvalid; }
		}

		public Boolean isInvalidData
		{
			get { return mInvalidData; }
		}

		/// <summary>
		/// BatchedRender.bFinalizing is true only while FreeGeometry runs from the finalizer and is
		/// set back to false afterwards.
		/// </summary>
		~Widget()
		{
			BatchedRender.bFinalizing = true;
			FreeGeometry();
			BatchedRender.bFinalizing = false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// These geometry setters call Invalidate only when the value actually changes, marking
		/// this widget and all descendants for the next UpdateState.
		/// </summary>
		public virtual Geom2d.Rect Rect
		{
			get { return mRect; }
			set
			{
				if (mRect != value)
				{
					mRect = value;
					Invalidate();
				}
			}
		}

		public virtual Geom2d.Vector Position
		{
			get { return mRect.Position; }
			set
			{
				if (mRect.Position != value)
				{
					mRect.Position = value;
					Invalidate();
				}
			}
		}

		public virtual Geom2d.Size Size
		{
			get { return mRect.Size; }
			set
			{
				if (mRect.Size != value)
				{
					mRect.Size = value;
					Invalidate();
				}
			}
		}

		public virtual Geom2d.Vector Origin
		{
			get { return mOrigin; }
			set
			{
				if (mOrigin != value)
				{
					mOrigin = value;
					Invalidate();
				}
			}
		}

		public virtual Int32 X
		{
			get { return mRect.X; }
			set
			{
				if (mRect.X != value)
				{
					mRect.X = value;
					Invalidate();
				}
			}
		}

		public virtual Int32 Y
		{
			get { return mRect.Y; }
			set
			{
				if (mRect.Y != value)
				{
					mRect.Y = value;
					Invalidate();
				}
			}
		}

		public virtual Int32 Width
		{
			get { return mRect.Width; }
			set
			{
				if (mRect.Width != value)
				{
					mRect.Width = value;
					Invalidate();
				}
			}
		}

		public virtual Int32 Height
		{
			get { return mRect.Height; }
			set
			{
				if (mRect.Height != value)
				{
					mRect.Height = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Leaving the queue frees this widget's geometry. The new value is then pushed to every
		/// child, so a whole subtree enters or leaves together.
		/// </summary>
		public Boolean InRenderQueue
		{
			get { return mInRenderQueue; }
			set
			{
				if (value != mInRenderQueue)
				{
					mInRenderQueue = value;
					if (!mInRenderQueue)
						FreeGeometry();
					for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
						node.Value.InRenderQueue = value;
				}
			}
		}

		/// <summary>
		/// Besides marking the subtree, a visibility change asks the manager to redo its layout.
		/// </summary>
		public Boolean Visible
		{
			get { return mVisible; }
			set
			{
				if (mVisible != value)
				{
					mVisible = value;
					Invalidate();
					Manager.Singleton.InvalidateLayout();
				}
			}
		}

		public Boolean Enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled != value)
				{
					mEnabled = value;
					Invalidate();
				}
			}
		}

		public Boolean MouseVisible
		{
			get { return mMouseVisible; }
			set
			{
				if (mMouseVisible != value)
				{
					mMouseVisible = value;
					Invalidate();
					Manager.Singleton.InvalidateLayout();
				}
			}
		}

		public Boolean Clip
		{
			get { return mClip; }
			set
			{
				if (mClip != value)
				{
					mClip = value;
					Invalidate();
				}
			}
		}

		public Boolean WantFocus
		{
			get { return mWantFocus; }
			set { mWantFocus = value; }
		}

		public Boolean HasFocus
		{
			get { return mHasFocus; }
		}

		public string CursorName
		{
			get { return mCursorName; }
			set { mCursorName = value; }
		}

		public System.Object Tag
		{
			get { return mTag; }
			set { mTag = value; }
		}

		public Dictionary<string, string> UserAttrs
		{
			get { return mUserAttrs; }
			set { mUserAttrs = value; }
		}

		public Geom2d.Rect WorldClippingRect
		{
			get { return mWorldClippingRect; }
		}

		public Geom2d.Rect LocalRect
		{
			get { return new Geom2d.Rect(0, 0, mRect.Width, mRect.Height); }
		}

		public Geom2d.Rect WorldRect
		{
			get { return new Geom2d.Rect(mWorldPosition.x, mWorldPosition.y, mRect.Width, mRect.Height); }
		}

		public Geom2d.Vector WorldPosition
		{
			get { return mWorldPosition; }
		}

		public Geom2d.Vector WorldOrigin
		{
			get { return mWorldPosition + mOrigin; }
		}

		public Boolean WorldVisible
		{
			get { return mWorldVisible; }
		}

		public Boolean WorldEnabled
		{
			get { return mWorldEnabled; }
		}

		public Boolean IsMouseDown
		{
			get { return mIsMouseDown; }
		}

		public Boolean IsMouseOver
		{
			get { return mIsMouseOver; }
		}

		public Widget Root
		{
			get { Widget widget = this; while (widget.Parent != null) widget = widget.Parent; return widget; }
		}

		public Form form
		{
			get; private set;
		}

		/// <summary>
		/// The setter is a counter step, not a flag: setting true twice needs two false sets before
		/// Grayed reads false again.
		/// </summary>
		public Boolean Grayed
		{
			get { return (mGrayedTimes > 0); }
			set
			{
				UpdateGrayingCounter(value ? 1 : -1);
			}
		}
		protected int BasicGeometryId
		{
			get { return mGeometryID; }
			set { mGeometryID = value; }
		}
		#endregion

		#region Methods

		public virtual string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Drops every current child, then deep-copies the source's children. Each copy is created
		/// with Activator.CreateInstance on the child's runtime type, which needs a parameterless
		/// constructor, and is then filled by its own Copy. Only name, rect, visibility, enabled,
		/// mouse visibility, cursor, focus wish and user attributes are copied. Returns this so it
		/// can be chained, as Clone does.
		/// </summary>
		public virtual Widget Copy(Widget source)
		{
			RemoveChilds(((Widget Child) => true), true);

			foreach (var child in source.mChilds)
				if (child != null)
				{
					Widget childCopy = Activator.CreateInstance(child.GetType()) as Widget;
					if (childCopy != null)
						AddChild(childCopy.Copy(child));
				}

			mName = source.Name;
			mRect = source.Rect;
			mVisible = source.Visible;
			mEnabled = source.Enabled;
			mMouseVisible = source.MouseVisible;
			mCursorName = source.CursorName;
			mWantFocus = source.WantFocus;

			mUserAttrs.Clear();
			foreach (KeyValuePair<string, string> kvp in source.UserAttrs)
				mUserAttrs.Add(kvp.Key, kvp.Value);

			Invalidate();
			return this;
		}

		/// <summary>
		/// Detaches all children and restores defaults, including a 32 by 32 rectangle at 0,0; the
		/// mouse state flags are cleared as well.
		/// </summary>
		public virtual void Reset()
		{
			RemoveAllChilds();

			mName = String.Empty;
			mRect.Set(0, 0, 32, 32);
			mVisible = true;
			mEnabled = true;
			mMouseVisible = true;
			mCursorName = String.Empty;
			mWantFocus = false;
			mUserAttrs.Clear();

			mIsMouseDown = false;
			mIsMouseOver = false;

			Invalidate();
		}

		public virtual Geom2d.Size GetActualSize()
		{
			return mRect.Size;
		}

		public virtual Geom2d.Rect getChildsRect()
		{
			return getChildsRect(false);
		}

		/// <summary>
		/// Returns the union of the children's rectangles in this widget's local space, or an empty
		/// rect when there are none. Each child's rect is shifted by Position plus Origin of every
		/// ancestor between it and this. For example, a grandchild at (5,5) whose parent sits at
		/// (10,10) with origin (2,0) contributes a rect at (17,15). The recursive form includes all
		/// descendants.
		/// </summary>
		public virtual Geom2d.Rect getChildsRect(bool recursive)
		{
			Geom2d.Rect result = Geom2d.Rect.Empty;

			ForEachChild(recursive, (Widget child) =>
			{
				Geom2d.Rect r = child.Rect;
				for (Widget p = child.Parent; p != null && p != this; p = p.Parent)
					r.Offset(p.Position + p.Origin);
				if (result.IsEmpty)
					result = r;
				else
					result.Union(r);
			});

			return result;
		}

		public virtual void SetActualSize()
		{
			Size = GetActualSize();
		}

		public virtual Widget Clone()
		{
			return new Widget().Copy(this);
		}

		/// <summary>
		/// Geometry is requested only once; the label combines type name, Name and hash code.
		/// </summary>
		public virtual void CreateGeometry()
		{
			if (BasicGeometryId == -1)
				BasicGeometryId = BatchedRender.Instance.RequestGeometryId(GetTypeName() + ":" + Name + "-" + GetHashCode());
		}

		public virtual void FreeGeometry()
		{
			if (BasicGeometryId != -1)
			{
				BatchedRender.Instance.FreeGeometryId(BasicGeometryId);
				BasicGeometryId = -1;
			}
		}

		/// <summary>
		/// Replaces the geometry's images with the current sequence at WorldRect, then darkens it
		/// by 0.5 when the widget is grayed.
		/// </summary>
		public virtual void UpdateGeometry()
		{
			if (BasicGeometryId != -1)
			{
				BatchedRender.Instance.SetImageRectList(BasicGeometryId, mSequence, WorldRect);
				if (Grayed)
					BatchedRender.Instance.AdjustColor(BasicGeometryId, new Color(0.5f, 0.5f, 0.5f));
			}
		}
		/// <summary>
		/// Runs only when the count crosses zero. The factors 0.5 and 2.0 are reciprocals, so
		/// graying then ungraying returns the multiplier to 1.
		/// </summary>
		public virtual void OnGrayingChanged(Boolean bNewGraying)
		{
			if (BasicGeometryId != -1)
			{
				float nMult = bNewGraying ? 0.5f : 2.0f;
				BatchedRender.Instance.AdjustColor(BasicGeometryId, new Color(nMult, nMult, nMult));
			}
		}
		/// <summary>
		/// Takes the owning form from the root if it is a Form, which assigns it to this whole
		/// subtree.
		/// </summary>
		public virtual void OnAddedToParent()
		{
			Manager.Singleton.InvalidateLayout();

			if (this.form == null)
			{
				var form = Root as Form;
				if (form != null)
				{
					_setForm(form);
				}
			}
		}

		/// <summary>
		/// OnAddedToForm fires only for widgets whose form was still null, but the walk always
		/// continues into every child.
		/// </summary>
		private void _setForm(Form form)
		{
			if (form == null)
			{
				throw new ArgumentNullException("form");
			}

			if (this.form == null)
			{
				this.form = form;
				OnAddedToForm();
			}

			foreach (var child in mChilds)
			{
				child._setForm(form);
			}
		}

		public virtual void OnAddedToForm()
		{
		}

		/// <summary>
		/// Makes the manager forget this widget, asks for a layout pass, and clears the form
		/// through the subtree.
		/// </summary>
		public virtual void OnRemovedFromParent()
		{
			Manager.Singleton.ForgetWidget(this, true);
			Manager.Singleton.InvalidateLayout();

			if (form != null)
			{
				_clearForm();
			}
		}

		private void _clearForm()
		{
			if (form != null)
			{
				form = null;
				OnRemovedFromForm();
			}

			foreach (var child in mChilds)
			{
				child._clearForm();
			}
		}

		public virtual void OnRemovedFromForm()
		{
		}
	    public virtual void OnChildAdded(Widget theWidget)
		{
		}

		public virtual void OnChildRemoved(Widget theWidget)
		{
		}

		/// <summary>
		/// Returns the geometry id that the next widget should be placed after; a widget without
		/// geometry passes the incoming id through, so the chain skips it.
		/// </summary>
		public virtual Int32 OnDraw(Int32 nPreviousGeometry)
		{
			if (mGeometryID != -1)
			{
				BatchedRender.Instance.PlaceAfter(mGeometryID, nPreviousGeometry);
				return mGeometryID;
			}
			return nPreviousGeometry;
		}

		public virtual void OnUpdate(Single theDelta)
		{
		}

		public virtual void OnTick()
		{

		}

		public virtual void OnUpdateData()
		{
		}

		public virtual void OnUpdateState()
		{
			UpdateWidgetState();
		}

		public virtual void OnUpdateSequence()
		{
		}

		public virtual void OnRelease()
		{
		}

		public virtual void OnFinalRemove()
		{
		}

		public virtual void GotFocus()
		{
			mHasFocus = true;
		}

		public virtual void LostFocus()
		{
			mHasFocus = false;
		}

		public virtual void MouseEnter()
		{
			mIsMouseOver = true;
		}

		public virtual void MouseLeave()
		{
			mIsMouseOver = false;
		}

		public virtual void MouseMove(Geom2d.Vector thePos)
		{
		}

		public virtual void MouseDrag(Geom2d.Vector thePos)
		{
		}

		/// <summary>
		/// Walks from this widget up to the nearest widget, itself included, that implements
		/// IMouseEventsSubscriber, and forwards only to that one. The position passed is thePos
		/// plus this widget's world position, not the subscriber's.
		/// </summary>
		public virtual void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			mIsMouseDown = true;
			for (var w = this; w != null; w = w.Parent)
			{
				var subscriber = w as IMouseEventsSubscriber;
				if (subscriber != null)
				{
					var widgetPosition = WorldPosition + thePos;
					subscriber.MouseButtonDown(theKey, widgetPosition);
					break;
				}
			}
		}

		public virtual void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, Int32 theClickCount)
		{
			for (var w = this; w != null; w = w.Parent)
			{
				var subscriber = w as IMouseEventsSubscriber;
				if (subscriber != null)
				{
					var widgetPosition = WorldPosition + thePos;
					subscriber.MouseButtonClick(theKey, widgetPosition, theClickCount);
					break;
				}
			}
		}

		public virtual void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
		{
			mIsMouseDown = false;
			for (var w = this; w != null; w = w.Parent)
			{
				var subscriber = w as IMouseEventsSubscriber;
				if (subscriber != null)
				{
					var widgetPosition = WorldPosition + thePos;
					subscriber.MouseButtonUp(theKey, widgetPosition);
					break;
				}
			}
		}

		public virtual void MouseWheel(Single theValue)
		{
		}

		/// <summary>
		/// Unhandled key events bubble up parent by parent until an override stops them or the root
		/// is reached.
		/// </summary>
		public virtual void KeyDown(KeyCode key)
		{
			if (Parent != null)
				Parent.KeyDown(key);
		}

		public virtual void KeyUp(KeyCode key)
		{
			if (Parent != null)
				Parent.KeyUp(key);
		}

		public virtual void KeyPress(KeyCode key)
		{
			if (Parent != null)
				Parent.KeyPress(key);
		}

		public virtual void KeyChar(Char input)
		{
			if (Parent != null)
				Parent.KeyChar(input);
		}

		public virtual string GetCursor()
		{
			return mCursorName;
		}

		/// <summary>
		/// Default accepts any point inside the clip rect; overrides can narrow the hit shape for
		/// HitTest.
		/// </summary>
		public virtual bool HitCheck(Geom2d.Vector thePos)
		{
			return true;
		}

		/// <summary>
		/// Marks this widget and every descendant, since world position, visibility and clipping
		/// all depend on ancestors.
		/// </summary>
		public void Invalidate()
		{
			mInvalid = true;

			foreach (var child in mChilds)
				child.Invalidate();
		}

		public void InvalidateData()
		{
			mInvalidData = true;
			mInvalid = true;

			foreach (var child in mChilds)
				child.InvalidateData();
		}

		/// <summary>
		/// Pre-order walk: the parent's geometry is placed first, then each child's subtree after
		/// the id returned by the previous sibling.
		/// </summary>
		public Int32 Draw(Render theRender, Int32 nPreviousGeometryId)
		{
			Int32 nPrevGeomId = OnDraw(nPreviousGeometryId);
			for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
				nPrevGeomId = node.Value.Draw(theRender, nPrevGeomId);
			return nPrevGeomId;
		}

		/// <summary>
		/// Children update last-to-first before this widget's own OnUpdate.
		/// </summary>
		public void Update(Single theDelta)
		{
			for (LinkedListNode<Widget> node = mChilds.Last; node != null; node = node.Previous)
				node.Value.Update(theDelta);
			OnUpdate(theDelta);

			//ticks
			_onTickTimeAcc += theDelta;
			if (_onTickTimeAcc >= 1)
			{
				_onTickTimeAcc = 0;
				OnTick();
			}
		}

		public void UpdateData()
		{
			UpdateData(UpdateOptions.Default);
		}
		/// <summary>
		/// Force reruns OnUpdateData and leaves the flag set. Children are called with Default
		/// options, so Force and SelfOnly are not passed down.
		/// </summary>
		public void UpdateData(UpdateOptions options)
		{
			if (mInvalidData || (options & UpdateOptions.Force) != 0)
			{
				OnUpdateData();
				mInvalidData = ((options & UpdateOptions.Force) != 0);
			}
			if ((options & UpdateOptions.SelfOnly) == 0)
			{
				foreach (var child in mChilds)
					child.UpdateData();
			}
		}

		public void UpdateState()
		{
			UpdateState(UpdateOptions.Default);
		}

		/// <summary>
		/// The dirty flag is cleared before OnUpdateState, and with Force it stays set. Children
		/// are updated after the parent, because the default OnUpdateState reads the parent's fresh
		/// world values. A widget that is hidden or fully clipped has its geometry freed instead of
		/// rebuilt.
		/// </summary>
		public void UpdateState(UpdateOptions options)
		{
			if (mInvalid || (options & UpdateOptions.Force) != 0)
			{
				mInvalid = ((options & UpdateOptions.Force) != 0);
				mSequence.Clear();

				OnUpdateState();

				if (mWorldVisible && !mWorldClippingRect.IsEmpty)
				{
					OnUpdateSequence();
					// Finds the nearest widget with Clip set, starting with this widget itself,
					// and clips the sequence to its world clipping rect.
					Widget w = this;
					while (w != null && !w.Clip) w = w.Parent;
					if (w != null)
						Sequencer.Clip(mSequence, w.WorldClippingRect);
					if (mInRenderQueue)
					{
						CreateGeometry();
						UpdateGeometry();
					}
				}
				else
				{
					FreeGeometry();
				}
			}

			if ((options & UpdateOptions.SelfOnly) == 0)
			{
				foreach (var child in mChilds)
					child.UpdateState(options);
			}
		}

		/// <summary>
		/// Rebuilds world values from the parent's, which must already be current. For example, a
		/// parent whose WorldOrigin is (100,50) with a child rect at (10,20) gives the child a
		/// world position of (110,70). Visible and enabled are ANDed down the chain.
		/// </summary>
		protected void UpdateWidgetState()
		{
			mWorldPosition = mRect.Position;
			mWorldClippingRect = mRect;
			mWorldVisible = mVisible;
			mWorldEnabled = mEnabled;
			if (mParent != null)
			{
				mWorldVisible = mWorldVisible && mParent.WorldVisible;
				mWorldEnabled = mWorldEnabled && mParent.WorldEnabled;
				mWorldPosition.Offset(mParent.WorldOrigin);
				mWorldClippingRect.Offset(mParent.WorldOrigin);
				// The search starts at the parent, so the widget's own Clip does not affect its
				// clipping rect, only its sequence.
				Widget w = mParent;
				while (w != null && !w.Clip) w = w.Parent;
				if (w != null)
					mWorldClippingRect = w.WorldClippingRect.Intersect(mWorldClippingRect);
			}
			if (ensureVisible)
				EnsureVisible();
			if (!mWorldVisible)
				FreeGeometry();
		}

		/// <summary>
		/// After detaching from its parent, the widget releases its children from the last one.
		/// Each child's Release detaches it from this widget, which shrinks the list and lets the
		/// loop end.
		/// </summary>
		public void Release()
		{
			OnRelease();
			if (mParent != null)
			{
				mParent.DetachChild(this);
			}
			while (mChilds.Count > 0)
			{
				// A child with a null parent would not detach itself and the loop would never end,
				// so its parent is set back to this first.
				if (mChilds.Last.Value.mParent == null)
				{
					Debug.LogError("Incorrect parent detected! Type=" + GetTypeName() + "; Name=" + Name);
					mChilds.Last.Value.mParent = this;
				}
				mChilds.Last.Value.Release();
			}
		}

		/// <summary>
		/// Computes the shift that moves the world rect inside the scaled view. For example, with a
		/// view right edge of 800 and a widget spanning x 790 to 830, offset.x becomes -30. The
		/// same shift is applied to both the local rect and the world position.
		/// </summary>
		public void EnsureVisible()
		{
			Geom2d.Vector offset = Geom2d.Vector.Empty;
			Geom2d.Rect view = Manager.Singleton.ScaledRect, wr = WorldRect;

			if (wr.pt00.x < view.pt00.x)
				offset.x += view.pt00.x - wr.pt00.x;
			if (wr.pt00.y < view.pt00.y)
				offset.y += view.pt00.y - wr.pt00.y;
			if (wr.pt11.x > view.pt11.x)
				offset.x -= wr.pt11.x - view.pt11.x;
			if (wr.pt11.y > view.pt11.y)
				offset.y -= wr.pt11.y - view.pt11.y;

			mRect.Offset(offset);
			mWorldPosition.Offset(offset);
			// The clipping rect is reset to the moved world rect, dropping any intersection with
			// ancestors.
			mWorldClippingRect = WorldRect;
		}

		/// <summary>
		/// One line per widget, each level indented 4 more spaces than its parent.
		/// </summary>
		public string PrintHierarhy(Int32 nPadding, Boolean bPrintGrayingStatus)
		{
			String s = new String(' ', nPadding) + "[" + GetTypeName() + ":\"" + Name + "\"]";
			s += "[GeometryId:" + mGeometryID + "]";

			if (bPrintGrayingStatus && Grayed)
			{
				s += " - Grayed";
			}

			s += "\n";
			nPadding += 4;

			for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
				if (node.Value != null)
					s += node.Value.PrintHierarhy(nPadding, bPrintGrayingStatus);

			return s;
		}

		#region IAttributes inplementation

		/// <summary>
		/// Names the base does not accept are stored as user attributes, so this always returns
		/// true.
		/// </summary>
		public override Boolean SetAttribute(String theName, String theValue)
		{
			if (base.SetAttribute(theName, theValue))
				return true;
			mUserAttrs[theName] = theValue;
			return true;
		}

		/// <summary>
		/// Falls back to the user attributes when the base does not know the name.
		/// </summary>
		public override Boolean GetAttribute(String theName, ref String theValue)
		{
			if (base.GetAttribute(theName, ref theValue))
				return true;
			String v = String.Empty;
			if (mUserAttrs.TryGetValue(theName, out v))
			{
				theValue = v;
				return true;
			}
			return false;
		}

		#endregion

		#region Security

		public String Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public Widget Parent
		{
			get { return mParent; }
			private set { mParent = value; }
		}

		public LinkedListNode<Widget> FirstChild
		{
			get { return mChilds.First; }
		}

		public LinkedListNode<Widget> LastChild
		{
			get { return mChilds.Last; }
		}

		public Int32 ChildCount
		{
			get { return mChilds.Count; }
		}

		public override String ToString()
		{
			return Name;
		}

		/// <summary>
		/// The new child takes on the parent's render-queue state and has the parent's graying
		/// count added to its own before its OnAddedToParent and the parent's OnChildAdded run.
		/// </summary>
		private void ProcessNewChildWidget(LinkedListNode<Widget> theWidgetNode)
		{
			theWidgetNode.Value.InRenderQueue = InRenderQueue;

			// The new child takes the graying count of its parent.
			if (mGrayedTimes != 0)
			{
				theWidgetNode.Value.UpdateGrayingCounter(mGrayedTimes);
			}

			theWidgetNode.Value.OnAddedToParent();
			OnChildAdded(theWidgetNode.Value);
			
			// Calls OnAddedToForm directly when the child is under a Form but its form was still
			// not set after OnAddedToParent.
			if(theWidgetNode.Value.Root as Form != null && theWidgetNode.Value.form == null)
			{
				theWidgetNode.Value.OnAddedToForm();
			}
		}

		/// <summary>
		/// Returns null for a null widget or one that already has a parent; otherwise appends it,
		/// so it draws last and is hit first.
		/// </summary>
		public LinkedListNode<Widget> AddChild(Widget theWidget)
		{
			if (theWidget == null || theWidget.Parent != null)
				return null;

			LinkedListNode<Widget> found = mChilds.Find(theWidget);
			if (found != null)
				return found;

			theWidget.mParent = this;
			LinkedListNode<Widget> node = mChilds.AddLast(theWidget);
			ProcessNewChildWidget(node);

			return node;
		}

		public T AddChild<T>(T widget)
			where T : Widget
		{
			return (T)AddChild((Widget)widget).Value;
		}

		public LinkedListNode<Widget> AddChildInStart(Widget theWidget)
		{
			if (theWidget == null || theWidget.Parent != null)
				return null;

			LinkedListNode<Widget> found = mChilds.Find(theWidget);
			if (found != null)
				return found;

			theWidget.mParent = this;
			LinkedListNode<Widget> node = mChilds.AddFirst(theWidget);
			ProcessNewChildWidget(node);

			return node;
		}

		/// <summary>
		/// Returns null when the widget is its own anchor or the anchor is not a direct child.
		/// </summary>
		public LinkedListNode<Widget> AddChildBefore(Widget theWidget, Widget theBeforeWidget)
		{
			if (theWidget == theBeforeWidget)
				return null;

			LinkedListNode<Widget> found = mChilds.Find(theBeforeWidget);
			if (found == null)
				return null;

			return AddChildBefore(theWidget, found);
		}

		public LinkedListNode<Widget> AddChildBefore(Widget theWidget, LinkedListNode<Widget> theBefore)
		{
			if (theWidget == null || theWidget.Parent != null)
				return null;

			LinkedListNode<Widget> found = mChilds.Find(theWidget);
			if (found != null)
				return found;

			theWidget.mParent = this;
			LinkedListNode<Widget> node = mChilds.AddBefore(theBefore, theWidget);
			ProcessNewChildWidget(node);

			return node;
		}

		public LinkedListNode<Widget> AddChildAfter(Widget theWidget, Widget theAfterWidget)
		{
			if (theWidget == theAfterWidget)
				return null;

			LinkedListNode<Widget> found = mChilds.Find(theAfterWidget);
			if (found == null)
				return null;

			return AddChildAfter(theWidget, found);
		}

		/// <summary>
		/// Skips past the run of siblings after the start widget whose exact type is T and inserts
		/// after the last of them. For example, with children A, T1, T2, B and start A, the widget
		/// lands between T2 and B. Subclasses of T end the run.
		/// </summary>
		public LinkedListNode<Widget> AddChildAfterLastOf<T>(Widget theWidget, Widget theStartWidget)
		{
			if (theWidget == theStartWidget)
				return null;

			LinkedListNode<Widget> found = mChilds.Find(theStartWidget);
			if (found == null)
				return null;

			LinkedListNode<Widget> next = found.Next;
			while (next != null)
			{
				if (next.Value.GetType() == typeof(T))
				{
					found = next;
					next = next.Next;
				}
				else
				{
					break;
				}
			}

			return AddChildAfter(theWidget, found);
		}

		public LinkedListNode<Widget> AddChildAfter(Widget theWidget, LinkedListNode<Widget> theAfter)
		{
			if (theWidget == null || theWidget.Parent != null)
				return null;

			LinkedListNode<Widget> foundWidget = mChilds.Find(theWidget);
			if (foundWidget != null)
				return foundWidget;

			theWidget.mParent = this;
			LinkedListNode<Widget> node = mChilds.AddAfter(theAfter, theWidget);
			ProcessNewChildWidget(node);

			return node;
		}

		/// <summary>
		/// Searches direct children only and returns the first node whose Name matches.
		/// </summary>
		public LinkedListNode<Widget> FindChild(String theName)
		{
			for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
				if (node.Value.Name == theName)
					return node;
			return null;
		}

		public LinkedListNode<Widget> FindChild(Widget theWidget)
		{
			return mChilds.Find(theWidget);
		}

		/// <summary>
		/// Depth-first pre-order search that includes this widget itself.
		/// </summary>
		public Widget FindWidget(String theName)
		{
			if (Name == theName)
				return this;

			for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
			{
				Widget w = node.Value.FindWidget(theName);
				if (w != null)
					return w;
			}
			return null;
		}

		/// <summary>
		/// Lazy pre-order walk over descendants only, excluding this widget; a null predicate
		/// yields nothing.
		/// </summary>
		public IEnumerable<T> FindWidgets<T>(Predicate<T> predicate)
			where T : Widget
		{
			if (predicate != null)
			{
				foreach (var child in mChilds)
				{
					if (child != null)
					{
						if (child is T && predicate((T)child))
						{
							yield return (T)child;
						}

						foreach (Widget widget in child.FindWidgets(predicate))
						{
							yield return (T)widget;
						}
					}
				}
			}
		}
		public IEnumerable<T> FindWidgets<T>()
			where T : Widget
		{
			return FindWidgets<T>(w => w != null);
		}

		/// <summary>
		/// Returns the first descendant in pre-order that is a T and passes the predicate, never
		/// this widget itself.
		/// </summary>
		public T FindWidget<T>(Predicate<T> predicate)
			where T : Widget
		{
			if (predicate != null)
			{
				foreach (var child in mChilds)
				{
					if (child != null)
					{
						if (child is T && predicate((T)child))
						{
							return (T)child;
						}

						var result = child.FindWidget(predicate);
						if (result != null)
						{
							return result;
						}
					}
				}
			}
			return null;
		}

		public Widget FindWidget(Predicate<Widget> predicate)
		{
			return FindWidget<Widget>(predicate);
		}

		/// <summary>
		/// Children are tested last-to-first and deepest first, so the topmost drawn widget wins.
		/// The point is checked against the world clipping rect, so thePos is in world coordinates.
		/// </summary>
		public Widget HitTest(Geom2d.Vector thePos)
		{
			for (LinkedListNode<Widget> node = mChilds.Last; node != null; node = node.Previous)
			{
				Widget w = node.Value.HitTest(thePos);
				if (w != null)
					return w;
			}

			if (WorldClippingRect.Contains10(thePos) && WorldVisible && MouseVisible && HitCheck(thePos))
				return this;

			return null;
		}

		/// <summary>
		/// Unlinks the child, clears its parent and form, and notifies both sides. It then
		/// subtracts the child's entire graying count, its own as well as inherited, and takes its
		/// subtree out of the render queue, which frees its geometry.
		/// </summary>
		public Widget DetachChild(LinkedListNode<Widget> theNode)
		{
			if (theNode == null)
				return null;
			Widget ret = theNode.Value;
			mChilds.Remove(theNode);
			ret.mParent = null;
			ret.OnRemovedFromParent();
			if (ret.form != null)
				ret.OnRemovedFromForm();
			OnChildRemoved(ret);
			if (ret.mGrayedTimes != 0)
				ret.UpdateGrayingCounter(-ret.mGrayedTimes);
			ret.InRenderQueue = false;

			return ret;
		}

		public Widget DetachChild(Widget theWidget)
		{
			return DetachChild(mChilds.Find(theWidget));
		}

		public Widget DetachChild(String theName)
		{
			return DetachChild(FindChild(theName));
		}

		public void DetachSelf()
		{
			if (mParent != null)
				mParent.DetachChild(this);
		}

		public void RemoveChild(LinkedListNode<Widget> theNode)
		{
			DetachChild(theNode);
		}

		public void RemoveChild(Widget theWidget)
		{
			DetachChild(theWidget);
		}

		public void RemoveChild(String theName)
		{
			DetachChild(theName);
		}

		/// <summary>
		/// Walks from the last child and reads Previous before removing, because a removed node no
		/// longer links to its neighbours.
		/// </summary>
		public void RemoveAllChilds()
		{
			LinkedListNode<Widget> node = mChilds.Last;
			LinkedListNode<Widget> next = null;
			while (node != null)
			{
				next = node;
				node = node.Previous;//next node may be deleted here
				RemoveChild(next);
			}
		}

		/// <summary>
		/// A matching child has its own matching descendants removed first and is then detached
		/// itself. Children that do not match are not searched, so recursion happens only inside
		/// matching children.
		/// </summary>
		public void RemoveChilds(Predicate<Widget> predicate, Boolean recursive)
		{
			LinkedListNode<Widget> node = mChilds.First;
			LinkedListNode<Widget> next = null;
			while (node != null)
			{
				next = node;
				node = node.Next;
				if (next.Value != null && predicate(next.Value))
				{
					if (recursive && next.Value.mChilds.Count > 0)
						next.Value.RemoveChilds(predicate, recursive);
					RemoveChild(next);
				}
			}
		}

		/// <summary>
		/// Post-order: with recursion on, a child's descendants receive the action before the child
		/// itself.
		/// </summary>
		public void ForEachChild(Boolean recursive, Action<Widget> action)
		{
			if (action == null)
				return;

			foreach (Widget child in mChilds)
			{
				if (child != null)
				{
					if (recursive)
						child.ForEachChild(recursive, action);

					action(child);
				}
			}
		}

		/// <summary>
		/// OnGrayingChanged fires only when the count crosses zero; going from 1 to 2 does not fire
		/// it, while going from 1 to 0 fires it with false. The same delta is applied to every
		/// descendant.
		/// </summary>
		private void UpdateGrayingCounter(Int32 nChangeValue)
		{
			var bWasGrayed = mGrayedTimes > 0;

			mGrayedTimes += nChangeValue;

			var bNowGrayed = mGrayedTimes > 0;

			if (bWasGrayed != bNowGrayed)
			{
				OnGrayingChanged(bNowGrayed);
			}

			for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
			{
				node.Value.UpdateGrayingCounter(nChangeValue);
			}
		}
		#endregion

		#endregion
	}
}
