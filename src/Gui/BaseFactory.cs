/*
 * Turns type-name strings into new, default-built widget or form objects. There is a single
 * Singleton instance, and each call creates a new object. A name the switch does not list gives
 * null, so callers must check for null. Matching is exact and case-sensitive: most keys are
 * lowercase, but several, such as "AttackWidget" and "SpreadChild", use mixed case, so the
 * spelling must match the switch.
 */
namespace Gui
{
	public class BaseFactory : IFactory
	{
		/// <summary>
		/// The private constructor makes this shared instance the only one.
		/// </summary>
		public static readonly BaseFactory Singleton = new BaseFactory();

		private BaseFactory() { }

		/// <summary>
		/// theAlias does not change which type is built; only theTypeName is tested.
		/// </summary>
		public Widget CreateWidget(string theTypeName, string theAlias)
		{
			switch (theTypeName)
			{
				case "widget":
					return new Widget();
				case "custom":
					return new CustomWidget();
				case "image":
					return new ImageWidget();
				case "icon":
					return new IconWidget();
				case "button":
					return new ButtonWidget();
				case "buttonex":
					return new ButtonExWidget();
				case "checkbox":
					return new CheckboxWidget();
				case "checkboxex":
					return new CheckboxExWidget(); //-V4012
				case "progress":
					return new ProgressWidget();
				case "slider":
					return new SliderWidget();
				case "scrollbar":
					return new ScrollBarWidget();
				case "slot":
					return new SlotWidget();
				case "list":
					return new ListWidget();
				case "list_item":
					return new ListItemWidget();
				case "fill":
					return new FillWidget();
				case "graying":
					return new GrayingWidget();
				case "animation":
					return new AnimationWidget();
				case "frame":
					return new FrameWidget();
				case "edit":
					return new EditWidget(); //-V4012
				case "combobox":
					return new ComboBoxWidget();
				case "richtext":
					return new RichTextWidget();
				case "textview":
					return new TextViewWidget();
				case "panel":
					return new PanelWidget();
				case "container":
                    return new ContainerWidget();
				case "joint":
					return new JointWidget();
				case "list_view":
					return new ListViewWidget();
				case "list_view_item":
					return new ListViewItemWidget();
                // Mixed case, so "checkboxcomplexwidget" would not match this case.
                case "CheckBoxComplexWidget":
                    return new CheckBoxComplexWidget();
				case "anchor":
					return new AnchorWidget();
				case "hint_area":
					return new HintAreaWidget();
				case "custom_tooltip_area":
					return new CustomTooltipAreaWidget();
				case "controller":
					return new ControllerWidget();
				case "materialdrawer":
					return new MaterialDrawerWidget();
				case "joystickanalogwidget":
					return new Tablet.JoystickAnalogWidget();
				case "SpreadChild":
					return new SpreadChildWidget();
				case "translocate":
					return new TranslocateWidget();
				case "AttackWidget":
					return new Tablet.AttackWidget();
				case "SettingsWidget":
					return new Customs.SettingsWidget();
				case "attack_button":
					return new Tablet.AttackButtonWidget();
				case "ArmyUnitInfoWidget":
					return new ArmyUnitInfoWidget();
				case "checkbox_composite":
					return new CheckboxCompositeWidget();

				case "drum":
					return new DrumWidget();
				// Unknown names fall through to the null return below.
				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Only the five names listed here make a form; any other name returns null.
		/// </summary>
		public Form CreateForm(string theTypeName, string theAlias)
		{
			switch (theTypeName)
			{
				case "MoveForm":
					return new MoveForm();
				case "ListForm":
					return new ListForm();
				case "ToolTipForm":
					return new ToolTipForm();
				case "FlexToolTipForm":
					return new FlexToolTipForm();
				case "CustomTooltipForm":
					return new CustomTooltipForm();
				default: break;
			}
			return null;
		}
	}
}
