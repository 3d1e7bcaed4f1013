/*
 * Serves as a panel of test buttons that open other forms by name, and supplies fixed values for a
 * few context parameters. A click maps the button's name to a form name. If that form already
 * exists, its Enabled flag is flipped, and then the manager is asked to activate it. Context
 * parameters are answered here only when the base handler has not already resolved them.
 */
using Geom2d;
using UnityEngine;
using Gui;

namespace Gui
{
	public class TestPanel : Form
	{
	    	public new const string TypeName = "TestPanel";

		protected AbilityWidget mSelected = null;

		public TestPanel()
		{
			// Reset runs only when the runtime type is exactly TestPanel, so constructing a
			// subclass does not trigger it here.
			if( GetType() == typeof(TestPanel) )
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

			TestPanel aWidget = theWidget as TestPanel;
			if( aWidget != null )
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
			// A fresh instance receives this one's state through Copy, which returns that new
			// instance.
			return new TestPanel().Copy(this);
		}

		public override void OnUpdate(float theDelta)
		{
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);

		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if( theEvent == ButtonEvent.Click )
			{
				// A button name with no matching case leaves this value unchanged, and it still
				// flows into FindForm and ActivateForm below.
				string aFormName = string.Empty;
				switch( theButton.Name )
				{
				case "test1":	// EulaForm
					aFormName = "EulaForm";
					break;
					
				case "test2":	// BuyForm
					aFormName = "BuyForm";
					break;
					
				case "test3":	// TestWidgetForm
					aFormName = "TestWidgetForm";
					break;

				case "test4":
					// This case returns at once, so no form lookup or activation happens for it.
					SimpleMessageBox.Show("asd;flkjas asdf asdfasd fasd asdf asdf asdfasdf asdf asdf asdf", false);
					return ;
					
				case "test5":	// TestSequencerForm
					aFormName = "TestSequencerForm";
					break;
					
				case "test6":	// TestScrollForm
					// Uses the other form's TypeName field instead of a literal, so the two names
					// cannot drift apart.
					aFormName = TestScrollForm.TypeName;
					break;
					
				case "test7":	// TestPanelForm
					aFormName = TestPanelForm.TypeName;
					break;
					
				case "test8":	// TestChatForm
					aFormName = "TestChatForm";
					break;
					
				case "test9":
					aFormName = "TestForm2";
					break;
					
				case "test10":	// TestListViewForm
					aFormName = "TestListViewForm";
					break;
					
				case "test11":
					aFormName = "PatrolModeStartForm";
					break;
					
				case "test12":
					aFormName = "PatrolModeProcessForm";
					break;
					
				case "test13":
					aFormName = "TestFullScreenForm";
					// Switches Unity to full screen before the form is activated below.
					Screen.fullScreen = true;
					break;
					
				case "test14":
					aFormName = "TestAudioForm";
					break;
					
				case "test15":
					aFormName = "TestParticleEmitterForm";
					break;
					
				case "test16":
					aFormName = "UpgradeSpellForm";
					break;
					
				case "test18":
					aFormName = BattleResultForm.mPVPFormName;
					break;

				case "roll_crown_test":
					aFormName = "RollCrownForm_test";
					break;
				}

				Form aForm = Manager.Singleton.FindForm(aFormName);
				if( aForm != null )
				{
					// An existing form has its Enabled flag flipped before activation. A form that
					// is not found is only activated.
					aForm.Enabled = !aForm.Enabled;
				}

				Manager.Singleton.ActivateForm(aFormName);
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theCheckBox, theEvent);
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
		}

		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);

			// The base handler gets the first chance. Once it has resolved a name, the fixed
			// values below do not override it.
			if( theResult == true ) return ;

			if( theName == "leadership" )
			{
				theValue = "40";
				theResult = true;
			}
			else if( theName == "health" )
			{
				theValue = "150";
				theResult = true;
			}
			else if( theName == "damage" )
			{
				theValue = "15";
				theResult = true;
			}
			else if( theName == "range" )
			{
				// Values are strings, so a value such as "4+" passes through as written.
				theValue = "4+";
				theResult = true;
			}
		}
	}
}
