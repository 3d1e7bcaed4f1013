/*
 * A level-up notice that shows the new level, the player's avatar, changes to leadership and
 * stamina, and an optional item or text award. Only one form is tracked in the static _form; Show
 * activates it and hands the LevelUpData to _initData, which calls _updateWidget to fill the
 * widgets. Calling Show while a form is tracked closes it and shows a new one with the new data.
 * OnDeactivate clears _form, which is what lets Show and isActiveForm see the form as gone.
 */
using System;
using Common;
using Logic;
using Loot;

namespace Gui
{
    public class LevelUpForm : Form
    {
        /// <summary>
        /// Each reward row builder fills one horizontal sizer with its icon and texts.
        /// </summary>
        private delegate void _rewardFunc(SizerWidget sizer);

        public const string TypeName = "LevelUpForm";

        public const string resItemsFolder = "textures/";

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LevelUpForm));

        [Widget.BindWidget("avatar")]
        private Widget _avatar;

        [Widget.BindWidget("avatar_dis")]
        private Widget _avatarDis;

        [Widget.BindWidget("avatarIcon")]
        private ImageWidget _avatarIcon;

        [Widget.BindWidget("award")]
        private Widget _award;

        [Widget.BindWidget("awardIcon")]
        private ImageWidget _awardIcon;

        [Widget.BindWidget("levelTitle")]
        private RichTextWidget _levelTitle;

        [Widget.BindWidget("awardInfo")]
        private RichTextWidget _awardInfo;

        [Widget.BindWidget("paramReward")]
        private PanelWidget _paramReward;

        /// <summary>
        /// Set in OnActivate; until then _updateWidget does nothing.
        /// </summary>
        private bool _bControlsInited = false;
        private static LevelUpForm _form;

        private SharedTypes.LevelUpData _data;
        private ItemDesc _itemDescription;

        private LogicSession _session = GameCore.getSession();

        /// <summary>
        /// True while a form is tracked, even if it is hidden; Active also requires visibility.
        /// </summary>
        public static bool isActiveForm
        {
            get { return (_form != null); }
        }

        public LevelUpForm()
        {
            if (GetType() == typeof(LevelUpForm))
            {
                this.Reset();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _bControlsInited = true;
        }

        private void _updateWidget()
        {
            // If _initData runs before OnActivate has set the flag, the data is stored but nothing
            // is drawn.
            if (!_bControlsInited)
            {
                return;
            }

            _avatarIcon.Image = Location.instance.form.playerAvatarImage;
            _avatarIcon.Invalidate();

            // With no avatar texture the alternate avatar widget is shown in place of the normal
            // one.
            bool isImageExists = (_avatarIcon.Image.Texture != null);
            _avatar.Visible = isImageExists;
            _avatarDis.Visible = !isImageExists;

            if (null == _data)
            {
                return;
            }

            _levelTitle.Format(_data.level);
            // Both award widgets are hidden first, so only the branch below decides what appears.
            _fillParamsReward();

            _award.Visible = false;
            _awardInfo.Visible = false;

            string awardStr = getAwardInfo(_data.level);
            // A zero rewardUid means there is no item award.
            if (0 != _data.rewardUid)
            {
                _itemDescription = _session.itemsCollection.getItemDefaults(_data.rewardUid);
                if (null == _itemDescription)
                {
                    // The award icon stays hidden and no award text is shown for an unknown item.
                    _log.ErrorA("Item description {0} not found", _data.rewardUid);
                    return;
                }

                string icn = _itemDescription.icon;
                // Cuts the file extension from the icon name, e.g. "sword.png" becomes "sword". An
                // icon without a dot is used whole.
                int dotIndex = icn.IndexOf(".");
                icn = dotIndex >= 0 ? icn.Substring(0, dotIndex) : icn;

                _awardIcon.ImageId = resItemsFolder + icn;
                _award.Visible = true;

                // Text for the level takes precedence; the item's own name, count and description
                // are shown only when the level has none.
                if (!_showAwardInfo(awardStr))
                {
                    // The context callback lets the item text template resolve item-specific
                    // parameters through the tooltip helper.
                    _awardInfo.Context = _OnContextParam;
                    _awardInfo.TextId = "LU_AwardItemInfo";
                    _awardInfo.Format(_itemDescription.name, _data.rewardCount, _itemDescription.textDescription);
                    _awardInfo.Visible = true;
                }
            }
            else
            {
                // With no item, the text slides left into the icon's place and grows by the gap:
                // text at X 200 and icon at X 50 give deltaH 150, so the text starts at 50 and is
                // 150 wider.
                int deltaH = _awardInfo.Position.X - _award.Position.X;
                _awardInfo.Position = _award.Position;
                _awardInfo.Width = _awardInfo.Width + deltaH;
                _showAwardInfo(awardStr);
            }
        }

        private void _fillParamsReward()
        {
            // The inner sizer is capped at the panel's size and marked non-flexible at that size,
            // so the rows cannot grow past the panel.
            SizerWidget mainSizer = new SizerWidget(SizerWidget.Type.Vertical);

            SizerWidget innerSizer = new SizerWidget(SizerWidget.Type.Vertical);
            innerSizer.SetMaxHeight(_paramReward.Height);
            innerSizer.SetMaxWidth(_paramReward.Width);

            SizerItem innerItem = mainSizer.AddChild(innerSizer);
            innerItem.SetFlexible(false);
            innerItem.SetHeight(innerSizer.getMaxHeight());
            innerItem.SetWidth(innerSizer.getMaxWidth());

            // Only non-zero changes get a row, so a level-up with neither change adds an empty
            // sizer.
            if (_data.leadershipDiff != 0)
            {
                _addParamsInternalSizer(innerSizer, _addLeadershipReward);
            }
            if (_data.staminaDiff != 0)
            {
                // The 5-unit gap is added before the stamina row even when there is no leadership
                // row above it.
                innerSizer.AddSpacer(5);
                _addParamsInternalSizer(innerSizer, _addStaminaReward);
            }

            innerSizer.UpdateSize();
            mainSizer.UpdateSize();
            _paramReward.AddChild(mainSizer);
        }

        private void _addParamsInternalSizer(SizerWidget sizer, _rewardFunc _func)
        {
            // The row is bounded by the parent's width so that the last text can fill the
            // remaining space.
            SizerWidget internalSizer = new SizerWidget(SizerWidget.Type.Horizontal);
            internalSizer.SetMaxWidth(sizer.getMaxWidth());

            SizerItem internalItem = sizer.AddChild(internalSizer);

            _func(internalSizer);

            // The parent item takes the row's height only after the builder has filled it.
            internalItem.SetHeight(internalSizer.Height);

            internalSizer.UpdateSize();
        }

        private void _addLeadershipReward(SizerWidget sizer)
        {
            string imageId = "textures/interface/common/icons/leadership_32x32";
            string infoTag = "LU_LeadershipInfo_Text";
            string textTag = "LU_Leadership_Text";
            int value = _data.leadershipDiff;
            _addPeramRewardInfo(sizer, imageId, infoTag, textTag, value);
        }

        private void _addStaminaReward(SizerWidget sizer)
        {
            string imageId = "textures/interface/common/icons/stamina_32x32";
            string infoTag = "LU_StaminaInfo_Text";
            string textTag = "LU_Stamina_Text";
            int value = _data.staminaDiff;
            _addPeramRewardInfo(sizer, imageId, infoTag, textTag, value);
        }

        private static void _addPeramRewardInfo(SizerWidget sizer, string imageId, string infoTag, string textTag, int value)
        {
            ImageWidget icon = new ImageWidget();
            icon.ImageId = imageId;
            icon.SetActualSize();
            sizer.AddChild(icon).SetFlexible(false);
            sizer.AddSpacer(2);

            // Only positive values get an explicit "+"; negative values already print with their
            // minus sign, and zero never reaches here.
            sizer.AddText(120, false, "LU_ParamRewardValue", textTag, (value > 0 ? "+" : String.Empty), value);
            sizer.AddSpacer(2);

            // The info text takes whatever width is left: a max width of 400 with 160 already used
            // leaves 240.
            sizer.AddText(sizer.getMaxWidth() - sizer.Width, false, "LU_ParamRewardInfo", infoTag);
            sizer.UpdateSize();
        }

        private bool _showAwardInfo(string levelAwardStr)
        {
            // A null or empty text means the level has no award text, and the caller then falls
            // back to item info.
            if (String.IsNullOrEmpty(levelAwardStr))
            {
                return false;
            }

            _awardInfo.TextId = "LU_AwardInfo";
            _awardInfo.Format(levelAwardStr);
            _awardInfo.Visible = true;
            return true;
        }

        private string getAwardInfo(Int32 level)
        {
            // The key is built from the level, so level 7 looks up "Levelup_Award_7".
            string awardTag = "Levelup_Award_" + level.ToString();
            return TextManager.Singleton.GetText(awardTag, false);
        }

        internal static LevelUpForm Show(SharedTypes.LevelUpData data)
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as LevelUpForm;
                _form._initData(data);

                // The level-up sound is skipped while the valor medal form is open.
                if (!ValorMedalForm.isActiveForm)
                {
                    Audio.SoundManager.Singleton.PlaySound("level_up");
                }
            }
            else
            {
                // The recursive call reaches the first branch only once _form has been cleared,
                // which OnDeactivate does.
                Close();
                _form = Show(data);
            }
            // The level tutorial is shown on every Show call, whether the form was new or
            // replaced.
            TutorialManager.Singleton.Show(TutorialPart.Level);
            return _form;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }

        public static bool Active()
        {
            return _form != null && _form.Visible;
        }

        private static void _Clear()
        {
            _form = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Clearing here keeps isActiveForm, Active and Show in line with the real form state.
            _Clear();
        }

        private void _initData(SharedTypes.LevelUpData data)
        {
            _data = data;
            _updateWidget();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // Only the button named "closeBtn2" closes the form here; other clicks just go to
                // the base handler.
                if (theButton.Name == "closeBtn2")
                {
                    LevelUpForm.Close();
                    return;
                }
            }
        }

        private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            Common.ItemTooltipHelper.OnContextParam(_itemDescription, null, null, null, theName, ref theValue, ref theResult);
        }
    }
}
