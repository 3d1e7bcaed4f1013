/*
 * Runs a crystal shop window whose single instance, callback, session and price-sorted item cache
 * are all held in static fields. show() first asks INAPP for Apple products and continues in
 * showNow, which opens RedBrilliantForm instead when the player's ruby info is present at server
 * time, and otherwise creates or refreshes this form. OnActivate rebuilds the cache, adds one row
 * widget per item and subscribes to session events. OnDeactivate runs the close callback, removes
 * those subscriptions and clears the statics so the next showNow creates a fresh instance.
 * purchase and purchaseRedBrilliant open the social network payment prompt for one unit.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Gui
{
    public class CrystalMinishopForm : Form
    {
        public const string TypeName = "CrystalMinishopForm";

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CrystalMinishopForm));
        private static CrystalMinishopForm _form = null;
        /// <summary>
        /// Taken from GameCore when the type is initialised; _updateData fetches it again if it is
        /// still null.
        /// </summary>
        private static Logic.LogicSession _session = GameCore.getSession();        

        [BindWidget("CrystalPanel")]
        private PanelWidget                     mPanel                  = null;
        [BindWidget("AllCristalNumber")]
        private RichTextWidget                  mAllCrystal             = null;
        [BindWidget("koreaText")]
        private Widget                          mKoreaText              = null;

        /// <summary>
        /// Copied from _onCloseAction only when showNow creates the instance, and invoked from
        /// OnDeactivate.
        /// </summary>
        private System.Action                   _onClose;
        /// <summary>
        /// actualPrice is the social currency price cast to int, used for sorting and passed back
        /// to the payment prompt; price is the display text built by FormatPrice from that same
        /// value.
        /// </summary>
        public class CrystalMinishopItem
        {
            public CrystalMinishopItem(uint itemId, int actualPrice, string price)
            {
                this.itemId = itemId;
                this.actualPrice = actualPrice;
                this.price = price;
            }
            public uint itemId { get; set; }
            public int actualPrice { get; set; }
            public string price { get; set; }
        }
        /// <summary>
        /// Shared by all instances and the static purchase methods; _updateData keeps it sorted by
        /// ascending actualPrice.
        /// </summary>
        public static List<CrystalMinishopItem> items = new List<CrystalMinishopItem>();

        static System.Action _onCloseAction = null;
        
        public static void show()
        {
            show(null);
        }

        /// <summary>
        /// Stores the callback before the product request, so showNow reads it; show() passes null
        /// and so replaces any earlier callback.
        /// </summary>
        public static void show(System.Action onClose)
        {
			Debug.Log("CrystalMinishopForm show\n");

            _onCloseAction = onClose;
            INAPP.RequestAppleProducts(showNow);
        }
        
        public static void showNow()
        {
            OSXNative.LogStr("--> CrystallMinishopForm.showNow()");
            DateTime serverTime = GameCore.getSession().serverTime;
            if (GameCore.getSession().playerData.description.rubyInfo.isPresent(serverTime))
            {
                RedBrilliantForm.show(_onCloseAction);
            }
            else
            {
                // Only the first call creates the form and sets its _onClose; later calls just
                // Invalidate the existing instance, so a newer _onCloseAction does not reach it.
                if (_form == null)
                {
                    _form = Manager.Singleton.ActivateForm(TypeName, true) as CrystalMinishopForm;
                    _form._onClose = _onCloseAction;
                }

                _form.Invalidate();
            }
        }

        public static void purchaseRedBrilliant(SharedTypes.CrystalForReal crystalForReal)
        {
            // A non-full update builds the cache only when it is empty.
            _updateData(false);
            SocialNetworkApi snapi = GameCore.getSocialNetworkApi();
            if (snapi != null && _session != null)
            {
                Loot.ItemDesc itemDefaults = _session.itemsCollection.getItemDefaults(crystalForReal.itemId);
                // The statistics event is sent only when the flag was set after OnActivate last
                // reset it to false.
                if( RedBrilliantForm.PurchaseMadeFromThisForm )
                {
                    snapi.SendCustomEventStatisticsJS(itemDefaults.statName, "RedBrilliantOffer", "TryBuy",
                                                      itemDefaults.statCategory, 
										              crystalForReal.socCurrencyPrice.ToString(), 
										              _session.playerData.description.level.ToString());
                }
                // Here the price goes straight from socCurrencyPrice, without the int round trip
                // that purchase uses.
                snapi.OpenPaymentPrompt(itemDefaults, crystalForReal.socCurrencyPrice, 1, null);
            }
            else
            {
                _log.Error("Social Network Missing when try purchase Crystals");
            }
        }
        public static void purchase(uint itemId)
        {
            _updateData(false);
            _log.Warn("CrystalMiniform.purchese, itemID: " + itemId);
            // Only the first cached item with a matching id is bought, because of the break; an id
            // not in the cache does nothing.
            foreach (CrystalMinishopItem item in items)
            {
                if (item.itemId == itemId)
                {
                    SocialNetworkApi snapi = GameCore.getSocialNetworkApi();
                    if (snapi != null && _session != null)
                    {
                        Loot.ItemDesc itemDefaults = _session.itemsCollection.getItemDefaults(item.itemId);
                        snapi.OpenPaymentPrompt(itemDefaults, (ulong)item.actualPrice, 1, null);
                    }
                    else
                    {
                        _log.Error("Social Network Missing when try purchase Crystals");
                    }
                    break;
                }
            }
        }

        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }

        protected void _updateData()
        {
            _updateData(true);
        }

        /// <summary>
        /// With fullUpdate false the cache is rebuilt only when empty. Clearing comes first, so a
        /// missing session, item list or social network API leaves the cache empty. Sorting by
        /// actualPrice turns prices 500, 100, 250 into 100, 250, 500.
        /// </summary>
        protected static void _updateData(bool fullUpdate)
        {
            if (_session == null) _session = GameCore.getSession();

            if (fullUpdate || items.Count == 0)
            {
                items.Clear();
                if (_session != null && _session.playerData != null
                    && _session.playerData.itemsForCredits != null
                    && _session.playerData.itemsForCredits.crystalForReal != null)
                {
                    SocialNetworkApi snapi = GameCore.getSocialNetworkApi();
                    if(snapi != null)
                    {
                        foreach(SharedTypes.CrystalForReal item in _session.playerData.itemsForCredits.crystalForReal)
                        {
                            items.Add(new CrystalMinishopItem(item.itemId, (int)item.socCurrencyPrice, snapi.FormatPrice((int)item.socCurrencyPrice)));
                        }
                    }
                }
                items.Sort((CrystalMinishopItem it1, CrystalMinishopItem it2) =>
                {
                    return it1.actualPrice.CompareTo(it2.actualPrice);
                });
            }
        }

        public CrystalMinishopForm()
        {
            Reset();
        }

        /// <summary>
        /// The callback runs before the handlers are removed and the statics are reset; clearing
        /// _form makes the next showNow create a new instance.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if(_onClose != null)
            {
                _onClose();
            }

            if (_session != null)
            {
                _session.heroDescUpdated -= _updateHeroDescription;
		        _session.updatingGuiState -= _updateData;
		        _session.itemMallUpdated -= _updateData;
            }

            _form = null;
            _onCloseAction = null;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Clears rows from any earlier activation so reactivating does not duplicate them.
            mPanel.RemoveAllChilds();
            RedBrilliantForm.PurchaseMadeFromThisForm = false;

            // The parameterless overload forces a full rebuild of the cache before the rows are
            // made.
            _updateData();
            _updateHeroDescription();

            foreach (CrystalMinishopItem item in items)
            {
                CrystalMiniShopRowWidget widget = new CrystalMiniShopRowWidget();
                mPanel.AddChild(widget);
                widget.itemId = item.itemId;
                widget.Price = item.price;
            }           

            // These subscriptions match the removals in OnDeactivate; the same parameterless
            // overload rebuilds the cache fully when these events fire.
            if (_session != null)
            {
                _session.heroDescUpdated += _updateHeroDescription;
		        _session.updatingGuiState += _updateData;
		        _session.itemMallUpdated += _updateData;
            }

            // The Korean text shows only when gameLanguage is "ko"; an unbound widget is left
            // alone.
            if (mKoreaText != null && GameCore.gameLanguage == "ko")
            {
                mKoreaText.Visible = true;
            }
            else if (mKoreaText!=null)
            {
                mKoreaText.Visible = false;
            }
           
        }

        internal void _updateHeroDescription()
        {
           // Skipped when the label is unbound or the player description is missing.
           if (mAllCrystal != null && _session.playerData.description != null)
           {
               mAllCrystal.Format(_session.playerData.description.GetMoney(SharedTypes.MoneyType.Crystal));
           }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click: 
                    // Either close button closes the form and reports a false trade result to the
                    // session.
                    if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtnBig")
                    {
                        Close();
                        if (_session != null)
                        {
                            _session.setTradeOperationResult(false);
                        }
                    }
                    break;
            }
        }
    }
}
