/*
 * Carries one client's move from a start node to a destination node, with start and arrival times
 * and a stamina boost flag, as a value type that writes its fields in a fixed binary order.
 */
using Network.Core.BinSaver;

namespace Protocol
{
    public struct PlayerMoveInfo	:	IDataStruct
    {
        public int      clientId;
        public uint     startNodeId;
        public uint     destNodeId;
        public double   startTime; 
        public double   destTime;
        public bool     isStaminaBoosted;

        public PlayerMoveInfo(int clientId, uint startNodeId, uint destNodeId, double startTime, double destTime, bool isStaminaBoosted)
        {
            this.clientId       = clientId;
            this.startNodeId    = startNodeId;
            this.destNodeId     = destNodeId;
            this.startTime      = startTime;
            this.destTime       = destTime;
            this.isStaminaBoosted = isStaminaBoosted;
        }

        /// <summary>
        /// The same method both writes and reads, since every field is passed by ref; the six
        /// fields must keep this order on both ends or every later field is misread.
        /// </summary>
        public void serialize (ISaver saver)
        {
            saver.Add (ref clientId);
            saver.Add (ref startNodeId);
            saver.Add (ref destNodeId);
            saver.Add (ref startTime);
            saver.Add (ref destTime);
            saver.Add (ref isStaminaBoosted);
        }

        /// <summary>
        /// Produces a one-line, semicolon-separated text of all six fields for display.
        /// </summary>
        public override string ToString()
        {
            return string.Format("clientId:{0};startNodeId:{1};destNodeId:{2};startTime:{3};destTime{4};isStaminaBoosted{5}",
                clientId, startNodeId, destNodeId, startTime, destTime, isStaminaBoosted);
        }
    }
}
