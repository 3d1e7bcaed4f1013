/*
 * Panel shown during movement to a map node. It shows the destination name, the remaining time,
 * and either slow or fast movement images. updateForm picks the mode from the boosted flag. Slow
 * mode shows a speed-up button when stamina covers the need, and a notice plus a get-stamina
 * button when it does not. Fast mode shows only the stamina consumed. OnAddedToParent wires both
 * buttons to an empty handler and fills the image lists, so the movement images only toggle after
 * it has run.
 */
using System;
using System.Collections.Generic;

using Common;
using Logic;
using Loot;
using UnityEngine;

namespace Gui
{
    public sealed class MovementForStamina : CustomWidget
    {
        public new const string TypeName = "movementForStamina";

        #region Widget bindings
        [Widget.BindWidget("rtfMovingTo")]
        private RichTextWidget _rtfMovingTo = null;

        [Widget.BindWidget("rtfTimeLeft")]
        private RichTextWidget _rtfTimeLeft = null;

        [Widget.BindWidget("imgSlowLeft")]
        private ImageWidget _imgSlowLeft = null;

        [Widget.BindWidget("imgSlowRight")]
        private ImageWidget _imgSlowRight = null;

        [Widget.BindWidget("imgFastLeft")]
        private ImageWidget _imgFastLeft = null;

        [Widget.BindWidget("imgFastRight")]
        private ImageWidget _imgFastRight = null;

        [Widget.BindWidget("rtfStaminaConsumed")]
        private RichTextWidget _rtfStaminaConsumed = null;

        [Widget.BindWidget("rtfFulfillStamina")]
        private RichTextWidget _rtfFulfillStamina = null;

        [Widget.BindWidget("btnSpeedUp")]
        private ButtonWidget _btnSpeedUp = null;

        [Widget.BindWidget("btnGetStamina")]
        private ButtonWidget _btnGetStamina = null;
        #endregion

        #region Private members
        
        /// <summary>
        /// Decides the mode: not boosted means slow movement.
        /// </summary>
        private bool _isStaminaBoosted = false;
        private List<ImageWidget> _imgSlowMovement = new List<ImageWidget>(2);
        private List<ImageWidget> _imgFastMovement = new List<ImageWidget>(2);

        public AdventurePanel owner = null;
        #endregion

        #region Public methods

        public MovementForStamina() : base()
        {
            Reset();
        }

        public void updateForm(double timeLeftSec, long staminaNeed, long staminaHave, bool isStaminaBoosted)
        {
            _isStaminaBoosted = isStaminaBoosted;
            
            // Remaining seconds round up to the next whole second. For example, 59.2 becomes 60
            // and shows "1:00", while exactly 60.0 becomes 61 and shows "1:01". Values below
            // double.Epsilon, including zero and negatives, show "0:00".
            TimeSpan timeLeft = timeLeftSec < double.Epsilon ?
                 TimeSpan.Zero : new TimeSpan(0, 0, (int)timeLeftSec + 1);

            if (_rtfTimeLeft != null)
            {
                // Minutes are not split into hours. For example, 3725.5 s becomes 3726 and shows
                // "62:06".
                string timeStr = ((int)timeLeft.TotalMinutes).ToString() + ":"
                                 + timeLeft.Seconds.ToString("D2");
                _rtfTimeLeft.Format(timeStr);
            }

            List<ImageWidget> imgMovementVis = null;
            if (isSlowMovement())
            {
                imgMovementVis = _imgSlowMovement;

                _setVisible(_rtfStaminaConsumed, false);
                // Enough stamina means need is at most what is held. That shows the speed-up
                // button; otherwise the notice and the get-stamina button show instead.
                bool isFullfillStaminaActual = staminaNeed <= staminaHave;
                _setVisible(_rtfFulfillStamina, !isFullfillStaminaActual);
                _setVisible(_btnSpeedUp, isFullfillStaminaActual);
                _setVisible(_btnGetStamina, !isFullfillStaminaActual);
            }
            else
            {
                imgMovementVis = _imgFastMovement;

                if (_rtfStaminaConsumed != null)
                {
                    // A negative need is shown as 0.
                    _rtfStaminaConsumed.Format(Math.Max(0, staminaNeed));
                    _setVisible(_rtfStaminaConsumed, true);
                }

                _setVisible(_rtfFulfillStamina, false);
                _setVisible(_btnSpeedUp, false);
                _setVisible(_btnGetStamina, false);
            }

            if (imgMovementVis != null)
            {
                foreach (ImageWidget img in imgMovementVis)
                    img.Visible = true;

                // Whichever list was not chosen is hidden, so only one pair of movement images is
                // visible.
                List<ImageWidget> imgMovementInvis = (imgMovementVis == _imgSlowMovement) ? _imgFastMovement : _imgSlowMovement;
                foreach (ImageWidget img in imgMovementInvis)
                    img.Visible = false;
            }

            // The speed-up tooltip is set only while that button is visible and quotes the stamina
            // needed.
            if (_btnSpeedUp != null && _btnSpeedUp.Visible)
                _btnSpeedUp.ToolTip.Text = TextManager.Singleton.ParseAndFormat("MoveToNode_btnSpeedUpToolTip", staminaNeed);
        }

        public void updateDestNodeName(uint nodeId)
        {
            if (_rtfMovingTo != null)
            {
                LogicSession logic = GameCore.getSession();
                if (logic != null)
                {
                    // The label comes from the current session's location. Nothing changes when
                    // the text widget or the session is missing.
                    NodeDescription nodeDesc = logic.location.getNodeDesc(nodeId);
                    _rtfMovingTo.Format(TextManager.Singleton.GetText(nodeDesc.label));
                }
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public bool isSlowMovement()
        {
            return !_isStaminaBoosted;
        }

        /// <summary>
        /// Button events are received but have no effect here.
        /// </summary>
        public void OnButtonEvent(ButtonWidget theButton, Gui.ButtonEvent theEvent, object theParam)
        {
        }

        #endregion


        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _btnSpeedUp.Listener += OnButtonEvent;
            _btnGetStamina.Listener += OnButtonEvent;

            // Left and right images are grouped per mode so updateForm can toggle each pair at
            // once.
            _imgSlowMovement.Add(_imgSlowLeft);
            _imgSlowMovement.Add(_imgSlowRight);

            _imgFastMovement.Add(_imgFastLeft);
            _imgFastMovement.Add(_imgFastRight);
        }
 
        private static void _setVisible(Widget widget, bool value)
        {
            if (widget != null)
                widget.Visible = value;
        }
    } // class MovementForStamina

} // namespace Gui
