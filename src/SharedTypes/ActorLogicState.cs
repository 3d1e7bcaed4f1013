/*
 * Holds an actor's uid, name text and two enum states for binary transfer. The states are stored
 * as ints and exposed through enum properties. serialize writes uid, name, state and quest state
 * in that order.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ActorLogicState : IDataStruct
    {
        public UInt32 actorUid;
        public string embrioName;
        /// <summary>
        /// The enums are kept in int fields so that serialize can pass them by ref as plain
        /// integers.
        /// </summary>
        private int _state;
        private int _operateImportantQuest;
    	
        public eSpecificLogicState state 
        {
            get { return (eSpecificLogicState)_state; }
            set { _state = (int)value; }
        }

    	public eImportantQuestState operateImportantQuest
    	{
    		get { return (eImportantQuestState)_operateImportantQuest; }
    		set { _operateImportantQuest = (int)value; }
    	}
		
        public void serialize(ISaver saver)
        {
            saver.Add(ref  actorUid);
            saver.Add(ref  embrioName);
            saver.Add(ref  _state);
            saver.Add(ref  _operateImportantQuest);
        }
    }
}
