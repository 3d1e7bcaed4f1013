/*
 * Implements an on-screen analog joystick: a thumb button, added as a child, that is dragged
 * within a circle around the widget's centre. Button events from both the thumb and the widget
 * itself go to OnButtonEvent. It turns the mouse position into a thumb position, clamps it to the
 * course radius, moves the thumb and calls _updateState. _updateState reduces the thumb's centre
 * to Left/Right/Up/Down bit flags and calls JoystickListener only when that set changes.
 * OnUpdateState recomputes the rest position and radius from the current sizes on each layout
 * pass.
 */
using System;

using Gui.Tablet;
using Geom2d;
using UnityEngine;

namespace Gui.Tablet
{
	public class JoystickAnalogWidget : ButtonWidget
	{
		public const string TypeName = "joystickanalogwidget";
		/// <summary>
		/// Values are bit flags OR-ed together into iJoystickState, so a diagonal reads as, for
		/// example, Right|Down = 18.
		/// </summary>
		public enum JoystickStates
		{
			Left = 1,
			Right = 2,
			Up = 4,
			Down = 16
		}
		
		protected static readonly string[] mAttrNames = new string[]
		{
			"thumb_image",
			"thumb_image_cols",
			"thumb_image_rows"
		};
		
		/// <summary>
		/// Maximum distance, in pixels, that the thumb's position may move from its rest position;
		/// set in OnUpdateState.
		/// </summary>
		protected int iCourseRadius;
		protected short iJoystickState;
		protected JoystickAnalogListener mJoystickListener;
		protected ButtonWidget mThumbButton = new ButtonWidget();
		protected bool _thumbButtonMouseDown;
		/// <summary>
		/// Vector.Empty here means the value is unset; the ThumbButtonPosition getter then
		/// substitutes the rest position.
		/// </summary>
		protected Vector _thumbButtonPosition = Vector.Empty;
		protected Vector _thumbButtonDefaultPosition = Vector.Empty;
		
		public JoystickAnalogWidget()
		{
			// Only an exact JoystickAnalogWidget resets here. The thumb is then attached, and
			// events from both the thumb and this widget are routed to OnButtonEvent.
			if (GetType() == typeof(JoystickAnalogWidget))
				Reset();
			AddChild(ThumbButton);
			ThumbButton.Listener += OnButtonEvent;
			Listener += OnButtonEvent;
		}
		
		public JoystickAnalogListener JoystickListener { get { return mJoystickListener; } set { mJoystickListener = value; } }
		public short JoystickState { get { return iJoystickState; } }
		public ButtonWidget ThumbButton { get { return mThumbButton; } }
		public bool ThumbButtonMouseDown { get { return _thumbButtonMouseDown; } set { _thumbButtonMouseDown = value; } }
		public Vector ThumbButtonPosition { get { if (_thumbButtonPosition == Vector.Empty) _thumbButtonPosition = _thumbButtonDefaultPosition; return _thumbButtonPosition; } set { _thumbButtonPosition = value; } }
		public Vector ThumbButtonDefaultPosition { get { return _thumbButtonDefaultPosition; } set { _thumbButtonDefaultPosition = value; } }
		
		public override string GetTypeName ()
		{
			return TypeName;
		}
		
		public override Widget Copy (Widget theWidget)
		{
			base.Copy (theWidget);
			
			JoystickAnalogWidget aWidget = theWidget as JoystickAnalogWidget;
			if (aWidget != null) {
				// Only the thumb's own settings are copied; drag state and the held position are
				// not.
				ThumbButton.Copy (aWidget.ThumbButton);
			}
			return this;
		}
		
		public override void Reset ()
		{
			base.Reset ();
			ThumbButton.Reset ();
		}
		
		public override Widget Clone ()
		{
			return new JoystickAnalogWidget ().Copy (this);
		}

		public override void OnUpdateState ()
		{
			// The rest position puts the thumb's centre on the widget's centre. For example, a
			// 100x100 widget with a 40x40 thumb gives (30,30) and a course radius of 50 - 20 = 30.
			// The radius is computed from widths only.
			Vector aPos = new Vector(Width >> 1, Height >> 1);
			Vector aSize = new Vector (ThumbButton.Width >> 1, ThumbButton.Height >> 1);
			ThumbButtonDefaultPosition = aPos - aSize;
			iCourseRadius = (Width >> 1) - (ThumbButton.Width >> 1);
			
			// While held, the thumb keeps its dragged position across layout passes; otherwise it
			// snaps back to rest.
			if (ThumbButtonMouseDown) {
				ThumbButton.Position = ThumbButtonPosition;
			}
			else {
				ThumbButton.Position = ThumbButtonDefaultPosition;
			}
			
			ThumbButton.SetActualSize ();
			SetActualSize ();
			base.OnUpdateState ();
		}
		
		public override int GetAttributeIndex (string theName)
		{
			// Indices 0 to 2 belong to the thumb image settings; other names go to the base class.
			for (uint i = 0; i < mAttrNames.Length; i++)
				if (mAttrNames[i] == theName)
					return (int)i;
			return base.GetAttributeIndex (theName);
		}

		public override string GetAttributeName (int theIndex)
		{
			if (theIndex >= 0 && theIndex < mAttrNames.Length)
				return mAttrNames[(int)theIndex];
			return base.GetAttributeName (theIndex);
		}

		public override int GetAttrubuteCount ()
		{
			return mAttrNames.Length + 0;
		}

		public override bool SetAttribute (int theIndex, string theValue)
		{
			JoystickAnalogWidgetAttributes index = (JoystickAnalogWidgetAttributes)theIndex;
			switch (index) {
			// Index 0 sets the thumb's image id. The next two set its frame grid and are parsed as
			// unsigned integers, which throws on text that is not a number.
			case JoystickAnalogWidgetAttributes.begin:
				ThumbButton.ImageId = theValue;
				return true;
			case JoystickAnalogWidgetAttributes.thumb_image_cols:
				ThumbButton.Image.Cols = System.Convert.ToUInt32 (theValue);
				return true;
			case JoystickAnalogWidgetAttributes.thumb_image_rows:
				ThumbButton.Image.Rows = System.Convert.ToUInt32 (theValue);
				return true;
			}
			return base.SetAttribute (theIndex, theValue);
		}

		public override bool GetAttribute (int theIndex, ref string theValue)
		{
			JoystickAnalogWidgetAttributes index = (JoystickAnalogWidgetAttributes)theIndex;
			switch (index) {
			case JoystickAnalogWidgetAttributes.begin:
				theValue = ThumbButton.ImageId;
				return true;
			case JoystickAnalogWidgetAttributes.thumb_image_cols:
				theValue = ThumbButton.Image.Cols.ToString ();
				return true;
			case JoystickAnalogWidgetAttributes.thumb_image_rows:
				theValue = ThumbButton.Image.Rows.ToString ();
				return true;
			}
			return base.GetAttribute (theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute (int _index)
		{
			JoystickAnalogWidgetAttributes index = (JoystickAnalogWidgetAttributes)_index;
			switch (index) {
			case JoystickAnalogWidgetAttributes.begin:
				// Defaults are no image id and a single-cell 1x1 grid.
				return ThumbButton.ImageId == string.Empty;
			case JoystickAnalogWidgetAttributes.thumb_image_cols:
				return ThumbButton.Image.Cols == 1;
			case JoystickAnalogWidgetAttributes.thumb_image_rows:
				return ThumbButton.Image.Rows == 1;
			}
			return base.IsDefaultAttribute (_index);
		}
		
		public void OnButtonEvent (ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			// All events are ignored while the widget is not enabled in the world.
			if (!mWorldEnabled) return;
			
			if (theWidget == ThumbButton) {
				switch (theEvent) {
				case ButtonEvent.MouseDown:
					{
						ThumbButtonMouseDown = true;
					}
					break;
				case ButtonEvent.MouseDrag:
					{
						// For thumb drags, the parameter is added to the thumb's current position
						// below, so it is treated as relative to the thumb. Subtracting half the
						// thumb's size makes the pointer its centre.
						Vector aMousePos = (Vector)theParam;
						if (ThumbButtonMouseDown) {
							Vector aPos = aMousePos;
							aPos.X -= ThumbButton.Width >> 1;
							aPos.Y -= ThumbButton.Height >> 1;
							ThumbButtonPosition = aPos + ThumbButton.Position;
							Vector aDist = ThumbButtonPosition - ThumbButtonDefaultPosition;
							int aDistance = aDist.Magnitude ();
							// Clamping scales the offset back onto the circle, multiplying before
							// dividing to keep integer precision. For example, offset (40,0) with
							// radius 30 becomes (1200,0) / 40 = (30,0).
							if (aDistance > iCourseRadius) {
								aDist *= iCourseRadius;
								aDist /= aDistance;
								ThumbButtonPosition = aDist + ThumbButtonDefaultPosition;
							}
							
							ThumbButton.Position = ThumbButtonPosition;
							_updateState ();
							// Layout is invalidated so the moved thumb is laid out again.
							Manager.Singleton.InvalidateLayout ();
						}
					}
					break;
				case ButtonEvent.MouseUp:
					{
						// At rest the thumb's centre equals the widget's centre exactly, so
						// _updateState yields 0 and clears all direction flags.
						ThumbButtonMouseDown = false;
						ThumbButtonPosition = ThumbButtonDefaultPosition;
						ThumbButton.Position = ThumbButtonDefaultPosition;
						_updateState ();
					}
					break;
				}
			} else {
				switch (theEvent) {
				case ButtonEvent.MouseDown:
					{
						// A press on the base jumps the thumb to the pointer. The parameter is
						// used as a position within the widget and is offset by half the thumb's
						// size so the thumb centres on the pointer, then clamped the same way as a
						// drag.
						Vector aMousePos = (Vector)theParam;
						ThumbButtonMouseDown = true;
						Vector aPos = aMousePos;
						aPos.X -= ThumbButton.Width >> 1;
						aPos.Y -= ThumbButton.Height >> 1;
						ThumbButtonPosition = aPos;
						Vector aDist = ThumbButtonPosition - ThumbButtonDefaultPosition;
						int aDistance = aDist.Magnitude ();
						if (aDistance > iCourseRadius) {
							aDist *= iCourseRadius;
							aDist /= aDistance;
							ThumbButtonPosition = aDist + ThumbButtonDefaultPosition;
						}
						
						ThumbButton.Position = ThumbButtonPosition;
						_updateState ();
						Manager.Singleton.InvalidateLayout ();
					}
					break;
				case ButtonEvent.MouseDrag:
					{
						Vector aMousePos = (Vector)theParam;
						// Base drags only move the thumb after a press has set
						// ThumbButtonMouseDown.
						if (ThumbButtonMouseDown) {
							Vector aPos = aMousePos;
							aPos.X -= ThumbButton.Width >> 1;
							aPos.Y -= ThumbButton.Height >> 1;
							ThumbButtonPosition = aPos;
							Vector aDist = ThumbButtonPosition - ThumbButtonDefaultPosition;
							int aDistance = aDist.Magnitude ();
							if (aDistance > iCourseRadius) {
								aDist *= iCourseRadius;
								aDist /= aDistance;
								ThumbButtonPosition = aDist + ThumbButtonDefaultPosition;
							}
							
							ThumbButton.Position = ThumbButtonPosition;
							_updateState ();
							Manager.Singleton.InvalidateLayout ();
						}
					}
					break;
				case ButtonEvent.MouseUp:
					{
						ThumbButtonMouseDown = false;
						ThumbButtonPosition = ThumbButtonDefaultPosition;
						ThumbButton.Position = ThumbButtonDefaultPosition;
						_updateState ();
					}
					break;
				}
			}
		}

		protected void _updateState ()
		{
			// The thumb's centre is compared with the widget's centre on each axis, and equality
			// on an axis sets no flag for it. For example, a 40x40 thumb at (60,30) in a 100x100
			// widget has centre (80,50), which gives Right only, state 2.
			short aState = 0;
			Vector aPos = ThumbButton.Position;
			aPos.X += (ThumbButton.Width >> 1);
			aPos.Y += (ThumbButton.Height >> 1);
			if (aPos.X > (Width >> 1))
			{
				aState |= (short)JoystickStates.Right;
			}
			else if (aPos.X < (Width >> 1))
			{
				aState |= (short)JoystickStates.Left;
			}
			
			if (aPos.Y > (Height >> 1))
			{
				aState |= (short)JoystickStates.Down;
			}
			else if (aPos.Y < (Height >> 1))
			{
				aState |= (short)JoystickStates.Up;
			}
			
			// The listener fires only when the flag set changes, and receives the new state as its
			// parameter.
			bool state_dif = iJoystickState != aState;
			iJoystickState = aState;
			if (state_dif && JoystickListener != null)
				JoystickListener (this, JoystickAnalogEvents.Changed, iJoystickState);
		}
	}
}
