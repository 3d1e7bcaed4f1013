/*
 * Keeps the active forms in a list ordered bottom to top, routes mouse, touch and keyboard input
 * to their widgets, and tracks which widget is hovered, pressed, clicked and focused. ActivateForm
 * creates a form through Factory, resolves its layout file through DescriptionManager for the
 * current platform, social network, resolution and device, builds its widget tree from XML, and
 * appends it as the topmost form. Hit testing walks from the topmost form downward and stops at
 * the first modal form. When a form is removed, ForgetWidget clears any state that points into it,
 * and an optional listener delegate receives ManagerEvent notifications. Parsed XML trees are
 * cached by widget type and text asset.
 */
namespace Gui
{
	using Graphics;
	using Geom2d;
	using Gui.Interfaces;
	using System.Text;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class Manager
	{
		#region Members

		/// <summary>
		/// First is the bottom form and is drawn first; Last is the topmost form and is hit-tested
		/// first.
		/// </summary>
		protected LinkedList<FormData> mForms; // only forms
		protected Vector mMousePos = new Vector();
		/// <summary>
		/// Widget under the pointer; it receives MouseMove and changes the cursor on enter.
		/// </summary>
		protected Widget mOverWidget;
		protected Form mOverForm;
		/// <summary>
		/// Widget pressed and not yet released; it receives drags and the matching button-up event.
		/// </summary>
		protected Widget mLastDownWidget;
		/// <summary>
		/// Receives wheel and key events; changed only through SetFocus so that LostFocus and
		/// GotFocus stay paired.
		/// </summary>
		protected Widget mFocusWidget;
		/// <summary>
		/// Widget hovered at the last press; it receives the click event.
		/// </summary>
		protected Widget mClickWidget;
		/// <summary>
		/// Copy of the focus widget taken only in MouseFocusEx; TouchScroll starts its search from
		/// here.
		/// </summary>
		private Widget mFocusWidgetEx;

		/// <summary>
		/// Prefixes prepended to the resolved form and widget file names when layouts are loaded.
		/// </summary>
		protected string mFromPath = string.Empty;
		protected string mWidgetPath = string.Empty;

		protected Size mScreenSize;
		/// <summary>
		/// Multiplies raw mouse positions and the screen size; starts at 1.
		/// </summary>
		protected float mScaleFactor;

		protected bool mFullScreen;
		protected bool mTouchScrolling;

		private ManagerListener mListener;

		//dirty layout flag
		protected bool mInvalidLayout;
		#endregion Members

		#region Properties

		public string FormPath
		{
			get
			{
				return mFromPath;
			}
			set
			{
				mFromPath = value;
			}
		}

		public string WidgetPath
		{
			get
			{
				return mWidgetPath;
			}
			set
			{
				mWidgetPath = value;
			}
		}

		public bool IsMouseOverWidget
		{
			get
			{
				return mOverWidget != null;
			}
		}

		public Size ScreenSize
		{
			get
			{
				return mScreenSize;
			}
		}

		public Size ScaledSize
		{
			get
			{
				return mScreenSize * mScaleFactor;
			}
		}

		public Geom2d.Rect ScreenRect
		{
			get
			{
				return new Geom2d.Rect(Vector.Empty, ScreenSize);
			}
		}

		public Geom2d.Rect ScaledRect
		{
			get
			{
				return new Geom2d.Rect(Vector.Empty, ScaledSize);
			}
		}


		public float ScaleFactor
		{
			get
			{
				return mScaleFactor;
			}
		}


		public bool FullScreen
		{
			get
			{
				return mFullScreen;
			}
		}

		public Widget focusedWidget
		{
			get
			{
				return mFocusWidgetEx;
			}
		}

		public Widget OverWidget
		{
			get
			{
				return mOverWidget;
			}
		}

		public Widget touchedWidget
		{
			get
			{
				// The hovered widget is reported only while Unity counts at least one active
				// touch.
				return Input.touchCount > 0 ? mOverWidget : null;
			}
		}

		public Vector MousePosition
		{
			get
			{
				return mMousePos;
			}
		}

		public Vector ScaledMousePosition
		{
			get
			{
				return mMousePos * ScaleFactor;
			}
		}


		public ManagerListener Listener
		{
			get
			{
				return mListener;
			}
			set
			{
				mListener = value;
			}
		}


		public bool TouchScrolling
		{
			get
			{
				return mTouchScrolling;
			}
			set
			{
				mTouchScrolling = value;
			}
		}



		#endregion
		public static readonly Manager Singleton = new Manager();

		#region Functional Methods
		protected Manager()
		{
			mForms = new LinkedList<FormData>();
			mScreenSize = Size.Empty;
			mScaleFactor = 1.0f;
			mOverWidget = null;
			mOverForm = null;
		}

		//invalidateLayout from manager
		public void InvalidateLayout()
		{
			this.mInvalidLayout = true;
		}

		//updating FormData.Form with forms
		public void Update(float theDelta)
		{
			// Per-frame Update runs from the top form down, while UpdateState and UpdateData run
			// from the bottom form up.
			for (LinkedListNode<FormData> it = mForms.Last; it != null; it = it.Previous)
			{
				it.Value.Form.Update(theDelta);
			}
		}

		public void UpdateState()
		{
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				it.Value.Form.UpdateState();
			}
		}

		public void UpdateData()
		{
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				it.Value.Form.UpdateData();
			}
		}

		public void CheckScreenResolution(Size size, float scale)
		{
			// Exact comparison of both values; when nothing changed, no event is sent and no form
			// is invalidated.
			if (mScreenSize == size && mScaleFactor == scale)
			{
				return;
			}

			mScreenSize = size;
			mScaleFactor = scale;

			if (mListener != null)
			{   //send message
				// The listener is told before the forms are invalidated.
				mListener(this, ManagerEvent.ScreenResoulution, null, null);
			}

			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				FormData formdata = it.Value;
				formdata.Form.Invalidate();
			}
		}

		public void CheckScreenMode(bool theFullScreen)
		{
			// Only a real change is stored and reported; the listener receives the new mode as its
			// first argument.
			if (mFullScreen == theFullScreen)
			{
				return;
			}

			mFullScreen = theFullScreen;

			if (mListener != null)
			{
				mListener(this, ManagerEvent.ScreenMode, theFullScreen, null);
			}
		}

		//paint forms ,paint from button to top
		public void Draw(Render theRender)
		{
			// A layer value is threaded through the forms bottom to top: each Draw gets the
			// previous form's return value, starting from -1. The listener gets Render after all
			// forms are drawn.
			int theLayer = -1;
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				FormData inFormData = it.Value;
				theLayer = inFormData.Form.Draw(theRender, theLayer);
			}
			//send message
			if (mListener != null)
			{
				mListener(this, ManagerEvent.Render, theRender, null);
			}
		}

		#endregion
		#region Forms Methods
		//form methods
		public Form FindForm(string theName)
		{
			// Returns the first form with that name, searching from the bottom, or null.
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				if (it.Value.Form.Name != theName)
				{
					continue;
				}
				return it.Value.Form;
			}
			return null;
		}

		public LinkedListNode<FormData> FindForm(Form theForm)
		{
			// Compares by reference and returns the list node, which DeactivateForm needs.
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				if (it.Value.Form != theForm)
				{
					continue;
				}
				return it;
			}
			return null;
		}
		public bool ContainForm(Form theForm)
		{
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				if (it.Value.Form != theForm)
				{
					continue;
				}
				return true;
			}
			return false;
		}

		public Form ActivateForm(string theName)
		{
			return ActivateForm(theName, false, false);
		}

		public Form ActivateForm(string theName, bool theModal)
		{
			return ActivateForm(theName, theModal, false);
		}

		public Form ActivateForm(string theName, bool theModal, bool theToolForm)
		{
			// Activating a non-tool form first closes every tool form; activating a tool form
			// keeps the others open.
			if (!theToolForm)
			{
				DeactivateToolFroms();
			}

			// check if we already exist form with such name
			Form existingForm = FindForm(theName);
			// A form with the same name is returned as it is: it is not moved to the top and its
			// modal and tool flags stay unchanged.
			if (existingForm != null)
			{
				return existingForm;
			}

			// create new form
			Form theForm = Factory.Singleton.CreateForm(theName);
			// Factory can return null for a name it doesn't know; that null is passed back and
			// nothing is added.
			if (theForm == null)
			{
				return theForm;
			}
			//form begin initialize

			theForm.Name = theName;
			string theFormFilePath = theName;
			Description desc = DescriptionManager.Singleton.GetFormDescription(theName);
			if (desc != null)
			{
				// A non-empty file name from the description replaces the form name; the path
				// loaded is mFromPath plus that name.
				theFormFilePath = desc.GetFileName(GetPlatform(), GetSocialNetwork(), FindBestResolution(), GetDevice());
				if (string.IsNullOrEmpty(theFormFilePath))
					theFormFilePath = theName;
			}
			LoadWidget(theForm, mFromPath + theFormFilePath);

			theForm.BindWidgets(theForm);
			// A modal form clears hover, press, click and focus state before it is appended.
			if (theModal)
			{ // reset state
				ResetState();
			}
			// Appended last, so the new form is drawn on top and hit-tested first.
			mForms.AddLast(new FormData(theForm, theModal, theToolForm));
			theForm.InRenderQueue = true;
			// Focus is taken only if the form asks for it; Invalidate and OnActivate run after the
			// form is in the list.
			if (theForm.WantFocus)
			{
				SetFocus(theForm);
			}
			theForm.Invalidate();
			theForm.OnActivate();
			return theForm;
		}

		public bool DeactivateForm(string theName)
		{
			Form theForm = FindForm(theName);
			return DeactivateForm(theForm);
		}

		public bool DeactivateForm(Form theForm)
		{
			// A null form, or one not in the active list, returns false and changes nothing.
			if (theForm == null || !ContainForm(theForm))
			{
				return false;
			}

			LinkedListNode<FormData> theNode = FindForm(theForm);
			// close forms
			if (!theNode.Value.Tool)
			{
				// Closing a non-tool form also closes every tool form; closing a tool form removes
				// only that form.
				DeactivateToolFroms();
			}
			DeactivateForm(theNode);
			return true;
		}

		protected bool DeactivateForm(LinkedListNode<FormData> theNode)
		{
			// Order: note whether focus lies in this form, forget the state of the form and all
			// its descendants, call OnDeactivate and Release, remove it from the list, move focus
			// if needed, and call OnFinalRemove last.
			if (theNode == null)
			{
				return false;
			}
			// check if we should change focus
			bool shouldChangeFocus = mFocusWidget != null && mFocusWidget.Root == theNode.Value.Form;
			// reset state if widget deactivates
			ForgetWidget(theNode.Value.Form, true);
			theNode.Value.Form.OnDeactivate();
			theNode.Value.Form.Release();
			// finally remove from active list
			mForms.Remove(theNode.Value);
			theNode.Value.Form.InRenderQueue = false;
			// Focus moves to the new topmost form only if focus was inside the removed form and
			// that top form wants focus; otherwise no new focus is set here.
			if (shouldChangeFocus && mForms.Last != null && mForms.Last.Value.Form.WantFocus)
			{
				// take focus from top top of form
				SetFocus(mForms.Last.Value.Form);
			}
			theNode.Value.Form.OnFinalRemove();
			return true;
		}

		// deactivate all forms
		public bool DeactivateAllForms()
		{
			// Each call removes the current first entry, so the loop ends once the list is empty.
			while (mForms.First != null)
			{
				DeactivateForm(mForms.First);
			}
			return true;
		}

		public bool DeactivateFormsByCondition(Predicate<Form> condition)
		{
			if (condition != null)
			{
				// Matches are copied into a separate list first so that mForms is not changed
				// while foreach is enumerating it.
				LinkedList<FormData> list = new LinkedList<FormData>();
				foreach (FormData fd in mForms)
				{
					if (condition(fd.Form))
						list.AddLast(fd);
				}

				while (list.First != null)
				{
					UnityEngine.Debug.Log("DeactivateName = " + list.First.Value.Form.Name);
					// DeactivateForm removes the entry from mForms by its FormData value, so a
					// node from the copy is enough to find it.
					DeactivateForm(list.First);
					list.RemoveFirst();
				}
				return true;
			}
			return false;
		}

		public Form ActivateToolForm(string theName)
		{
			return ActivateForm(theName, false, true);
		}

		public void DeactivateToolFroms()
		{
			// The next node is captured before any removal, because deactivating a form unlinks
			// its node.
			LinkedListNode<FormData> theNode = mForms.First;
			LinkedListNode<FormData> tempNode = null;
			while (theNode != null)
			{
				tempNode = theNode;
				theNode = theNode.Next;
				if (tempNode.Value.Tool)
				{
					DeactivateForm(tempNode);
				}
			}
		}


		#endregion Forms

		#region Mouse Methods

		public void UpdateMousePosition(Vector position)
		{
			// Runs on a position change or after InvalidateLayout; a dirty layout on its own
			// recomputes hover without sending MouseMove.
			bool posChanged = mMousePos != position;

			if (posChanged || mInvalidLayout)
			{
				mInvalidLayout = false;
				mMousePos = position;
				RehupMouse();

				if (posChanged)
				{
					MouseMove(position);
				}
			}
		}

		protected void RehupMouse()
		{
			Form theForm = null;
			Widget theWidget = null;
			// The hit test starts from the topmost form.
			HitTest(mForms.Last, out theForm, out theWidget);
			// Leave and enter events are sent for the form before the widget, always to the old
			// target first and then to the new one.
			if (mOverForm != theForm)
			{ // mouse leaves widget

				Form aOldOverForm = mOverForm;
				mOverForm = theForm;
				if (aOldOverForm != null)
				{
					aOldOverForm.FormMouseLeave();
				}
				if (theForm != null)
				{
					theForm.FormMouseEnter();
				}
				// send message
				if (mListener != null)
				{
					mListener(this, ManagerEvent.OverFormChanged, mOverForm, aOldOverForm);
				}
			}
			if (mOverWidget != theWidget)
			{ // mouse leaves widget

				Widget theOldOverWidget = mOverWidget;
				mOverWidget = theWidget;
				if (theOldOverWidget != null)
				{
					theOldOverWidget.MouseLeave();
				}
				if (theWidget != null)
				{
					// The cursor is updated before MouseEnter is called on the new widget.
					UpdateCursor(theWidget); // update Widget cursor
					theWidget.MouseEnter();
				}
				// send message
				if (mListener != null)
				{
					mListener(this, ManagerEvent.OverWidgetChanged, mOverWidget, theOldOverWidget);
				}
			}
		}

		//according mouse position checking out Object
		protected bool HitTest(LinkedListNode<FormData> theNode, out Form theForm, out Widget theWidget)
		{
			// Returns on the first form, from the top down, whose HitTest yields a widget. A modal
			// form with no hit ends the search, so forms below it can't be hovered. The scaled
			// mouse position is used.
			for (; theNode != null; theNode = theNode.Previous)
			{
				theForm = theNode.Value.Form;
				theWidget = theForm.HitTest(ScaledMousePosition);
				if (theWidget != null)
				{
					return true;
				}
				if (theNode.Value.Modal)
				{ // check only modal forms
					break;
				}
			}
			theForm = null;
			theWidget = null;
			return false;
		}
		//from theWidget from bottom find out first CursorWidget
		//set the CorresponCursor of relative GrphicsPath
		public void UpdateCursor(Widget theWidget)
		{
			// Climbs the parent chain until a widget has a non-empty cursor name; if none is
			// found, the cursor is left unchanged.
			for (; theWidget != null && theWidget.GetCursor() == string.Empty; theWidget = theWidget.Parent)
			{
			}
			if (theWidget != null)
			{
				CursorManager.Singleton.SetCursor(theWidget.GetCursor());
			}
		}

		public void UpdateCursor()
		{
			UpdateCursor(mOverWidget);
		}

		//after OverWidget exchange call this function
		public bool SetCursor(Widget theOverWidget, string theCursor)
		{
			// Only the widget currently hovered can change the cursor; any other caller gets
			// false.
			if (mOverWidget != theOverWidget)
			{
				return false;
			}

			CursorManager.Singleton.SetCursor(theCursor);
			return true;
		}

		// forget state of the widget
		// recursive parameter for internal use only
		public void ForgetWidget(Widget theWidget, bool theRecursive)
		{
			if (theWidget == null)
			{
				return;
			}
			// forget all children recursively
			for (LinkedListNode<Widget> nodes = theWidget.LastChild; nodes != null && theRecursive; nodes = nodes.Previous)
			{
				ForgetWidget(nodes.Value, theRecursive);
			}

			if (mOverWidget == theWidget)
			{
				mOverWidget.MouseLeave();
				mOverWidget = null;
			}
			// The hovered form is compared with the widget as well, so passing a Form also clears
			// the form-level hover state.
			if (mOverForm == theWidget)
			{
				mOverForm.FormMouseLeave();
				mOverForm = null;
			}
			if (mLastDownWidget == theWidget)
			{
				mLastDownWidget = null;
			}
			if (mClickWidget == theWidget)
			{
				mClickWidget = null;
			}
			if (mFocusWidget == theWidget)
			{
				SetFocus((Widget)null);
			}
		}

		// forget all state in manager
		public void ResetState()
		{
			// Clears every tracked field whatever it points to; leave callbacks still fire and
			// focus is dropped through SetFocus.
			if (mOverWidget != null)
			{
				mOverWidget.MouseLeave();
				mOverWidget = null;
			}
			if (mOverForm != null)
			{
				mOverForm.FormMouseLeave();
				mOverForm = null;
			}
			if (mLastDownWidget != null)
			{
				mLastDownWidget = null;
			}
			if (mClickWidget != null)
			{
				mClickWidget = null;
			}
			if (mFocusWidget != null)
			{
				SetFocus((Widget)null);
			}
		}

		public void MouseMove(Vector position)
		{   //already get Object
			// Positions are multiplied by the scale factor, and each widget receives the position
			// minus its WorldPosition; the listener gets the scaled position.
			position *= mScaleFactor;
			// send message to widgets
			if (mOverWidget != null)
			{
				mOverWidget.MouseMove(position - mOverWidget.WorldPosition);
			}
			if (mLastDownWidget != null)
			{
				mLastDownWidget.MouseDrag(position - mLastDownWidget.WorldPosition);
			}
			// send message to manager listener
			if (mListener != null)
			{
				mListener(this, ManagerEvent.MouseMove, position, null);
			}
		}
		//button has been pushed down
		public void MouseButtonDown(KeyCode keyCode, Vector position)
		{
			position *= mScaleFactor;

			LinkedListNode<FormData> aMouseOverFormNode = FindForm(mOverForm);

			// A press on a non-tool form closes the tool forms when that form's
			// NeedRemoveToolFormsOnMouseButtonDown returns true.
			if (aMouseOverFormNode != null && !aMouseOverFormNode.Value.Tool && (aMouseOverFormNode.Value.Form.NeedRemoveToolFormsOnMouseButtonDown(keyCode, position)))
			{ //the button  click out of boundary of form remove popup form
				DeactivateToolFroms();
			}
			// set focus on widget ,and on its parent to the root
			if (mOverWidget != null)
			{
				// Focus goes to the hovered widget if it wants focus, otherwise to its nearest
				// ancestor that does; if none does, focus is unchanged.
				if (mOverWidget.WantFocus)
				{
					SetFocus(mOverWidget);
				}
				else
				{
					//from mOverWidget seek out first parent  WantFocus set it as focus
					Widget theTopWidget = mOverWidget.Parent;
					for (; theTopWidget != null && !theTopWidget.WantFocus; theTopWidget = theTopWidget.Parent)
					{ }
					if (theTopWidget != null)
					{
						SetFocus(theTopWidget);
					}
				}
			}
			// remember click target
			mClickWidget = mOverWidget;
			// The click target is replaced on every press, even with null. The down widget is set
			// only when none is pending, so a second press while one is held sends no
			// MouseButtonDown and doesn't redirect the later up event.
			if (mOverWidget != null && mLastDownWidget == null)
			{
				// save last down widget for correct up event processing
				mLastDownWidget = mOverWidget;
				// send message to widget
				mOverWidget.MouseButtonDown(keyCode, position - mOverWidget.WorldPosition);
			}
			// send message to manager listener
			if (mListener != null)
			{
				mListener(this, ManagerEvent.MouseButtonDown, keyCode, position);
			}
		}

		public void MouseFocusEx()
		{
			MouseFocus();
			// mFocusWidgetEx changes only here, so TouchScroll follows focus as it was at the last
			// MouseFocusEx call rather than later SetFocus calls.
			mFocusWidgetEx = this.mFocusWidget;
		}

		public void MouseFocus()
		{
			// Same focus choice as in MouseButtonDown, but with no press, click or listener side
			// effects.
			if (mOverWidget != null)
			{
				if (mOverWidget.WantFocus)
				{
					SetFocus(mOverWidget);
				}
				else
				{
					//from mOverWidget seek out first parent  WantFocus set it as focus
					Widget theTopWidget = mOverWidget.Parent;
					for (; theTopWidget != null && !theTopWidget.WantFocus; theTopWidget = theTopWidget.Parent)
					{ }
					if (theTopWidget != null)
					{
						SetFocus(theTopWidget);
					}
				}
			}
		}
		//just send message to widget
		public void MouseButtonClick(KeyCode keyCode, Vector position, int clickCount)
		{
			position *= mScaleFactor;
			// send message to clicked widget
			if (mClickWidget != null)
			{
				// The click goes to the widget that was hovered at the last press, not to the
				// widget hovered now.
				mClickWidget.MouseButtonClick(keyCode, position - mClickWidget.WorldPosition, clickCount);
			}
		}

		public void MouseButtonUp(KeyCode theKey, Vector thePos)
		{
			thePos *= mScaleFactor;
			// send message to last down widget
			if (mLastDownWidget != null)
			{
				// thePos is multiplied by mScaleFactor here, like in the other mouse handlers,
				// so the widget gets it in scaled coordinates.
				mLastDownWidget.MouseButtonUp(theKey, thePos - mLastDownWidget.WorldPosition);
				// Cleared after the up event so the next press can record a new down widget.
				mLastDownWidget = null;
			}

			// send message to manager listener
			if (mListener != null)
			{
				mListener(this, ManagerEvent.MouseButtonUp, theKey, thePos);
			}
		}

		public void TouchScroll(Vector positionDelta)
		{
			positionDelta *= mScaleFactor;

			// send message to focused widget
			for (Widget aWidget = mFocusWidgetEx; aWidget != null; aWidget = aWidget.Parent)
			{
				ITouchScrollWidget scrollWidget = aWidget as ITouchScrollWidget;
				if (scrollWidget != null)
				{
					scrollWidget.OnTouchScroll(positionDelta);
					break;
				}
			}
		}


		#endregion mouse

		#region Keyboard Methods

		// pop mouse wheel event
		public void MouseWheel(float theValue)
		{
			// Wheel and key events go only to mFocusWidget; with no focus they are dropped.
			if (mFocusWidget != null)
			{
				mFocusWidget.MouseWheel(theValue);
			}
		}
		// pop key down event
		public void KeyDown(KeyCode theKey)
		{
			if (mFocusWidget != null)
			{
				mFocusWidget.KeyDown(theKey);
			}
		}
		// pop key up event
		public void KeyUp(KeyCode theKey)
		{
			if (mFocusWidget != null)
			{
				mFocusWidget.KeyUp(theKey);
			}
		}
		// pop key press event
		public void KeyPress(KeyCode theKey)
		{
			if (mFocusWidget != null)
			{
				mFocusWidget.KeyPress(theKey);
			}
		}

		public void KeyChar(char theChar)
		{
			if (mFocusWidget != null)
			{
				mFocusWidget.KeyChar(theChar);
			}
		}

		// set focus to a Widget
		public void SetFocus(Widget theWidget)
		{
			// Setting the same widget again does nothing; otherwise the old widget gets LostFocus
			// before the new one gets GotFocus, and null simply clears focus.
			if (mFocusWidget == theWidget)
			{
				return;
			}
			// call lost focus to previous focused Widget
			if (mFocusWidget != null)
			{
				mFocusWidget.LostFocus();
				mFocusWidget = null;
			}
			mFocusWidget = theWidget;
			// call got focus to new focused Widget
			if (mFocusWidget != null)
			{
				mFocusWidget.GotFocus();
			}
		}

		public Form GetFocusForm()
		{
			if (mFocusWidget != null)
			{
				// Returns null when the focused widget's root is not a Form.
				return mFocusWidget.Root as Form;
			}
			return null;
		}

		public bool IsFocusedChild(Widget theWidget)
		{
			// True when theWidget is the focused widget or one of its ancestors.
			Widget aWidget = mFocusWidget;
			while (aWidget != null)
			{

				if (aWidget == theWidget)
				{
					return true;
				}
				aWidget = aWidget.Parent;
			}
			return false;
		}

		#endregion key

		#region descriptions
		public Resolution FindBestResolution()
		{
			// A forced resolution overrides everything; otherwise the choice comes from the scaled
			// screen size.
			if (mForcedResolution != Resolution.RES_ANY)
				return mForcedResolution;
			int nWidth = ScaledSize.width;
			int nHeight = ScaledSize.height;
			return FindBestResolution(nWidth, nHeight);
		}

		public static Resolution FindBestResolution(int nWidth, int nHeight)
		{
			// Both dimensions must meet a tier. For example, 1280x720 gives RES_1280x800, 1280x700
			// fails the first test and gives RES_1024x600, and 1000x600 gives RES_800x480.
			if (nWidth >= 1280 && nHeight >= 720)
				return Resolution.RES_1280x800;
			else if (nWidth >= 1024 && nHeight >= 540)
				return Resolution.RES_1024x600;
			else
				return Resolution.RES_800x480;
		}

		public static Resolution FindBestResolution(int nWidth, int nHeight, float fScale)
		{
			// The scale is applied and then truncated: 853x480 at 1.5 becomes 1279x720, which
			// misses 1280 and gives RES_1024x600.
			nWidth = (int)(nWidth * fScale);
			nHeight = (int)(nHeight * fScale);
			return FindBestResolution(nWidth, nHeight);
		}

		public SocialNetworkApi.SocialNetworkId GetSocialNetwork()
		{
			SocialNetworkApi apiComponent = GameCore.getSocialNetworkApi();
			// Falls back to the default network id when GameCore has no API component.
			return apiComponent == null ? SocialNetworkApi.SocialNetworkId.SocialNetworkDefault : apiComponent.GetSocialNetworkId();
		}

		public Platform GetPlatform()
		{
			// Returns Android unconditionally.
			return Platform.Android;
		}

		public string GetDevice()
		{
			if (GameCore.getBundleLoader() != null)
			{
				// Returns an empty string when there is no bundle loader.
				return GameCore.getBundleLoader().GetPlatformInfoName();
			}
			return string.Empty;
		}

		Resolution mForcedResolution = Resolution.RES_ANY;


		public void ForceResolution(Resolution res)
		{
			this.mForcedResolution = res;
		}
		#endregion descriptions

		#region Load Widget From File

		bool NeedToStoreXmlTree()
		{
			// Returns true, so GetAttributesTree always goes through the cache.
			return true;
		}

		public bool LoadCustomWidget(CustomWidget theWidget, string theAlias)
		{
			//descriptions
			string theFilePath = theAlias;
			Description desc = DescriptionManager.Singleton.GetWidgetDescription(theAlias);
			if (desc != null)
			{
				// Same resolution of the file name as for forms, but the path is prefixed with
				// mWidgetPath.
				theFilePath = desc.GetFileName(GetPlatform(), GetSocialNetwork(), FindBestResolution(), GetDevice());
				if (string.IsNullOrEmpty(theFilePath))
					theFilePath = theAlias;
			}
			return LoadWidget(theWidget, (mWidgetPath + theFilePath));
		}

		XmlStorage LoadAttributesTree(Widget aWidget, string theFilePath)
		{
			// A null path yields an empty XmlStorage instead of a parsed one.
			return theFilePath != null ? new XmlStorage(aWidget, theFilePath) : new XmlStorage();
		}

		XmlStorage LoadAttributesTree(Widget aWidget, TextAsset theText)
		{
			return theText != null ? new XmlStorage(aWidget, theText) : new XmlStorage();
		}

		XmlStorage GetAttributesTree(Widget aWidget, string theFilePath)
		{
			TextAsset text = ResourcesEx.LoadResources<TextAsset>(theFilePath);
			return GetAttributesTree(aWidget, text);
		}

		XmlStorage GetAttributesTree(Widget aWidget, TextAsset theText)
		{
			if (theText == null)
			{
				return new XmlStorage();
			}
			if (!NeedToStoreXmlTree())
			{
				return LoadAttributesTree(aWidget, theText);
			}

			// The key joins the widget's type name (or "null") with the asset's instance ID, so
			// one asset loaded for two widget types is parsed and stored twice. Repeat calls
			// return the same stored object.
			string key = (aWidget != null ? aWidget.GetTypeName() : "null") + "|" + theText.GetInstanceID();
			if (vAttributesTable.ContainsKey(key))
			{
				return vAttributesTable[key];
			}

			XmlStorage outXML = LoadAttributesTree(aWidget, theText);
			vAttributesTable.Add(key, outXML);
			return outXML;
		}

		public void PreloadWidgetXMLs()
		{
			Debug.Log( "Preloading widget XMLs..." );
			// While this flag is set, LoadWidget fetches trees without building widgets; finally
			// clears it even if loading throws.
			mPreloadingWidgetsXMLs = true;
			try
			{
				// Wall-clock milliseconds, used only for the log line.
				float preloadStart = Time.realtimeSinceStartup * 1000.0f;
				TextAsset[] resList = ResourcesEx.LoadAllResources<TextAsset>("forms");
				int resCount = resList.Length;
				Debug.Log( "Found " + resCount + " XMLs" );
				for (int i = 0; i < resCount; ++i)
				{
					TextAsset res = resList[i];
					string strName = res.name;
					// Listed names and names starting with "Test" are skipped. Any other asset is
					// mapped to a form type name, a form is created through Factory, and the tree
					// is cached under that form's type name.
					bool bSkip = strName == "forms" || strName == "forms_android" || strName == "forms_ios" ||
						strName.StartsWith("Test") || strName == "descs";
					strName = DescriptionManager.Singleton.GetFormTypeName(res.name);
					if (!bSkip)
					{
						Widget w = Factory.Singleton.CreateForm(strName);
						GetAttributesTree(w, res);
					}
				}
				float preloadEnd = Time.realtimeSinceStartup * 1000.0f;
				Debug.Log( "Preloading done. Time = [" + ( preloadEnd - preloadStart ) + "]. Stored " + vAttributesTable.Count + " XMLs" );
			}
			finally
			{
				mPreloadingWidgetsXMLs = false;
			}
		}

		Dictionary<string, XmlStorage> vAttributesTable = new Dictionary<string, XmlStorage>();
		bool mPreloadingWidgetsXMLs = false;

		public bool LoadWidget(Widget theWidget, string theFilePath)
		{
			XmlStorage tree = GetAttributesTree(theWidget, theFilePath);
			// During preloading only the tree is fetched and true is returned; no widget is built.
			if (!mPreloadingWidgetsXMLs)
			{
				XmlStorage.Node head = tree.Head();
				bool bRead = false;
				if (head != null)
				{
					bRead = ReadWidget(head, theWidget, null);
				}
				else
				{
					// A missing or unparsable file has no head node; an error is logged and false
					// is returned.
					Debug.LogError("Can't read xml \"" + theFilePath + "\"");
				}
				return bRead;
			}
			else
			{
				return true;
			}
		}

		bool ReadWidget(XmlStorage.Node node, Widget theWidget, Widget theParent)
		{
			if (node == null)
			{
				return false;
			}

			// Only the root widget is passed in; each child node passes null and is created by
			// Factory from the node's widget name.
			if (theWidget == null)
			{
				theWidget = Factory.Singleton.CreateWidget(node.WidgetName());
			}
			if (theWidget == null)
			{
				Debug.LogError("Can't create widget \"" + node.WidgetName() + "\"");
				return false;
			}
			int attributesCount = node.AttributesNumber();
			for (int i = 0; i < attributesCount; ++i)
			{
				// User attributes whose ID equals int.MaxValue are bound by name, other user
				// attributes are set by index, and all remaining attributes are set by name.
				if (node.IsUserAttributeID(i))
				{
					if (node.AttributeID(i) == int.MaxValue)
					{
						theWidget.bindAttribute(node.AttributeName(i), node.AttributeValue(i));
					}
					else
					{
						theWidget.SetAttribute(node.AttributeID(i), node.AttributeValue(i));
					}
				}
				else
				{
					theWidget.SetAttribute(node.AttributeName(i), node.AttributeValue(i));
				}
			}
			// Children are read after this widget's attributes are set, and each child is attached
			// to its parent only after its own subtree is built.
			int childreenCount = node.ChildrenNumber();
			for (int i = 0; i < childreenCount; ++i)
			{
				ReadWidget(node.GetChild(i), null, theWidget);
			}

			if (theParent != null)
			{
				theParent.AddChild(theWidget);
			}
			return true;
		}

		public bool HitTestWidget(Widget testWidget, Vector thePos)
		{
			Form theForm = null;
			Widget theWidget = null;
			// Same walk as HitTest but with a given position; true only if the first widget hit
			// from the top is testWidget. Any other hit, or a modal form, ends the search.
			for (LinkedListNode<FormData> it = mForms.Last; it != null; it = it.Previous)
			{
				theForm = it.Value.Form;
				theWidget = theForm.HitTest(thePos * this.mScaleFactor);
				if (theWidget != null && theWidget == testWidget)
				{
					return true;
				}
				if (theWidget != null)
					break;
				if (it.Value.Modal)
				{ // check only modal forms
					break;
				}
			}
			theForm = null;
			theWidget = null;
			return false;
		}

		#endregion

		public void InvalidateAllText()
		{
			// Depth-first walk with an explicit stack over every active form and its descendants;
			// each RichTextWidget found gets InvalidateTextHardcore.
			List<Widget> widgets = new List<Widget>();
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				widgets.Add(it.Value.Form);
			}
			while (widgets.Count > 0)
			{
				Widget widget = widgets[widgets.Count - 1];
				widgets.RemoveAt(widgets.Count - 1);

				for (LinkedListNode<Widget> it = widget.FirstChild; it != null; it = it.Next)
				{
					widgets.Add(it.Value);
				}

				if (widget is RichTextWidget)
					(widget as RichTextWidget).InvalidateTextHardcore();
			}
		}

		public string DumpForms()
		{
			StringBuilder sb = new StringBuilder();
			for (LinkedListNode<FormData> it = mForms.First; it != null; it = it.Next)
			{
				// Each form's hierarchy is followed by three newlines as a separator.
				sb.Append(it.Value.Form.PrintHierarhy(0, true));
				sb.Append("\n\n\n");
			}
			return sb.ToString();
		}
	}
}
