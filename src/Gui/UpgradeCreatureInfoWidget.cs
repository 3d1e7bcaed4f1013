/*
 * Shows one army unit on the upgrade screen: its name, avatar, crown progress, next-upgrade
 * description and a max-level plank. setData passes the unit to the progress and description
 * children. When UpgradeUnitManager reports no next upgrade, it hides those two children and shows
 * the plank with the current level. The remaining methods forward effect, crown-scroll and result
 * requests to the child widgets or to UpgradeCreatureResultWidget, whose success or fail display
 * is placed at the description widget's position.
 */
using System;

using Common
;
using Logic
;

namespace Gui
{	
	public class UpgradeCreatureInfoWidget : CustomWidget
	{
		public UpgradeCreatureInfoWidget()
		{
            if (GetType() == typeof(UpgradeCreatureInfoWidget))
				Reset();
		}

        /// <summary>
        /// Returns false when the progress widget is absent; otherwise it reports the progress
        /// widget's own isScrolled.
        /// </summary>
        public bool isScrolledCrowns
        {
            get
            {
                bool res = false;
                if (_progressWidget != null)
                {
                    res = _progressWidget.isScrolled;
                }
                return res;
            }
        }

        public override string GetTypeName()
		{
			return TypeName;
		}

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            if (_creatureNameWidget != null)
            {
                // _creatureDesc is read here without a null check, so setData is expected to run
                // before the first update.
                _creatureNameWidget.Format(_creatureDesc.name);   
            }

            if (_creatureImageWidget != null)
            {
                // The avatar path is the fixed units texture folder followed by the unit's icon
                // name.
                _creatureImageWidget.ImageId = _creaturesAvatarsFolder + _creatureDesc.icon;
            }
        }
        
		public void                         setData(DataStructs.ArmyUnit creatureDesc)
        {
            _creatureDesc    = creatureDesc;
            _progressWidget.setData(creatureDesc);
            _descriptionWidget.setData(creatureDesc);

            // Only the max-level case changes visibility here; in the other case the three widgets
            // keep their current visibility.
            if (!DataStructs.UpgradeUnit.UpgradeUnitManager.isFoundNextUpgrade((int) _creatureDesc.upgradeLevel, _creatureDesc.uid))
            {
                _progressWidget.Visible   = false;
                _descriptionWidget.Visible= false;
                _plankMaxUpgrWidget.Visible = true;
                _plankMaxUpgrValue.Format(_creatureDesc.upgradeLevel);
            }

        }

        public void                         playEffect()
        {
            _descriptionWidget.playEffect();
        }
        
        public void                         stopEffect(bool force)
        {
            _descriptionWidget.stopEffect(force);
        }
        
        public void                         startScrollCrowns(System.Action onFinishCallback)
        {
            // onFinishCallback is handed on unchanged to the progress widget's incUpgrLvl.
            _progressWidget.incUpgrLvl(onFinishCallback);
        }

        public void                         showUpgradeResult(bool isSuccess)
        {
            if (isSuccess)
            {
                // The result widget is added to this widget at the description's position,
                // replacing any result already shown.
                UpgradeCreatureResultWidget.showSuccess(this, _descriptionWidget.Position);
            }
            else
            {
                UpgradeCreatureResultWidget.showFail(this, _descriptionWidget.Position);
            }
        }

        public void hideUpgradeResult()
        {
            UpgradeCreatureResultWidget.hide();
        }

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpgradeCreatureInfoWidget));
		
        public const string TypeName = "UpgradeCreatureInfoWidget";

        const string _creaturesAvatarsFolder = "textures/units/";

		[BindWidget("creature_name")]
		protected RichTextWidget   _creatureNameWidget;
        [BindWidget("icon")]
        protected ImageWidget      _creatureImageWidget;
        [BindWidget("progress")]
        protected RollCrownsProgressWidget	_progressWidget;
        [BindWidget("upgrade_descr")]
        protected UpgradeCreatureDescriptionWidget  _descriptionWidget;
        [BindWidget("max_upgr_widget")]
        protected ImageWidget      _plankMaxUpgrWidget;
        [BindWidget("max_upgr_val")]
        protected RichTextWidget   _plankMaxUpgrValue;

        DataStructs.ArmyUnit       _creatureDesc = null;
	}
}
