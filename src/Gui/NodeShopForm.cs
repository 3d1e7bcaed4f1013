/*
 * Shows the shop for a single map node through one static instance. Show activates the form and
 * stores the node id. It then wires the three scroll widgets and four buy widgets to handlers on
 * the NodeShopManager made in the constructor, and calls the manager's init. The manager drives
 * the display back through the change, setTitle, setBackImage, setLockPanelInfo and
 * setMedalOfValorInfo methods. While the form is active it also gets session GUI and hero updates.
 * Calling Show while a form is open closes it instead, so repeated calls toggle the shop.
 */
using Gui;
using Logic;
using Common;
using Common.Logger;
using Loot;
using System;

namespace Gui
{
    public class NodeShopForm : Form
    {
        public const string TypeName = "NodeShopForm";
        private static readonly Logger _log = Logger.@get(typeof(NodeShopForm));
        /// <summary>
        /// The single open instance; Show sets it and close clears it.
        /// </summary>
        private static NodeShopForm _form = null;

        #region bind widgets
        [BindWidget("unit_scroll")]
        private NodeShopScrollWidget _unitsScrollWidget = null;
        [BindWidget("item_left_scroll")]
        private NodeShopScrollWidget _itemLeftScrollWidget = null;
        [BindWidget("item_right_scroll")]
        private NodeShopScrollWidget _itemRigthScrollWidget = null;
        [BindWidget("item_left")]
        private NodeShopItemWidget _itemLeftWidget = null;
        [BindWidget("item_right")]
        private NodeShopItemWidget _itemRigthWidget = null;
        [BindWidget("unit_left")]
        private NodeShopUnitWidget _unitLeftWidget = null;
        [BindWidget("unit_right")]
        private NodeShopUnitWidget _unitRigthWidget = null;
        [BindWidget("medal_of_valor")]
        private NodeShopMedalOfValorWidget _medalOfValorWidget = null;
        [BindWidget("back_img")]
        private ImageWidget _nodeImageWidget = null;
        [BindWidget("lock_widget")]
        private Widget _panelLockBuyWidget = null;
        [BindWidget("move_button")]
        private ButtonExWidget _moveToButtonWidget = null;
        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeButtonWidget = null;
        [BindWidget("title")]
        private RichTextWidget _titleWidget = null;
        #endregion

        #region properties
        /// <summary>
        /// Set by _init from the Show argument.
        /// </summary>
        public uint globalNodeId { get; private set; }

        public static NodeShopForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }
        #endregion

        private NodeShopManager _manager;
        private LogicSession _session = GameCore.getSession();

        #region public

        public NodeShopForm() : base()
        {
            // Created here because _init, which Show calls right after activation, reads the
            // manager's scroll and buy handlers.
            _manager = new NodeShopManager(this);
            // Reset runs only for this exact type, not for subclasses.
            if (GetType() == typeof(NodeShopForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            if (_session != null)
            {
                // The handlers are the manager's own method, so the same manager instance must be
                // unsubscribed in OnDeactivate.
                _session.updatingGuiState += _manager.updateGuiState;
                _session.heroDescUpdated += _manager.updateGuiState;
            }

            // Scroll texts come from each widget's scrolltext layout attribute; a missing one is
            // logged and the text left as it was.
            _getCustomAttr(_unitsScrollWidget);
            _getCustomAttr(_itemLeftScrollWidget);
            _getCustomAttr(_itemRigthScrollWidget);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            if (_session != null)
            {
                _session.updatingGuiState -= _manager.updateGuiState;
                _session.heroDescUpdated -= _manager.updateGuiState;
            }
            // Cleared only after the handlers are removed, since the removal above needs this
            // instance.
            _manager = null;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeButtonWidget)
                {
                    close();
                }
                else if (theButton == _moveToButtonWidget)
                {
                    // Moves to the node by the id PlayerPersistentData derives from the manager's
                    // global node id, then closes the shop.
                    Location.instance.tryNodeSelect(PlayerPersistentData.getNodeId(_manager.globalNodeId), false);
                    close();
                }
            }
        }

        // Set

        public void changeItemLeft(string image, string description, bool enableFlag, ItemDesc itemDesc)
        {
            _itemLeftWidget.change(image, description, enableFlag, itemDesc);
        }

        public void changeItemRigth(string image, string description, bool enableFlag, ItemDesc itemDesc)
        {
            _itemRigthWidget.change(image, description, enableFlag, itemDesc);
        }

        public void changeUnitLeft(string image, string description, bool enableFlag, ItemDesc itemDesc)
        {
            _unitLeftWidget.change(image, description, enableFlag, itemDesc);
        }

        public void changeUnitRigth(string image, string description, bool enableFlag, ItemDesc itemDesc)
        {
            _unitRigthWidget.change(image, description, enableFlag, itemDesc);
        }

        public void changeScrollItemLeft(NodeShopManager.ScrollState state)
        {
            _itemLeftScrollWidget.ScrollState = state;
        }

        public void changeScrollItemRigth(NodeShopManager.ScrollState state)
        {
            _itemRigthScrollWidget.ScrollState = state;
        }

        public void changeScrollUnit(NodeShopManager.ScrollState state)
        {
            _unitsScrollWidget.ScrollState = state;
        }

        public void setTitle(string textFormat)
        {
            _titleWidget.Format(textFormat);
        }

        public void setBackImage(string imageId)
        {
            string id = imageId;
            Resolution res = Manager.Singleton.FindBestResolution();

            // On the 800x480 resolution a suffixed image id is used, so node becomes node_800x480;
            // other resolutions use the id unchanged.
            if (res == Resolution.RES_800x480)
            {
                id += "_800x480";
            }

            _nodeImageWidget.ImageId = id;
        }

        public void setLockPanelInfo(bool visible, long stamina)
        {
            // Shows or hides the panel that blocks buying, and formats the move button with the
            // stamina value.
            _panelLockBuyWidget.Visible = visible;
            _moveToButtonWidget.Format(stamina);
        }

        public void setMedalOfValorInfo(NodeDescription node)
        {
            _medalOfValorWidget.setInfo(node);
        }

        /// <summary>
        /// The buy button of the item or unit on offer with this id, or null when none offers it.
        /// </summary>
        public ButtonWidget getItemButton(uint itemId)
        {
            return _itemLeftWidget.getBuyButton(itemId) ?? _itemRigthWidget.getBuyButton(itemId)
                ?? _unitLeftWidget.getBuyButton(itemId) ?? _unitRigthWidget.getBuyButton(itemId);
        }

        // Form
        public static NodeShopForm Show(uint globalNodeId)
        {
            // Toggle: with no open form this activates one and returns it; with one open it closes
            // it and returns null.
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as NodeShopForm;
                // The node id and widget wiring are set on the instance ActivateForm returned, and
                // only then is the goto manager told the shop is showing.
                _form._init(globalNodeId);
                Goto.GotoManager.instance.onShowNodeShopForm(_form);
                return _form;
            }
            close();
            return null;
        }

        public static void close()
        {
            // Does nothing when no form is open; otherwise it deactivates the form and clears the
            // static reference so the next Show opens a fresh one.
            if (_form != null)
            {
                Manager.Singleton.DeactivateForm(_form);
                _form = null;
            }
        }

        #endregion public

        #region private

        private void _init(uint globalNodeId)
        {
            this.globalNodeId = globalNodeId;
            
            _itemLeftScrollWidget.init(_manager.scrollLeftItem, "NSH_Scroll_Item_Tooltip_Left", "NSH_Scroll_Item_Tooltip_Rigth");
            _unitsScrollWidget.init(_manager.scrollUnits, "NSH_Scroll_Unit_Tooltip_Left", "NSH_Scroll_Unit_Tooltip_Rigth");
            _itemRigthScrollWidget.init(_manager.scrollRigthItem, "NSH_Scroll_Item_Tooltip_Left", "NSH_Scroll_Item_Tooltip_Rigth");

            // The lock panel starts visible until setLockPanelInfo changes it.
            _panelLockBuyWidget.Visible = true;
            
            _itemLeftWidget.init(_manager.buyLeftItem);
            _itemRigthWidget.init(_manager.buyRigthItem);
            _unitLeftWidget.init(_manager.buyLeftUnit);
            _unitRigthWidget.init(_manager.buyRigthUnit);

            // Manager init runs last, after every widget has been given its handler.
            _manager.init();
        }

        private void _getCustomAttr(NodeShopScrollWidget scroll)
        {
            string tryGetScrollText = String.Empty;
            if (scroll.GetAttribute("scrolltext", ref tryGetScrollText))
            {
                scroll.ScrollText = tryGetScrollText;
            }
            else
            {
                _log.Error("NodeShopForm._getCustomAttr(): can't get custom attribute('{0}') for '{1}'", "scrolltext", scroll.Name);
            }
        }

        #endregion private
    }
}
