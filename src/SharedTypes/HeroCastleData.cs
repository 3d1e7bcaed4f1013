/*
 * Bundles a hero's castle data and attack log for MongoDB storage and the binary saver. The castle
 * is excluded from BSON but included in the binary stream, while the log's nextLogId and hero
 * cache stay out of the binary stream. HeroCastleAttackLog finds log items by id and resolves an
 * item's aggressor into a SimpleHeroDescription. It does this asynchronously through the session's
 * neighbour manager and caches the result per log id.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Network;
using Network.Core;
using Network.Core.BinSaver;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.Neighbours;
using Protocol;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class HeroCastleData : IDataStruct
	{
		[BsonId]
		public MongoDB.Bson.ObjectId _id { get; set; }
		
		[BsonElement("heroId", Order = 1)]
		public UInt64 heroId;
		
		[BsonIgnore]
		public CastleData castle;
		
		[BsonElement("attackLog", Order = 3)]
		public HeroCastleAttackLog attackLog = new HeroCastleAttackLog();


		public void serialize(ISaver saver)
		{
			saver.Add(ref this.heroId);
			saver.Add<CastleData>(ref this.castle);
			saver.Add<HeroCastleAttackLog>(ref this.attackLog);
		}
	}

	[BsonIgnoreExtraElements]
	public class HeroCastleAttackLog : IDataStruct
	{
		public int nextLogId = 1;
		
		public List<HeroCastleAttackLogItem> items = new List<HeroCastleAttackLogItem>();
		/// <summary>
		/// Keyed by log id, not hero id, so two log items with the same aggressor are fetched and
		/// cached separately.
		/// </summary>
		private Dictionary<int,SimpleHeroDescription> _heroesCache = new Dictionary<int,SimpleHeroDescription>();
		
		void IDataStruct.serialize(ISaver saver)
		{
			saver.Add<HeroCastleAttackLogItem>(ref this.items);
		}
		
		/// <summary>
		/// Scans the list linearly and returns the first item with the id, or null.
		/// </summary>
		public HeroCastleAttackLogItem getLogItem(int logId)
		{
			HeroCastleAttackLogItem result = null;
			
			foreach (HeroCastleAttackLogItem logItem in this.items)
			{
				if (logItem.logId == logId)
				{
					result = logItem;
					break;
				}
			}
			
			return result;
		}

		/// <summary>
		/// The callback gets the cached description at once if present, and null at once if no item
		/// has the id. Otherwise it is called later from the neighbour request, with null when the
		/// status is nonzero or no data came back, and with the first entry, now cached, when the
		/// request succeeds.
		/// </summary>
		public void getHero(int logId, Action<SimpleHeroDescription> callback)
		{
			if (callback == null)
			{
				return;
			}
			
			// read cache first
			if (this._heroesCache.ContainsKey(logId))
			{
				callback(this._heroesCache[logId]);
				return;
			}
			
			HeroCastleAttackLogItem logItem = this.items.Find(i => i.logId == logId);

			if (logItem == null)
			{
				callback(null);
				return;
			}
			
			RINeighbourManager nm = GameCore.getSession().neighbourManager;
			// The 64-bit aggressor id is cast to UInt32 for the request, so only its low 32 bits
			// are sent.
			List<UInt32> clientIds = new List<UInt32>() { (UInt32)logItem.aggressorHeroId };

			nm.getInfoByClientId(clientIds, (List<SimpleHeroDescription> data, int status) =>
			{
				if (status != 0 || data.Count == 0)
				{
					callback(null);
					return;
				}
				
				SimpleHeroDescription heroDesc = data[0];
				// Assignment overwrites an existing key. Two lookups for the same logId started
				// before either returns would both reach this line.
				this._heroesCache[logId] = heroDesc;
				
				callback(heroDesc);
			});
			
		}
	}

	
	[BsonIgnoreExtraElements]
	public class CastleResource : IDataStruct
	{
		public CastleStructureResource resourceType { get { return (CastleStructureResource)_resourceType; } set { _resourceType = (int)value; } }
		/// <summary>
		/// Stored as an int for persistence and binary writing; resourceType casts it to the enum.
		/// </summary>
		public int _resourceType;
		
		public uint uid;
		public int count;


		public void serialize(ISaver saver)
		{
			saver.Add(ref this._resourceType);
			saver.Add(ref this.uid);
			saver.Add(ref this.count);
		}
	}

	[BsonIgnoreExtraElements]
	public class HeroCastleAttackLogItem : IDataStruct
	{
		[BsonElement("logId", Order = 1)]
		public int logId;
		
		[BsonElement("aggressorHeroId", Order = 2)]
		public UInt64 aggressorHeroId;
		
		[BsonElement("isWin", Order = 3)]
		public bool isWin;
		
		[BsonElement("rewardWP", Order = 4)]
		public int rewardWP;

		/// <summary>
		/// Has no initialiser, so it stays null unless it is set or loaded.
		/// </summary>
		[BsonElement("changedResource", Order = 6)]
		public List<CastleResource> changedResource;

		[BsonElement("deltaEloRating", Order = 7)]
		public double deltaEloRating;


		#region IDataStruct methods
		public void serialize(ISaver saver)
		{
			saver.Add(ref this.logId);
			saver.Add(ref this.aggressorHeroId);
			saver.Add(ref this.isWin);
			saver.Add(ref this.rewardWP);
			saver.Add<CastleResource>(ref this.changedResource);
			saver.Add(ref this.deltaEloRating);
		}
		#endregion
	}
}
