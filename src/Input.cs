/*
 * Plain data holders for input handling: per-button mouse state and per-touch tracking state.
 */
using UnityEngine;

// Mouse data container
public class MouseKeyData
{
	/// <summary>
	/// A new record starts released, with no clicks and zero time.
	/// </summary>
	public MouseKeyData(KeyCode theKey)
	{
		mKey = theKey;
		mTime = 0;
		mClickCount = 0;
		mPressed = false;
	}
	
	private KeyCode mKey;
	public KeyCode Key
	{
		get { return mKey; }
		set { mKey = value; }
	}

	private float mTime;
	public float Time
	{
		get { return mTime; }	
		set { mTime = value; }		
	}

	private int mClickCount;
	public int ClickCount
	{
		get { return mClickCount; }	
		set { mClickCount = value; }		
	}
	
	private bool mPressed;
	public bool Pressed
	{
		get { return mPressed; }	
		set { mPressed = value; }		
	}
}

public class TouchInfo
{
	public TouchInfo() {
	}
	public bool IsEmpty 
	{
		get {return _bIsEmpty;}
		set {
			// Only a change from non-empty to empty clears the moved flag and the time. Setting
			// true again, or setting false, leaves them as they are.
			if (_bIsEmpty != value && value)
			{
				_bIsMoved = false;
				_time = 0f;
			}
			_bIsEmpty = value;
		}
	}
	public bool IsMoved {
		get { return _bIsMoved;}
		set { _bIsMoved = value;}
	}
	public Touch TouchBegin{
		get {return _touchBegin;}
		set {_touchBegin = value;}
	}
	public Geom2d.Vector BeginPosition {
		get {return _beginPosition;}
		set {_beginPosition = value;}
	}
	public float Time {
		get {return _time;}
		set {_time = value;}
	}

	protected bool _bIsMoved = false;	
	protected Touch _touchBegin;
	protected Geom2d.Vector _beginPosition;
	protected float _time = 0f;
	/// <summary>
	/// Starts empty, so a fresh TouchInfo holds no touch.
	/// </summary>
	protected bool _bIsEmpty = true;
}
