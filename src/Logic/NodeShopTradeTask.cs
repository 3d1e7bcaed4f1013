/*
 * Buys an item from a node shop. _prepare first settles the count, opening a count dialog for
 * creatures and scrolls when count is zero, and then checks the Money balance. _execute sends the
 * purchase with an empty context string and reports success at once, leaving the outcome to
 * TradeTask's trade result handling.
 */
using System;
using System.Linq;
using Logic;
using SharedTypes;
using Loot;
using DataStructs;

namespace Logic {
	// --------------------------------------
	public sealed class NodeShopTradeTask : TradeTask {

		// --------------------------------------
		public NodeShopTradeTask( ) : base( ) {
		}

		// --------------------------------------
		public uint globalNodeId {
			get;
			set;
		}

		// --------------------------------------
		public NodeShopItemDescription shopItem {
			get;
			set;
		}

		// --------------------------------------
		protected override void _prepare( Action<bool> callback ) {
			_checkCount( checkCountResult => {
				if( checkCountResult ) {
					_checkMoney( checkMoneyResult => {
						callback( checkMoneyResult );
					} );
				}
				else {
					callback( false );
				}
			} );
		}

		// --------------------------------------
		private void _checkCount( Action<bool> callback ) {
			var session = GameCore.getSession( );
			if( this.count == 0u ) {
				// The dialog callback stores the chosen count before passing on whether to
				// proceed.
				Action<bool, uint> raiseDialogCallback = ( doProceed, count ) => {
					this.count = count;
					callback( doProceed );
				};

				if( this.itemDesc.category == ItemDecl.ItemCategories.Creature ) {
					// Example: a leadership of 1000, a coefficient of 1 and a creature leadership
					// cost of 20 allow 50 units. With 10 in stock the dialog cap is min(10, 50) =
					// 10, and an infinite stock leaves it at 50.
					var maxUnits = (uint)( (int)session.playerData.description.buffedLeadership * session.baseCoefficients.maxBuyingUnitsLeadershipCoeff ) / ArmyUnit.getDescByCreatureId( this.itemDesc.tryGetCreatureUid( true ) ).leaderShipCost;
					var maxAvailableUnits = shopItem.isInfinite ? UInt32.MaxValue : (uint)shopItem.actualCount;
					ShopHelper.SelectCountDialog( this.itemDesc, (uint)shopItem.actualPrice.moneyPrice, Math.Min( maxAvailableUnits, maxUnits ), raiseDialogCallback );
				}
				else if( this.itemDesc.type == ItemDecl.ItemTypes.Scroll ) {
					// Scrolls are capped by a fixed coefficient instead of by leadership.
					var maxUnits = (uint)session.baseCoefficients.maxBuyingScrolls;
					var maxAvailableUnits = shopItem.isInfinite ? UInt32.MaxValue : (uint)shopItem.actualCount;
					ShopHelper.SelectCountDialog( this.itemDesc, (uint)shopItem.actualPrice.moneyPrice, Math.Min( maxAvailableUnits, maxUnits ), raiseDialogCallback );
				}
				else {
					// Other items are bought one at a time with no dialog.
					this.count = 1;
					callback( true );
				}
			}
			else {
				// A count set before the task runs is used as is.
				callback( true );
			}
		}

		// --------------------------------------
		private void _checkMoney( Action<bool> callback ) {
			var session = GameCore.getSession( );
			// Node-shop prices are always in Money. For example, a money price of 25 and a count
			// of 4 need a balance of 100.
			var price = (uint)this.shopItem.actualPrice.moneyPrice * this.count;
			if( (uint)session.playerData.description.GetMoney( MoneyType.Money ) >= price ) {
				callback( true );
			}
			else {
				session.buyMoneyMessage( itemDesc.name, false, MoneyType.Money, doProceed => {
					callback( doProceed && (uint)session.playerData.description.GetMoney( MoneyType.Money ) >= price );
				} );
			}
		}

		// --------------------------------------
		protected override void _execute( Action<bool> callback ) {
			GameCore.getSession( ).sendBuyItemInNodeShop( globalNodeId, this.itemDesc.uid, (int)this.count, String.Empty );
			callback( true );
		}
	}
}
