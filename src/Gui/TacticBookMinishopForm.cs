/*
 * A minishop listing tactic packs, built on the shared minishop form with its own item filter and
 * header text. A static field tracks the open instance: show replaces it, OnDeactivate clears it,
 * and isShown and updateForm read it. Its header shows the tactic book count and the crystal
 * balance.
 */
using Loot;
using Logic;
using ZalsaRio;
using AI;
using Common;

namespace Gui
{
	public sealed partial class TacticBookMinishopForm : MinishopGoodsForRealForm
	{
		public const string TypeName = "TacticBookMinishopForm";
		
		public TacticBookMinishopForm()
			:base()
		{
			// Assigned before Reset, so the filter is already in place when Reset runs.
			onFindItems = _findTacticBook;
			Reset();
		}
		
		private static TacticBookMinishopForm _form = null;
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public static bool isShown()
		{
			return ( null != _form );
		}
		
		public static TacticBookMinishopForm show()
		{
			// An instance still tracked is deactivated first, so a repeated show replaces it
			// rather than leaving the old one active.
			if (_form != null)
				Manager.Singleton.DeactivateForm(_form);
			
			_form = Manager.Singleton.ActivateForm(TypeName, true) as TacticBookMinishopForm;
			
			return _form;
		}

		bool _findTacticBook(ItemDesc desc, bool findAvaliableOnly)
		{
			// Matches by item type only; the availability flag is ignored, so every tactic pack
			// passes.
			return ItemDecl.ItemTypes.TacticPack == desc.type;
        }
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			if (_session != null)
			{
				// Closing the shop reports the trade operation result as false to the session.
				_session.setTradeOperationResult(false);
			}
			
			_form = null;
		}

		protected override void _updateForm()
		{
			base._updateForm();

			if(null != _minishopForReal && null != _txtCurrentPlayerGold)
			{
				var playerDescription = GameCore.getSession().playerData.description;
				// Overwrites the label text left by the base update with the tactic book count,
				// taken from the inventory by the configured item id, and the crystal balance cast
				// to uint before formatting.
				_txtCurrentPlayerGold.Text = TextManager.Singleton.ParseAndFormat("MS_CurrentPlayerTacticBooks",
								   "UCF_TacticBookImageName",
                                   playerDescription.inventory.countItems(GameCore.getSession().baseCoefficients.tacticBookItemId),
								   "UCF_CrystalImageName",
								   Helper.GetFormattedMoneyString((uint)playerDescription.GetMoney(SharedTypes.MoneyType.Crystal)));
			}
		}
		
		public static void updateForm()
		{
			if(_form != null)
				_form._updateForm();
		}

        public partial class TacticBookShopItem : MinishopForRealItemWidget.IShopItemDesc
        {
			public TacticBookShopItem(ItemDesc itemDesc)
            {
				this.itemDesc = itemDesc;

				var tm = TextManager.Singleton;
				
				itemNameText = itemDesc.name;
				// The effect text is built once here, and its placeholders are resolved through
				// _OnContextParam from itemDesc and creditsInfo.
				itemEffectDescText = tm.ParseAndFormat("MS_ItemEffectDesc",
                        _OnContextParam,
                        "MS_TacticBookName");
            }

			void _OnContextParam(string theName, ref string theValue, ref bool theResult)
            {
                Common.ItemTooltipHelper.OnContextParam(itemDesc, null, creditsInfo, null, theName, ref theValue, ref theResult);
            }
            
            #region IShopItemDesc implementation
            public string buyItemBtnTooltip { get { return string.Empty; } }
            public string useItemBtnTooltip { get { return string.Empty; } }
			public ulong itemsCount { get; set; }

            public string itemNameText { get; set; }

            public string itemEffectDescText { get; set; }

			public string itemCountText
			{
				get
				{
					// Zero items gives an empty string rather than a count of 0.
					if(itemsCount > 0)
					{
						return TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount);
					}

					return string.Empty;
				}
			}

            public string itemDescIcon 
            { 
                get { return itemDesc.icon; } 
            }

            public bool isHaveItem { get; set; }

            public SharedTypes.ItemForCredits2 creditsInfo { get; set; }

			public ItemDesc itemDesc { get; set; }
			
			public MinishopForRealItemWidget shopItemWidget { get; set; }
            #endregion
        }
	}	
}
