/*
 * Guides the player through buying one fixed item from the current node's shop by blinking the
 * widget to press at each step. _tryStart checks the node, its shop contents and the shop button,
 * then moves the camera, blinks the button and remembers the node. Each later GUI callback moves
 * _currStage forward only if it arrives in the expected stage with the remembered node or item.
 * The steps run from opening the shop, to choosing the item, to the count dialog, to closing it. A
 * statistic is sent only when the dialog closes with OK, and _onStop clears the shared fields.
 */
using System;
using Common.Logger;

namespace Goto
{
	// Scripts used for buy nodeshop item, both node spell or unit and item 
	public class NodeshopPurchase : ScriptBase
	{
		protected NodeshopPurchase( ScriptType scriptType, Logic.CQuest quest, Logic.CQuestStage questStage )
			: base( scriptType, quest, questStage )
		{
			_currStage = Stage.Unknown;
			_globalNodeId = UInt32.MaxValue;
			// The script type picks one of two fixed item ids: SpellBuy takes the first, and any
			// other type takes the second.
			_itemId = (uint)( scriptType == ScriptType.SpellBuy ? 1999024094 : 2010644088 ); // hardcoded item ids
		}

	
		public static NodeshopPurchase create( Logic.CQuest quest, Logic.CQuestStage questStage, bool isSpell )
		{
			// isSpell picks SpellBuy or CreatureBuy, and that type in turn fixes _itemId in the
			// constructor.
			return new NodeshopPurchase( isSpell ? ScriptType.SpellBuy : ScriptType.CreatureBuy, quest, questStage );
		}

		/// <summary>
		/// Returns false, leaving the stage and node unchanged, when there is no current node, the
		/// shop list is null or empty, or the node object or its shop button is missing, hidden or
		/// disabled.
		/// </summary>
		protected override bool _tryStart()
		{
			Logic.NodeDescription nodeDescription = _session.location.currentNode;
			if( nodeDescription == null ) return false;

			//search for nodeshop 
			uint globalNodeId = Logic.PlayerPersistentData.getGlobalNodeId( Location.instance.uid, nodeDescription.uid );
			var nodeShopItems = _session.playerData.getNodeShop( globalNodeId );
			if( nodeShopItems == null || nodeShopItems.Count == 0 )
			{
				_log.Error( "NodeshopPurchase._tryStart(): Nodeshop is empty." );
				return false;
			}


			NodeBehaviour nodeBehaviour = _session.location.getNodeGameObject( nodeDescription.uid );
			if( null == nodeBehaviour )
			{
				_log.Error( "NodeshopPurchase._tryStart(): NodeBehaviour not found." );
				return false;  // edge case
			}

			Gui.ButtonWidget nodeShopButton = nodeBehaviour.infoWiget.getNodeShopButton();
			if( nodeShopButton == null )
			{
				_log.Error( "NodeshopPurchase._tryStart(): NodeShopButton not found." );
				return false;  // edge case
			}

			if( !nodeShopButton.Visible || !nodeShopButton.Enabled )
			{
				_log.Error( "NodeshopPurchase._tryStart(): NodeShopButton locked." );
				return false;  // edge case
			}

			// The completion callback is empty, so the button starts blinking at once without
			// waiting for the camera to arrive.
			_easingMoveCamera( nodeBehaviour.transform.position, () => { } );
			_blinkingWidget.beginBlink( nodeShopButton );
			_globalNodeId = globalNodeId;
			_currStage = Stage.WaitShowNodeShopForm;
			return true;
		}

		protected override void _onStop()
		{
			_currStage = Stage.Unknown;
			_globalNodeId = UInt32.MaxValue;
			_itemId = UInt32.MaxValue;
		}

		public override void onShowNodeShopForm( Gui.NodeShopForm form )
		{
			base.onShowNodeShopForm( form );
			if( form == null || form.globalNodeId != _globalNodeId || _currStage != Stage.WaitShowNodeShopForm )
			{
				stop();
				return;
			}

			// The button is looked up by the id chosen in the constructor; if it is missing,
			// disabled or hidden, the player could not follow, so the script stops.
			Gui.ButtonWidget targetButton = form.getItemButton( _itemId );
			if( targetButton == null || !targetButton.Enabled || !targetButton.Visible )
			{
				stop();
				return;
			}

			_blinkingWidget.reset();
			_blinkingWidget.beginBlink( targetButton );
			_currStage = Stage.WaitSelectItem;
		}

		public override void onSelectNodeShopItem( uint itemId )
		{
			base.onSelectNodeShopItem( itemId );
			// Choosing any other item, or choosing one at the wrong stage, stops the script.
			if( _currStage != Stage.WaitSelectItem || itemId != _itemId )
			{
				stop();
				return;
			}
			_blinkingWidget.reset();
			// Nothing blinks until the count dialog opens and supplies its OK button.
			_currStage = Stage.WaitShowSelectCountDialog;
		}

		public override void onShowSelectCountDialog( Gui.UnitCountForm form )
		{
			base.onShowSelectCountDialog( form );
			// The dialog's Uid must be the item this script is guiding towards.
			if( _currStage != Stage.WaitShowSelectCountDialog || form == null || _itemId != form.Uid )
			{
				stop();
				return;
			}

			Gui.ButtonWidget targetButton = form.getOkButton();
			if( targetButton == null || !targetButton.Visible || !targetButton.Enabled )
			{
				stop();
				return;
			}

			_blinkingWidget.reset();
			_blinkingWidget.beginBlink( targetButton );
			_currStage = Stage.WaitCloseSelectCountDialog;
		}

		public override void onCloseSelectCountDialog( bool okClicked )
		{
			base.onCloseSelectCountDialog( okClicked );

			// Unlike the other callbacks, a close in any other stage is ignored rather than
			// stopping the script.
			if( _currStage != Stage.WaitCloseSelectCountDialog )
				return;

			// Cancelling still stops the script but sends no statistic.
			if( okClicked )
				_sendStatistic( false );

			stop();
		}

		private enum Stage
		{
			Unknown,

			WaitShowNodeShopForm,
			WaitSelectItem,
			WaitShowSelectCountDialog,
			WaitCloseSelectCountDialog,
		}

		private Stage _currStage;

		/// <summary>
		/// UInt32.MaxValue marks that no node has been chosen yet.
		/// </summary>
		private uint _globalNodeId = UInt32.MaxValue;
		private uint _itemId = UInt32.MaxValue;

		private static readonly Logger _log = Logger.get( typeof( NodeshopPurchase ) );
	}
}
