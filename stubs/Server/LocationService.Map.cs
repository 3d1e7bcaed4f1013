// The map area's RAILocation answers (Player.Map.cs computes them): the hero's move to a node (tryToMoveToVertex, the
// node's id in the hero's location), the talk to an actor (message 0, StageInteract.talkToActor: the node's mob id and
// the actor), the answer of a talk (message 1, Protocol.Command.CHAT: "talk/answer[/reward]" and the talk's id), the
// purchase in a node shop (message 23, BUY_ITEM_IN_NODE_SHOP: "globalNodeId;itemId;lot" and the count).
namespace GameServer
{
    public partial class LocationService
    {
        private const int BuyItemInNodeShop = 23;

        partial void registerMap()
        {
            on(2, "tryToMoveToVertex", args =>
            {
                player.moveTo((uint)(int)args[1]);
                return null;
            });
            message(StageInteract.talkToActor, "talkToActor", (objectTo, strData, data) => player.talkToActor(objectTo, strData));
            message(Protocol.Command.CHAT, "CHAT", (objectTo, strData, talkId) => player.answerTalk(strData, talkId));
            message(BuyItemInNodeShop, "BUY_ITEM_IN_NODE_SHOP", (objectTo, strData, count) => player.buyInNodeShop(strData, count));
        }
    }
}
