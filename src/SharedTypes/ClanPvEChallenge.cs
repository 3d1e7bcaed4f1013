/*
 * Stores a clan PvE challenge for MongoDB and for the binary saver: the challenge definition plus
 * simplified bot armies for each stage. The MongoDB mapping uses the element names in the
 * attributes. serialize writes only the challenge and the generated list, not _id.
 * SimpleArmyDescription.ToArmyDescription turns a stored army into an ArmyDescription by resolving
 * each creature id.
 */
namespace SharedTypes
{
    using System.Collections.Generic;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization.Attributes;
    using Network.Core.BinSaver;

    /// <summary>
    /// Класс для хранения информации о клановом ПвЕ-испытании
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ClanPvEChallenge: IDataStruct
    {
        /// <summary>
        /// Информация о испытании
        /// </summary>
        [BsonElement("challenge")]
        public ClanPvPChallenge Challenge;

        /// <summary>
        /// Подготовленные бот-армии
        /// </summary>
        [BsonElement("generatedArmies")]
        public List<GeneratedSubchallenge> GeneratedSubchallenges;

        /// <summary>
        /// MongoDB document id; serialize does not write it.
        /// </summary>
        [BsonId]
        public ObjectId _id { get; set; }

        public void serialize(ISaver saver)
        {
            saver.Add(ref Challenge);
            saver.Add(ref GeneratedSubchallenges);
        }
    }

    /// <summary>
    /// Информация о сгенерированных армиях для подэтапов испытания
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GeneratedSubchallenge : IDataStruct
    {
        /// <summary>
        /// Описание этапа испытания
        /// </summary>
        [BsonElement("currIndex")]
        public ClanPvPChallenge.Subchallenge.IndexNumber currIndex
        {
            // The stage is held as a raw byte, and the getter casts it back without a range check,
            // so a stored 5 reads as an IndexNumber with no name.
            get { return (ClanPvPChallenge.Subchallenge.IndexNumber)_currIndex; }
            set { _currIndex = (byte)value; }
        }
        private byte _currIndex;

        /// <summary>
        /// Описания упрощённых бот-армий для своего этапа
        /// </summary>
        [BsonElement("generatedArmies")]
        public List<SimpleArmyDescription> generatedArmies;

        /// <summary>
        /// Bot army kept as a plain list of stacks, each read below for its creature_id and count.
        /// </summary>
        public class SimpleArmyDescription : IDataStruct
        {
            [BsonElement("stacks")]
            public List<StackDescription> Stacks;

            public void serialize(ISaver saver)
            {
                saver.Add(ref Stacks);
            }

            /// <summary>
            /// Переводит упрощённое описание в полноценное, пригодное для
            /// отдачи клиенту
            /// </summary>
            /// <returns>null, если армию конвертнуть не удалось</returns>
            internal ArmyDescription ToArmyDescription()
            {
                // A missing stack list returns null, the same result as a list that yields no
                // stacks.
                if (null == Stacks)
                    return null;
                var result = new ArmyDescription();
                // Cleared first so the result holds only the stacks added below.
                result.stacks.Clear();
                StackDescription stack = null;
                for(int i = 0; i < Stacks.Count; i++)
                {
                    stack = Stacks[i];
                    // Stacks whose creature_id finds no description are skipped.
                    var creature = DataStructs.ArmyUnit.getDescByCreatureId(stack.creature_id);
                    if(null == creature)
                        continue;
                    // Stacks whose count is not above zero are dropped too, and kept stacks are
                    // rebuilt from the creature's uid and the stored count. For example, (known,
                    // 5), (unknown, 3) and (known, 0) give one stack of 5.
                    if(stack.count > 0)
                        result.stacks.Add(new StackDescription(creature.uid,stack.count));
                }
                // Null when no stack survived the filtering.
                if (result.stacks.Count < 1)
                    return null;		
                return result;
            }
        }

        public void serialize(ISaver saver)
        {
            // The raw byte goes to the saver, not the enum property.
            saver.Add(ref _currIndex);
            saver.Add(ref generatedArmies);
        }
    }
}
