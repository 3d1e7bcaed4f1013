/*
 * Dialog that lets the player choose between two accounts, shown as a left and a right button, and
 * confirms the choice before running a caller-supplied callback. `show` picks one of two layouts
 * from the control type and records its name so `close` deactivates that layout. The caller then
 * fills in the user data and callbacks. A click on a side button opens an `FBSureAccountForm`
 * confirmation, and only an Ok result runs the callback and closes the dialog.
 */
using Common;
using UnityEngine;
using Graphics;

namespace Gui
{
	public class MigrationGameCenter : Form
	{
		
		/// <summary>
		/// `Select` offers a choice between two accounts, and `GCFree` asks whether to start a new
		/// game; each uses its own layout name.
		/// </summary>
		public enum ControlType
		{
			Select,
			GCFree,
		}

		public const string TypeName = "MigrationGameCenter";
		
		public const string tMigrationGameCenterSelect = "MigrationGameCenterSelect";
		public const string tMigrationGameCenterGCFree = "MigrationGameCenterGCFree";
		
		private ControlType _controlType;
		
		[Widget.BindWidget("btnCancel")]
		public ButtonWidget btnCancel { get; private set; }
		
		[Widget.BindWidget("txtTitle")]
		public RichTextWidget txtTitle { get; private set; }
		
		[Widget.BindWidget("btnLeft")]
		public ButtonWidget btnLeft { get; private set; }
		
		[Widget.BindWidget("btnRight")]
		public ButtonWidget btnRight { get; private set; }
		
		[Widget.BindWidget("imgUserIcon")]
		protected ImageWidget _imgUserIcon = null;
		
		public System.Action btnLeftCallback;
		
		public System.Action btnRightCallback;
		
		
		private string _leftUserName;
		private string _leftUserLevel;
		
		private string _rightUserName;
		private string _rightUserLevel;
		
		/// <summary>
		/// Layout name passed to `ActivateForm`; `close` needs it because `GetTypeName` returns the
		/// base `TypeName`, not the layout actually shown.
		/// </summary>
		private string _currentTypeName = string.Empty;
		
		/// <summary>
		/// `Reset` runs only for this exact type, so derived forms do not run it here.
		/// </summary>
		public	MigrationGameCenter()
		{
			if (this.GetType() == typeof(MigrationGameCenter))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(_currentTypeName);
		}
		
		/// <summary>
		/// A null image is logged but still assigned, which clears the icon.
		/// </summary>
		public void SetAvatar(Image avatarImage)
		{
			if(null == avatarImage)
			{
				OSXNative.LogStrW("GameCenter user avatar == NULL");
			}
			
			_imgUserIcon.Image = avatarImage;	
		}
		
		public void SetLeftUserData(string userName, string userLevel)
		{
			_leftUserName = userName;
			_leftUserLevel = userLevel;
			btnLeft.Format(_leftUserName, _leftUserLevel);
		}
		
		/// <summary>
		/// The right name is shortened by `Helper.getEllipsisWidgetText` before it goes on the
		/// button. The full name is kept for the confirmation dialogs.
		/// </summary>
		public void SetRightUserData(string userName, string userLevel)
		{
			_rightUserName = userName;
			_rightUserLevel = userLevel;
			string s = Helper.getEllipsisWidgetText(
					8,
					_rightUserName,
					true, 0);
			btnRight.Format(s, _rightUserLevel);
		}
		
		/// <summary>
		/// Clicking a side button whose callback is null, or any other button, closes the dialog.
		/// In `GCFree` mode the left confirmation shows the right user's unshortened name and
		/// level. The right button asks about a new game instead of confirming an account.
		/// </summary>
		public override void OnButtonEvent (ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if(ButtonEvent.Click == theEvent)
			{
				if (theButton==btnLeft && null != btnLeftCallback)
				{
					string leftShortenedName;
					string leftLevel;
					if (ControlType.Select == _controlType)
					{
						leftShortenedName = Helper.getEllipsisWidgetText(
							30,
							"Player_" + _leftUserName,
							true, 0);
						leftLevel = _leftUserLevel;
					}
					else
					{
						leftShortenedName = _rightUserName;
						leftLevel = _rightUserLevel;
					}
					FBSureAccountForm.show(leftShortenedName, leftLevel,
						delegate (FBSureAccountForm result) {
							if (result.FormResult == FBSureAccountForm.FormResults.Ok)
							{
								btnLeftCallback();
								close();
							}
						}
					);
				}
				else if (theButton==btnRight && null != btnRightCallback)
				{
					OSXNative.LogStrW("ControlTYPE == " + _controlType.ToString());
					if (ControlType.Select == _controlType)
					{
						string rightShortenedName = Helper.getEllipsisWidgetText(
							30,
							"Player_" + _rightUserName,
							true, 0);
						FBSureAccountForm.show(rightShortenedName, _rightUserLevel,
							delegate (FBSureAccountForm result) {
								if (result.FormResult == FBSureAccountForm.FormResults.Ok)
								{
									btnRightCallback();
									close();
								}
							}
						);
					}
					else
					{
						FBSureAccountForm.showAskNewGame(
							delegate (FBSureAccountForm result) {
								if (result.FormResult == FBSureAccountForm.FormResults.Ok)
								{
									btnRightCallback();
									close();
								}
							}
						);	
					}
				}
				else
				{
					close();
				}
			}
		}
		
		/// <summary>
		/// An unlisted control type leaves the layout name empty and returns null without
		/// activating anything. Otherwise the title shows the Game Center user name from the native
		/// layer.
		/// </summary>
		public static MigrationGameCenter show(ControlType controlType)
		{
			string windowName = string.Empty;
			switch(controlType)
			{
			case ControlType.Select:
				windowName = tMigrationGameCenterSelect;
				break;
				
			case ControlType.GCFree:
				windowName = tMigrationGameCenterGCFree;
				break;
			}

			OSXNative.LogStr("Show MigrationGameCenter dialog: controlType=" + controlType.ToString());
			
			MigrationGameCenter form = null;
			if (windowName != string.Empty)
			{
				form = Manager.Singleton.ActivateForm(windowName, true) as MigrationGameCenter;
				form._currentTypeName = windowName;
				form._controlType = controlType;
				
				form.txtTitle.Format(OSXNative.SNGC_GetUserName());
			}
			
			return form;
		}
	}
	
}
