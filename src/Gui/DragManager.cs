/*
 * Runs one mouse-driven drag-and-drop operation at a time. Start records the source and data,
 * requests a render geometry slot and builds a drag image; from then on, GUI manager events move
 * the image with the mouse, switch the cursor over possible targets, submit the image at render
 * time and end the drag through Drop or Cancel, which clear the state, free the geometry slot and
 * notify the optional listener. A command posted by Start clears the frigid state, after which a
 * mouse-button press also ends the drag.
 */
using System;
using System.Collections.Generic;
using Geom2d;
using Graphics;
using Common;

namespace Gui
{
	public class DragManager
	{
		protected			DragListener	mListener	= null;

		protected IDragDropElement	mSource		= null;
		protected Object			mData		= null;

		protected bool				mDrag		= false;
		protected bool				mLeaveSource= false;

		/// <summary>
		/// True from Start until OnDelayStartDrag runs; while set, a mouse-button press only moves
		/// the image instead of dropping or cancelling.
		/// </summary>
		protected bool				mFrigid		= true;

		/// <summary>
		/// -1 means no geometry slot is held; Drop and Cancel free a held slot and reset this.
		/// </summary>
		protected int				mGeometryId	= -1;	
		protected ImageRect			mImage		= ImageRect.Empty;
		protected ImageRect			mBackgroundImage	= ImageRect.Empty;
		/// <summary>
		/// Offset from the image's top-left corner to the cursor, half the image size, so the image
		/// stays centred under the mouse.
		/// </summary>
		protected Vector			mHotSpot	= Vector.Empty;	// position inside image



        /// <summary>
        /// Subscribes once, when the singleton is built; the handler ignores every event while no
        /// drag is active.
        /// </summary>
        protected DragManager() {
            Manager.Singleton.Listener += OnManagerEvent;
        }

        public static DragManager Singleton= new DragManager();


		public bool					IsDrag			{ get { return mDrag; } }

		public Object				DragData		{ get { return mData; } }
		
        public DragListener Listener    { get { return mListener; } set { mListener = value; } }

        protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, Object theParam0, Object theParam1)
		{
			if ( !mDrag )
				return;
			switch ( theEvent )
			{
			case ManagerEvent.OverWidgetChanged:
				UpdateCursor(theParam0 as IDragDropElement);
				// Set on the first over-widget change after Start, so a button release before the
				// pointer reaches another widget does not end the drag.
				mLeaveSource = true;
				break;
			case ManagerEvent.MouseButtonUp:
    		    if ( !mLeaveSource )
	    			break;
                // The widget under the mouse gets the data if it accepts drops; otherwise the drag
                // is cancelled.
                IDragDropElement aDdElt = (theManager.OverWidget as IDragDropElement);
                if ( aDdElt != null && aDdElt.AllowDrop)
                    Drop(aDdElt);
				else
                    Cancel();
				break;
			case ManagerEvent.MouseButtonDown:
				mImage.Position = theManager.ScaledMousePosition - mHotSpot;
                if (mFrigid)
                    break;
				aDdElt = (theManager.OverWidget as IDragDropElement);
                if (aDdElt != null && aDdElt.AllowDrop)
                    Drop(aDdElt);
                else
                    Cancel();
                break;
			case ManagerEvent.MouseMove:
				mImage.Position = theManager.ScaledMousePosition - mHotSpot;
		        if ( mBackgroundImage != ImageRect.Empty )
			        {
				        mBackgroundImage.Position = mImage.Position;
				        // The background is 4 pixels larger per axis, so shifting it by (2, 2)
				        // keeps it as a 2-pixel frame around the image.
				        mBackgroundImage.Position -= new Vector(2, 2);
			        }
				break;
			case ManagerEvent.Render:
				List<ImageRect> aImageList	= new List<ImageRect>();
				aImageList.Add(mImage);
				if ( mBackgroundImage != ImageRect.Empty )
					aImageList.Add(mBackgroundImage);
				BatchedRender.Instance.SetImageRectList(mGeometryId, aImageList, Rect.Empty);
				break;
			}
		}

        protected void OnDelayStartDrag(Object theSender, Object theData)
        {
            // Called through the command Start posts; from here on a mouse-button press ends the
            // drag.
            mFrigid = false;
            UpdateCursor(Manager.Singleton.OverWidget as IDragDropElement);
        }

        public bool Start(IDragDropElement	theSource, Object theData, String theImageId, Boolean needBorder)
		{
			return Start(theSource, theData, theImageId, Size.Empty, needBorder);
		}
        public bool Start(IDragDropElement theSource, Object theData, String theImageId, Size theSize, Boolean needBorder)
		{
			// Refuses a null source or data, and a second drag while one is active, returning
			// false with no state changed.
			if ( theSource == null || theData == null || mDrag )
				return false;
			mSource = theSource;
			mData	= theData;
			mDrag	= true;
			mLeaveSource = false;
			mGeometryId  = BatchedRender.Instance.RequestGeometryId("DragManger");
			SetImage(theImageId, theSize, needBorder);
			if ( mListener != null )
				mListener(DragEvent.Start, theData);
            mFrigid = true;
            CommandManager.Singleton.Post(OnDelayStartDrag, this);
            if (TutorialManager.Singleton.Started && !TutorialToolTipForm.Close())
                TutorialArrowForm.Close();
			return true;
		}

		public bool Stop()
		{
			if ( !mDrag )
				return false;
			Cancel();
			return true;
		}

        public bool Drop(IDragDropElement theTarget)
		{
			// The target receives the data before state is cleared, and the listener gets the
			// saved copy because mData is null by then.
			theTarget.OnDragDrop(mData);
			Object aData = mData;
			mSource	= null;
			mData	= null;
			mImage	= ImageRect.Empty;
			mDrag	= false;
			if ( mGeometryId != -1 )
			{
				BatchedRender.Instance.FreeGeometryId(mGeometryId);
				mGeometryId = -1;
			}
			if ( mListener != null )
				mListener(DragEvent.Drop, aData);

			Manager.Singleton.UpdateCursor();
            // During a tutorial this closes the tooltip form and, when that Close returns false,
            // the arrow form.
            if (TutorialManager.Singleton.Started && !TutorialToolTipForm.Close())
                TutorialArrowForm.Close();
			return true;
		}

		protected bool Cancel()
		{
		    // While a tutorial runs, Cancel changes nothing and returns false, so the drag stays
		    // active.
		    if (TutorialManager.Singleton.Started) return false;
		    mSource.OnDragCancel(mData);
			if ( mListener != null )
				mListener(DragEvent.Cancel, mData);
			mSource	= null;
			mData	= null;
			mImage	= ImageRect.Empty;
			mDrag	= false;
			if ( mGeometryId != -1 )
			{
				BatchedRender.Instance.FreeGeometryId(mGeometryId);
				mGeometryId = -1;
			}
			Manager.Singleton.UpdateCursor();
			return true;
		}
		
		protected bool SetImage(String theImageId, Size theSize, Boolean needBorder)
		{
			Image anImage = ResourceManager.Singleton.GetImage(theImageId);
			if ( anImage == null )
			{
				mImage	= ImageRect.Empty;
				mBackgroundImage	= ImageRect.Empty;
				return false;
			}
			Rect aTexCoords		= anImage.GetFrameRect(0);
			// An empty size falls back to the size of frame 0.
			if ( theSize.IsEmpty )
				theSize		= aTexCoords.Size;
			// Half the size by a one-bit right shift: a 64x48 image gets a hot spot of (32, 24).
			mHotSpot.Set(theSize.Width >> 1, theSize.Height >> 1);
			mImage.Texture	= anImage.Texture;
			mImage.TexRect	= aTexCoords;
			mImage.NormalizeTexCoords();
			mImage.color	= UnityEngine.Color.white;
			mImage.Size		= theSize;
            if (!needBorder)
            {
			    mImage.Position	= Manager.Singleton.ScaledMousePosition - mHotSpot;
                mBackgroundImage= ImageRect.Empty;
		        return true;
		    }
			if ( Manager.Singleton.OverWidget != null )
			{
				mImage.Position	= Manager.Singleton.OverWidget.Position;
		        for ( Widget anElt = Manager.Singleton.OverWidget.Parent; anElt != null; anElt = anElt.Parent )
					mImage.Position += anElt.Position;
			}
			else
				mImage.Position	= Manager.Singleton.ScaledMousePosition - mHotSpot;
			if ( mBackgroundImage == ImageRect.Empty )
			{
				Image aBgImage = ResourceManager.Singleton.GetImage("drag_background");
				if ( aBgImage == null )
				{
					mBackgroundImage	= ImageRect.Empty;
				}
				else
				{
					Rect aBgTexCoords		= aBgImage.GetFrameRect(0);
					if ( theSize.IsEmpty )
						theSize		= aTexCoords.Size;
					mBackgroundImage.Texture = aBgImage.Texture;
					mBackgroundImage.TexRect = aBgTexCoords;
					mBackgroundImage.NormalizeTexCoords();
					mBackgroundImage.color	= UnityEngine.Color.white;
					mBackgroundImage.Size	= theSize;
					mBackgroundImage.Position	= mImage.Position;
					// For a 64x48 image this gives a 68x52 background moved up-left by 2 pixels.
					mBackgroundImage.Width	+= 4;
					mBackgroundImage.Height += 4;
					mBackgroundImage.Position -= new Vector(2, 2);
				}
			}
            else
			{
				mBackgroundImage.Size		= theSize;
				mBackgroundImage.Position	= mImage.Position;
				mBackgroundImage.Width	+= 4;
				mBackgroundImage.Height += 4;
				mBackgroundImage.Position -= new Vector(2, 2);
			}
			
			// Both images end positioned from the mouse, as MouseMove later places them.
			mImage.Position	= Manager.Singleton.ScaledMousePosition - mHotSpot;
			mBackgroundImage.Position = mImage.Position;
			mBackgroundImage.Position -= new Vector(2, 2);
			
			return true;
		}

        protected void UpdateCursor(IDragDropElement theElement)
		{
			if ( theElement != null && theElement.AllowDrop)
				CursorManager.Singleton.SetCursor("kg_take");
			else
				CursorManager.Singleton.SetCursor("cancel");
		}
	}
}
