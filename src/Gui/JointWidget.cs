/*
 * Keeps a GUI widget pinned over a 3D object on screen. OnUpdate watches the camera's position and
 * rotation and the object's position, and invalidates the widget when any of them changes.
 * OnUpdateState then projects the object's position plus Anchor through the camera and converts it
 * to the GUI's scaled, top-down coordinates relative to the parent. It places the rectangle there,
 * shifted by Offset. Offset is the only attribute this class adds to the name and index scheme.
 */
using System;
using UnityEngine;

namespace Gui
{
	public class JointWidget : CustomWidget
	{
		public const string TypeName = "joint";
		protected static readonly string[] mAttrNames = new string[] { "offset" };
		protected Camera mCamera;
		protected Transform mObjectTransform;
		protected Vector3 mCameraPosition;
		protected Quaternion mCameraRotation;
		protected Vector3 mObjectPosition;
		protected Geom2d.Vector mOffset = Geom2d.Vector.Empty;
		protected Vector3 mAnchor;

		public JointWidget ()
		{
			// Only an exact JointWidget resets here; derived types skip this call.
			if (GetType () == typeof(JointWidget))
				Reset ();
		}
		public Transform ObjectTransform {
			get { return mObjectTransform; }
			set { mObjectTransform = value; }
		}
		public Camera Camera {
			get { return mCamera; }
			set { mCamera = value; }
		}
		public Geom2d.Vector Offset {
			get { return mOffset; }
			set { mOffset = value; }
		}
		public Vector3 Anchor {
			get { return mAnchor; }
			set { mAnchor = value; }
		}

		public override string GetTypeName ()
		{
			return TypeName;
		}

		public override Widget Copy (Widget theWidget)
		{
			base.Copy (theWidget);

			var aWidget = theWidget as JointWidget;
			if (aWidget != null) {
				// Camera and transform are references, so the copy follows the same scene objects
				// as the source.
				mCamera = aWidget.Camera;
				mObjectTransform = aWidget.ObjectTransform;
				mOffset = aWidget.Offset;
				mAnchor = aWidget.Anchor;
			}
			return this;
		}

		public override void Reset ()
		{
			mObjectTransform = null;
			mCamera = null;
			mOffset = Geom2d.Vector.Empty;
			mAnchor = Vector3.zero;
			// Local fields are cleared before the base reset runs.
			base.Reset ();
		}

		public override Widget Clone ()
		{
			return new JointWidget ().Copy (this);
		}
		public override void OnUpdate (float theDelta)
		{
			base.OnUpdate (theDelta);

			// The cached camera pose and object position let the widget be invalidated only on
			// frames where something actually moved.
			if (mCamera != null && (mCameraPosition != mCamera.transform.position || mCameraRotation != mCamera.transform.rotation)) {
				mCameraPosition = mCamera.transform.position;
				mCameraRotation = mCamera.transform.rotation;
				Invalidate ();
			}
			if (mObjectTransform != null && mObjectPosition != mObjectTransform.position) {
				mObjectPosition = mObjectTransform.position;
				Invalidate ();
			}
		}
		public override void OnUpdateState ()
		{
			if (mObjectTransform != null && mCamera != null) {
				// Unity screen points have their origin at the bottom-left; the point is
				// multiplied by ScaleFactor to match the GUI's scaled size, and the next line
				// flips Y against ScaledSize.height, with fractions truncated by the int casts.
				Vector3 aPos = mCamera.WorldToScreenPoint (mObjectTransform.position + mAnchor) * Manager.Singleton.ScaleFactor;
				Geom2d.Vector aPt = new Geom2d.Vector ((int)aPos.x, Manager.Singleton.ScaledSize.height - (int)aPos.y);
				// Converts the screen point into coordinates relative to the parent.
				if (Parent != null)
					aPt -= Parent.WorldOrigin;
				// Subtracting Center and adding pt00 shifts the rectangle by the distance from
				// pt00 to Center, so that Center lands on the projected point before Offset is
				// added.
				mRect.Position = aPt - mRect.Center + mRect.pt00 + mOffset;
			}
			// When either the camera or the object is missing, placement is skipped and the
			// rectangle keeps its last position.
			base.OnUpdateState ();
		}

		public override int GetAttributeIndex (string theName)
		{
			// Own names take indices from 0; unknown names fall through to the base class.
			for (int i = 0; i < mAttrNames.Length; i++)
				if (mAttrNames [i] == theName)
					return i;
			return base.GetAttributeIndex (theName);
		}

		public override string GetAttributeName (int theIndex)
		{
			if (theIndex >= 0 && (int)theIndex < mAttrNames.Length)
				return mAttrNames [theIndex];
			return base.GetAttributeName (theIndex);
		}

		public override int GetAttrubuteCount ()
		{
			return mAttrNames.Length + 0;
		}

		public override bool SetAttribute (int theIndex, string theValue)
		{
			JointWidgetAttributes index = (JointWidgetAttributes)theIndex;
			switch (index) {
			case JointWidgetAttributes.offset:
				mOffset = Common.Convert.ToVector (theValue);
				return true;
			}
			return base.SetAttribute (theIndex, theValue);
		}

		public override bool GetAttribute (int theIndex, ref string theValue)
		{
			JointWidgetAttributes index = (JointWidgetAttributes)theIndex;
			switch (index) {
			case JointWidgetAttributes.offset:
				theValue = Common.Convert.ToString (mOffset);
				return true;
			}
			return base.GetAttribute (theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute (int _index)
		{
			JointWidgetAttributes index = (JointWidgetAttributes)_index;
			switch (index) {
			case JointWidgetAttributes.offset:
				// The default is the same value that Reset assigns.
				return mOffset == Geom2d.Vector.Empty;
			default:
				return base.IsDefaultAttribute (_index);
			}
		}
	}
}
