/*
 * Shows a full-screen tutorial overlay with an arrow that points at a target rectangle, or at a 3D
 * point projected through a camera. The overlay takes clicks everywhere except on the target and a
 * few settings controls. Show activates the form and sets the target, camera, position and
 * alignment. ResizeAndPlace runs on both update paths: it stretches the form to cover the screen
 * and puts the arrow on whichever side of the target has more room. Each listener method, once
 * hooked onto a widget, detaches itself on its first matching event and closes the form. Final
 * removal asks TutorialManager for the next step.
 */
using Gui.Customs;
using UnityEngine;

namespace Gui
{
	public class TutorialArrowForm : Form
	{
		public new const string TypeName = "TutorialArrowForm";
		
		[Widget.BindWidget("arrow")]
		protected ArrowWidget mArrowWidget;
		protected Geom2d.Rect mOwnerRect = Geom2d.Rect.Empty;
		/// <summary>
		/// The field starts true, but Reset sets it to false, and Reset runs from the constructor
		/// for this exact type.
		/// </summary>
		protected bool mCenterAlign = true;
		protected Vector3 mObjectPosition = Vector3.zero;
		protected bool mMouseTransparent;
		
		/// <summary>
		/// These are filled once, in the constructor, from a visible ArenaForm or AdventurePanel.
		/// If neither is visible they stay null, and HitCheck then lets no clicks through them.
		/// </summary>
		protected Widget mMusicMenuButton;
		protected Widget mSoundMenuButton;
		protected Widget mFullscreenMenuButton;
		protected Widget mQualityButton;
		protected Widget mSettingsButton;
		protected SettingsWidget mSettingsPanel;
		
		protected Camera mCamera;
		
		public TutorialArrowForm()
		{
			if (GetType() == typeof(TutorialArrowForm))
			{
				Reset();
			}
			// Prefers ArenaForm when it exists and is visible, otherwise tries AdventurePanel. The
			// widgets are read only if the chosen form is visible at construction time.
			Form aForm;
			aForm = Manager.Singleton.FindForm("ArenaForm");
			if (aForm == null || !aForm.Visible)
			{
				aForm = Manager.Singleton.FindForm("AdventurePanel");
			}
			if (aForm != null && aForm.Visible)
			{
				mMusicMenuButton = aForm.FindWidget("music_menu_item");
				mSoundMenuButton = aForm.FindWidget("sound_menu_item");
				mFullscreenMenuButton = aForm.FindWidget("fullscreen_menu_item");
				mQualityButton = aForm.FindWidget("hd_menu_item");
				mSettingsButton = aForm.FindWidget("setting");
				mSettingsPanel = aForm.FindWidget("settingPanel") as SettingsWidget;
			}
		}

		public Geom2d.Rect OwnerRect
		{
			get { return mOwnerRect; }
			set { mOwnerRect = value; }
		}

		public Camera Camera
		{
			get { return mCamera; }
			set { mCamera = value; }
		}

		public Vector3 ObjectPosition
		{
			get { return mObjectPosition; }
			set { mObjectPosition = value; }
		}

		public bool CenterAlign
		{
			get { return mCenterAlign; }
			set { mCenterAlign = value; }
		}

		public bool MouseTransparent
		{
			get { return mMouseTransparent; }
			set { mMouseTransparent = value; }
		}

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget) 
		{
			base.Copy(theWidget);
			
			TutorialArrowForm widget = theWidget as TutorialArrowForm;
			if (widget != null)
			{
			}
			
			return this;
		}
		
		public override void Reset()
		{
			mOwnerRect = Geom2d.Rect.Empty;
			mArrowWidget = null;
			// The local fields are cleared before the base Reset runs.
			mCenterAlign = false;
			base.Reset();
		}

		public override Widget Clone()
		{
			return new TutorialArrowForm().Copy(this);
		}

		#region Listener
		private bool _hitCheckHelper(Widget theButton, Geom2d.Vector thePos)
		{
			// A null or hidden widget never lets a click through.
			return theButton != null && theButton.WorldVisible && theButton.WorldRect.Contains10(thePos);
		}
		
		/// <summary>
		/// Checks if the position is covered by this form
		/// In that cases returns always true, so the click will
		/// be treated by this form
		/// </summary>
		/// <param name="thePos">Vector</param>
		/// <returns>True if the click is already handled, otherwise false is returned</returns>
		public override bool HitCheck(Geom2d.Vector thePos)
		{
			// Any single match here lets the point fall through to whatever lies underneath.
			if ( MouseTransparent || OwnerHitCheck(thePos) || 
				_hitCheckHelper(mSettingsButton, thePos) || 
				_hitCheckHelper(mMusicMenuButton, thePos) || 
				_hitCheckHelper(mSoundMenuButton, thePos) || 
				_hitCheckHelper(mFullscreenMenuButton, thePos) || 
				_hitCheckHelper(mQualityButton, thePos))
			{
				return false;
			}
			return true;
		}

		public override void KeyDown (UnityEngine.KeyCode key)
		{
			// Escape is swallowed: neither the base handler nor the settings panel receives it.
			// Other keys go to the base first, then to the settings panel if one was found.
			if (key != UnityEngine.KeyCode.Escape)
			{
				base.KeyDown(key);
				if (mSettingsPanel != null)
				{
					mSettingsPanel.onFormKeyDown(key);
				}
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			ResizeAndPlace();
		}
		
		public override void OnUpdateState()
		{
			// TutorialManager is updated before the arrow is laid out again.
			TutorialManager.Singleton.OnUpdateState();
			ResizeAndPlace();
			base.OnUpdateState();
		}

		public override void OnFinalRemove()
		{
			base.OnFinalRemove();
			// Removal of this arrow moves the tutorial on to its next step.
			TutorialManager.Singleton.ShowNext();
		}
		
		public void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam) 
		{
			switch (theEvent)
			{
			case ButtonEvent.Click:
				{
					// Unsubscribes before closing, so the widget no longer calls into this form.
					theWidget.Listener -= this.ButtonListener;
					Close();
				}
				break;
			}
		}

		public void AbilityListener(AbilityWidget theWidget, AbilityEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
			case AbilityEvent.Press:
				{
					theWidget.Listener -= this.AbilityListener;
					Close();
				}
				break;
			}
		}

		public void QuickScrollListener(SpellbookQuickScrollWidget theWidget)
		{
			// There is no event filter here, so any callback from the quick scroll closes the
			// form.
			theWidget.Listener -= this.QuickScrollListener;
			Close();
		}

		public void CheckboxListener(CheckboxWidget theWidget, CheckboxEvent theEvent)
		{
			switch (theEvent)
			{
			case CheckboxEvent.Changed:
				{
					theWidget.Listener -= this.CheckboxListener;
					Close();
				}
				break;
			}
		}
		#endregion

		protected void ResizeAndPlace()
		{
			if (mCamera != null)
			{
				// Unity's screen y grows upward, so it is flipped against the scaled height. With
				// a height of 600, a screen y of 100 becomes 500.
				Vector2 aPoint = mCamera.WorldToScreenPoint(mObjectPosition);
				Geom2d.Vector aVec1 = new Geom2d.Vector((int)aPoint.x, Manager.Singleton.ScaledSize.height - (int)aPoint.y);
				// The target becomes a zero-size rectangle at the projected point.
				Geom2d.Rect aRect = new Geom2d.Rect(aVec1, aVec1);
				// Layout is skipped only when the target has not moved and the form already covers
				// the scaled screen.
				if (OwnerRect != aRect)
				{
					OwnerRect = aRect;
				}
				else if (mRect == Manager.Singleton.ScaledRect)
				{
					return;
				}
			}
			else if (mRect == Manager.Singleton.ScaledRect)
			{
				return;
			}
			
			mRect = Manager.Singleton.ScaledRect;
			ArrowWidgetDirections aDir = ArrowWidgetDirections.top_right;
			Geom2d.Rect aForm = Manager.Singleton.ScaledRect;
			// l and t are the target's distances from the left and top edges; r and b are the
			// distances from its right and bottom edges to the screen's. On an 800x600 screen with
			// a target from (100,50) to (200,80): l=100, r=600, t=50, b=520, so top_left is chosen
			// with anchor (200,80). With CenterAlign the anchor x becomes 150.
			int l = mOwnerRect.Pt00.X;
			int t = mOwnerRect.Pt00.Y;
			int r = aForm.Pt11.X - mOwnerRect.Pt11.X;
			int b = aForm.Pt11.Y  - mOwnerRect.Pt11.Y;
			
			Geom2d.Vector aVec = Geom2d.Vector.Empty;
			if (l < r) 
			{
				if (t < b) 
				{
					aDir = ArrowWidgetDirections.top_left;
					aVec = mOwnerRect.Pt11;
				}
				else 
				{
					aDir = ArrowWidgetDirections.bottom_left;
					aVec = mOwnerRect.Pt01;
				}
				if (CenterAlign) aVec.X -= mOwnerRect.Width/2;
			} 
			else 
			{
				if (t < b) 
				{
					aDir = ArrowWidgetDirections.top_right;
					aVec = mOwnerRect.Pt10;
				}
				else 
				{
					aDir = ArrowWidgetDirections.bottom_right;
					aVec = mOwnerRect.Pt00;
				}		
				if (CenterAlign) aVec.X += mOwnerRect.Width/2;
			}

			// The arrow's position is its top-left corner, so top_right subtracts the arrow's
			// width and the bottom directions subtract its height. This puts the arrow's matching
			// corner at the anchor.
			mArrowWidget.Direction = aDir;
			switch (aDir)
			{
			case ArrowWidgetDirections.top_left:
				mArrowWidget.Position = aVec;
				break;
			case ArrowWidgetDirections.top_right:
				aVec.X -= mArrowWidget.Width;
				mArrowWidget.Position = aVec;
				break;
			case ArrowWidgetDirections.bottom_right:
				aVec.X -= mArrowWidget.Width;
				aVec.Y -= mArrowWidget.Height;
	            mArrowWidget.Position = aVec;
				break;
			case ArrowWidgetDirections.bottom_left:
				aVec.Y -= mArrowWidget.Height;
                mArrowWidget.Position = aVec;
				break;
			}
		}
		
		protected bool OwnerHitCheck(Geom2d.Vector thePos)
		{
			return mOwnerRect.Contains10(thePos);
		}
		
		public static TutorialArrowForm Show(Geom2d.Rect ownerRect, bool theCenterAlign)
		{
			// Without a camera, the given rectangle stays the target.
			return Show(ownerRect, null, Vector3.zero, theCenterAlign);
		}

		public static TutorialArrowForm Show(Camera theCamera, UnityEngine.Vector3 thePosition, bool theCenterAlign)
		{
			// With a camera, the empty rectangle is replaced on layout by the projected point.
			return Show(Geom2d.Rect.Empty, theCamera, thePosition, theCenterAlign);
		}
		
		public static TutorialArrowForm Show(Geom2d.Rect ownerRect, Camera theCamera, UnityEngine.Vector3 thePosition, bool theCenterAlign)
		{
			Form aForm = Manager.Singleton.ActivateForm(TypeName);
			TutorialArrowForm aFormArrow = aForm as TutorialArrowForm;
			if (aFormArrow != null)
			{
				// All fields are set before UpdateState and the layout invalidation, so both see
				// the new target.
				aFormArrow.OwnerRect = ownerRect;
				aFormArrow.CenterAlign = theCenterAlign;
				aFormArrow.Rect = Geom2d.Rect.Empty;
				aFormArrow.Camera = theCamera;
				aFormArrow.ObjectPosition = thePosition;
				aFormArrow.UpdateState();
				Manager.Singleton.InvalidateLayout();
			}
			return aFormArrow;
		}
		
		internal static bool Close()
		{
			// Closes by type name. The listener methods above call this to dismiss the arrow.
			return Manager.Singleton.DeactivateForm(TypeName);
		}
	}
}
