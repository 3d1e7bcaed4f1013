/*
 * Declares shared enums, delegates and interfaces for the Gui namespace. Each attribute enum
 * numbers its slots from begin to end, where end is one past the last slot, so end minus begin is
 * the slot count. Several of them start at 3, 4 or 5 instead of 0. Most event enums are the event
 * argument of a listener delegate declared next to them. Some enums keep older names as aliases
 * that share a value with the current name.
 */
using System;

namespace Gui
{
	/// <summary>
	/// begin is 3, equal to ResourceAttribute.end; reserved takes that one slot, so end is 4.
	/// </summary>
	public enum AtlasResourceAttribute
	{
		begin = 3,
		reserved = begin,
		end,
	}

	/// <summary>
	/// None is 0, so a zero-initialized field of this type reads as None.
	/// </summary>
	public enum AwardDialogReason
	{
		None,
		Achievement,
	}

	public enum ButtonEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		MouseDrag,
		MouseDown,
		MouseUp,
		MouseWheel,
		DownTick,
		Click,
		/// <summary>
		/// Older name of MouseEnter.
		/// </summary>
		MouseOver = MouseEnter,
	}

	/// <summary>
	/// Runs from icon 0 to text_color_disable 10, with end 11; the four text colors appear in the
	/// same order as the ButtonState members.
	/// </summary>
	public enum ButtonExWidgetAttributes
	{
		begin = 0,
		icon = begin,
		icon_rows,
		icon_cols,
		icon_horz_align,
		icon_vert_align,
		icon_indent,
		icon_press_offset,
		text_color_normal,
		text_color_active,
		text_color_pressed,
		text_color_disable,
		end,
	}

	public delegate void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam);

	public enum ButtonState
	{
		Normal,
		Active,
		Pressed,
		Disable,
	}

	public enum ChatEvent
	{
		AddItem,
	}

	/// <summary>
	/// theEcho is passed by ref, so a handler can change it and the caller reads the final value
	/// after the call; with several handlers attached, each sees the value left by the one before.
	/// </summary>
	public delegate void ChatListener(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho);

	public enum CheckboxEvent
	{
		MouseEnter,
		MouseLeave,
		Changed,
	}

	/// <summary>
	/// begin is 5, the value of CheckboxWidgetAttributes.end; font is 5, wordwrap 12 and end 13,
	/// eight slots in all.
	/// </summary>
	public enum CheckboxExWidgetAttributes
	{
		begin = 5,
		font = begin,
		text,
		text_horz_align,
		text_vert_align,
		text_color,
		text_indent,
		line_spacing,
		wordwrap,
		end,
	}

	public delegate void CheckboxListener(CheckboxWidget theWidget, CheckboxEvent theEvent);

	public enum CheckboxState
	{
		Normal,
		Active,
		Down,
		Disable,
	}

	public enum CheckboxWidgetAttributes
	{
		begin = 4,
		tooltip = begin,
		end,
	}

	public enum ComboBoxEvent
	{
		Opened,
		Closed,
		Changed,
	}

	public delegate void ComboBoxListener(ComboBoxWidget theEdit, ComboBoxEvent theEvent, object theParam);

	public enum ComboBoxWidgetAttributes
	{
		begin = 0,
		back_image = begin,
		back_image_rows,
		back_image_cols,
		list_form,
		list_item_size,
		list_item_indent,
		list_item_wordwrap,
		end,
	}

	public enum ContainerType
	{
		Wrap,
		Row,
		Column,
	}

	public enum ContainerWidgetAttributes
	{
		begin = 0,
		container_type = begin,
		child_spacing,
		wrap_width,
		end,
	}

	public delegate void ControllerListener(ControllerWidget theWidget, ControllerEvent theEvent);

	public enum ControllerWidgetAttributes
	{
		begin = 4,
		prefab = begin,
		end,
	}

	public enum CursorResourceAttribute
	{
		begin = 3,
		hotspot = begin,
		end,
	}

	public enum DescriptionAttributes
	{
		begin = 0,
		alias = begin,
		type,
		end,
	}

	public enum DescriptionItemAttributes
	{
		begin = 0,
		platform = begin,
		socialnetwork,
		resolution,
		file,
		device,
		end,
	}

	public enum DragEvent
	{
		Start,
		Cancel,
		Drop,
	}

	public delegate void DragListener(DragEvent theEvent, object theData);

	public enum DrumEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		Change,
	}

	public enum EditEvent
	{
		MouseEnter,
		MouseLeave,
		CursorChanged,
		Key,
		Char,
		Changed,
	}

	/// <summary>
	/// Returns bool; if several handlers are attached, invoking the delegate gives only the last
	/// handler's result.
	/// </summary>
	public delegate bool EditListener(EditWidget theEdit, EditEvent theEvent, object theParam);

	public enum EditWidgetAttributes
	{
		begin = 0,
		font = begin,
		text,
		horz_align,
		vert_align,
		color,
		indent,
		line_spacing,
		length_limit,
		end,
	}

	/// <summary>
	/// Color and Count are the older names of color and end.
	/// </summary>
	public enum FillWidgetAttributes
	{
		begin = 0,
		color = begin,
		/// <summary>
		/// end is 1, so this enum has one slot, color at 0.
		/// </summary>
		end,
		Color = color,
		Count = end,
	}

	public enum FlyTextEvent
	{
		Start,
		Update,
		Stop,
	}

	public delegate void FlyTextListener(FlyTextWidget theWidget, FlyTextEvent theEvent, float theRatio);

	public enum FontResourceAttribute
	{
		begin = 3,
		tags = begin,
		end,
	}

	public enum FormAttributes
	{
		begin = 0,
		horz_anchor = begin,
		vert_anchor,
		auto_size,
		tooltip_form,
		tooltip_delay,
		sound_button,
		sound_checkbox,
		end,
	}

	public enum FormEvent
	{
		Activate,
		Deactivate,
	}

	public delegate void FormListener(Form theForm, FormEvent theEvent, object theParam);

	public enum FrameWidgetAttributes
	{
		begin = 4,
		border = begin,
		end,
	}

	public enum HintAreaEvent
	{
		MouseEnter,
		MouseLeave,
		MouseDown,
		MouseUp,
		MouseClick,
		/// <summary>
		/// Older names of MouseEnter and MouseLeave.
		/// </summary>
		Enter = MouseEnter,
		Leave = MouseLeave,
		/// <summary>
		/// Leave and HIDE both equal MouseLeave (1), so the three names compare equal and only one
		/// of them may appear as a case label in a switch.
		/// </summary>
		HIDE = MouseLeave,
	}

	public delegate void HintAreaListener(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3);

	/// <summary>
	/// TooltipText and Count are the older names of tooltip and end.
	/// </summary>
	public enum HintAreaWidgetAttributes
	{
		begin = 0,
		tooltip = begin,
		end,
		TooltipText = tooltip,
		Count = end,
	}

	/// <summary>
	/// The new() constraint limits T to Widget subclasses with a public parameterless constructor;
	/// activated passes a T to its handlers.
	/// </summary>
	public interface ICustomTab<T> where T : Widget, new()
	{
		event Action<T> activated;

		bool isActive { get; set; }
	}

	public interface IDragDropElement
	{
		bool AllowDrop { get; set; }

		void OnDragDrop(object theData);

		void OnDragCancel(object theData);
	}

	public interface IDragDropRuler
	{
		void setMouseOver(IDragDropElement mouseOver);

		void startDragging(IDragDropElement mouseOver);

		/// <summary>
		/// A single call reports either outcome; bDrop separates a drop from a non-drop.
		/// </summary>
		void onDragResult(IDragDropElement Widget, bool bDrop, object theData);

		bool isDragging();

		void onAction(IDragDropElement widget);
	}

	/// <summary>
	/// Mirrors the first three members of IDragDropRuler, but is typed to
	/// SpellbookWidget.IDragOnSpellbook, and onDragResult takes the widget as object.
	/// </summary>
	public interface IDragDropScroll
	{
		void setMouseOver(SpellbookWidget.IDragOnSpellbook mouseOver);

		void startDragging(SpellbookWidget.IDragOnSpellbook dragWidget);

		void onDragResult(object Widget, bool bDrop, object theData);
	}

	public interface IFactory
	{
		Widget CreateWidget(string theTypeName, string theAlias);

		Form CreateForm(string theTypeName, string theAlias);
	}

	public enum IconWidgetAttributes
	{
		begin = 4,
		horz_align = begin,
		vert_align,
		end,
	}

	/// <summary>
	/// cols is 3 and rows is 4, the reverse of ImageWidgetAttributes, which lists image_rows before
	/// image_cols; index by name, not by an assumed order.
	/// </summary>
	public enum ImageResourceAttribute
	{
		begin = 3,
		cols = begin,
		rows,
		end,
	}

	public enum ImageWidgetAttributes
	{
		begin = 0,
		image = begin,
		image_rows,
		image_cols,
		image_frame,
		end,
	}

	public enum JointWidgetAttributes
	{
		begin = 0,
		offset = begin,
		end,
	}

	public enum ListEvent
	{
		Selchanged,
		ItemMouseEnter,
		ItemMouseLeave,
		ItemMouseDown,
		ItemMouseUp,
		ItemMouseMove,
		ItemMouseDrag,
	}

	public enum ListItemEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		MouseDrag,
		MouseDown,
		MouseUp,
		MouseClick,
		DownTick,
	}

	public delegate void ListItemListener(ListItemWidget theWidget, ListItemEvent theEvent, object theParam);

	public enum ListItemState
	{
		Normal,
		Active,
		Selected,
		Disable,
	}

	public enum ListItemWidgetAttributes
	{
		begin = 0,
		image = begin,
		image_rows,
		image_cols,
		border,
		end,
	}

	public delegate void ListListener(ListWidget theWidget, ListEvent theEvent, ListItemWidget theItem);

	public enum ListViewEvent
	{
		Selchanged,
		MouseEnter,
		MouseLeave,
		ItemMouseEnter,
		ItemMouseLeave,
		ItemMouseDown,
		ItemMouseUp,
		ItemMouseMove,
		ItemMouseDrag,
		ItemMouseClick,
		ItemMouseWheel,
	}

	public enum ListViewItemEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		MouseDrag,
		MouseDown,
		MouseUp,
		MouseClick,
		MouseWheel,
		DownTick,
	}

	public delegate void ListViewItemListener(ListViewItemWidget theWidget, ListViewItemEvent theEvent, object theParam);

	public enum ListViewItemState
	{
		Normal,
		Active,
		Selected,
		Disable,
	}

	public enum ListViewItemWidgetAttributes
	{
		begin = 0,
		reserved = begin,
		end,
	}

	public delegate void ListViewListener(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object param);

	/// <summary>
	/// All values are explicit: begin 3, reserved 4, end 5, so end minus begin is 2 and reserved is
	/// not equal to begin.
	/// </summary>
	public enum ListViewWidgetAttributes
	{
		begin = 3,
		reserved = 4,
		end = 5,
	}

	public enum ListWidgetAttributes
	{
		begin = 0,
		font = begin,
		horz_align,
		vert_align,
		color,
		indent,
		wordwrap,
		item_image,
		item_image_rows,
		item_image_cols,
		item_spacing,
		item_size,
		item_border,
		end,
	}

	public enum ManagerEvent
	{
		Render,
		MouseMove,
		MouseButtonDown,
		MouseButtonUp,
		OverWidgetChanged,
		OverFormChanged,
		ScreenResoulution,
		ScreenMode,
	}

	public delegate void ManagerListener(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1);

	/// <summary>
	/// begin is 4; shader 4 through offset 9, end 10, six slots.
	/// </summary>
	public enum MaterialDrawerWidgetAttributes
	{
		begin = 4,
		shader = begin,
		color,
		autostart,
		cycles,
		period,
		offset,
		end,
	}

	public enum PanelEvent
	{
		KeyPressed,
		MouseEnter,
		Scroll,
	}

	public delegate void PanelListener(PanelWidget theWidget, PanelEvent theEvent, object theParam);

	public enum ParticleEmitterEvent
	{
		Start,
		Stop,
		Release,
	}

	public delegate void ParticleEmitterListener(ParticleEmitterWidget theWidget, ParticleEmitterEvent theEvent);

	public enum Platform
	{
		Pc,
		Ios,
		Android,
		Any,
	}

	/// <summary>
	/// east 0, north 1, west 2, south 3, a counterclockwise order; ScrollBarOrientation repeats the
	/// names, but converting between the two types needs an explicit cast.
	/// </summary>
	public enum ProgressOrientation
	{
		east,
		north,
		west,
		south,
	}

	/// <summary>
	/// Here image_cols (1) comes before image_rows (2), as in ImageResourceAttribute but not as in
	/// ImageWidgetAttributes.
	/// </summary>
	public enum ProgressWidgetAttributes
	{
		begin = 0,
		image = begin,
		image_cols,
		image_rows,
		orientation,
		value,
		end,
	}

	public enum Resolution
	{
		RES_1280x800,
		RES_1024x600,
		RES_800x480,
		RES_ANY,
	}

	/// <summary>
	/// end is 3, the begin value of AtlasResourceAttribute, CursorResourceAttribute,
	/// FontResourceAttribute, ImageResourceAttribute and SoundResourceAttribute.
	/// </summary>
	public enum ResourceAttribute
	{
		begin = 0,
		id = begin,
		group,
		path,
		end,
	}

	public enum ResourceType
	{
		Unknown,
		Image,
		Font,
		Cursor,
		Sound,
		Atlas,
	}

	public enum ScrollBarEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		Change,
	}

	public delegate void ScrollBarListener(ScrollBarWidget theWidget, ScrollBarEvent theEvent, object theParam);

	public enum ScrollBarOrientation
	{
		east,
		north,
		west,
		south,
	}

	public enum ScrollBarStretchMode
	{
		bound,
		without_button,
	}

	/// <summary>
	/// image 0 through auto_hide 14, end 15; the increment, decrement and thumb images each take an
	/// image, cols and rows triple, in that order.
	/// </summary>
	public enum ScrollBarWidgetAttributes
	{
		begin = 0,
		image = begin,
		border,
		stretch_mode,
		orientation,
		range,
		inc_image,
		inc_image_cols,
		inc_image_rows,
		dec_image,
		dec_image_cols,
		dec_image_rows,
		thumb_image,
		thumb_image_cols,
		thumb_image_rows,
		auto_hide,
		end,
	}

	public enum SliderEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		Change,
	}

	public delegate void SliderListener(SliderWidget theWidget, SliderEvent theEvent, object theParam);

	public enum SliderWidgetAttributes
	{
		begin = 5,
		thumb_image = begin,
		thumb_image_cols,
		thumb_image_rows,
		end,
	}

	public enum SlotEvent
	{
		MouseEnter,
		MouseLeave,
		MouseMove,
		MouseDrag,
		MouseDown,
		MouseUp,
		MouseWheel,
		DownTick,
		Click,
		DragDrop,
		DragCancel,
	}

	public delegate void SlotListener(SlotWidget theWidget, SlotEvent theEvent, object theParam);

	/// <summary>
	/// Hilight sits between Pressed and Disable, so Disable is 4 here but 3 in ButtonState.
	/// </summary>
	public enum SlotState
	{
		Normal,
		Active,
		Pressed,
		Hilight,
		Disable,
	}

	public enum SlotWidgetAttributes
	{
		begin = 0,
		image = begin,
		image_rows,
		image_cols,
		icon,
		icon_rows,
		icon_cols,
		tooltip,
		end,
	}

	public enum SoundResourceAttribute
	{
		begin = 3,
		volume = begin,
		auto_upload,
		end,
	}

	public delegate void StoreUnitListener(StoreUnitWidget theWidget, StoreUnitWidget.StoreUnitEvent theEvent);

	/// <summary>
	/// amount is the older name of end, the attribute count.
	/// </summary>
	public enum TestItemWidgetAttributes
	{
		begin = 0,
		reserved = begin,
		end,
		amount = end,
	}

	public enum TextViewWidgetAttributes
	{
		begin = 0,
		vert_scroll_bar = begin,
		horz_scroll_bar,
		wheel_scroll_speed,
		end,
	}

	/// <summary>
	/// Showed is 1, so 0, the default value of a field of this type, matches no named state.
	/// </summary>
	public enum TranslocateStates
	{
		Showed = 1,
		Hided,
		Showing,
		Hiding,
	}

	/// <summary>
	/// Values are implicit, AllParts 0 through End 35; inserting a member before End shifts every
	/// later value, which matters wherever these are kept as numbers.
	/// </summary>
	public enum TutorialPart
	{
		AllParts,
		Start,
		Battle_Select,
		Battle,
		Resourses,
		Quest,
		Quest_Army_Close,
		Quest_Army,
		Quest_Pass,
		Level,
		Quest_2_Pass,
		Win,
		FinalPart,
		Close_Equip,
		Quest_2,
		Node,
		Resurrection,
		SpellBook,
		Shop,
		Patrol,
		Close_Kraft,
		Kraft,
		Reinforce,
		Reinforce_Shown,
		PVP,
		Post,
		Invite,
		Invite1,
		Invite2,
		Invite3,
		Equip,
		Map_Node,
		Map_Stamina,
		Quest_3,
		Shop_2,
		End,
	}

	public enum WidgetAutoSize
	{
		None,
		Width,
		Height,
		Fill,
	}

	/// <summary>
	/// None is -2, Left -1, Center 0, Right 1, so a default-initialized anchor is Center, not None.
	/// </summary>
	public enum WidgetHorzAnchor
	{
		None = -2,
		Left,
		Center,
		Right,
	}

	/// <summary>
	/// Same layout as WidgetHorzAnchor: None -2, Top -1, Center 0, Bottom 1; the default is Center.
	/// </summary>
	public enum WidgetVertAnchor
	{
		None = -2,
		Top,
		Center,
		Bottom,
	}

	public delegate void getUserAvatarDelegate(UnityEngine.Texture2D avatarTexture);
}
