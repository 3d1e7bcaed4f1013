using System;
using UnityEngine;
using Gui;

/// <summary>
/// Gives a 3-D object (a map node, an arena cell) a GUI tooltip. The mouse over the object's
/// collider sets IsMouseOver and shows the tooltip form ToolTipForm while ToolTipVisible; the
/// owner may cancel or prepare the tooltip in BeforeShow and adjust the opened form in AfterShow.
/// The form is placed next to the screen rect spanned by the object's position plus
/// ToolTipAnchor0 and plus ToolTipAnchor1 (world offsets).
/// </summary>
public class ToolTipOwner : MonoBehaviour, IToolTipOwner
{
	public delegate void BeforeShowDelegate(ToolTipOwner theOwner, ref bool theShow);
	public delegate void AfterShowDelegate(ToolTipOwner theOwner, ToolTipForm theForm);

	/// <summary>
	/// Seconds between ShowTooltip and the form appearing.
	/// </summary>
	public float ToolTipDelay = 0.3f;

	public BeforeShowDelegate BeforeShow;
	public AfterShowDelegate AfterShow;

	private ToolTipData _toolTip = new ToolTipData();
	private bool _isMouseOver;
	private string _toolTipForm = string.Empty;
	private bool _toolTipVisible = true;

	/// <summary>
	/// Name of the tooltip form; empty uses the default flexible tooltip.
	/// </summary>
	public string ToolTipForm
	{
		get { return _toolTipForm; }
		set { _toolTipForm = value; }
	}

	/// <summary>
	/// Any data the owner wants to keep with the tooltip between BeforeShow and AfterShow.
	/// </summary>
	public object Tag { get; set; }

	public Vector3 ToolTipAnchor0 { get; set; }
	public Vector3 ToolTipAnchor1 { get; set; }

	public bool ToolTipVisible
	{
		get { return _toolTipVisible; }
		set { _toolTipVisible = value; }
	}

	public string ToolTipTextId
	{
		get { return _toolTip.TextId; }
		set { _toolTip.TextId = value; }
	}

	public ToolTipData ToolTip
	{
		get { return _toolTip; }
	}

	public bool IsMouseOver
	{
		get { return _isMouseOver; }
	}

	/// <summary>
	/// Opens the tooltip form unless it is open already, hidden (ToolTipVisible off) or refused
	/// by BeforeShow.
	/// </summary>
	public void ShowTooltip()
	{
		if (_toolTip.Form != null)
			return;

		bool aShow = ToolTipVisible;
		if (BeforeShow != null)
			BeforeShow(this, ref aShow);
		if (!aShow)
			return;

		ToolTipForm aForm = Gui.ToolTip.ForceShow(this, _getScreenRect(), ToolTipForm, ToolTipDelay);
		if (aForm != null && AfterShow != null)
			AfterShow(this, aForm);
	}

	public void HideTooltip()
	{
		if (_toolTip.Form == null)
			return;
		Gui.ToolTip.Hide(_toolTip.Form);
		_toolTip.Form = null;
	}

	/// <summary>
	/// GUI rect between the two anchor points as the main camera sees them.
	/// </summary>
	private Geom2d.Rect _getScreenRect()
	{
		Camera aCamera = Camera.main;
		if (aCamera == null)
			return Geom2d.Rect.Empty;
		float aScale = Manager.Singleton.ScaleFactor;
		int aHeight = Manager.Singleton.ScaledSize.height;
		Vector3 aPt0 = aCamera.WorldToScreenPoint(transform.position + ToolTipAnchor0) * aScale;
		Vector3 aPt1 = aCamera.WorldToScreenPoint(transform.position + ToolTipAnchor1) * aScale;
		Geom2d.Vector aPt00 = new Geom2d.Vector(Math.Min((int)aPt0.x, (int)aPt1.x), aHeight - Math.Max((int)aPt0.y, (int)aPt1.y));
		Geom2d.Vector aPt11 = new Geom2d.Vector(Math.Max((int)aPt0.x, (int)aPt1.x), aHeight - Math.Min((int)aPt0.y, (int)aPt1.y));
		return new Geom2d.Rect(aPt00, aPt11);
	}

	private void OnMouseEnter()
	{
		_isMouseOver = true;
		ShowTooltip();
	}

	private void OnMouseExit()
	{
		_isMouseOver = false;
		HideTooltip();
	}

	private void OnDisable()
	{
		_isMouseOver = false;
		HideTooltip();
	}
}
