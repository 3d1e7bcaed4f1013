/*
 * Lays out one line of an upgrade description: an image on the left and rich text to its right,
 * separated by shift pixels. The shorter of the two is centred vertically against the taller, and
 * a hint area covers the whole line. The hint shows either plain tooltip text or, for an ability,
 * a template chosen by whether the ability is active and whether its shots are limited; that
 * template's keys are resolved from an AbilityButtonContext through DigitsFormat. setData does all
 * the work, and OnUpdateState adds nothing beyond the base call.
 */
using RPG;

namespace Gui
{
	public class UpgradeCreatureDescriptionItemWidget : CustomWidget, IToolTipOwner
	{
		public UpgradeCreatureDescriptionItemWidget()
		{
			if (GetType() == typeof(UpgradeCreatureDescriptionItemWidget))
				Reset();
		}

		ToolTipData IToolTipOwner.ToolTip { get { return _toolTipData; } }
		bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }

		public override string GetTypeName() { return TypeName; }

		public void setData(string imageId, string text, Geom2d.Size imageSize, int shift, string tooltipTxt, RPG.AbilityBase abil)
		{
			_image.ImageId = imageId;
			_image.Size = imageSize;
			
            _text.Text = text;
			// The text is sized to its content first because its height drives the vertical
			// centring below.
			_text.SetActualSize();

			int textHeight  = _text.Height;
			int imageHeight = _image.Height;
			int delta = 0;
			int imageShift = 0;
			int powerHeight = imageHeight;
			
			// Worked example: an image 32 high and text 20 high give the text delta (32-20)/2=6
			// and a line height of 32. Text 40 high instead gives imageShift (40-32)/2=4 and a
			// line height of 40. Equal heights leave both offsets at zero.
			if (imageHeight > textHeight)
				delta = (imageHeight - textHeight) / 2;
			else if (imageHeight < textHeight)
			{
				imageShift = (textHeight - imageHeight)/2;
				powerHeight = textHeight;
			}

			_image.Position = new Geom2d.Vector(0, imageShift);
			_text.Position  = new Geom2d.Vector(_image.Width + shift, delta);
			// Width is image plus gap plus text; height is the taller of the two.
			Size = new Geom2d.Size(_image.Width + shift + _text.Width, powerHeight);

			_hint.Size = Size;
			_hint.Position = new Geom2d.Vector(0, 0);

			// With no ability, the caller's tooltipTxt is used; with an ability, tooltipTxt is
			// ignored.
			if (abil == null)
			{
				_hint.ToolTip.Text = tooltipTxt;
			}
			else 
			{
				if (abil.isActive)
				{
					_hint.ToolTip.TextId = 
						abil.isUnlimitedShotCount
						? UnitFullInfoForm.abilityNormalTemplate
						: UnitFullInfoForm.abilityNormalLimitedShotTemplate;
				}
				else 
				{
					_hint.ToolTip.TextId =  UnitFullInfoForm.abilityPassiveTemplate;
				}

				AbilityButtonContext abilContext = new AbilityButtonContext();
				abilContext.ability = abil;

				// The tooltip's context keys are resolved by a DigitsFormat built over the ability
				// context's own OnContextParam.
				Common.DigitsFormat abilDigitsFormat = new Common.DigitsFormat(abilContext.OnContextParam);
				_hint.ToolTip.Context = new Common.ContextKeyResolver(abilDigitsFormat.OnContextParam);
			}

		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			
			if (_image == null || _text == null)
				return;
		}

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpgradeCreatureDescriptionItemWidget));
		
		public const string                 TypeName = "UpgradeCreatureDescriptionItemWidget";

		[BindWidget("image")]
		protected ImageWidget               _image;
		[BindWidget("descr")]
		protected RichTextWidget            _text;
		[BindWidget("hint")]
		protected HintAreaWidget            _hint;

		private ToolTipData                 _toolTipData = new ToolTipData();
	}
}
