/*
 * Runs a settings panel whose checkboxes toggle boolean game options. When the panel is added to a
 * parent, each bound checkbox is wrapped with its option and two tooltip ids and kept in a list. A
 * checkbox change or the F, G and H hotkeys flip the stored option. onChangeSetting and show copy
 * stored values back into the checkboxes.
 */
using Common;

namespace Gui.Customs
{
	public class SettingsWidget : CustomWidget
	{
		public const string TypeName = "SettingsWidget";
		/// <summary>
		/// Entries are added only by _onBindCheckbox, one per bound widget that is not null.
		/// </summary>
		private	System.Collections.Generic.List<CheckBox>	_listBoxes	= new System.Collections.Generic.List<CheckBox>(5);
		/// <summary>
		/// Pairs a checkbox with the option it toggles and the tooltip id for each state: checkTool
		/// when checked, unCheckTool when not.
		/// </summary>
		private	class	CheckBox
		{
			public	CheckboxWidget		widget;
			public	GameSettings.Options		type;
			public	string				checkTool;
			public	string				unCheckTool;

			public	CheckBox(CheckboxWidget widget, GameSettings.Options type, string checkTool, string unCheckTool)
			{
				this.widget		= widget;
				this.type		= type;
				this.checkTool	= checkTool;
				this.unCheckTool= unCheckTool;
			}
			
			public	void	onUpdateOption(bool newValue)
			{
				setWidgetState(newValue);
			}

			public	void	setWidgetState(bool value)
			{
				widget.Checked		= value;
				widget.ToolTip.TextId = (value ? checkTool : unCheckTool);
			}
		}

		public SettingsWidget()
		{
			// Reset runs only when the instance is exactly this type, not a subclass.
			if ( this.GetType() == typeof( SettingsWidget ) )
				Reset();
		}
		[Widget.BindWidget("music_menu_item")]
		public CheckboxWidget checkMusicMenu { get; protected set; }
		[Widget.BindWidget("sound_menu_item")]
		public CheckboxWidget checkSoundMenu { get; protected set; }
		[Widget.BindWidget("camera_menu_item")]
		public CheckboxWidget checkCameraMenu { get; protected set; }
		[Widget.BindWidget("hd_menu_item")]
		public CheckboxWidget checkHDMenu { get; protected set; }
		[Widget.BindWidget("fullscreen_menu_item")]
		public CheckboxWidget checkFullScreenMenu { get; protected set; }

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// The flag selects the tablet tooltip ids for music, sound and full screen; camera and
			// HD use one set in both cases.
			if (GameCore.isDontNeedShowHotkey)
			{
				this._onBindCheckbox(checkMusicMenu, GameSettings.Options.MUSIC_MUTE, "SP_Tool_MusicOn_Tablets", "SP_Tool_MusicOff_Tablets");
				this._onBindCheckbox(checkSoundMenu, GameSettings.Options.SOUND_MUTE, "SP_Tool_SoundOn_Tablets", "SP_Tool_SoundOff_Tablets");
				this._onBindCheckbox(checkFullScreenMenu, GameSettings.Options.FULL_SCREEN, "SP_Tool_FullscreenOff_Tablets", "SP_Tool_FullscreenOn_Tablets");
			}
			else
			{
				this._onBindCheckbox(checkMusicMenu, GameSettings.Options.MUSIC_MUTE, "SP_Tool_MusicOn", "SP_Tool_MusicOff");
				this._onBindCheckbox(checkSoundMenu, GameSettings.Options.SOUND_MUTE, "SP_Tool_SoundOn", "SP_Tool_SoundOff");
				this._onBindCheckbox(checkFullScreenMenu, GameSettings.Options.FULL_SCREEN, "SP_Tool_FullscreenOff", "SP_Tool_FullscreenOn");
			}

			this._onBindCheckbox(checkCameraMenu, GameSettings.Options.CAMERA_FLY, "SP_Tool_CameraCinematicOff", "SP_Tool_CameraCinematicOn");
			this._onBindCheckbox(checkHDMenu, GameSettings.Options.HD_MODE, "SP_Tool_HDOff", "SP_Tool_HDOn");
		}

		private	void	_onBindCheckbox(CheckboxWidget checkbox, GameSettings.Options type, string checkTool, string unCheckTool)
		{
			// An unbound widget is skipped, so it gets no list entry and no listener.
			if (checkbox == null)return;

			CheckBox box		= new CheckBox(checkbox, type, checkTool, unCheckTool);
			// UserData carries the wrapper so the shared handler can find the option from the
			// widget alone.
			checkbox.UserData	= box;

			this._listBoxes.Add(box);

			checkbox.Listener	+= this.onCheckedEventHandler;
		}

		public	void	onCheckedEventHandler(CheckboxWidget theWidget, CheckboxEvent theEvent)
		{
			if (theEvent == CheckboxEvent.Changed)
			{
				// Widgets without UserData, or whose UserData is not a CheckBox, are ignored
				// because the as-cast yields null.
				if (theWidget != null && theWidget.UserData != null)
					this._tryChecked(theWidget.UserData as CheckBox);
			}
		}

		private	void	_tryChecked(CheckBox chb)
		{
			if (chb != null)
			{
				// Toggles the stored value, not the widget's Checked state; for example, stored
				// false becomes true.
				bool value		= GameSettings.GetBoolOption(chb.type);

				GameSettings.SetBoolOption(chb.type, !value);

				// Switching full screen on (stored false before the toggle) hides this panel.
				if (chb.type == GameSettings.Options.FULL_SCREEN && !value)
				{
					this.hide();
				}
			}
		}

		/// <summary>
		/// Only the matching checkbox is updated, and options with no bound box are ignored;
		/// newValue must be a bool.
		/// </summary>
		public	void	onChangeSetting(GameSettings.Options option, object newValue)
		{
			CheckBox box		= this._findCheckBox(option);

			if (box != null)
				box.onUpdateOption((bool)newValue);
		}

		private	CheckBox	_findCheckBox(GameSettings.Options option)
		{
			return this._listBoxes.Find(c => option == c.type);
		}
		public	void onFormKeyDown(UnityEngine.KeyCode theKey)
		{
			CheckBox chb		= null;

			// Other keys leave chb null, and _tryChecked ignores null.
			switch (theKey)
			{
				case UnityEngine.KeyCode.F:
				{
					chb				= this._findCheckBox(GameSettings.Options.FULL_SCREEN);
					break;
				}
				case UnityEngine.KeyCode.G:
				{
					chb				= this._findCheckBox(GameSettings.Options.MUSIC_MUTE);
					break;
				}
				case UnityEngine.KeyCode.H:
				{
					chb				= this._findCheckBox(GameSettings.Options.SOUND_MUTE);
					break;
				}
			}

			this._tryChecked(chb);
		}

		public	void	show()
		{
			// Every checkbox is refreshed from the stored options before the panel is shown.
			this._listBoxes.ForEach(c =>
			                        {
				bool value		= GameSettings.GetBoolOption(c.type);

				c.setWidgetState(value);
			});

			this.Visible = true;
		}
		public	void	hide()
		{
			this.Visible = false;
		}
	}
}
