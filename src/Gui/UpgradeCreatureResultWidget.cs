/*
 * Shows a single upgrade result, success or fail, as an image plus a particle effect. showSuccess
 * and showFail both go through _show, which first hides any result already on screen, so at most
 * one instance exists, held in the static _instance. hide releases that instance's effect,
 * detaches it from its parent and clears the reference.
 */
namespace Gui
{
	public class UpgradeCreatureResultWidget : CustomWidget
	{
        public UpgradeCreatureResultWidget()
		{
            if (GetType() == typeof(UpgradeCreatureResultWidget))
				Reset();
        }

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpgradeCreatureResultWidget));

        static UpgradeCreatureResultWidget _instance = null;

        public const string successImageId = "textures/interface/upgrade_creatures/upgrade_suc";
        public const string failImageId    = "textures/interface/upgrade_creatures/upgrade_fail";
        public const string successPrefabName = "prefabs/gui_effects/fx_upgrade_suc";
        public const string failPrefabName    = "prefabs/gui_effects/fx_upgrade_fail";

		public override string GetTypeName()
		{
			return TypeName;
		}

        public static void showFail(Widget parent, Geom2d.Vector pos)
        {
            _show(parent, pos, failImageId, failPrefabName);
        }
        
        public static void showSuccess(Widget parent, Geom2d.Vector pos)
        {
            _show(parent, pos, successImageId, successPrefabName);
        }

        public static void hide()
        {
            if (_instance != null)
            {
                _instance._effectWidget.ReleaseEffect();
                _instance.Parent.RemoveChild(_instance);
                _instance = null;
            }
        }

        static void _show(Widget parent, Geom2d.Vector pos, string imageId, string prefabName)
        {
            // Hiding first keeps only one result attached, even when results arrive back to back.
            hide();

            _instance = new UpgradeCreatureResultWidget();
            parent.AddChild(_instance);

            _instance._imageWidget.ImageId = imageId;
            _instance.Position = pos;
            // The prefab is set before StartEffectEx so that the effect started is the one for
            // this result.
            _instance._effectWidget.PrefabName = prefabName;
            _instance._effectWidget.StartEffectEx();
        }

        public const string TypeName = "UpgradeCreatureResultWidget";

		[BindWidget("image")]
		protected ImageWidget       _imageWidget;
        [BindWidget("effect")]
        protected ParticleEmitterWidget   _effectWidget;
	}
}
