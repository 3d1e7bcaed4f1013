/*
 * Renders a Unity prefab live inside the widget. StartController instantiates the prefab, parents
 * it under a new orthographic camera and points that camera at a RenderTexture, which becomes the
 * widget's Image. If the prefab has a Controller component, its Listener and Command events are
 * hooked, and its Start and Stop events toggle mRun and are passed on to this widget's listener.
 * ReleaseController tears everything down together, and runs on restart, on a PrefabName change
 * and on widget release. State updates rebuild the texture when the widget size no longer matches
 * it.
 */
namespace Gui
{
	using UnityEngine;

	public class ControllerWidget : ImageWidget
	{
		public new const string TypeName = "controller";

		public ControllerWidget()
		{
			if (GetType() == typeof(ControllerWidget))
				Reset();
		}

		protected string mPrefabName = string.Empty;

		protected GameObject mCameraObject;

		protected Controller mController;

		protected RenderTexture mTexture;

		protected static readonly string[] mAttrNames = new string[] { "prefab" };

		protected bool mRun;

		protected ControllerListener mListener;

		/// <summary>
		/// Changing the prefab name drops any running instance; the new prefab is only loaded by
		/// the next StartController call.
		/// </summary>
		public string PrefabName
		{
			get { return mPrefabName; }
			set
			{
				mPrefabName = value;
				ReleaseController();
			}
		}

		/// <summary>
		/// True from a successful StartController until ReleaseController, because the camera
		/// object is the root that owns the instantiated prefab.
		/// </summary>
		public bool IsValidController { get { return mCameraObject != null; } }

		public ControllerListener Listener
		{
			get { return mListener; }
			set { mListener = value; }
		}

		public override string GetTypeName() { return TypeName; }

		/// <summary>
		/// Only the prefab name is copied; the source's camera, texture, controller and listener
		/// stay with the source.
		/// </summary>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			ControllerWidget widget = theWidget as ControllerWidget;
			if (widget != null)
			{
				mPrefabName = widget.PrefabName;
			}

			return this;
		}

		public override void Reset()
		{
			mPrefabName = string.Empty;
			mListener = null;

			base.Reset();
		}

		public override Widget Clone()
		{
			return new ControllerWidget().Copy(this);
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();

			UpdateControllerState();
		}

		public override void OnRelease()
		{
			base.OnRelease();

			ReleaseController();
		}

		/// <summary>
		/// Own attribute names are numbered after all base attributes, so "prefab" gets index
		/// base.GetAttrubuteCount(); GetAttributeName subtracts the same offset to read mAttrNames.
		/// </summary>
		public override int GetAttributeIndex(string theName)
		{
			for (int i = 0; i < mAttrNames.Length; i++)
				if (mAttrNames[i] == theName)
					return i + base.GetAttrubuteCount();

			return base.GetAttributeIndex(theName);
		}

		public override string GetAttributeName(int theIndex)
		{
			if (theIndex >= base.GetAttrubuteCount() && theIndex < (int)ControllerWidgetAttributes.end)
				return mAttrNames[theIndex - base.GetAttrubuteCount()];
			return base.GetAttributeName(theIndex);
		}

		public override int GetAttrubuteCount()
		{
			return (int)ControllerWidgetAttributes.end;
		}

		public override bool SetAttribute(int theIndex, string theValue)
		{
			ControllerWidgetAttributes index = (ControllerWidgetAttributes)theIndex;

			switch (index)
			{
				case ControllerWidgetAttributes.begin:
					mPrefabName = theValue;
					return true;
			}

			return base.SetAttribute(theIndex, theValue);
		}

		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			ControllerWidgetAttributes index = (ControllerWidgetAttributes)theIndex;

			switch (index)
			{
				case ControllerWidgetAttributes.begin:
					theValue = mPrefabName;
					return true;
			}

			return base.GetAttribute(theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute(int theIndex)
		{
			ControllerWidgetAttributes index = (ControllerWidgetAttributes)theIndex;

			switch (index)
			{
				case ControllerWidgetAttributes.begin:
					return mPrefabName == string.Empty;
			}

			return base.IsDefaultAttribute(theIndex);
		}

		protected void OnControllerEvent(Controller theComponent, ControllerEvent theEvent)
		{
			switch (theEvent)
			{
				case ControllerEvent.Start:
					OnStartController();
					break;
				case ControllerEvent.Stop:
					OnStopController();
					break;
				case ControllerEvent.Release:
					OnReleaseController();
					break;
			}
		}

		/// <summary>
		/// Lets the Controller ask the widget to tear itself down; theResult receives false when
		/// nothing was running.
		/// </summary>
		protected void OnControllerCommand(Controller theComponent, ControllerEvent theEvent, ref bool theResult)
		{
			switch (theEvent)
			{
				case ControllerEvent.Release:
					theResult = ReleaseController();
					break;
			}
		}

		protected void OnStartController()
		{
			mRun = true;

			if (mListener != null)
				mListener(this, ControllerEvent.Start);
		}

		protected void OnStopController()
		{
			mRun = false;

			if (mListener != null)
				mListener(this, ControllerEvent.Stop);
		}

		protected void OnReleaseController()
		{
		}

		protected void UpdateControllerState()
		{
			if (IsValidController)
			{
				// The texture is rebuilt when it is missing, not created on the GPU, or a
				// different size from the widget. The camera is then re-pointed, because
				// CreateTexture replaces the texture object.
				if (mTexture == null || !mTexture.IsCreated() || mTexture.width != Width || mTexture.height != Height)
				{
					CreateTexture();

					mCameraObject.camera.targetTexture = mTexture;
				}
			}
		}

		public bool StartController()
		{
			GameObject prefab = ResourcesEx.LoadResources<GameObject>(mPrefabName);
			if (prefab == null)
			{
				return false;
			}

			GameObject sceneObj = GameObject.Instantiate(prefab, Vector3.forward, Quaternion.identity) as GameObject;
			if (sceneObj == null)
			{
				return false;
			}

			// A previous instance is released only after the new prefab has loaded and
			// instantiated, so a failed load leaves the old one running.
			if (IsValidController)
				ReleaseController();

			CreateTexture();

			sceneObj.name = "Controller";

			mCameraObject = new GameObject("Controller Camera");
			mCameraObject.AddComponent<Camera>();
			mCameraObject.camera.clearFlags = CameraClearFlags.SolidColor;
			mCameraObject.camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			mCameraObject.camera.orthographic = true;
			mCameraObject.camera.orthographicSize = 1.0f;
			mCameraObject.camera.cullingMask = 256;
			// Matching the aspect to the widget keeps the orthographic view, two units high, from
			// stretching in the texture.
			mCameraObject.camera.aspect = (float)Width / (float)Height;
			mCameraObject.camera.nearClipPlane = 0;
			mCameraObject.camera.farClipPlane = 2.0f;
			mCameraObject.camera.targetTexture = mTexture;

			// Unity keeps the world position when reparenting, so the prefab stays one unit ahead
			// of the camera along z, inside the 0 to 2 clip range, after the camera moves to the
			// widget's world center.
			sceneObj.transform.parent = mCameraObject.transform;
			mCameraObject.transform.position = (Vector2)WorldRect.Center;

			// A prefab without a Controller component still renders and counts as started; a
			// Controller whose StartController fails causes a full release.
			mController = sceneObj.GetComponent<Controller>();
			if (mController != null)
			{
				mController.Listener += OnControllerEvent;
				mController.Command += OnControllerCommand;

				if (!mController.StartController())
				{
					ReleaseController();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only requests the stop; mRun is cleared later, when the Controller raises its Stop event
		/// back through OnControllerEvent.
		/// </summary>
		public bool StopController()
		{
			if (!mRun)
				return false;

			if (mController == null)
				return false;

			mController.StopController();

			return true;
		}

		public bool ReleaseController()
		{
			if (mCameraObject == null)
				return false;

			// Destroying the camera also destroys the prefab instance parented under it.
			GameObject.Destroy(mCameraObject);
			mCameraObject = null;

			if (mController != null)
			{
				mController.Listener -= OnControllerEvent;
				mController.Command -= OnControllerCommand;
				mController = null;
			}

			DestroyTexture();

			if (mListener != null)
				mListener(this, ControllerEvent.Release);

			return true;
		}

		protected bool CreateTexture()
		{
			if (mTexture != null && mTexture.IsCreated())
				mTexture.Release();

			// The texture is sized from mRect with a 24-bit depth buffer and marked
			// non-power-of-two, so widget dimensions are used as they are.
			mTexture = new RenderTexture(mRect.Width, mRect.Height, 24);
			mTexture.isPowerOfTwo = false;

			Image = new global::Graphics.Image(mTexture);

			return true;
		}

		protected void DestroyTexture()
		{
			if (mTexture != null)
			{
				if (mTexture.IsCreated())
					mTexture.Release();

				mTexture = null;

				Image = null;
			}
		}
	}
}
