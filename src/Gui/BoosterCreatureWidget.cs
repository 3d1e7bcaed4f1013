/*
 * Shows one creature slot: its icon, its count and name text, and a border frame. setCreature
 * resolves the unit description from a creature id and then updates the child widgets bound by
 * name. The small and big variants differ only in the border they apply after the base update: the
 * small one always uses one frame, and the big one picks a frame by unit tier. Every bound child
 * is null-checked, so a layout may leave any of them out.
 */
using UnityEngine;

namespace Gui
{
    public abstract class BoosterCreatureWidget : CustomWidget
    {
        /// <summary>
        /// Null when the slot is empty, either from the empty-id value or when the lookup finds no
        /// description; isHasCreature reads only this.
        /// </summary>
        protected DataStructs.ArmyUnit _armyUnit;


        [Widget.BindWidget("creatureImage")]
        protected ImageWidget _creatureImage;
        [Widget.BindWidget("borderImage")]
        protected ImageWidget _borderImage;
        [Widget.BindWidget("creaturesCountText")]
        protected RichTextWidget _creaturesCountText;
        [Widget.BindWidget("creatureNameText")]
        protected RichTextWidget _creatureNameText;

        public BoosterCreatureWidget()
        {
        }

        public bool isHasCreature
        {
            get { return null != _armyUnit; }
        }

        public virtual void setCreature(uint creatureId, int count)
        {
            // The id 0xffffffff is treated as an empty slot and skips the lookup.
            _armyUnit = (0xffffffff == creatureId) ? null : DataStructs.ArmyUnit.getDescByCreatureId(creatureId);
            _setCreatureImage();
            if (isHasCreature)
            {
                if (null != _creaturesCountText)
                {
                    _creaturesCountText.Visible = isHasCreature;
                    _creaturesCountText.Format(count);
                }

                if (null != _creatureNameText && null != _armyUnit)
                {
                    _creatureNameText.Visible = isHasCreature;
                    _creatureNameText.Format(_armyUnit.name);
                }
            }
            else
            {
                if (null != _creaturesCountText)
                {
                    _creaturesCountText.Visible = false;
                }

                if (null != _creatureNameText)
                {
                    _creatureNameText.Visible = false;
                }
            }
        }


        protected void _setCreatureImage()
        {
            if (null != _creatureImage)
            {
                if (null != _armyUnit)
                {
                    _creatureImage.Visible = true;
                    // The icon path is the unit's icon name under textures/units/.
                    string imageName = "textures/units/" + _armyUnit.icon;
                    _creatureImage.ImageId = imageName;
                }
                else
                {
                    _creatureImage.Visible = false;
                }
            }
        }

        protected void _setSlotBorder(string imageName)
        {
            if (null != _borderImage)
            {
                // A null or empty name hides the border instead of setting an empty image.
                if (string.IsNullOrEmpty(imageName))
                {
                    _borderImage.Visible = false;
                }
                else
                {
                    _borderImage.ImageId = imageName;
                    _borderImage.Visible = true;
                }
            }
        }
    }


    public sealed class BoosterCreatureSmall : BoosterCreatureWidget
    {
        public const string TypeName = "boosterCreatureSmall";


        public BoosterCreatureSmall()
        {
            Reset();
        }


        public override void setCreature(uint creatureId, int count)
        {
            base.setCreature(creatureId, count);
            // The same frame is applied even to an empty slot.
            _setSlotBorder("textures/interface/boosterForm/booster_form_small_border_0");
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }


    public sealed class BoosterCreatureBig : BoosterCreatureWidget
    {
        public const string TypeName = "boosterCreatureBig";


        public BoosterCreatureBig()
        {
            Reset();
        }


        public override void setCreature(uint creatureId, int count)
        {
            base.setCreature(creatureId, count);

            // Stays empty for tiers other than T1 to T3 and for an empty slot, and _setSlotBorder
            // then hides the border.
            string frame = string.Empty;

            if (isHasCreature && null != _armyUnit)
            {
                switch (_armyUnit.tier)
                {
                    case Units.UnitTir.T1:
                        frame = "textures/interface/boosterForm/booster_form_big_border_0";
                        break;
                    case Units.UnitTir.T2:
                    case Units.UnitTir.T3:
                        frame = "textures/interface/boosterForm/booster_form_big_border_1";
                        break;
                }
            }

            _setSlotBorder(frame);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
