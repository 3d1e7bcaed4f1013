/*
 * Shows one unit that can be picked as a valor medal reward. An outer button widget carries the
 * name, the selector frame and the hover tooltip. Its button content is a second widget that draws
 * the avatar, the count and the active or disabled look. The owner calls init on the outer widget
 * with an index, a reward entry and an active flag. The outer widget resolves the unit description
 * and passes the unit, count and flag down to the content's init. Both widgets store what they are
 * given and apply it only once attached, so init may come before or after attachment. Clicks go to
 * Listener along with the stored index.
 */
using Common;
using Geom2d;
using ItemsCollections;
using Common.Logger;
using Logic;
using DataStructs;
using RPG;

namespace Gui
{
    // Content проводящий функции пользовательского Content'а для ValorMedalRewardWidget а в нашем случае для ValorMedalRewardWidgetBuyButton
    public class ValorMedalRewardContentWidget : CustomWidget
    {
        public const string TypeName = "ValorMedalRewardContentWidget";

        /// <summary>
        /// Prefix for avatar textures; an icon value of "orc" gives the image id
        /// "textures/units_avatars/orc".
        /// </summary>
        private const string _resItemsFolder = "textures/units_avatars/";

        [Widget.BindWidget("avatar")]
        protected ImageWidget _avatar;

        [Widget.BindWidget("active")]
        protected Widget _active;

        [Widget.BindWidget("disable")]
        protected Widget _disable;

        [Widget.BindWidget("unitCount")]
        protected RichTextWidget _unitCount;

        [Widget.BindWidget("unitCountCurrent")]
        protected RichTextWidget _unitCountWidget;

        private ArmyUnit _unit;
        private uint     _count;
        private bool _isActive;

        /// <summary>
        /// False until OnAddedToParent; while false, _initWidget does nothing, so data passed to
        /// init waits until the widget is attached.
        /// </summary>
        private bool _isInitialized = false;

        // index виджета
        public int index { get; private set; }

        // contructor
        public ValorMedalRewardContentWidget()
        {
            // Reset runs only for this exact type, not when a derived class is being constructed.
            if (GetType() == typeof(ValorMedalRewardContentWidget))
                Reset();
        }

        //--------------------------------------------------------------------
        public override string GetTypeName() {return TypeName;}
        //--------------------------------------------------------------------

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Only sets the flag. The data is applied when the outer widget's _initWidget calls
            // init again after its own attachment.
            _isInitialized = true;
        }

        //--------------------------------------------------------------------

        // инициализация ValorMedalRewardContentWidget
        internal void init(ArmyUnit unit, uint count, bool isActive)
        {
            _unit     = unit;
            _count    = count;
            _isActive = isActive;

            index     = index;
            _initWidget();
        }

        /////////////////////////////////////////////////////////////////////////////////// 
        // init virtual widget
        private void _initWidget()
        {
            if (!_isInitialized)
                return;

            if (_unit != null)
            {
                _avatar.ImageId = _resItemsFolder + _unit.icon;
                _unitCount.Format(_count);
            }
            // Exactly one of the two state layers is visible: the active layer needs both the flag
            // and a unit, and every other case shows the disabled layer.
            _active.Visible = _isActive && _unit != null;
            _disable.Visible = !_isActive || _unit == null;
            _unitCount.Visible = _unit != null;
            _unitCountWidget.Visible = _unit != null;

            if (_unit != null)
            {
                LogicSession session = GameCore.getSession();

                // Without a session, player data or hero description, the count widget keeps its
                // previous context.
                if (session != null && session.playerData != null && session.playerData.description != null)
                {
                    SharedTypes.HeroDescription heroDesc = session.playerData.description;
                            
                    // Parameters of the current-count text resolve from the hero description for
                    // this unit's uid, and InvalidateText makes the widget pick them up.
                    _unitCountWidget.Context = new ArmyUnitContext(heroDesc, _unit.uid);
                    _unitCountWidget.InvalidateText();
                }
            }
        }
    }

    public class ValorMedalRewardWidget : CustomWidget, IToolTipOwner
    {
        public const string TypeName = "ValorMedalRewardWidget";

        private static Logger _log = Logger.@get(typeof(ValorMedalRewardWidget));

        [Widget.BindWidget("unitName")]
        protected RichTextWidget _unitName;

        [Widget.BindWidget("rewardBtn")]
        protected ButtonComplexWidget _rewardBtn;

        [Widget.BindWidget("selector")]
        protected ImageWidget _selector;

        private SharedTypes.ValorMedalReward.RewardUnit _rewardUnit;
        private ArmyUnit _unit;
        private bool _isActive;

        /// <summary>
        /// Public field: the Selected property also toggles the selector image, but writing this
        /// field directly does not.
        /// </summary>
        public bool _selected;
        private bool _isInitialized = false;

        private ValorMedalRewardContentWidget _internalContent;

        private SelectListener mListener;

        private ToolTipData mToolTip = new ToolTipData();

        // index виджета
        public int index { get; private set; }

        public bool Selected
        {
            get{ return _selected; }
            set
            {
                _selected         = value;
                _selector.Visible = _selected;
            }
        }

        public SelectListener Listener
        {
            get { return mListener; }
            set
            {
                mListener = value;
            }
        }

        public ToolTipData ToolTip
        {
            get { return mToolTip; }
        }

        //--------------------------------------------------------------------
        public bool IsMouseOver
        {
            // Hover state comes from the button, not from the whole widget.
            get { return _rewardBtn.IsMouseOver; }
        }
        //--------------------------------------------------------------------

        // contructor
        public ValorMedalRewardWidget()
        {
            if (GetType() == typeof(ValorMedalRewardWidget))
                Reset();
        }

        //--------------------------------------------------------------------
        public override string GetTypeName() {return TypeName;}
        //--------------------------------------------------------------------

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _isInitialized = true;
            _rewardBtn.Listener += _onRewardButton;

            // Null if the button's inner widget is some other type; in that case _initWidget skips
            // the content.
            _internalContent = _rewardBtn.internalWidget as ValorMedalRewardContentWidget;
            // Applies data that init stored before attachment; an init call made afterwards
            // applies its data itself.
            _initWidget();
        }

        ////////////////////////////////////////////////////////////////////////
        // обработчик лкм на клику по кнопке наград, вывод окошка с инфой по юниту
        private void _onRewardButton(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            // A click only forwards this widget and its index; selection state is left to the
            // listener.
            if (theEvent == ButtonEvent.Click)
            {
                if (mListener != null)
                     mListener(this, index);
                return;
            }
            // проверка - была ли наведена мышка на юнита
            else if (theEvent == ButtonEvent.MouseOver)
            {
                // No tooltip is shown when no unit description was found.
                if (_unit == null)
                    return;
                Vector globalPosition = theButton.WorldPosition;

                // Shown at the button's world position with zero delay.
                UnitInfoTooltipForm form = Gui.ToolTip.ForceShow(this, globalPosition, "UnitInfoTooltipForm", 0f) as UnitInfoTooltipForm; //ForceShow - игнорирует delay
                form.setUnitDescription(_unit, null, null, false, false, false);
                return;
            }
            // мышка была убрана
            else if (theEvent == ButtonEvent.MouseLeave)
            {
                Gui.ToolTip.Hide("UnitInfoTooltipForm");
                return; 
            }
        }

        //--------------------------------------------------------------------

        // инициализация ValorMedalRewardWidget
        internal void init(int index, SharedTypes.ValorMedalReward.RewardUnit rewardUnit, bool isActive)
        {
            _rewardUnit = rewardUnit;
            _isActive   = isActive;

            this.index  = index;

            if (_rewardUnit != null)
            {
                // If the lookup fails, the error is logged and _unit stays null. The name is then
                // hidden, no tooltip appears and the content shows its disabled look, while the
                // button can still be enabled.
                _unit = ArmyUnit.getDescByCreatureId(_rewardUnit.uid);

                if (_unit == null)
                    _log.Error("Can't get unit description by creatureId = {0}", _rewardUnit.uid);
            }
            _initWidget();
        }

        /////////////////////////////////////////////////////////////////////////////////// 
        // init virtual widget
        private void _initWidget()
        {
            if (!_isInitialized)
                return;

            if (_internalContent != null)
                _internalContent.init(_unit, _rewardUnit != null? _rewardUnit.count : 0, _isActive);

            if (_unit != null)
                _unitName.Format(_unit.name);

            _unitName.Visible      = _unit != null;
            // The button is enabled only with both the active flag and a reward entry; with no
            // entry it is also hidden from the mouse.
            _rewardBtn.Enabled     = _isActive && _rewardUnit != null;
            _rewardBtn.MouseVisible = _rewardUnit != null;
        }

        //----------------------------------------------------------------
        public delegate void SelectListener(ValorMedalRewardWidget theWidget, int index);
    }
} // namespace Gui
