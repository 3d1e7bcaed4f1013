/*
 * Holds a castle's name, upgrade level, upgrade completion time and structure list, mapped to BSON
 * element names and written in the same order to the binary saver.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core;
using Network.Core.BinSaver;
using Castle;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class CastleData : IDataStruct
	{
		[BsonElement("name", Order = 1)]
		public string name = String.Empty;

		[BsonElement("upgradeLevel", Order = 2)]
		public int upgradeLevel = 0;

		[BsonElement("upgradeCompleteTime", Order = 3)]
		public int upgradeCompleteTime = 0;
		
		[BsonElement("structures", Order = 4)]
		public List<CastleStructure> structures = new List<CastleStructure>();

		
		public void serialize(ISaver saver)
		{
			saver.Add(ref this.name);
			saver.Add(ref this.upgradeLevel);
			saver.Add(ref this.upgradeCompleteTime);
			saver.Add<CastleStructure>(ref this.structures);
		}

		/// <summary>
		/// Any positive completion time counts as upgrading, and 0 means no upgrade is running.
		/// </summary>
		public bool isUpgrading { get { return this.upgradeCompleteTime > 0; } }
		
		
		/// <summary>
		/// Ignores this instance's list and searches the structures of the castle in the current
		/// session's player data by uid, returning null when none matches.
		/// </summary>
		public CastleStructure getStructure(int structureId)
		{
			Logic.PlayerPersistentData plData = GameCore.getSession().playerData;
			return plData.castle.castle.structures.Find(structure => (structure.uid == structureId));
		}
	}
}
