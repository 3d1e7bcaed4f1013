/*
 * Draws a custom cursor image at the pointer position and switches the system cursor on or off to
 * match. SetCursor looks up a named cursor through ResourceManager and fills an ImageRect from its
 * texture and rect. Update records the pointer position and moves that rect by the cursor's
 * hotspot, and Draw paints it with Unity's immediate-mode GUI. Update has to keep being called for
 * the image to follow the pointer.
 */
namespace Gui
{
	using Graphics;
	using Geom2d;
	using UnityEngine;

	public class CursorManager
	{

    #region Members
		protected global::Graphics.Cursor mCursor;
		protected Vector mCursorPos = new Vector();
		protected bool mCursorVisibilty = true;
		protected ImageRect mImageRect = ImageRect.Empty;
		/// <summary>
		/// When true, Update keeps the system cursor shown even while a custom cursor is set.
		/// </summary>
		protected bool mSystemCursorVisibility;
    #endregion

    #region Properties
		public bool CursorVisibilty
		{
			get
			{
				return this.mCursorVisibilty;
			}
			set
			{
				this.mCursorVisibilty = value;
			}
		}

		public bool SystemCursorVisibility
		{
			set
			{
				this.mSystemCursorVisibility = value;
			}
			get
			{
				return mSystemCursorVisibility;
			}
		}
    #endregion
		/// <summary>
		/// The single shared instance; the protected constructor keeps other code from creating
		/// more.
		/// </summary>
		public static readonly CursorManager Singleton = new CursorManager();

    #region Methods


		protected CursorManager()
		{
			this.mCursorVisibilty = true;
		}

		public void Draw()
		{
			// Nothing is drawn with no cursor, an invalid cursor, or custom drawing turned off by
			// SetCursor.
			if (this.mCursor == null || this.mCursor.IsValid == false || this.mCursorVisibilty == false)
			{
				return;
			}
			UnityEngine.GUI.DrawTexture((UnityEngine.Rect)mImageRect, mImageRect.texture);
		}

		public void Update(Vector theCursorPos)
		{
			this.mCursorPos.Copy(theCursorPos);
			// The system cursor is hidden when a custom cursor exists and system visibility is not
			// requested, and shown again when it is requested or no custom cursor is set.
			if (UnityEngine.Screen.showCursor && this.mSystemCursorVisibility == false && this.mCursor != null)
			{
				UnityEngine.Screen.showCursor = false;
			}
			if (UnityEngine.Screen.showCursor == false)
			{
				if (mSystemCursorVisibility || this.mCursor == null)
				{
					UnityEngine.Screen.showCursor = true;
				}
			}
			if (this.mCursor != null)
			{
				// The image's top-left sits at the pointer minus the hotspot, so the hotspot pixel
				// lands on the pointer.
				this.mImageRect.Position = this.mCursorPos - this.mCursor.HotSpot;
			}
		}

		public bool SetCursor(string theName)
		{
			// Names in this list turn custom drawing off; any other name turns it on. The flag is
			// set before the lookup, even for a name that turns out to be unknown.
			switch (theName)
			{
				case "default":
				case "kg_basic":
				case "kg_nopath":
				case "kg_take":
				case "busy":
				case "text":
				case "boots":
				case "magicstick":
				case "cancel":
					CursorVisibilty = false;
					break;
				default:
					CursorVisibilty = true;
					break;
			}

			// Asking for the cursor already set returns early without rebuilding the rect.
			if (this.mCursor != null && theName == this.mCursor.Name)
			{
				return true;
			}
			global::Graphics.Cursor theCursor = ResourceManager.Singleton.GetCursor(theName);
			// An unknown name clears the cursor and the rect and returns false, so Draw stops
			// drawing and Update shows the system cursor again.
			if (theCursor == null)
			{
				this.mCursor = null;
				this.mImageRect = ImageRect.Empty;
				return false;
			}

			this.mCursor = theCursor;
			this.mImageRect.Texture = this.mCursor.Texture;
			this.mImageRect.Rect = this.mCursor.GetRect();
			// Rect and TexRect both come from the cursor's rect; the texture coordinates are then
			// normalized against the texture.
			this.mImageRect.TexRect = this.mCursor.GetRect();
			this.mImageRect.NormalizeTexCoords();
			this.mImageRect.color = Color.white;
			this.mImageRect.Position = this.mCursorPos - this.mCursor.HotSpot;
			return true;
		}
    #endregion
	};
}
