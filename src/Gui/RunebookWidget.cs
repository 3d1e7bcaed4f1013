/*
 * Runs the runebook page. It holds book rune slots and quick slots for attack and castle runes,
 * shows information on the selected rune and moves runes between the two kinds of slot. Rune items
 * are collected and initialised as they are bound. Setting currentItem tells every collected item
 * about the new selection and refreshes the info panel. Clicks and drag results from the items
 * come back through onItemClick and onDragResult. These open MovingRunesForm or call
 * RunebookManager.setRunes. While the widget is attached, a manager update re-initialises every
 * item.
 */
using System;
using Gui;
using UnityEngine;
using System.Collections.Generic;

namespace Gui
{
public class RunebookWidget : CustomWidget
{
    /// <summary>
    /// RT_BOOK marks book slots, which are RuneItemWidget. The other two mark quick slots, which
    /// are QuickRuneItemWidget, as the casts below expect.
    /// </summary>
    public enum RuneTypes : int
    {
        RT_BOOK,
        RT_ATTACK,
        RT_CASTLE
    }

    public interface IRuneItem
    {
        RunebookWidget.RuneTypes RuneType { get; }
        System.Int16 RuneIndex { get; }

        void onSelectionChanged(IRuneItem selection);

        Boolean hasItems { get; }
    }

    private static Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(RunebookWidget));

    public const string TypeName = "RunebookWidget";
    [Widget.BindWidget("runeAttack")]
    protected PanelWidget _runeAttack = null;
    [Widget.BindWidget("runeCastle")]
    protected PanelWidget _runeCastle = null;
    [Widget.BindWidget("btnBuy")]
    protected ButtonWidget _btnBuy = null;
    [Widget.BindWidget("btnAttackHelp")]
    protected ButtonWidget _btnAttackHelp = null;
    [Widget.BindWidget("btnCastleHelp")]
    protected ButtonWidget _btnCastleHelp = null;
    [Widget.BindWidget("runeInfo")]
    protected Widget _runeInfo = null;
    [Widget.BindWidget("runeInfoTitle")]
    protected RichTextWidget _runeInfoTitle = null;
    [Widget.BindWidget("runeInfoContent")]
    protected RichTextWidget _runeInfoContent = null;
    [Widget.BindWidget("buyBtnImage")]
    protected ImageWidget _buyBtnImage = null;
    [Widget.BindWidget("buyBtnPrice")]
    protected RichTextWidget _buyBtnPrice = null;

    private IRuneItem _currentItem = null;
    private SpellbookForm _spellbookForm = null;
    /// <summary>
    /// Filled only by OnBindWidget. Selection changes and updateItems go through this list.
    /// </summary>
    private List<IRuneItem> _iRuneItemCollection = new List<IRuneItem>();

    public IRuneItem currentItem {
        get { return _currentItem;  }
        private set
        {
            // Assigning the same item again does nothing. A real change notifies every item, the
            // old selection included, so the old one can clear its highlight.
            if (value != _currentItem) 
            {
                _currentItem = value;
                
                foreach(IRuneItem item in _iRuneItemCollection)
                {
                    item.onSelectionChanged(_currentItem);
                }
                
                _updateRuneInfo();
            }
        }
    }

    private SpellbookForm spellbookForm
    {
        get
        {
            if (_spellbookForm == null)
            {
                // The first SpellbookForm found among this widget and its ancestors is cached.
                // Unlike RuneItemWidget's lookup, this returns null when none is found.
                for (Widget aParent = this; aParent != null; aParent = aParent.Parent)
                {
                    SpellbookForm aForm = aParent as SpellbookForm;
                    if (aForm != null)
                    {
                        _spellbookForm = aForm;
                        break;
                    }
                }
            }
            return _spellbookForm;
        }
    }

    public RunebookWidget()
    {
        if (GetType() == typeof(RunebookWidget))
        {
            Reset();
        }
    }

    #region Base overrides

    public override String GetTypeName()
    {
        return TypeName;
    }

    public override void OnBindWidget(Widget theChild)
    {
        base.OnBindWidget(theChild);
        
        // A child that is both a quick slot and a book slot is treated as a quick slot, because
        // that check comes first. Rune items are initialised as soon as they are bound.
        if (theChild is ButtonWidget)
        {
            ButtonWidget aButton = theChild as ButtonWidget;
            aButton.Listener += OnButtonEvent;
        }
        else if (theChild is QuickRuneItemWidget)
        {
            QuickRuneItemWidget aRuneItem = theChild as QuickRuneItemWidget;
            aRuneItem.Init();
            
            _iRuneItemCollection.Add(aRuneItem);
        }
        else if (theChild is RuneItemWidget)
        {
            RuneItemWidget aRune = theChild as RuneItemWidget;
            aRune.Init();
            
            _iRuneItemCollection.Add(aRune);
        }
    }
    #endregion


    #region GUI handlers

    public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
        if (theEvent == ButtonEvent.Click)
        {
            if (theButton == _btnBuy)
            {
				// Buying needs a selection. _onBuy then filters it further.
				if( currentItem != null ) 
                {
				    _onBuy( currentItem );
				}
            }
            else if (theButton == _btnAttackHelp)
            {
                InfoMessageForm aForm = InfoMessageForm.show();
                aForm.setText("SpellbookRBAttackContent");
                aForm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
                aForm.setTitle("SpellbookRBAttackTitle");

            }
            else if (theButton == _btnCastleHelp)
            {
                InfoMessageForm aForm = InfoMessageForm.show();
                aForm.setText("SpellbookRBCastleContent");
                aForm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
                aForm.setTitle("SpellbookRBCastleTitle");

            }
        }
    }
    

    protected void _onBuy(IRuneItem item )
    {
    	// Only a book rune with a description and a shop offer opens the crystal purchase form.
    	// Every other case returns silently.
    	if( item == null || item.RuneType != RuneTypes.RT_BOOK) {
    		return;
    	}
    
        RuneItemWidget runeItem = item as RuneItemWidget;
        if(runeItem == null || runeItem.ItemDesc == null) {
            return;
        }

        SharedTypes.ItemForCredits2 vFCItem = RunebookManager.instance.getRuneItemForCredit( runeItem.ItemDesc.baseItemId );
        if( vFCItem == null ) {
            return;
        }

        BuyingByCrystalForm.show( vFCItem );
    }

    #endregion

    #region IRuneItem notifications
    public void onItemClick(IRuneItem item, int theClickCount)
    {
        switch(item.RuneType)
        {
            case RuneTypes.RT_BOOK:
                currentItem = item;
                break;
            case RuneTypes.RT_ATTACK:
            case RuneTypes.RT_CASTLE:
                // If a stocked book rune is already selected, clicking a quick slot acts as
                // dropping that rune onto the slot, which opens the move dialog. Otherwise the
                // quick slot becomes the selection.
                if (currentItem != null
                    && currentItem.RuneType == RuneTypes.RT_BOOK
                    && currentItem.hasItems)
                {
                    onDragResult(currentItem, item, true);
                }
                else
                {
                    currentItem = item;
                    // A repeated click on a stocked quick slot sends its rune back to the book.
                    // RuneItemWidget always reports a click count of 1.
                    if(currentItem.hasItems && theClickCount > 1)
                    {
                        // drop back
                        onDragResult(currentItem, null, true);
                    }
                }
                break;
        }
    }
    #endregion


    #region Data Operations
    protected void _updateRuneInfo()
    {
        if (currentItem == null)
        {
            // With nothing selected, the buy button is hidden and the title shows the default key.
            this._btnBuy.Visible = false;

            this._runeInfoTitle.Format("SpellbookRBRuneInfoTitleDefault");
            this._runeInfoContent.Format(string.Empty);
            
            return;
        }

        if(currentItem.RuneType == RuneTypes.RT_BOOK)
        {
            RuneItemWidget runeWidget = currentItem as RuneItemWidget;
            if(runeWidget.ItemDesc != null)
            {
                // For book runes the content text resolves its parameters from this rune's
                // description and Rune object. When ItemDesc is null the panel texts are not
                // changed.
                _runeInfoContent.Context = delegate(string key, ref string value, ref bool result)
                {
                    Common.ItemTooltipHelper.OnContextParam(runeWidget.ItemDesc, null, null, 
                                                            runeWidget.Rune, key, ref value, ref result);
                };
                
                this._runeInfoTitle.Format(runeWidget.ItemDesc.name);
                this._runeInfoContent.Format(runeWidget.ItemDesc.textDescription);

                SharedTypes.ItemForCredits2 fcItem = RunebookManager.instance.getRuneItemForCredit(runeWidget.ItemDesc.baseItemId);
                // The buy button shows only when the shop has an offer for the rune's base item,
                // together with that offer's price icon and price.
                this._btnBuy.Visible = !( null == fcItem );
                if (fcItem != null) {
                    _buyBtnImage.ImageId = Logic.ShopHelper.getPriceIconId(fcItem.credits);
                    _buyBtnPrice.Format(fcItem.actualPrice);
                }
            }
        }
        else
        {
            QuickRuneItemWidget runeWidget = currentItem as QuickRuneItemWidget;
            if(runeWidget.ItemDesc != null)
            {
                this._runeInfoTitle.Format(runeWidget.ItemDesc.name);
                this._runeInfoContent.Format(runeWidget.ItemDesc.textDescription);

                SharedTypes.ItemForCredits2 fcItem = RunebookManager.instance.getRuneItemForCredit(runeWidget.ItemDesc.baseItemId);
				this._btnBuy.Visible = !( null == fcItem );
                if (fcItem != null) {
                   _buyBtnImage.ImageId = Logic.ShopHelper.getPriceIconId(fcItem.credits);
                    _buyBtnPrice.Format(fcItem.actualPrice);
                }
            }
        }
    }

    public void onDragResult(IRuneItem src, IRuneItem dest, Boolean bDrop)
    {
        if (bDrop)
        {
            // Any drop clears the selection first. This deselects every item and resets the info
            // panel before the rune is moved.
            currentItem = null;
        }

        if (src != null && bDrop)
        {
            if (src.RuneType == RunebookWidget.RuneTypes.RT_ATTACK
                || src.RuneType == RunebookWidget.RuneTypes.RT_CASTLE)
            {
                if (dest == null)
                {
                    // A quick slot dropped without a target is matched to the book slot that holds
                    // the same inventory item. If there is none, nothing is moved.
                    dest = _getDestination(src);
                    if (dest == null)
                    {
                        return;
                    }
                }

                QuickRuneItemWidget qRuneItem = src as QuickRuneItemWidget;

                // A count of 0 is written for the quick slot. The destination found above only
                // decides whether this runs.
                RunebookManager.instance.setRunes(qRuneItem.RuneType, qRuneItem.ItemDesc.baseItemId, qRuneItem.RuneIndex, 0);

            }
            else if (dest != null)
            {
                QuickRuneItemWidget quickRuneItem = dest as QuickRuneItemWidget;
                RuneItemWidget runeItem = src as RuneItemWidget;

                // Moving a book rune into a quick slot asks the player for an amount first. Items
                // refresh only when setRunes reports success with the chosen value.
                MovingRunesForm.show(src, dest, delegate(MovingRunesForm actionResult)
                    {
                        if (RunebookManager.instance.setRunes(quickRuneItem.RuneType, runeItem.ItemDesc.baseItemId, quickRuneItem.RuneIndex, actionResult.iCurrentValue))
                        {
                            updateItems();
                        }
                    });
            }

        }
    }

    protected IRuneItem _getDestination(IRuneItem src)
    {
        IRuneItem destination = null;
        // A book source has no destination here. For a quick slot, the first book slot whose
        // inventory id matches the quick slot's rune is returned.
        if (src.RuneType != RuneTypes.RT_BOOK)
        {
            QuickRuneItemWidget quickRuneItem = src as QuickRuneItemWidget;

            foreach (IRuneItem item in _iRuneItemCollection)
            {
                if (item.RuneType == RuneTypes.RT_BOOK)
                {
                    RuneItemWidget runeItem = item as RuneItemWidget;
                    if (runeItem.InventoryItem != null && runeItem.InventoryItem.id == quickRuneItem.RuneItem.id)
                    {
                        destination = item;
                        break;
                    }
                }
            }
        }
        return destination;
    }
    #endregion

    #region Events
    public override void OnAddedToParent()
    {
        base.OnAddedToParent();

        // Subscribing here and unsubscribing in OnRemovedFromParent keeps manager updates flowing
        // only while the page is attached.
        RunebookManager.instance.onUpdatePanelListener +=onUpdatePanelListener;
        
        _updateRuneInfo();
    }

    public override void OnRemovedFromParent()
    {
        base.OnRemovedFromParent();
        RunebookManager.instance.onUpdatePanelListener -= onUpdatePanelListener;
    }
    #endregion

    #region RunebookManager communications

    private void onUpdatePanelListener(RunebookManager manager)
    {
        updateItems();
    }

    /// <summary>
    /// Each collected item is re-initialised through its own type's Init, so every slot re-reads
    /// the manager's data.
    /// </summary>
    public void updateItems()
    {
        foreach (IRuneItem item in _iRuneItemCollection)
        {
            if (item.RuneType == RuneTypes.RT_BOOK)
            {
                RuneItemWidget runeItem = item as RuneItemWidget;
                runeItem.Init();
            }
            else
            {
                QuickRuneItemWidget runeItem = item as QuickRuneItemWidget;
                runeItem.Init();
            }
        }
    }

    #endregion

    public void setFormTitle()
    {
        SpellbookForm.setFormTitle("SpellbookRunebookTitle");
    }
}

}
