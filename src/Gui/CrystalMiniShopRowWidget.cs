/*
 * Shows one row of the crystal mini-shop. Setting itemId stores the id and, when a session and the
 * item's defaults exist, formats the item's text description into the name label. Price formats
 * its string into the price label. A click on the bound Buy button passes the stored id to
 * CrystalMinishopForm.purchase. The click listener is attached only once the row is added to a
 * parent.
 */
using Common;
using Logic;
using Loot;
using UnityEngine;

namespace Gui {
    public class CrystalMiniShopRowWidget: CustomWidget {
		public const string TypeName = "CrystalMiniShopRow";

		[BindWidget("Icon")]
		protected ImageWidget		mIcon		= null;
		[BindWidget("Name")]
		protected RichTextWidget	mItemName	= null;
		[BindWidget("Price")]
		protected RichTextWidget	mPrice		= null;
        [BindWidget("Buy")]
        protected ButtonWidget      mBuy        = null;

		protected uint mItemId;

		public CrystalMiniShopRowWidget(): base() {
			if (this.GetType() == typeof(CrystalMiniShopRowWidget)) {
				Reset();
			}
		}


		public override string GetTypeName() { 
			return TypeName; 
		}


        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            mBuy.Listener += OnButtonEvent;
        }


		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
			switch (theEvent) {
				case ButtonEvent.Click:

				if(theButton == mBuy) {
                    CrystalMinishopForm.purchase(mItemId);
				}

				break;
			}
		}

		public uint itemId {
			set {
				// The id is stored even when there is no session or no item defaults; in that case
				// the name label keeps its previous text.
				mItemId = value;
				var lSession = GameCore.getSession();
				if (lSession != null) {
					var itemDesc = lSession.itemsCollection.getItemDefaults(mItemId);
					if (itemDesc != null) {
						if (mItemName != null) {
							mItemName.Format(itemDesc.textDescription);
						}
					}
				}
			}
		}

		public string Price {
			set {
				if (mPrice == null)
					return;

				mPrice.Format(value);
			}
		}
	}
}
