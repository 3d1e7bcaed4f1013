/*
 * A test window holding a chat widget with three tabs and two chat listeners, closed by its close
 * button or the Escape key.
 */
using Common;

namespace Gui
{	
	public class TestChatForm : MoveForm
	{
		public const string TypeName = "TestChatForm";
		
		public TestChatForm()
		{
			if (GetType() == typeof(TestChatForm))
			{
				Reset();
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			var widget = theWidget as TestChatForm;
			if (widget != null)
			{
			}
			
			return this;
		}
		
		public override void Reset()
		{
			base.Reset();
		}
		
		public override Widget Clone()
		{
			return new TestChatForm().Copy(this);
		}

		ChatWidget mChatWidget;
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			if (theChild.Name == "Chat") {
				mChatWidget = theChild as ChatWidget;
				// The tab ids are text keys; the third argument picks the chat channel each tab
				// shows. Whispers have no fixed channel (each private room gets its own), so the
				// third tab shows the system channel.
				mChatWidget.AddTabByIds("chat_tab_0", "chat_tab_tool_tip0", ChatChannel.GLOBAL_CHANNEL);
				mChatWidget.AddTabByIds("chat_tab_1", "chat_tab_tool_tip1", ChatChannel.CLAN_CHANNEL);
				mChatWidget.AddTabByIds("chat_tab_2", "chat_tab_tool_tip2", ChatChannel.SYSTEM_CHANNEL);
				// Handlers run in subscription order and share the ref echo flag, so OnChatEvent2
				// has set echo to true before OnChatEvent is called.
				mChatWidget.Listener += new ChatListener(OnChatEvent2);
				mChatWidget.Listener += new ChatListener(OnChatEvent);
			}
		}
		
	
		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theButton.Name == "close_button" && theEvent == ButtonEvent.Click)
			{
				// Deactivates the form named after the button's parent, which is this form only
				// when the button is its direct child.
				Gui.Manager.Singleton.DeactivateForm(theButton.Parent.Name);
			}
		}
		
		public override void KeyDown(UnityEngine.KeyCode theKey)
		{
			base.KeyDown(theKey);
			
			if (theKey == UnityEngine.KeyCode.Escape)
			{
				// Escape closes this form by its own name, after the base key handling.
				Gui.Manager.Singleton.DeactivateForm(mName);
			}
		}
		
		protected void OnChatEvent(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho) {
		}
			
		protected void OnChatEvent2(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho) {
			// Sets the echo flag for every chat event, whatever the event or text.
			theEcho = true;
		}
	}
}
