/*
 * Base class for GUI forms. It keeps screen anchoring and auto-size settings, and each state
 * update applies them against the manager's scaled screen size. It routes button, checkbox and
 * hint-area events to tooltips and click sounds. It reads and writes its settings as a named
 * attribute table that falls back to Widget for other names or indices. Activation flips isActive
 * and notifies an optional listener, and BindWidgets walks a widget tree so subclasses can pick
 * out named children.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Gui
{
	public class Form : Widget
	{
	public new const string TypeName = "form";
	protected WidgetVertAnchor mVertAnchor = WidgetVertAnchor.None;
	protected WidgetHorzAnchor mHorzAnchor = WidgetHorzAnchor.None;
	protected WidgetAutoSize mAutoSize = WidgetAutoSize.None;
	protected string mToolTipName = string.Empty;
	protected float mToolTipDelay = 0.5f;
	protected string mSoundButton = string.Empty;
	protected string mSoundCheckbox = string.Empty;
	protected bool mIsMouseOverForm = false;
	protected FormListener mListener = null;

	/// <summary>
	/// Attribute names handled here, in index order. GetAttributeIndex returns a position in this
	/// array and GetAttributeName maps back, so the count of 7 used there and in GetAttrubuteCount
	/// has to match its length.
	/// </summary>
	protected static readonly string[] mAttrNames = new string[]
	{
		"horz_anchor",
		"vert_anchor",
		"auto_size",
		"tooltip_form",
		"tooltip_delay",
		"sound_button",
		"sound_checkbox"
	};

	public bool isActive { get; private set; }

	public WidgetVertAnchor VertAnchor
	{
		get { return mVertAnchor; }
		// The layout setters call Invalidate only when the value actually changes.
		set { if (mVertAnchor != value) { mVertAnchor = value; Invalidate(); } }
	}

	public WidgetHorzAnchor HorzAnchor
	{
		get { return mHorzAnchor; }
		set { if (mHorzAnchor != value) { mHorzAnchor = value; Invalidate(); } }
	}

	public WidgetAutoSize AutoSize
	{
		get { return mAutoSize; }
		set { if (mAutoSize != value) { mAutoSize = value; Invalidate(); } }
	}

	public string ToolTipName
	{
		get { return mToolTipName; }
		set { mToolTipName = value; }
	}

	public float ToolTipDelay
	{
		get { return mToolTipDelay; }
		set { mToolTipDelay = value; }
	}
	
	public bool IsMouseOverForm 
	{
		get { return mIsMouseOverForm; }
	}
	
	public FormListener Listener
	{
		get { return mListener; }
		set { mListener = value; }
	}

	public Form()
	{
		// Reset runs only when this exact class is constructed. Each subclass repeats the check
		// with its own type, so a derived instance is reset once, by its own override.
		if (GetType() == typeof(Form)) Reset();
	}

	public override string GetTypeName() { return TypeName; }

	public override Widget Copy(Widget theWidget )
	{
		base.Copy(theWidget);

		Form a = theWidget as Form;
		if(a != null)
		{
			mVertAnchor = a.VertAnchor;
			mHorzAnchor = a.HorzAnchor;
			mAutoSize = a.AutoSize;
			mToolTipName = a.ToolTipName;
			mToolTipDelay = a.ToolTipDelay;
		}
		
		return this;
	}

	public override void Reset()
	{
		base.Reset();

		mVertAnchor = WidgetVertAnchor.None;
		mHorzAnchor = WidgetHorzAnchor.None;
		mAutoSize = WidgetAutoSize.None;
		// Forms take keyboard focus by default; ToolTipForm turns this off after calling this
		// Reset.
		mWantFocus = true;
		mToolTipName = string.Empty;
		mToolTipDelay = 0.5f;
	}

	public override void KeyDown(KeyCode key)
	{ 
		switch (key)
		{
		// Escape closes the form through the manager; every other key is ignored here.
		case KeyCode.Escape: Manager.Singleton.DeactivateForm(this); break;
		}
	}
	
	public override void KeyPress(KeyCode key) { }
	
	public override void KeyUp(KeyCode key) { }
	
	public override void KeyChar(char input) { }

	public override Widget Clone() { return new Form().Copy(this); }
	
	public virtual void OnActivate()
	{
		// The flag is set before the listener runs, so the listener already sees the form as
		// active.
		isActive = true;
		if (mListener != null)
			mListener(this, FormEvent.Activate, null);
	}
	
	public virtual void OnDeactivate()
	{
		isActive = false;
		if (mListener != null)
			mListener(this, FormEvent.Deactivate, null);
	}
	
	public override void OnUpdateState()
	{
		// Size and anchor position are applied before the base update, so that update works with
		// the form's final rect.
		UpdateFormState();
		
		base.OnUpdateState();
	}
	
	public virtual void OnBindWidget(Widget theChild)
	{
	}
	
	public virtual void FormMouseEnter()
	{
		mIsMouseOverForm = true;
	}
	
	public virtual void FormMouseLeave()
	{
		mIsMouseOverForm = false;
	}
	
	public virtual void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		switch (theEvent)
		{
		// Hovering shows the form's named tooltip for the control after the configured delay.
		// Leaving hides whichever form is attached to the control's tooltip.
		case ButtonEvent.MouseEnter: ToolTip.Show(theButton, mToolTipName, mToolTipDelay); break;
		case ButtonEvent.MouseLeave: ToolTip.Hide(theButton.ToolTip.Form); break;
		case ButtonEvent.Click: 
			string sound = string.Empty;
			// A button's own sound wins, and a null sound falls back to the form-wide button
			// sound. An empty result plays nothing, including a button whose own sound is an empty
			// string.
			if (theButton.sound == null)
			{
				sound = mSoundButton;
			}
			else
			{
				sound = theButton.sound;
			}
			if (sound != string.Empty)
				Audio.SoundManager.Singleton.PlaySound(sound, false);
			break;
		}
	}	
	
	public virtual void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
	{
		switch (theEvent)
		{
		case CheckboxEvent.MouseEnter: ToolTip.Show(theCheckBox, mToolTipName, mToolTipDelay); break;
		case CheckboxEvent.MouseLeave: ToolTip.Hide(theCheckBox.ToolTip.Form); break;
		case CheckboxEvent.Changed: 
			string sound = string.Empty;
			if (theCheckBox.sound == null)
			{
				// Fallback chain: the checkbox's own sound if it is non-null, else the form's
				// checkbox sound, else the form's button sound when the checkbox sound is null or
				// empty.
				sound = string.IsNullOrEmpty(mSoundCheckbox) ? mSoundButton : mSoundCheckbox;
			}
			else
			{
				sound = theCheckBox.sound;
			}
			if (sound != string.Empty)
				Audio.SoundManager.Singleton.PlaySound(sound, false);
			break;
		}
	}
	
	public virtual void OnHintAreaEvent(HintAreaWidget theHintArea, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
	{
		switch (theEvent)
		{
		case HintAreaEvent.MouseEnter: ToolTip.Show(theHintArea, mToolTipName, mToolTipDelay); break;
		case HintAreaEvent.MouseLeave: ToolTip.Hide(theHintArea.ToolTip.Form); break;
		}
	}
	
	public virtual void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
	{
	}
	
	public virtual void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
	{
	}
	
	public virtual void OnComboBoxEvent(ComboBoxWidget theComboBox, ComboBoxEvent theEvent, object theParam)
	{
	}
	
	public virtual void OnContextParam(string theName, ref string theValue, ref bool theResult)
	{
	}
	
	/// <summary>
	/// The default answer is yes; subclasses can return false to keep tool forms open on a mouse
	/// press.
	/// </summary>
	public virtual bool NeedRemoveToolFormsOnMouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
	{
		return true;
	}

	// para [GetAttribute Table Begin]

	public override bool SetAttribute( string theName, string theValue)
	{
		// Names the base doesn't handle are kept as user attributes, so this overload reports
		// success for every name.
		if( base.SetAttribute( theName, theValue))
			return true;
		
		mUserAttrs[ theName] = theValue;
	
		return true;
	}
	
	public override bool GetAttribute(string theName, ref string theValue)
	{
		if (base.GetAttribute(theName, ref theValue))
			return true;
		
		// Falls back to the user attributes stored by SetAttribute, and returns false only when
		// neither source holds the name.
		if (mUserAttrs.ContainsKey(theName))
		{
			theValue = mUserAttrs[theName];
			return true;
		}
		
		return false;
	}
	
	public override  int GetAttributeIndex( string theName)
	{
		for(int i = 0; i < mAttrNames.Length; i++)
			if(mAttrNames[i] == theName)
				return i;
		
		return base.GetAttributeIndex(theName);
	}
	
	public override  string GetAttributeName( int theIndex)
	{
		// Indices 0 to 6 map to this class's names; any other index goes to the base.
		if(theIndex >= 0 && theIndex < 7)
			return mAttrNames[theIndex];
		
		return base.GetAttributeName(theIndex);
	}

	public override int GetAttrubuteCount() { return 7; }

	public override bool SetAttribute(int theIndex, string theValue)
	{
		// The index is cast to FormAttributes and matched by case. Indices outside the listed
		// cases reach the base overload.
		FormAttributes index = (FormAttributes)theIndex;
	
		switch (index)
		{
		// Enum-valued attributes are stored as integer text, so "2" becomes the anchor value 2.
		// Convert.ToInt32 throws on text that isn't an integer.
		case FormAttributes.begin: mHorzAnchor = (WidgetHorzAnchor)Convert.ToInt32(theValue); return true;
		case FormAttributes.vert_anchor: mVertAnchor = (WidgetVertAnchor)Convert.ToInt32(theValue); return true;
		case FormAttributes.auto_size: mAutoSize = (WidgetAutoSize)Convert.ToInt32(theValue); return true;
		case FormAttributes.tooltip_form: mToolTipName = theValue; return true;
		// Convert.ToSingle uses the invariant culture, as GetAttribute does when writing, so
		// "0.5" parses back the same way in any locale.
		case FormAttributes.tooltip_delay: mToolTipDelay = Convert.ToSingle(theValue, CultureInfo.InvariantCulture); return true;
		case FormAttributes.sound_button: mSoundButton = theValue; return true;
		case FormAttributes.sound_checkbox: mSoundCheckbox = theValue; return true;
		}
	
		return base.SetAttribute(theIndex, theValue);
	}
	
	public override bool GetAttribute(int theIndex, ref string theValue)
	{
		FormAttributes index = (FormAttributes)theIndex;
	
		switch (index)
		{
		case FormAttributes.begin: theValue = Convert.ToInt32(mHorzAnchor).ToString(); return true;
		case FormAttributes.vert_anchor: theValue = Convert.ToInt32(mVertAnchor).ToString(); return true;
		case FormAttributes.auto_size: theValue = Convert.ToInt32(mAutoSize).ToString(); return true;
		case FormAttributes.tooltip_form: theValue = mToolTipName; return true;
		case FormAttributes.tooltip_delay: theValue = mToolTipDelay.ToString(CultureInfo.InvariantCulture); return true;
		case FormAttributes.sound_button: theValue = mSoundButton; return true;
		case FormAttributes.sound_checkbox: theValue = mSoundCheckbox; return true;
		}
	
		return base.GetAttribute(theIndex, ref theValue);
	}
	
	/// <summary>
	/// Reports whether an attribute still holds its initial value: None for the anchors and auto
	/// size, empty for the names and sounds, and 0.5 for the delay.
	/// </summary>
	public override bool IsDefaultAttribute(int theIndex)
	{
		FormAttributes index = (FormAttributes)theIndex;
	
		switch (index)
		{
		case FormAttributes.begin: return mHorzAnchor == WidgetHorzAnchor.None;
		case FormAttributes.vert_anchor: return mVertAnchor == WidgetVertAnchor.None;
		case FormAttributes.auto_size: return mAutoSize == WidgetAutoSize.None;
		case FormAttributes.tooltip_form: return mToolTipName == string.Empty;
		case FormAttributes.tooltip_delay: return mToolTipDelay == 0.5f;
		case FormAttributes.sound_button: return mSoundButton == string.Empty;
		case FormAttributes.sound_checkbox: return mSoundCheckbox == string.Empty;
		}
	
		return base.IsDefaultAttribute(theIndex);
	}

	// para [GetAttribute Table End]

	protected void UpdateFormState()
	{
		// Auto size runs first because the centred and bottom/right anchors read the rect's width
		// and height.
		SetAutoSize(mAutoSize);
		Place(mHorzAnchor, mVertAnchor);
	}

	public void BindWidgets( Widget theWidget)
	{
		// A widget is bound by name only when wantWidget accepts that name. OnBindWidget is then
		// called for every widget in the walk, which recurses depth-first through all children.
		if(theWidget != null && wantWidget(theWidget.Name) == true)
			bindWidget(theWidget.Name, theWidget);
		
		OnBindWidget(theWidget);
		
		for(var a = theWidget.FirstChild; a != null; a = a.Next)
			BindWidgets(a.Value);
	}
	
	public void SetAutoSize(WidgetAutoSize theAutoSize)
	{
		switch (theAutoSize)
		{
		// Auto size stretches the form to the manager's scaled screen size on one axis or on both;
		// None leaves the rect alone.
		case WidgetAutoSize.Height: mRect.Height = Manager.Singleton.ScaledSize.height; break;
		case WidgetAutoSize.Width: mRect.Width = Manager.Singleton.ScaledSize.width; break;
		case WidgetAutoSize.Fill: mRect.Size = Manager.Singleton.ScaledSize; break;
		}
	}

	public void Place(WidgetHorzAnchor theHorzAnchor, WidgetVertAnchor theVertAnchor)
	{
		switch (theVertAnchor)
		{
		case WidgetVertAnchor.Top: mRect.Y = 0; break;
		// Centering halves the free space with a shift: a 768-high screen and a 200-high form give
		// Y = 284. An odd remainder is dropped, and a form taller than the screen gets a negative
		// Y.
		case WidgetVertAnchor.Center: mRect.Y = (Manager.Singleton.ScaledSize.height - mRect.Height) >> 1; break;
		case WidgetVertAnchor.Bottom: mRect.Y = Manager.Singleton.ScaledSize.height - mRect.Height; break;
		}

		switch (theHorzAnchor)
		{
		case WidgetHorzAnchor.Left: mRect.X = 0; break;
		case WidgetHorzAnchor.Center: mRect.X = (Manager.Singleton.ScaledSize.width - mRect.Width) >> 1; break;
		case WidgetHorzAnchor.Right: mRect.X = Manager.Singleton.ScaledSize.width - mRect.Width; break;
		}
	}
}
}
