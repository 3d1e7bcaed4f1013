using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The server's answer to getClanInfo: the members' data as the rating store keeps it
    /// (mainData), and for the members it misses, their descriptions (addinData). Field order is
    /// the wire format.
    /// </summary>
    public class ClanInfo : IDataStruct
    {
        public ClanInfoRawData mainData = new ClanInfoRawData();
        public List<ClanMemberDescription> addinData = new List<ClanMemberDescription>();

        public ClanInfo()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref mainData);
            saver.Add(ref addinData);
        }
    }

    /// <summary>
    /// Parallel lists, one entry a member: his hero id as a string, his "level:name" record (see
    /// RedisHeroData) and his ratings. A member the store knows nothing about has an empty record
    /// or no ratings.
    /// </summary>
    public class ClanInfoRawData : IDataStruct
    {
        public class Elos : IDataStruct
        {
            public double currElo;
            public double weekElo;

            public Elos()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref currElo);
                saver.Add(ref weekElo);
            }
        }

        public List<string> memberIds = new List<string>();
        public List<string> nameLevelHeroes = new List<string>();
        public List<Elos> eloHeroes = new List<Elos>();

        public ClanInfoRawData()
        {
        }

        public bool isValidItem(string nameLevel, Elos elos)
        {
            return elos != null && getHeroData(nameLevel) != null;
        }

        /// <summary>
        /// Null for a record not of the form "level:name".
        /// </summary>
        public RedisHeroData getHeroData(string nameLevel)
        {
            return RedisHeroData.parse(nameLevel);
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref memberIds);
            saver.Add(ref nameLevelHeroes);
            saver.Add(ref eloHeroes);
        }
    }

    /// <summary>
    /// A hero's level and name, stored as one "level:name" string; the name may hold ':' itself.
    /// </summary>
    public class RedisHeroData
    {
        public uint level;
        public string name;

        public RedisHeroData(uint level, string name)
        {
            this.level = level;
            this.name = name;
        }

        public override string ToString()
        {
            return level.ToString() + ":" + name;
        }

        public static RedisHeroData parse(string nameLevel)
        {
            if (string.IsNullOrEmpty(nameLevel))
                return null;

            int separator = nameLevel.IndexOf(':');
            uint level;
            if (separator <= 0 || !uint.TryParse(nameLevel.Substring(0, separator), out level))
                return null;

            return new RedisHeroData(level, nameLevel.Substring(separator + 1));
        }
    }

    public class ClanMemberDescription : IDataStruct
    {
        public ulong heroId;
        public string name;
        public double eloRating;

        public ClanMemberDescription()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref name);
            saver.Add(ref eloRating);
        }
    }
}
