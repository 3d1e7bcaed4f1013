/*
 * Carries the answer to a battle-init request: either the init data with a restored-battle flag,
 * or an error code, plus one byte of diagnostic bit flags. setData is the success path and forces
 * the code to Ok, while the ErrorCode constructor fills in only the code. serialize passes the
 * four fields to the saver in a fixed order.
 */
using System;

using Network.Core.BinSaver;

namespace SharedTypes
{
    public class BattleInitDataAnswer : IDataStruct
    {
        public BattleClientProtocol.InitBattleData initData;
        public bool isRestoredBattle;

        public BattleInitDataAnswer() { }

        public BattleInitDataAnswer(ErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Held as a byte so the saver handles a single byte; the errorCode property casts to and
        /// from the enum.
        /// </summary>
        private byte _errorCode;
        public ErrorCode errorCode
        {
            get { return (ErrorCode)(_errorCode); }
            set { _errorCode = (byte)value; }
        }

        public byte tmpCode;

        public void setData(BattleClientProtocol.InitBattleData initData, bool isRestoredBattle)
        {
            this.initData = initData;
            this.isRestoredBattle = isRestoredBattle;
            errorCode = ErrorCode.Ok;
        }

        /// <summary>
        /// Tests each TmpCode bit against tmpCode, so tmpCode 5 yields " InitialisatorNull=True
        /// InitialisatorNeedDelete=False BattleLogicNull=True ..." with a space before every pair.
        /// </summary>
        public string tmpCode2Str()
        {
            string ts = string.Empty;

            foreach (object oVal in Enum.GetValues(typeof(TmpCode)))
            {
                TmpCode codeType = (TmpCode)oVal;
                ts += string.Format(" {0}={1}", codeType.ToString(), (0 != (tmpCode & ((byte)codeType))));
            }

            return ts;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref initData);
            saver.Add(ref isRestoredBattle);
            saver.Add(ref _errorCode);
            saver.Add(ref tmpCode);
        }

        public enum ErrorCode : byte
        {
            Unknown = 0,
            Ok = 1,
            BattleIsLocked = 2,
            BattleNotInited = 3,
            PlayerNotFound = 4,
            InvalidRIBattleClient = 5,
            PlayerAlreadyConnected = 6,
            PlayerAlreadyAdded = 7,
            AllPlayersAdded = 8,
        }

        public enum TmpCode : byte
        {
            InitialisatorNull = (byte)1 << 0,
            InitialisatorNeedDelete = (byte)1 << 1,
            BattleLogicNull = (byte)1 << 2,
            BattleLogicNeedFinish = (byte)1 << 3,
            BattleLogicWaitAnswerFromSrvs = (byte)1 << 4,
        }
    }
}
