/*
 * Item-mall purchases built on TradeTask. The shared _prepare step asks the player to confirm
 * crystal-priced items unless autoConfirmPurchase is set. It then checks the balance and offers a
 * money purchase when the balance falls short. Each subclass's _execute asks the server location
 * or the castle manager for a trade context and passes it to _sendBuyRequest, which sends the
 * purchase with the price computed in _checkMoney. Two subclasses are created through static
 * addTask factories that set properties after construction and queue the task.
 */
using System;
using Logic;
using SharedTypes;

namespace Logic {
	#region ItemMallTradeTask
	// --------------------------------------
	public abstract class ItemMallTradeTask : TradeTask {
		/// <summary>
		/// Set in _checkMoney and sent by _sendBuyRequest. TradeTask runs _prepare before _execute,
		/// so the price is in place when the request goes out.
		/// </summary>
		private uint _price;

		/// <summary>
		/// When true, _confirmPurchase skips the yes/no dialog and proceeds as if the player
		/// agreed.
		/// </summary>
		public bool autoConfirmPurchase;
		// --------------------------------------
		public ItemMallTradeTask( ) : base( ) {
			// Int32.MinValue marks that no feature price applies; _checkMoney then uses the item's
			// own price.
			this.featureKey = Int32.MinValue;
			this.count = 1;
		}

		// --------------------------------------
		public virtual ItemForCredits2 shopItem {
			get;
			set;
		}

		// --------------------------------------
		public virtual int featureKey {
			get;
			set;
		}

		// --------------------------------------
		protected override void _prepare( Action<bool> callback ) {
			// A count of zero is rejected here with an exception instead of opening a count
			// dialog.
			if( this.count == 0 ) {
				throw new NotImplementedException( "Item count selection for ItemMall purchases is not implemented!" );
			}

			// Only credits (crystal) items go through the confirmation dialog, and a refusal
			// cancels the trade before any balance check.
			if( this.shopItem.credits ) {
				_confirmPurchase( askUserResult => {
					if( askUserResult ) {
						_checkMoney( checkMoneyResult => {
							callback( checkMoneyResult );
						} );
					}
	                else {
	                    callback( false );
	                }
				} );
			}
			else {
				// Items priced in money go straight to the balance check.
				_checkMoney( checkMoneyResult => {
					callback( checkMoneyResult );
				} );
			}
		}

		// --------------------------------------
		protected void _checkMoney( Action<bool> callback ) {
			var session = GameCore.getSession( );
			// Example: an actualPrice of 40 and a count of 3 give a price of 120. With a feature
			// key, the feature's actualPrice is used instead of the item's.
			if( this.featureKey != Int32.MinValue ) {
				_price = (uint)shopItem.getFeaturePriceItem( this.featureKey ).actualPrice * this.count;
			}
			else {
				_price = (uint)this.shopItem.actualPrice * this.count;
			}
			// The credits flag chooses which balance is compared and which currency the purchase
			// offer is for.
			var currency = this.shopItem.credits ? MoneyType.Crystal : MoneyType.Money;
			if( (uint)session.playerData.description.GetMoney( currency ) >= _price ) {
				callback( true );
			}
			else {
				// After the purchase offer the balance is read again, and the trade proceeds only
				// if the player agreed and now has at least the price.
				session.buyMoneyMessage( itemDesc.name, false, currency, doProceed => {
					callback( doProceed && (uint)session.playerData.description.GetMoney( currency ) >= _price );
				} );
			}
		}

		// --------------------------------------
		private void _confirmPurchase( Action<bool> callback ) {
            // The answer arrives through the dialog's button callback, so _prepare continues only
            // after the player replies.
            if( !this.autoConfirmPurchase ) {
	            var task = new InfoMessageTask( Gui.InfoMessageForm.DialogMode.YesNo, Gui.InfoMessageForm.BackType.Princess, button => {
	                // Any button other than YES counts as a refusal.
	                callback( button == Gui.InfoMessageForm.InfoButton.YES );
	            } );
	            GameCore.getSession( ).addTask( task );
	            // Text and title are stored on the task, and InfoMessageTask reads them only when
	            // it shows the form, so setting them after addTask works as long as the form has
	            // not yet been shown.
	            task.setText( "purchase_confirm.text" );
	            task.setTitle( "purchase_confirm.title" );
			}
            else {
                callback( true );
            }
		}

		// --------------------------------------
		protected void _sendBuyRequest( String context, int status, Action<bool> callback ) {
           // The purchase is sent only when the status is 0 and the context is non-empty. Any
           // other status, or an empty context, fails the trade.
           if (status == 0) {
				if( !String.IsNullOrEmpty( context ) ) {
		            var session = GameCore.getSession( );
		            session.sendBuyItemInItemMall( itemDesc.uid, context, (int)count, shopItem.lotId, _price, featureKey );
		            // True here means the request was sent. The actual result comes later through
		            // the session's trade result event, which TradeTask handles.
		            callback( true );
		        }
		        else {
		        	callback( false );
				}
			}
			else {
		        callback( false );
		    };
		}
	}
	#endregion /* ItemMallTradeTask */

	#region SimpleItemMallTradeTask
    // --------------------------------------
    public sealed class SimpleItemMallTradeTask : ItemMallTradeTask {
        // --------------------------------------
        public SimpleItemMallTradeTask( ) : base( ) {
        }

        // --------------------------------------
        protected override void _execute( Action<bool> callback ) {
            var session = GameCore.getSession( );
            // The server location builds the trade context for this item and count, and its reply
            // is forwarded to _sendBuyRequest.
            session.serverLocation.getItemMallTradeContext( itemDesc.uid, 0, (int)count, ( context, status ) => {
				_sendBuyRequest(context, status, callback);
            } );
        }
    }
    #endregion /* SimpleItemMallTradeTask */

    #region OneTimeOfferTradeTask
    // --------------------------------------
    public sealed partial class OneTimeOfferTradeTask : ItemMallTradeTask {
        // --------------------------------------
        public OneTimeOfferTradeTask( ) : base( ) {
        }

    }
    #endregion /* OneTimeOfferTradeTask */

    #region UnlockNodeTradeTask
    // --------------------------------------
    public sealed class UnlockNodeTradeTask : ItemMallTradeTask {
        // --------------------------------------
        public UnlockNodeTradeTask( ) : base( ) {
            // TradeTask adds the uid of a silent purchase to ShopHelper.SilentPurchasesList once
            // the request is sent.
            this.isSilent = true;
            this.count = 1;
        }

        // --------------------------------------
        public uint globalNodeId {
            get;
            set;
        }

        // --------------------------------------
        protected override void _execute( Action<bool> callback ) {
            var session = GameCore.getSession( );
            // The context is requested for the node identified by globalNodeId.
            session.serverLocation.getUnlockNodeKeyTradeContext( globalNodeId, ( context, status ) => {
            	_sendBuyRequest(context, status, callback);
            } );
        }
    }
    #endregion /* UnlockNodeTradeTask */

    #region CastleBoosterTradeTask
    // --------------------------------------
    public sealed class CastleBoosterTradeTask : ItemMallTradeTask {
        // --------------------------------------
        public CastleBoosterTradeTask( ) : base( ) {
            this.isSilent = true;
            this.count = 1;
        }

        // --------------------------------------
        public int structureId {
            get;
            set;
        }

        // --------------------------------------
        public SharedTypes.CooldownBoosterOperation boosterOperation {
            get;
            set;
        }

        // --------------------------------------
        protected override void _execute( Action<bool> callback ) {
			var castleManager = GameCore.getSession().castleManager;
			// The operation enum is passed as its int value, and the trade context comes back
			// inside the result object.
			castleManager.onGetBoosterCooldownContext( (int)this.boosterOperation, this.structureId, ( result, status ) => {
            	_sendBuyRequest(result.tradeContext, status, callback);
            } );
        }
    }
    #endregion /* CastleBoosterTradeTask */

    #region CreatureUpgradeTradeTask
    // --------------------------------------
    // не кладем параметры конструктором, т.к. они будут пропадать по save()-load()
    public sealed class CreatureUpgradeTradeTask : ItemMallTradeTask {
        // --------------------------------------
        private CreatureUpgradeTradeTask( ) : base( ) {
            this.isSilent = true;
            this.count = 1;
        }

        // --------------------------------------
        public uint creatureId {
            get;
            set;
        }
        
        // --------------------------------------
        public static void addTask( Loot.ItemDesc upgradeItemDesc, ItemForCredits2 upgradeShopItem, uint creatureId, uint featureKey, Action<TradeTask.State> action ) {
            // Properties are set after construction and the state handler is attached before the
            // task is queued, so the subscriber sees the first state change.
            var task = new CreatureUpgradeTradeTask( );
            task.itemDesc = upgradeItemDesc;
            task.shopItem = upgradeShopItem;
            task.creatureId = creatureId;
            // The uint key is cast to int. For example, 2147483648 becomes Int32.MinValue, the
            // value _checkMoney reads as having no feature key.
            task.featureKey = (int)featureKey;
            task.stateChanged += action;
            GameCore.getSession().addTask( task );
        }

        // --------------------------------------
        protected override void _execute( Action<bool> callback ) {
            var session = GameCore.getSession( );
            session.serverLocation.getUnitUpgradeTradeContext( creatureId, ( context, status ) => {
            	_sendBuyRequest(context, status, callback);
            } );
        }
    }
    #endregion /* CreatureUpgradeTradeTask */

    #region ClanEditTradeTask
    // --------------------------------------
    // не кладем параметры конструктором, т.к. они будут пропадать по save()-load()
    public sealed class ClanEditTradeTask : ItemMallTradeTask {
        // --------------------------------------
        private ClanEditTradeTask() : base( ) {
            this.isSilent = true;
            this.count = 1;
        }
        
        // --------------------------------------
        private string fullName;       
        private string smallName;       
        /// <summary>
        /// Selects rename rather than create, both for the shop item chosen in addTask and for the
        /// server request in _execute.
        /// </summary>
        private bool bIsEdit;

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get( typeof( ClanEditTradeTask ) );
        // --------------------------------------
        public static void addTask( string fullName, string smallName, bool bIsEdit, Action<TradeTask.State> action ) {
            var session = GameCore.getSession( );
            var task = new ClanEditTradeTask( );
            task.stateChanged += action;
            task.fullName = fullName;
            task.smallName = smallName;
            task.bIsEdit = bIsEdit;
            // The shop lot and the item description both come from the same item id: the clan
            // rename item when editing, the clan create item otherwise.
            task.shopItem = session.playerData.itemsForCredits.getLotDataByItemId( bIsEdit ? session.baseCoefficients.clan_renameItemId : session.baseCoefficients.clan_createItemId );
            task.itemDesc = GameCore.getSession().itemsConstructor.getBaseItemDesc( bIsEdit ? session.baseCoefficients.clan_renameItemId : session.baseCoefficients.clan_createItemId );
            session.addTask( task );
        }

        // --------------------------------------
        protected override void _execute( Action<bool> callback ) {
			// A name caught by the foul filter is reported with the already-exist message. The
			// task then ends as failed.
			if( ZalsaRio.UnityClient.FoulFilter.Instance.checkString( fullName ) ) {
				_checkError( ClanActionErrorCode.FullNameAlreadyExist, 0 );
				callback( false );
				return;
			}
			if( ZalsaRio.UnityClient.FoulFilter.Instance.checkString( smallName ) ) {
				_checkError( ClanActionErrorCode.ShortNameAlreadyExist, 0 );
				callback( false );
				return;
			}

            // Both names have passed the foul filter. The server now checks them and returns a
            // trade context together with an error code.
            var session = GameCore.getSession( );
            if( bIsEdit ) {
				_log.Info( "begin edit clan {0}", fullName );
                session.serverLocation.getRenameClanTradeContext( fullName, smallName, ( context, status ) => {
					_log.Info("result edit clan = {0}", context.errorCode);
					// Any error code other than Ok shows an error form instead of the purchase,
					// and the task ends as failed.
					if( context.errorCode == ClanActionErrorCode.Ok ) {
						_sendBuyRequest( context.tradeContext, status, callback );
					}
					else {
						_checkError( context.errorCode, status );
						callback( false );
					}
                } );	
            }
            else { 
				_log.Info( "begin create clan {0}", fullName );	
                // Same handling as the rename branch, for clan creation.
                session.serverLocation.getCreateClanTradeContext( fullName, smallName, ( context, status ) => {
					_log.Info("result create clan = {0}", context.errorCode);
					if( context.errorCode == ClanActionErrorCode.Ok ) {
						_sendBuyRequest( context.tradeContext, status, callback );	
					}
					else {
						_checkError( context.errorCode, status );
						callback( false );
					}
                } );	
			}
		}

		// --------------------------------------
		protected void _checkError( SharedTypes.ClanActionErrorCode errorCode, int status ) {
			// The three known name and membership errors map to their own message keys. Every
			// other code, Ok included, falls back to the unknown-error key.
			string errorMessageKey = string.Empty;
			switch( errorCode ) {
				case ClanActionErrorCode.FullNameAlreadyExist:
					errorMessageKey = "CEFT_ErrorMessageFullNameAlreadyExist";
					break;
				case ClanActionErrorCode.ShortNameAlreadyExist:
					errorMessageKey = "CEFT_ErrorMessageShortNameAlreadyExist";
					break;
				case ClanActionErrorCode.PlayerAlreadyHaveClan:
					errorMessageKey = "CEFT_ErrorMessagePlayerAlreadyHaveClan";
					break;
				default:
					errorMessageKey = "CEFT_ErrorMessageUnknownError";
					break;
			}	

			// The error form is shown directly rather than through an InfoMessageTask, so it is
			// not queued as a session task and has no button callback.
			var form = Gui.InfoMessageForm.show( );
			form.setTitle( "CEFT_ErrorMessageTitle" );
			form.setText( errorMessageKey );
			form.init( Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess, null, null );
		}
    }
    #endregion /* ClanEditTradeTask */
}
