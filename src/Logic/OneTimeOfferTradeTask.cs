using System;

using SharedTypes;

namespace Logic {
    // --------------------------------------
    public sealed partial class OneTimeOfferTradeTask {
        // --------------------------------------
        protected override void _execute( Action<bool> callback ) {
            var session = GameCore.getSession( );
            // Same as a simple item mall purchase, but the trade context is asked for the one-time
            // offer, so the server applies the offer's price.
            session.serverLocation.getItemMallTradeContext( itemDesc.uid, (int)IMContextRequestType.OneTimeOfferItemmallShopping, (int)count, ( context, status ) => {
                _sendBuyRequest( context, status, callback );
            } );
        }
    }
}
