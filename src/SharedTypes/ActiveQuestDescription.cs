/*
 * Holds the saved state of one running quest: its ids, state, stage and counter lists, logic
 * variables, chip flags, starting level and daily flag. It has two forms: named elements for
 * document storage through the attributes, and a fixed binary order through serialize. Copies come
 * in two depths. copyTo and the copy constructor build new lists of new items, while init shares
 * the source's list objects.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Core.BinSaver;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    /// <summary>
    /// Applied with the parameterless constructor, so the flag it carries stays false.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ActiveQuestDescription : IDataStruct
    {
        uint _UID;
        uint _orderID;
        uint _qState;

        /// <summary>
        /// All four lists start null and may stay null; copyTo keeps a null list null.
        /// </summary>
        List<RemoteQuestStage> _stages;
        List<RemoteQuestCounter> _counters;
        List<LogicVar> _logicVars;
        List<bool> _nodeChipStates;

        uint _startPlayerLevel;
        bool _isDaily;

        public ActiveQuestDescription()
        {
        }

        /// <summary>
        /// Deep copy, made by having the source write itself into this new instance through copyTo.
        /// </summary>
        public ActiveQuestDescription(ActiveQuestDescription from)
        {
            from.copyTo(this);
        }

        [BsonElement("UID", Order = 1)]
        public uint UID
        {
            get { return _UID; }
            set { _UID = value; }
        }

        [BsonElement("orderID", Order = 2)]
        public uint orderID
        {
            get { return _orderID; }
            set { _orderID = value; }
        }

        [BsonElement("qState", Order = 3)]
        public uint qState
        {
            get { return _qState; }
            set { _qState = value; }
        }

        [BsonElement("stages", Order = 4)]
        public List<RemoteQuestStage> stages
        {
            get { return _stages; }
            set { _stages = value; }
        }

        [BsonElement("counters", Order = 5)]
        public List<RemoteQuestCounter> counters
        {
            get { return _counters; }
            set { _counters = value; }
        }

        /// <summary>
        /// The stored element names lVars and nChips differ from the property names; documents
        /// written under one name no longer map if it is changed.
        /// </summary>
        [BsonElement("lVars", Order = 6)]
        public List<LogicVar> logicVars
        {
            get { return _logicVars; }
            set { _logicVars = value; }
        }

        [BsonElement("nChips", Order = 7)]
        public List<bool> nodeChipStates
        {
            get { return _nodeChipStates; }
            set { _nodeChipStates = value; }
        }

        [BsonElement("startPlayerLevel", Order = 8)]
        public uint startPlayerLevel
        {
            get { return _startPlayerLevel; }
            set { _startPlayerLevel = value; }
        }

        [BsonElement("isDaily", Order = 9)]
        public bool isDaily
        {
            get { return _isDaily; }
            set { _isDaily = value; }
        }


        /// <summary>
        /// Binary layout is the three ids, then the four lists, then the level and daily flag. Both
        /// ends must keep this order, which is set here and not by the Order values on the
        /// attributes.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _UID);
            saver.Add(ref _orderID);
            saver.Add(ref _qState);

            saver.Add(ref _stages);
            saver.Add(ref _counters);
            saver.Add(ref _logicVars);
            saver.Add(ref _nodeChipStates);

            saver.Add(ref _startPlayerLevel);

            saver.Add(ref _isDaily);
        }

        /// <summary>
        /// Shallow copy: the four lists are shared with the source, so a later change to a list
        /// through either object shows in both.
        /// </summary>
        public void init(ActiveQuestDescription quest)
        {
            UID = quest.UID;
            orderID = quest.orderID;
            qState = quest.qState;
            counters = quest.counters;
            stages = quest.stages;
            logicVars = quest.logicVars;
            nodeChipStates = quest.nodeChipStates;
            startPlayerLevel = quest.startPlayerLevel;
            isDaily = quest.isDaily;
        }

        /// <summary>
        /// Deep copy: scalars are assigned and each list is rebuilt with copied items, so the two
        /// objects share no list.
        /// </summary>
        public void copyTo(ActiveQuestDescription to)
        {
            to.UID = UID;
            to.orderID = orderID;
            to.qState = qState;
            to.isDaily = isDaily;

            // Cleared first so that a null source list leaves the destination null instead of
            // keeping its old list; a non-null empty list becomes a new empty list.
            to.stages = null;
            if (stages != null)
            {
                to.stages = new List<RemoteQuestStage>();
                foreach (var o in stages)
                {
                    to.stages.Add(new RemoteQuestStage(o));
                }
            }

            to.counters = null;
            if (counters != null)
            {
                to.counters = new List<RemoteQuestCounter>();
                foreach (var o in counters)
                {
                    to.counters.Add(new RemoteQuestCounter(o));
                }
            }

            to.logicVars = null;
            if (logicVars != null)
            {
                to.logicVars = new List<LogicVar>();
                foreach (var o in logicVars)
                {
                    to.logicVars.Add(new LogicVar(o));
                }
            }

            to.nodeChipStates = null;
            if (nodeChipStates != null)
            {
                // Booleans are values, so adding each one is already a full copy.
                to.nodeChipStates = new List<bool>();
                foreach (var o in nodeChipStates)
                {
                    to.nodeChipStates.Add(o);
                }
            }

            to.startPlayerLevel = startPlayerLevel;
        }

        /// <summary>
        /// Drops the logic variables and chip flags but keeps the ids, state, stages and counters;
        /// afterwards both lists read back as null.
        /// </summary>
        public void clearExtradata()
        {
            logicVars = null;
            nodeChipStates = null;
        }
    }
}
