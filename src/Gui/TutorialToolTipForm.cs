/*
 * Shows a tutorial hint as a full-screen overlay with a text box and an arrow pointing at an owner
 * rectangle, and keeps that box placed as the screen or a tracked 3D object moves. A static Show
 * overload fills the activated form and clears its rect, and OnUpdate and OnUpdateState then call
 * ResizeAndPlace. ResizeAndPlace recomputes the owner rectangle from the camera, picks the corner
 * with the most room, and shifts the back, title, text, line and face widgets together. HitCheck
 * claims every point except the owner rectangle and a few menu buttons cached from the arena or
 * adventure form. Closing, by a listener or otherwise, moves the tutorial on in OnFinalRemove.
 */
using System;

using Geom2d;
using Gui.Customs;
using Loot;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	public class TutorialToolTipForm : Form
	{
		new public const string TypeName = "TutorialToolTipForm";

		[BindWidget("title")]
		protected RichTextWidget mTitleWidget;

		[BindWidget("text")]
		protected RichTextWidget mTextWidget;

		[BindWidget("back")]
		protected Widget mBackWidget;

		[BindWidget("title_line")]
		protected Widget mTitleLineWidget;

		[BindWidget("face")]
		protected Widget mFaceWidget;
		[BindWidget("arrow")]
		protected ArrowWidget mArrowWidget;

		/// <summary>
		/// Owner area in scaled screen units. It is rebuilt from the camera each layout when Camera
		/// is set, and used as given when Camera is null.
		/// </summary>
		protected Geom2d.Rect mOwnerRect = Geom2d.Rect.Empty;
		protected bool mCenterAlign = true;
		protected bool mMouseTransparent = false;
		/// <summary>
		/// World-space corners of the tracked object. They are only read when Camera is not null.
		/// </summary>
		protected Vector3 mObjectPossitionMin = Vector3.zero;
		protected Vector3 mObjectPossitionMax = Vector3.zero;
		/// <summary>
		/// Buttons of the arena or adventure form. The constructor caches them so HitCheck can
		/// exempt them from the overlay.
		/// </summary>
		protected Widget mMusicMenuButton;
		protected Widget mSoundMenuButton;
		protected Widget mFullscreenMenuButton;
		protected Widget mQualityButton;
		protected Widget mSettingsButton;
		protected SettingsWidget mSettingsPanel;
		protected Camera mCamera;

		public TutorialToolTipForm()
		{
			// Reset runs only for this exact type, so a subclass constructor is not reset twice.
			if (GetType() == typeof(TutorialToolTipForm))
				Reset();

			// The arena form is preferred. The adventure panel is tried when the arena form is
			// absent or hidden, and nothing is cached when neither is visible.
			Form form = Manager.Singleton.FindForm("ArenaForm");
			if (form == null || !form.Visible)
				form = Manager.Singleton.FindForm("AdventurePanel");
			if (form != null && form.Visible)
			{
				mMusicMenuButton = form.FindWidget("music_menu_item");
				mSoundMenuButton = form.FindWidget("sound_menu_item");
				mFullscreenMenuButton = form.FindWidget("fullscreen_menu_item");
				mQualityButton = form.FindWidget("hd_menu_item");
				mQualityButton = form.FindWidget("hd_menu_item");
				mSettingsButton = form.FindWidget("setting");
				mSettingsPanel = form.FindWidget("settingPanel") as SettingsWidget;
			}
		}

		#region Properties

		public Geom2d.Rect OwnerRect
		{
			get
			{
				return mOwnerRect;
			}
			set
			{
				mOwnerRect = value;
			}
		}

		public Camera Camera
		{
			get { return mCamera; }
			set { mCamera = value; }
		}

		public Vector3 ObjectPossitionMin
		{
			get 
			{
				return mObjectPossitionMin;
			}
			set
			{
				mObjectPossitionMin = value;
			}
		}

		public Vector3 ObjectPossitionMax
		{
			get
			{
				return mObjectPossitionMax;
			}
			set
			{
				mObjectPossitionMax = value;
			}
		}

		public bool CenterAlign
		{
			get
			{
				return mCenterAlign;
			}
			set
			{
				mCenterAlign = value;
			}
		}

		public bool MouseTransparent
		{
			get
			{
				return mMouseTransparent;
			}
			set
			{
				mMouseTransparent = value;
			}
		}

		public string Title
		{
			get { return mTitleWidget == null ? string.Empty : mTitleWidget.Text; }
			set
			{
				if (mTitleWidget == null)
					return;

				mTitleWidget.Text = value;
			}
		}

		public string Text
		{
			get { return mTextWidget == null ? string.Empty : mTextWidget.Text; }
			set
			{
				if (mTextWidget == null)
					return;

				mTextWidget.Text = value;
			}
		}
		#endregion

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			var aType = theWidget as TutorialToolTipForm;
			if (aType != null)
			{
			}

			return this;
		}

		public override void Reset()
		{
			mOwnerRect = Geom2d.Rect.Empty;
			mTextWidget = null;
			mTitleWidget = null;
			mBackWidget = null;
			mTitleLineWidget = null;
			mFaceWidget = null;
			mArrowWidget = null;
			mCenterAlign = false;

			base.Reset();
		}

		public override Widget Clone()
		{
			var aType = new TutorialToolTipForm();
			aType.Copy(this);
			return aType;
		}

		/// <summary>
		/// True only for a non-null button that is visible in the world and whose world rect
		/// contains the point.
		/// </summary>
		protected bool _hitCheckHelper(Widget theButton, Vector thePos)
		{
			return theButton != null && theButton.WorldVisible && theButton.WorldRect.Contains10(thePos);
		}

		/// <summary>
		/// Any point over the owner rectangle or an exempt menu button reports a miss, as does
		/// every point while MouseTransparent is set. Every other point reports a hit, so the
		/// full-screen overlay claims input everywhere else.
		/// </summary>
		public override bool HitCheck(Vector thePos)
		{
			var aSuperResult = MouseTransparent || OwnerHitCheck(thePos) ||
				_hitCheckHelper(mSettingsButton, thePos) ||
				_hitCheckHelper(mMusicMenuButton, thePos) ||
				_hitCheckHelper(mSoundMenuButton, thePos) ||
				_hitCheckHelper(mFullscreenMenuButton, thePos) ||
				_hitCheckHelper(mQualityButton, thePos);
			if (aSuperResult)
				return false;

			return true;
		}

		public override void KeyDown(KeyCode key)
		{
			// Escape is swallowed here and does not reach the base form or the settings panel.
			if (key == KeyCode.Escape)
				return;

			base.KeyDown(key);

			if (mSettingsPanel != null)
				mSettingsPanel.onFormKeyDown(key);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			
			ResizeAndPlace();
		}

		/// <summary>
		/// The tutorial manager updates its own state before the layout is redone.
		/// </summary>
		public override void OnUpdateState()
		{
			TutorialManager.Singleton.OnUpdateState();
			ResizeAndPlace();
			base.OnUpdateState();
		}

		public override void OnFinalRemove()
		{
			base.OnFinalRemove();

			// After the form is fully removed, the next tutorial step is shown, and the army-close
			// part is finished if it is not the last one.
			TutorialManager.Singleton.ShowNext();
			TutorialManager.Singleton.FinishIfNotLast(TutorialPart.Quest_Army_Close);
		}


		public void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					// Each listener unsubscribes itself before closing, so one widget event closes
					// the hint only once.
					theWidget.Listener -= ButtonListener;
					Close();
					break;
			}
		}

		public void AbilityListener(AbilityWidget theWidget, AbilityEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case AbilityEvent.Press:
					theWidget.Listener -= AbilityListener;
					Close();
					break;
			}
		}

		public void QuickScrollListener(SpellbookQuickScrollWidget theWidget)
		{
			theWidget.Listener -= QuickScrollListener;
			Close();
		}

		public void CheckboxListener(CheckboxWidget theWidget, CheckboxEvent theEvent)
		{
			switch (theEvent)
			{
				case CheckboxEvent.Changed:
					theWidget.Listener -= CheckboxListener;
					Close();
					break;
			}
		}

		/// <summary>
		/// Places the hint next to mOwnerRect. The form's own rect is kept equal to the scaled
		/// screen rect, and the work is skipped when neither the owner rect nor the screen has
		/// changed.
		/// </summary>
		protected void ResizeAndPlace()
		{
			if (Camera != null)
			{
				// Unity screen points have Y growing upward, so Y is flipped against the scaled
				// height. Example: aMin (100,300) and aMax (200,400) on a height of 600 give Pt00
				// (100,200) and Pt11 (200,300).
				Vector2 aMin = Camera.WorldToScreenPoint(mObjectPossitionMin) * Manager.Singleton.ScaleFactor;
				Vector2 aMax = Camera.WorldToScreenPoint(mObjectPossitionMax) * Manager.Singleton.ScaleFactor;
				Vector aPt00 = new Vector(Math.Min((int)aMin.x, (int)aMax.x), Manager.Singleton.ScaledSize.height - Math.Max((int)aMin.y, (int)aMax.y));
				Vector aPt11 = new Vector(Math.Max((int)aMin.x, (int)aMax.x), Manager.Singleton.ScaledSize.height - Math.Min((int)aMin.y, (int)aMax.y));

				Geom2d.Rect aOwnerRect = new Geom2d.Rect(aPt00, aPt11);

				if (OwnerRect != aOwnerRect)
					OwnerRect = aOwnerRect;
				else
				{
					if (mRect == Manager.Singleton.ScaledRect)
						return;
				}
			}
			else
			{
				if (mRect == Manager.Singleton.ScaledRect)
					return;
			}

			mRect = Manager.Singleton.ScaledRect;
			
			ArrowWidgetDirections aDir = ArrowWidgetDirections.top_right;
			Geom2d.Rect aWindow = Manager.Singleton.ScaledRect;
			// Free room on each side of the owner: aLeft and aBottom run from the window origin to
			// Pt00, and aRight and aTop run from Pt11 to the window's far corner.
			int aLeft = mOwnerRect.Pt00.X;
			int aBottom = mOwnerRect.Pt00.Y;
			int aRight = aWindow.Pt11.X - mOwnerRect.Pt11.X;
			int aTop = aWindow.Pt11.Y - mOwnerRect.Pt11.Y;
			// The text is resized to its wrapped height at its current width, and the back grows
			// or shrinks by the same amount, so repeated calls with unchanged text add nothing.
			Size aBestBackSize = mTextWidget.GetActualSize(mTextWidget.Width);
			int aDelta = aBestBackSize.Height - mTextWidget.Height;
			mTextWidget.Height = aBestBackSize.Height;
			mBackWidget.Height += aDelta;
			// Arrow size is included here so the anchor offsets make room for box and arrow
			// together. It is taken out again after the direction is set.
			aBestBackSize.Width = mBackWidget.Width + mArrowWidget.Width;
			aBestBackSize.Height = mBackWidget.Height + mArrowWidget.Height;
			Vector aWantedPos = Vector.Empty;

			// The box is anchored on the side with more room on each axis and extends toward that
			// room. For example, when aLeft < aRight and aBottom < aTop, it starts at Pt11 and
			// grows toward larger X and Y.
			if (aLeft < aRight)
			{
				if (aBottom < aTop)
				{
					aDir = ArrowWidgetDirections.top_left;
					aWantedPos = mOwnerRect.Pt11;
				}
				else
				{
					aDir = ArrowWidgetDirections.bottom_left;
					aWantedPos = mOwnerRect.Pt01;
					aWantedPos.Y -= aBestBackSize.Height;
				}

				if (CenterAlign)
					aWantedPos.X -= mOwnerRect.Width / 2;
			}
			else
			{
				if (aBottom < aTop)
				{
					aDir = ArrowWidgetDirections.top_right;
					aWantedPos = mOwnerRect.Pt10;
					aWantedPos.X -= aBestBackSize.Width;
				}
				else
				{
					aDir = ArrowWidgetDirections.bottom_right;
					aWantedPos = mOwnerRect.Pt00;
					aWantedPos.X -= aBestBackSize.Width;
					aWantedPos.Y -= aBestBackSize.Height;
				}

				if (CenterAlign)
					aWantedPos.X += mOwnerRect.Width/2;
			}

			mArrowWidget.Direction = aDir;
			aBestBackSize.Width -= mArrowWidget.Width;
			aBestBackSize.Height -= mArrowWidget.Height;
			
			switch (aDir)
			{
				case ArrowWidgetDirections.top_left:
					// In each case the arrow is placed at the corner of box plus arrow nearest the
					// owner, and the box origin is pushed past the arrow where the arrow sits
					// before it.
					mArrowWidget.Position = aWantedPos;
					aWantedPos.X += mArrowWidget.Width;
					aWantedPos.Y += mArrowWidget.Height;
					break;

				case ArrowWidgetDirections.top_right:
					mArrowWidget.Position = aWantedPos + new Vector(aBestBackSize.Width, 0);
					aWantedPos.Y += mArrowWidget.Height;
					break;

				case ArrowWidgetDirections.bottom_right:
					mArrowWidget.Position = aWantedPos + new Vector(aBestBackSize.Width, aBestBackSize.Height);
					break;

				case ArrowWidgetDirections.bottom_left:
					mArrowWidget.Position = aWantedPos + new Vector(0, aBestBackSize.Height);
					aWantedPos.X += mArrowWidget.Width;
					break;
			}

			// Turns the wanted position into an offset from the back's current position, so the
			// same offset can later move the other child widgets.
			aWantedPos -= mBackWidget.Position;

			mBackWidget.Position += aWantedPos;

			// Clamping keeps the back inside the window and reduces the offset by the same amount,
			// so title, text, line and face stay aligned with the back. The arrow keeps its
			// unclamped position.
			if (mBackWidget.X < aWindow.X)
			{
				aWantedPos.X -= mBackWidget.X - aWindow.X;
				mBackWidget.X = aWindow.X;
			}

			if (mBackWidget.Y < aWindow.Y)
			{
				aWantedPos.Y -= mBackWidget.Y - aWindow.Y;
				mBackWidget.Y = aWindow.Y;
			}

			if (mBackWidget.Rect.Pt11.X > aWindow.Pt11.X)
			{
				aWantedPos.X -= mBackWidget.Rect.Pt11.X - aWindow.Pt11.X;
				mBackWidget.X = aWindow.Pt11.X - mBackWidget.Width;
			}

			if (mBackWidget.Rect.Pt11.Y > aWindow.Pt11.Y)
			{
				aWantedPos.Y -= mBackWidget.Rect.Pt11.Y - aWindow.Pt11.Y;
				mBackWidget.Y = aWindow.Pt11.Y - mBackWidget.Height;
			}

			mTitleWidget.Position += aWantedPos;
			mTextWidget.Position += aWantedPos;
			mTitleLineWidget.Position += aWantedPos;
			mFaceWidget.Position += aWantedPos;

			for (var l = mChilds.First; l != null; l = l.Next)
				l.Value.Invalidate();
		}

		protected bool OwnerHitCheck(Vector thePos)
		{
			return mOwnerRect.Contains10(thePos);
		}

		public static TutorialToolTipForm Show(string theTitle, string theText, Geom2d.Rect ownerRect, bool theCenterAlign)
		{
			return Show(theTitle, theText, ownerRect, null, Vector3.zero, theCenterAlign);
		}

		public static TutorialToolTipForm Show(string theTitle, string theText, Camera theCamera, Vector3 thePosition, bool theCenterAlign)
		{
			return Show(theTitle, theText, Geom2d.Rect.Empty, theCamera, thePosition, theCenterAlign);
		}

		/// <summary>
		/// A single world point is passed as both min and max, which gives a zero-size owner area
		/// around that point.
		/// </summary>
		public static TutorialToolTipForm Show(string theTitle, string theText, Geom2d.Rect ownerRect, Camera theCamera, Vector3 thePosition, bool theCenterAlign)
		{
			return Show(theTitle, theText, ownerRect, theCamera, thePosition, thePosition, theCenterAlign);
		}

		public static TutorialToolTipForm Show(string theTitle, string theText, Camera theCamera, Vector3 thePositionMin, Vector3 thePositionMax, bool theCenterAlign)
		{
			return Show(theTitle, theText, Geom2d.Rect.Empty, theCamera, thePositionMin, thePositionMax, theCenterAlign);
		}

		public static TutorialToolTipForm Show(string theTitle, string theText, Geom2d.Rect ownerRect, Camera theCamera, Vector3 thePositionMin, Vector3 thePositionMax, bool theCenterAlign)
		{
			// Returns null when the manager does not return a form of this type.
			var aForm = Manager.Singleton.ActivateForm(TypeName) as TutorialToolTipForm;
			if (aForm == null)
				return aForm;

			aForm.Title = theTitle;
			aForm.Text = theText;
			aForm.OwnerRect = ownerRect;
			aForm.CenterAlign = theCenterAlign;
			// An empty rect can never equal the scaled screen rect, so the next ResizeAndPlace
			// runs the full layout instead of returning early.
			aForm.Rect = Geom2d.Rect.Empty;
			aForm.Camera = theCamera;
			aForm.ObjectPossitionMin = thePositionMin;
			aForm.ObjectPossitionMax = thePositionMax;
			aForm.UpdateState();

			Manager.Singleton.InvalidateLayout();

			return aForm;
		}

		/// <summary>
		/// Static and keyed by type name, so it closes whichever instance is active.
		/// </summary>
		internal static bool Close()
		{
			return Manager.Singleton.DeactivateForm(TypeName);
		}
	}
}
