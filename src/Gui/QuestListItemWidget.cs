/*
 * Shows one quest entry in a list: a coloured and shortened quest name, an icon, a selection frame
 * and an optional blinking highlight. A caller supplies the quest and its flags through init. The
 * visuals are rebuilt only after the widget has been added to a parent. The colour and icon come
 * from whether the quest is active and how its difficulty compares with the hero's level, within
 * the session's level delta.
 */
using Logic;

using Gui;

namespace Gui
{
    public class QuestListItemWidget : ListViewItemWidget
    {
        #region Members
        public const string TypeName = "QuestListItemWidget";

        private Logic.CQuest _quest;
        private bool _isActive;
        private bool _isComplete;
        private uint _count;
        private bool _blinking;
        /// <summary>
        /// This is set once the widget has been added to a parent. Until then _updateWidget does
        /// nothing, so calling init earlier only stores the data, and OnAddedToParent applies it
        /// later.
        /// </summary>
        private bool _bControlsInited = false;

        [Widget.BindWidget("selector")]
        private ImageWidget _selectorWidget;
        [Widget.BindWidget("icon")]
        private ImageWidget _iconWidget;
        [Widget.BindWidget("text")]
        private RichTextWidget _textWidget;
        [Widget.BindWidget("blink")]
        private AnimationWidget _blinkWidget;
        
        #endregion
        #region Constructor
        public QuestListItemWidget()
            : base()
        {
            // Reset runs here only for this exact type, not for derived classes.
            if (GetType() == typeof(QuestListItemWidget))
            {
                Reset();
            }
        }
        #endregion
        #region Public Overriden Methods
        public override string GetTypeName()
        {
            return QuestListItemWidget.TypeName;
        }
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            _bControlsInited = true;

            _updateWidget();
        }
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            if (_selectorWidget != null)
            {
                // The selector's image frame follows the list item's numeric state value.
                _selectorWidget.ImageFrame = (uint)mState;
            }
        }
        #endregion
        #region Private Methods
        private void _updateWidget()
        {
            if (!_bControlsInited || _quest == null)
            {
                return;
            }

            string img = string.Empty;
            string color = string.Empty;
            _getRelativeQuestColor(out img, out color);
            // A completed active quest keeps its difficulty colour but uses the completion icon.
            if (_isActive && _isComplete)
            {
                img = "QJ_QuestName_Image_Complete";
            }

            string text = Common.TextManager.Singleton.GetText(_quest.NameLabel);
            // A count suffix is added only for inactive entries that stand for more than one
            // quest.
            if (!_isActive && _count > 1)
            {
                text += Common.TextManager.Singleton.ParseAndFormat("QJ_QuestCount", new object[] { _count });
            }

            text = Helper.getEllipsisWidgetText(29, text, false, 0);

            // The format arguments go in the order colour first, then text.
            _textWidget.Format(new object[] { color, text });

            // The chosen key is resolved through TextManager to get the actual image id.
            _iconWidget.ImageId = Common.TextManager.Singleton.GetText(img);

            _blinkWidget.Visible = _blinking;
            if (_blinkWidget.Visible)
                _blinkWidget.Start();
            else
                _blinkWidget.Stop();
        }
        private void _getRelativeQuestColor(out string img, out string color)
        {
            img = string.Empty;
            color = string.Empty;
            Logic.LogicSession session = GameCore.getSession();
            // With no session, both outputs stay empty.
            if (session == null)
                return;
            int heroLevel = (int)GameCore.getSession().playerData.description.level;
            int questLevel = (int)_quest.Difficulty;
            // Positive values mean the quest is above the hero's level. With a delta of 3 and a
            // hero at level 10, a quest at level 15 (difference 5) is Hard, level 8 (difference
            // -2) is Normal, and level 5 (difference -5) is Easy.
            int difference = questLevel - heroLevel;
            int questLevelDelta = (int)session.baseCoefficients.questsParams.questLevelDelta;

            if (_isActive)
            {
                if (difference > questLevelDelta)
                {
                    color = "QJ_QuestName_Color_Hard";
                    img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Hard" : "QJ_QuestName_Image_Common_Hard";
                }
                else if (difference <= questLevelDelta && difference >= -questLevelDelta)
                {
                    color = "QJ_QuestName_Color_Normal";
                    img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Normal" : "QJ_QuestName_Image_Common_Normal";
                }
                else if (difference < -questLevelDelta)
                {
                    color = "QJ_QuestName_Color_Easy";
                    img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Easy" : "QJ_QuestName_Image_Common_Easy";
                }
            }
            else
            {
                // Inactive quests always get the disabled colour and icon, whatever their level.
                color = "QJ_QuestName_Color_Disable";
                img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Disable" : "QJ_QuestName_Image_Common_Disable";
            }
        }
        #endregion

        #region UI Actors Access
        #region UI Actors Access
        internal void init(Logic.CQuest quest, bool isActive, bool isComplete, uint count, bool blinking)
        {
            // The widget keeps the result of Clone() rather than the reference the caller passed
            // in.
            _quest = quest.Clone();
            _isActive = isActive;
            _isComplete = isComplete;
            _count = count;
            _blinking = blinking;
            
            _updateWidget();
        }
        #endregion
        #endregion
    }
}
