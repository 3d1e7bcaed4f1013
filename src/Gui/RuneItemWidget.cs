/*
 * Shows one runebook slot, picked by its runeIndex attribute, and lets the user select it or drag
 * its rune to another widget. Init finds the rune whose book position matches the slot and pairs
 * it with the player's inventory entry, then _updateWidgets draws it. Clicks and drag results go
 * to the nearest ancestor RunebookWidget, which owns selection and moving runes. OnUpdate follows
 * a single touch: a press inside the slot arms it, moving far enough or leaving the slot starts a
 * drag, and release drops on a widget under the touch that accepts it. As a drop target the slot
 * accepts attack or castle quick runes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Gui;

using Common;
using Geom2d;
using Loot;

namespace Gui
{

public class RuneItemWidget : CustomWidget, IDragDropElement, IToolTipOwner, RunebookWidget.IRuneItem
{

    public const string TypeName = "runeItemWidget";

    [Widget.BindAttribute("runeIndex")]
    private Int16 iRuneIndex = -1;

    [Widget.BindWidget("titleText")]
    RichTextWidget _titleText = null;
    [Widget.BindWidget("countText")]
    RichTextWidget _countText = null;
    [Widget.BindWidget("runeImage")]
    ImageWidget _runeImage = null;
    [Widget.BindWidget("runeSelection")]
    Widget _runeSelection = null;


    protected RunebookWidget _runebookWidget;
    protected Boolean bSelected = false;
    /// <summary>
    /// The touch point where the press began. _beginDrag measures drag distance from it.
    /// </summary>
    private Vector _aBeginPos;
    /// <summary>
    /// True after a touch began inside this slot. Any touch count other than exactly one clears it.
    /// </summary>
    private Boolean _bClickedWidget = false;

    #region ToolTip

    [Widget.BindAttribute("tooltip_form")]
    protected String _toolTipName = String.Empty;
    [Widget.BindAttribute("tooltip_delay")]
    protected float _toolTipDelay = 0.5f;
    private ToolTipData _toolTip = new ToolTipData();

    [Widget.BindAttribute("tooltip")]
    protected String _toolTipText
    {
        get { return _toolTip.TextId; }
        set { _toolTip.TextId = value; }
    }

    public String ToolTipName
    {
        get { return _toolTipName; }
        set { _toolTipName = value; }
    }

    public float ToolTipDelay
    {
        get { return _toolTipDelay; }
        set { _toolTipDelay = value; }
    }
    #endregion

    public RuneItemWidget()
    {
        if (GetType() == typeof(RuneItemWidget))
        {
            Reset();
        }
    }

    #region IDragDropElement

    bool IDragDropElement.AllowDrop
    {
        get
        {
            RunebookWidget.IRuneItem aRune = DragManager.Singleton.DragData as RunebookWidget.IRuneItem;

            if (aRune != null
                && (aRune.RuneType == RunebookWidget.RuneTypes.RT_ATTACK
                    || aRune.RuneType == RunebookWidget.RuneTypes.RT_CASTLE))
            {
                return true;
            }

            return false;
        }
        // The setter discards the value, so whether a drop is allowed depends only on what is
        // being dragged.
        set { return; }
    }

    void IDragDropElement.OnDragDrop(object theData)
    {
        // Both outcomes go to the book. The dragged data becomes the source, this slot the
        // destination, and the flag tells a drop from a cancel.
        runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, true);
    }

    void IDragDropElement.OnDragCancel(object theData)
    {
        runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, false);
    }

    #endregion

    #region IRune

    RunebookWidget.RuneTypes RunebookWidget.IRuneItem.RuneType
    {
        get { return RunebookWidget.RuneTypes.RT_BOOK; }
    }

    System.Int16 RunebookWidget.IRuneItem.RuneIndex
    {
        get { return this.RuneIndex; }
    }

    void RunebookWidget.IRuneItem.onSelectionChanged(RunebookWidget.IRuneItem selection)
    {
        this.onSelectionChanged(selection);
    }

    bool RunebookWidget.IRuneItem.hasItems
    {
        get { return this.hasItems; }
    }

    #endregion

    #region IToolTipOwner

    ToolTipData IToolTipOwner.ToolTip
    {
        get { return _toolTip; }
    }

    bool IToolTipOwner.IsMouseOver
    {
        get { return IsMouseOver; }
    }
    #endregion

    public Int16 RuneIndex { get { return iRuneIndex; } }

    protected RunebookWidget runebookWidget
    {
        get
        {
            if (_runebookWidget == null)
            {
                // The search starts with this widget itself and the first RunebookWidget found is
                // cached. It throws if there is no such ancestor.
                for (Widget aParent = this; aParent != null; aParent = aParent.Parent)
                {
                    RunebookWidget aBook = aParent as RunebookWidget;
                    if (aBook != null)
                    {
                        _runebookWidget = aBook;
                        break;
                    }
                }
            }

            if (_runebookWidget == null)
            {
                throw new Exception("parent not found!!!");
            }
            return _runebookWidget;
        }
    }

    public Runes.Rune Rune { get; protected set; }
    public ItemDesc ItemDesc { get; protected set; }
    public SharedTypes.RunesData.Item InventoryItem { get; protected set; }

    public Boolean Selected
    {
        get { return this.bSelected; }
        set
        {
            if (this.bSelected != value)
            {
                this.bSelected = value;
                Invalidate();
            }
        }
    }

    public override String GetTypeName()
    {
        return TypeName;
    }

    #region Base overrides

    public override void MouseEnter()
    {
        base.MouseEnter();

        // Empty slots have no description, so they show no tooltip. onToolTipContext relies on
        // this when it reads ItemDesc without a check.
        if (ItemDesc != null)
        {
            ToolTip.ForceShow(this, ToolTipName, ToolTipDelay);
        }
    }

    public override void MouseLeave()
    {
        base.MouseLeave();
        ToolTip.Hide(ToolTipName);
    }

    public override void OnAddedToParent()
    {
        base.OnAddedToParent();
        _toolTip.Context = new ContextKeyResolver(this.onToolTipContext);
    }

    public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
    {
        base.MouseButtonDown(theKey, thePos);
        if (runebookWidget != null && ItemDesc != null)
        {
            // A tap on an occupied slot selects it through the book with a click count of 1.
            runebookWidget.onItemClick(this, 1);
        }
    }

    public override void MouseDrag(Geom2d.Vector thePos)
    {
        base.MouseDrag(thePos);
      }
    #endregion

    #region Aux methods

    protected void _beginDrag(Geom2d.Vector thePos) 
    {
        // An empty slot can be neither selected nor dragged.
        if (runebookWidget == null || ItemDesc == null)
            return;

        if (runebookWidget != null)
        {
            runebookWidget.onItemClick(this, 1);
        }

        if (hasItems)
        {
            // The threshold is a quarter of the width. Example: width 80 gives 20, so the touch
            // must travel more than 20 pixels before the drag starts.
            Int32 iScale = Width >> 2;
            if ((_aBeginPos - thePos).Magnitude() > iScale)
            {
                // The drag icon path drops ".png" from the icon name and puts it under
                // "textures/".
                DragManager.Singleton.Start(this, this, "textures/" + ItemDesc.icon.Replace(".png", String.Empty), false);
            }
        }

    }

    protected void onSelectionChanged(RunebookWidget.IRuneItem selection)
    {
        // Every slot receives the book's new selection, and only the slot that is that selection
        // marks itself Selected.
        this.Selected = this == (selection as RuneItemWidget) ? true : false;
        }

    public void Init()
    {
        // Without a session or inventory the method returns before touching anything, so the slot
        // keeps its previous rune and display.
        if (GameCore.getSession() == null
            || GameCore.getSession().playerData == null
            || GameCore.getSession().playerData.inventoryHelper == null
            || GameCore.getSession().playerData.inventoryHelper.inventory == null)
            return;

        this.InventoryItem = null;
        this.ItemDesc = null;
        this.Rune = null;
        Dictionary<UInt32, ItemDesc> asRuneDescrs = RunebookManager.instance.RuneDescriptions;
        foreach (KeyValuePair<UInt32, ItemDesc> desc in asRuneDescrs)
        {
            UInt32 iValue = desc.Value.value;
            // Each rune description's value resolves a rune instance. The first rune whose book
            // position equals this slot's index wins, and the loop stops there.
            Runes.Rune rune = Runes.RuneManager.instance.getRuneInstance(iValue);

            if (rune.posInBook == RuneIndex)
            {
                SharedTypes.RunesData.Item inventoryItem = null;
                foreach (var invItem in RunebookManager.instance.currentRunesStore)
                {
                    // The inventory entry is matched by the description's key. If none matches,
                    // the slot shows the rune with no owned copies.
                    if (invItem.id == desc.Key)
                    {
                        inventoryItem = invItem;
                        break;
                    }
                }

                this.InventoryItem = inventoryItem;
                this.ItemDesc = desc.Value;
                this.Rune = rune;
                break;
            }
        }

        _updateWidgets();
    }

    protected void _updateWidgets()
    {
        // The empty branch hides the title and count and shows the unknown-rune image.
        if (ItemDesc == null)
        {
            this._titleText.Format(string.Empty);
            this._runeImage.ImageId = string.Empty;
            this._countText.Visible = false;
            _titleText.Visible = false;
            this._runeImage.ImageId = "textures/runes/unknown_rune";
        }
        else
        {
            this._titleText.Format(this.ItemDesc.name);
            string iconName = this.Rune.runeBookImageName;
            // The icon path loses its file extension; a name with no dot is used whole.
            int dotIndex = iconName.LastIndexOf(".");
            this._runeImage.ImageId = "textures/" + (dotIndex >= 0 ? iconName.Substring(0, dotIndex) : iconName);
        }

        int iItemsCount = 0;
        // Without an inventory entry, or with a count of 0 or less, the count shows 0.
        if (this.InventoryItem != null && this.InventoryItem.count > 0)
        {
            iItemsCount = this.InventoryItem.count;
        }

        this._countText.Format(iItemsCount.ToString());
    }

    public override void OnUpdateState()
    {
        base.OnUpdateState();

        // The selection frame follows Selected. Its setter invalidates the widget only when the
        // value actually changes.
        this._runeSelection.Visible = this.Selected;
    }

    public override void OnUpdate(float theDelta)
    {
        base.OnUpdate(theDelta);

        // Zero touches or a multi-touch ends any drag of this widget.
        if (Input.touches.Length != 1)
        {
            // remove selection
            _bClickedWidget = false;

            if (DragManager.Singleton.IsDrag
                && DragManager.Singleton.DragData.Equals(this))
            {
                DragManager.Singleton.Stop();
            }
            return;
        }

        Touch aTouch = Input.touches[0];
        // Unity measures touch y from the bottom of the screen. Flipping it with Screen.height
        // puts it in the top-left coordinates used by the widgets.
        Vector aPos = new Vector((Int32)aTouch.position.x, (Int32)(Screen.height - aTouch.position.y));

        // The rect test uses the position scaled by the manager's scale factor. The hit test below
        // uses the unscaled position.
        bool bInRect = WorldClippingRect.Contains10(aPos * Manager.Singleton.ScaleFactor);

        // If an armed touch has left the slot, a drag may start at once, before the touch phase is
        // looked at.
        if (!bInRect && _bClickedWidget && !DragManager.Singleton.IsDrag)
        {
            _beginDrag(aPos);
            return;
        }

        switch (aTouch.phase)
        {
            case TouchPhase.Began:
                if (bInRect && Manager.Singleton.HitTestWidget(this, aPos))
                {
                    _bClickedWidget = true;
                    _aBeginPos = aPos;
                }
                break;

            case TouchPhase.Moved:
                if (_bClickedWidget && !DragManager.Singleton.IsDrag)
                {
                    _beginDrag(aPos);
                }
                break;

            case TouchPhase.Ended:
                if (_bClickedWidget)
                {
                    // Releasing over the slot that was pressed ends any drag without dropping.
                    if (Manager.Singleton.OverWidget == this)
                    {
                        DragManager.Singleton.Stop();
                    }
                    else
                    {
                        IDragDropElement aDragElement = Manager.Singleton.OverWidget as IDragDropElement;
                        if (aDragElement != null && aDragElement.AllowDrop)
                        {
                            // A drop happens only if the widget under the touch is a drag target
                            // that reports AllowDrop. Otherwise the drag is stopped.
                            DragManager.Singleton.Drop(aDragElement);
                        }
                        else
                        {
                            DragManager.Singleton.Stop();
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    private Boolean hasItems
    {
        get
        {
            // A slot counts as stocked only with an inventory entry whose count is above zero.
            // Dragging and several book actions depend on this.
            if (InventoryItem != null && InventoryItem.count > 0)
            {
                return true;
            }
            return false;
        }
    }

    #endregion

    #region Context

    private void onToolTipContext(String key, ref String value, ref Boolean result)
    {
        switch (key)
        {
            case "title":
                // The title and content keys wrap the description's name and text in brackets.
                // Every other key is resolved by the shared item tooltip helper from the
                // description and rune.
                value = String.Format("[{0}]", ItemDesc.name);
                result = true;
                break;

            case "content":
                value = String.Format("[{0}]", ItemDesc.textDescription);
                result = true;
                break;
            default:
                Common.ItemTooltipHelper.OnContextParam(ItemDesc, null, null, Rune, key, ref value, ref result);
                break;
        }


    }
    #endregion


}

}
