using System;
using System.Collections.Generic;

using UnityEngine;

using Geom2d;
using Graphics;
using Gui;

/// <summary>
/// Drives the GUI every frame: screen size, input onto Gui.Manager, form updates and drawing. It
/// sits on the startup scene's object beside GuiInit; the object gets a Camera for the GUI pass.
/// </summary>
public class GuiSystem : MonoBehaviour
{
	/// <summary>
	/// Clicks on the same widget closer than this many seconds count as one multi-click.
	/// </summary>
	private const float DoubleClickTime = 0.3f;

	/// <summary>
	/// A screen whose shorter side has at least this many pixels is drawn in HD: layouts keep their
	/// size in layout units, and one unit is two pixels.
	/// </summary>
	private const int HDMinSide = 1440;

	private static KeyCode[] sKeys;

	private Camera mCamera;
	private Vector mMousePos = Vector.Empty;
	private Widget[] mDownWidgets = new Widget[3];
	private Widget mLastClickWidget;
	private float mLastClickTime;
	private int mClickCount;
	private Vector mTouchPos = Vector.Empty;

	/// <summary>
	/// True on a high-resolution screen, where the "(hd)" fonts and images are used.
	/// </summary>
	public static bool HDMode
	{
		get { return Math.Min(Screen.width, Screen.height) >= HDMinSide; }
	}

	/// <summary>
	/// Layout units per screen pixel: Manager.ScaledSize is the screen size times this.
	/// </summary>
	public static float getScaleFactor()
	{
		return HDMode ? 0.5f : 1.0f;
	}

	void Awake()
	{
		mCamera = GetComponent<Camera>();
		if (mCamera == null)
		{
			mCamera = gameObject.AddComponent<Camera>();
		}
		if (sKeys == null)
		{
			List<KeyCode> keys = new List<KeyCode>();
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			{
				if ((key < KeyCode.Mouse0 || key > KeyCode.Mouse6) && !keys.Contains(key))
				{
					keys.Add(key);
				}
			}
			sKeys = keys.ToArray();
		}
	}

	void Update()
	{
		Manager manager = Manager.Singleton;
		manager.CheckScreenResolution(new Size(Screen.width, Screen.height), getScaleFactor());
		manager.CheckScreenMode(Screen.fullScreen);
		// Forms shown or changed after the last frame's layout (by the game's own Updates) stand in place before the
		// pointer is hit-tested against them.
		manager.UpdateState();

		if (Input.touchCount > 0)
		{
			UpdateTouch(manager);
		}
		else
		{
			UpdateMouse(manager);
		}
		UpdateKeys(manager);

		manager.Update(Time.deltaTime);
		manager.UpdateData();
		manager.UpdateState();
		CursorManager.Singleton.Update(mMousePos);
	}

	void OnPostRender()
	{
		Manager.Singleton.Draw(Render.Singleton);
		BatchedRender.Instance.RefreshGeometry();
		// Layout units: origin top-left, y down; the orthographic camera has its origin at the
		// screen centre, y up, one unit a pixel.
		float scale = 1.0f / getScaleFactor();
		Matrix4x4 transform = Matrix4x4.TRS(new Vector3(-Screen.width / 2.0f, Screen.height / 2.0f, 0.0f), Quaternion.identity, new Vector3(scale, -scale, 1.0f));
		BatchedRender.Instance.Draw(mCamera, transform, BatchedRender.RenderOptions.NORMAL);
	}

	void OnGUI()
	{
		CursorManager.Singleton.Draw();
	}

	/// <summary>
	/// Mouse position in screen pixels with the origin at the top-left, as Manager takes it.
	/// </summary>
	private static Vector ScreenPosition(Vector3 thePos)
	{
		return new Vector(thePos.x, Screen.height - thePos.y);
	}

	private void UpdateMouse(Manager manager)
	{
		mMousePos = ScreenPosition(Input.mousePosition);
		manager.UpdateMousePosition(mMousePos);

		for (int i = 0; i < mDownWidgets.Length; ++i)
		{
			KeyCode key = KeyCode.Mouse0 + i;
			if (Input.GetMouseButtonDown(i))
			{
				mDownWidgets[i] = manager.OverWidget;
				manager.MouseButtonDown(key, mMousePos);
			}
			if (Input.GetMouseButtonUp(i))
			{
				manager.MouseButtonUp(key, mMousePos);
				// A click is a press and a release over the same widget.
				if (mDownWidgets[i] != null && mDownWidgets[i] == manager.OverWidget)
				{
					manager.MouseButtonClick(key, mMousePos, CountClick(mDownWidgets[i]));
				}
				mDownWidgets[i] = null;
			}
		}

		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel != 0.0f)
		{
			manager.MouseWheel(wheel);
		}
	}

	/// <summary>
	/// The first touch acts as the left mouse button; moving it scrolls the pressed widget.
	/// </summary>
	private void UpdateTouch(Manager manager)
	{
		Touch touch = Input.touches[0];
		Vector pos = ScreenPosition(new Vector3(touch.position.x, touch.position.y, 0.0f));
		mMousePos = pos;
		manager.UpdateMousePosition(pos);
		switch (touch.phase)
		{
		case TouchPhase.Began:
			mTouchPos = pos;
			mDownWidgets[0] = manager.OverWidget;
			manager.MouseFocusEx();
			manager.MouseButtonDown(KeyCode.Mouse0, pos);
			break;
		case TouchPhase.Moved:
			manager.TouchScroll(pos - mTouchPos);
			mTouchPos = pos;
			break;
		case TouchPhase.Ended:
		case TouchPhase.Canceled:
			manager.MouseButtonUp(KeyCode.Mouse0, pos);
			if (touch.phase == TouchPhase.Ended && mDownWidgets[0] != null && mDownWidgets[0] == manager.OverWidget)
			{
				manager.MouseButtonClick(KeyCode.Mouse0, pos, CountClick(mDownWidgets[0]));
			}
			mDownWidgets[0] = null;
			break;
		}
	}

	private int CountClick(Widget theWidget)
	{
		float now = Time.realtimeSinceStartup;
		if (theWidget == mLastClickWidget && now - mLastClickTime <= DoubleClickTime)
		{
			++mClickCount;
		}
		else
		{
			mClickCount = 1;
		}
		mLastClickWidget = theWidget;
		mLastClickTime = now;
		return mClickCount;
	}

	private void UpdateKeys(Manager manager)
	{
		for (int i = 0; i < sKeys.Length; ++i)
		{
			if (Input.GetKeyDown(sKeys[i]))
			{
				manager.KeyDown(sKeys[i]);
			}
			if (Input.GetKeyUp(sKeys[i]))
			{
				manager.KeyUp(sKeys[i]);
			}
		}
		string text = Input.inputString;
		for (int i = 0; i < text.Length; ++i)
		{
			manager.KeyChar(text[i]);
		}
	}
}
