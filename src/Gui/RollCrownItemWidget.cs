/*
 * Shows one crown of a unit's upgrade progress, with a level number, a tooltip and an image chosen
 * by its state. `setData` must run first: it stores the level description and the parent
 * `RollCrownsProgressWidget`, whose image ids and timings every image lookup reads. `setNewState`
 * either switches the image at once or starts a frame animation for two transitions. `OnUpdate`
 * then advances the animation until it ends, when the static image for the new state is shown.
 */
using UnityEngine;

using DataStructs;
using Logic;

namespace Gui
{
    public class RollCrownItemWidget : CustomWidget, IToolTipOwner
    {
        public enum State
        {
            Upgraded,
            Available,
            Current
        }

        /// <summary>
        /// Timing of one state-change animation; it exists only while an animation is playing.
        /// </summary>
        private class ChangeImageData
        {
            public uint framesCount;
            public float fullTime = 1f; //total sec
            public float elapsedTime = float.Epsilon;// elapsed sec
            public float framesPerSecond = 1f;

            public ChangeImageData(uint framesCount, float fullTime)
            {
                this.framesCount = framesCount;
                this.fullTime = fullTime;
                this.elapsedTime = float.Epsilon;
                // Frames shown per second, e.g. 12 frames over 0.6 s gives 20.
                framesPerSecond = (float)framesCount / fullTime;
            }
        }

        public const string TypeName = "roll_crown_item";

        [BindWidget("image")]
        private ImageWidget _image = null;
        [BindWidget("level")]
        private RichTextWidget _level = null;
        [BindWidget("hint")]
        private HintAreaWidget _hint = null;

        private DataStructs.UpgradeUnit.UpgradeDescOneLevel _desc = null;
        private RollCrownsProgressWidget _parent = null;
        private ChangeImageData _changeImageData = null;

        private State _currState = State.Available;
        private ToolTipData _toolTipData = new ToolTipData();

        public RollCrownItemWidget()
        {
            if (this.GetType() == typeof(RollCrownItemWidget))
                Reset();
        }

        #region IToolTipOwner implementation

        ToolTipData IToolTipOwner.ToolTip { get { return _toolTipData; } }
        bool IToolTipOwner.IsMouseOver    { get { return IsMouseOver; } }

        #endregion

        public int upgradeLevel
        {
            // -1 when no level description has been set.
            get {return _desc == null ? -1 : _desc.level;}
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_isProcessChanged)
            {
                var anydata = _changeImageData;
                // Elapsed time starts at `float.Epsilon`, not zero, and grows by each frame's
                // delta.
                anydata.elapsedTime += theDelta;

                if (anydata.elapsedTime >= anydata.fullTime)
                {
                    // At the end, the static image for `_currState` replaces the animation strip,
                    // and clearing `_changeImageData` stops further updates.
                    _image.ImageId = _getImageId();
                    _image.ImageFrame = 0;
                    _changeImageData = null;
                }
                else
                {
                    // The frame is truncated from elapsed time times the rate; at 0.3 s and 20
                    // frames per second it is frame 6.
                    uint newFrame = (uint)(anydata.elapsedTime * anydata.framesPerSecond);
                    _image.ImageFrame = newFrame;
                }
            }
        }

        public void setData(DataStructs.UpgradeUnit.UpgradeDescOneLevel desc, State currState, RollCrownsProgressWidget parent, ArmyUnit creatureDesc)
        {
            _desc = desc;
            _currState = currState;
            _parent = parent;

            _image.ImageId = _getImageId();
            _image.ImageFrame = 0;

            _level.Text = upgradeLevel.ToString();

            _hint.ToolTip.Text = _getTooltip(creatureDesc);
            // Assigned rather than added, so this resolver replaces any earlier one on the hint.
            _hint.ToolTip.Context = onResolveContext;
        }

        public void onResolveContext(string key, ref string value, ref bool result)
        {
            // Answers only the crown-state key, and only when no earlier resolver has already set
            // `result`.
            if (!result && "unit_upgrade_crown_state" == key)
            {
                switch (_currState)
                {
                    case State.Available:
                        value = Common.TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Available");
                        break;
                    case State.Current:
                        value = Common.TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Current");
                        break;
                    case State.Upgraded:
                        value = Common.TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Upgraded");
                        break;
                    default:
                        value = string.Empty;
                        break;
                }

                result = true;
            }
        }

        public void setNewState (State newState, bool force)
        {
            // A forced change skips any animation and shows the new state's static image
            // immediately.
            if (force)
            {
                _currState = newState;
                _image.ImageId = _getImageId();
                _image.ImageFrame = 0;
            }
            else
            {
                string findImageId;
                uint framesCount;
                float time;

                // Only Current to Upgraded and Available to Current animate; any other change
                // switches the image at once.
                if (_getImageDataForAnim(_currState, newState, out findImageId, out framesCount, out time))
                {
                    _changeImageData = new ChangeImageData(framesCount, time);

                    _image.ImageId = findImageId;
                    // The strip's column count is set to the frame count so that each frame index
                    // picks one column.
                    _image.Image.Cols = framesCount;

                    // The state changes now, so when the animation ends `_getImageId` already
                    // returns the new state's image.
                    _currState = newState;
                }
                else
                {
                    _currState = newState;
                    _image.ImageId = _getImageId();
                    _image.ImageFrame = 0;
                
                }
            }
        }

        private string _getTooltip(ArmyUnit creatureDesc)
        {
            string modifiedParams = Logic.UpgradeUnitHelper.getUpgradedParams(_desc, creatureDesc);
            return Common.TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Template", modifiedParams);
        }

        private bool _isProcessChanged
        {
            get { return null != _changeImageData; }
        }

        /// <summary>
        /// Both animated transitions read the frame count and duration from the same parent fields;
        /// only the strip image differs.
        /// </summary>
        private bool _getImageDataForAnim(State currState, State newState, out string imageId, out uint framesCount, out float time)
        {
            imageId = string.Empty;
            framesCount = 0;
            time = float.Epsilon;
            bool retData = false;

            if (currState == State.Current && newState == State.Upgraded)
            {
                imageId = _parent.cur2UpgrImageId;
                framesCount = _parent.changeUpgrFrames;
                time = _parent.changeUpgrImgTime;

                retData = true;
            }
            else if (currState == State.Available && newState == State.Current)
            {
                imageId = _parent.avail2curImageId;
                framesCount = _parent.changeUpgrFrames;
                time = _parent.changeUpgrImgTime;

                retData = true;
            }

            return retData;
        }


        private string _getImageId()
        {
            // Available, or any state not listed below, uses the available crown image.
            string resId = _parent.crownImageIdAvailable;

            switch (_currState)
            {
                case State.Current:
                    resId = _parent.crownImageIdCurrent;
                    break;
                case State.Upgraded:
                    resId = _parent.crownImageIdUpgraded;
                    break;
                default:
                    break;

            }

            return resId;
        }
    }
}
