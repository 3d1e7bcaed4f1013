/*
 * Holds one army owner's battle data, either left at defaults or filled from a
 * BattleLogic1.ArmyOwnerPawn, and passes each field to an ISaver in a fixed order.
 */
using System.Collections.Generic;
using Protocol;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    public class PawnOwner : IDataStruct
    {
        public ObjectId objectId = ObjectId.invalidId;
        public List<PawnInfo> army;

        /// <summary>
        /// Kept as an int so serialize can pass it by ref; it starts at MAX_VAL until a side is
        /// set.
        /// </summary>
        private int _side = (int)Battle1.SideType.MAX_VAL;
        public Battle1.SideType side
        {
            get { return (Battle1.SideType)_side; }
            set { _side = (int)value; }
        }

        public string pawnAvatar;
        public string pawnName;
        public uint pawnLevel;
        public uint leadership = 1;
        public PawnOwner()
        {
        }

        public PawnOwner(BattleLogic1.ArmyOwnerPawn pawn)
        {
            objectId = pawn.objectId;
            side = pawn.startSide;
            // Each source item becomes a new PawnInfo built from it.
            army = Copy.Copy.getListCopy<PawnInfo>(pawn.army, it => { return new PawnInfo(it); });
            pawnAvatar = pawn.avatar;
            pawnName = pawn.name;
            pawnLevel = pawn.level;
            leadership = pawn.leadership;
        }

        public void serialize(ISaver saver)
        {
            // Fields go to the saver in this order, so changing the order changes the serialized
            // layout.
            saver.Add(ref objectId.value);
            saver.Add(ref _side);
            saver.Add(ref army);
            saver.Add(ref pawnAvatar);
            saver.Add(ref pawnName);
            saver.Add(ref pawnLevel);
            saver.Add(ref leadership);
        }
    }
}
