/*
 * Stores one castle structure's persistent state, mapped to BSON elements and written in the same
 * order to the binary saver, and derives status flags from it. Upgrade and production data come
 * from the global CastleDescription.the config, looked up by structureType through
 * getSructureDescription. That method logs and returns null when the config or the type entry is
 * missing, and the dependent methods pass the null on or fall back to a default.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Common.Logger;
using Castle;
using Network.Core.BinSaver;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class CastleStructure : IDataStruct
	{
		private static readonly Logger _log = Logger.get(typeof(CastleStructure));
		
		/// <summary>
		/// Using Int32.MinValue as the default uid keeps isValid false until a non-negative uid is
		/// assigned.
		/// </summary>
		public const int INVALID_STRUCTURE_ID = Int32.MinValue;
		
		
		public CastleStructureType structureType { get { return (CastleStructureType)type; } set { type = (int)value; } }


		[BsonElement("uid", Order = 1)]
		public int uid = INVALID_STRUCTURE_ID;
		
		[BsonElement("isBuild", Order = 2)]
		public bool isBuild = false;
		
		/// <summary>
		/// Stored as an int for persistence; structureType casts it to and from
		/// CastleStructureType.
		/// </summary>
		[BsonElement("type", Order = 3)]
		private int type = 0;
		
		[BsonElement("upgradeLevel", Order = 4)]
		public int upgradeLevel = 0;
		
		[BsonElement("productionTypeId", Order = 5)]
		public int productionTypeId = 0;
		
		[BsonElement("activeSlotId", Order = 6)]
		public int activeSlotId = 0;
		
		[BsonElement("isLocked", Order = 7)]
		public bool isLocked = false;
		
		[BsonElement("isResourcesReady", Order = 8)]
		public bool isResourcesReady = false;
		
		[BsonElement("upgradeCompleteTime", Order = 9)]
		public int upgradeCompleteTime = 0;
		
		[BsonElement("unlockCompleteTime", Order = 10)]
		public int unlockCompleteTime = 0;
		
		[BsonElement("productionCompleteTime", Order = 11)]
		public int productionCompleteTime = 0;
		
		
		
		
		public CastleStructure()
		{
		}
		
		/// <summary>
		/// clear runs after the type is set and sets productionTypeId and activeSlotId to -1,
		/// whereas the parameterless constructor leaves them at 0.
		/// </summary>
		public CastleStructure(CastleStructureType structureType)
		{
			this.structureType = structureType;
			this.clear();
		}

		
		

		virtual public void serialize(ISaver saver)
		{
			saver.Add(ref this.uid);
			saver.Add(ref this.isBuild);
			saver.Add(ref this.type);
			saver.Add(ref this.upgradeLevel);
			saver.Add(ref this.productionTypeId);
			saver.Add(ref this.activeSlotId);
			saver.Add(ref this.isLocked);
			saver.Add(ref this.isResourcesReady);
			saver.Add(ref this.upgradeCompleteTime);
			saver.Add(ref this.unlockCompleteTime);
			saver.Add(ref this.productionCompleteTime);
		}

		
		public void clear()
		{
			this.isBuild = false;
			this.upgradeLevel = 0;
			this.upgradeCompleteTime = 0;
			this.unlockCompleteTime = 0;
			this.productionCompleteTime = 0;
			this.productionTypeId = -1;
			this.activeSlotId = -1;
		}
		

		
		//computable props
		public bool isValid { get { return this.uid >= 0; } }
		
		/// <summary>
		/// Each time-based flag is true for any positive completion time, and 0 means that phase is
		/// not running.
		/// </summary>
		public bool isUpgrading { get { return this.upgradeCompleteTime > 0; } }
		
		public bool isUnlocking { get { return this.unlockCompleteTime > 0; } }
		
		public bool isProducing { get { return this.productionCompleteTime > 0; } }
		
		/// <summary>
		/// True only when the description reports at least one production slot; with no config or
		/// an unknown type, the slot dictionary stays null and the result is false.
		/// </summary>
		public bool canProduce
		{
			get
			{
				ProductionTypeDescription curProdType = null;
				Dictionary<UInt32, ProductionSlotDescription> curProductionSlots = null;
				Dictionary<UInt32, ResourceItemDescription> curResourceItems = null;
				
				this.getProductionData(ref curProductionSlots, ref curProdType, ref curResourceItems);
				
				return curProductionSlots != null && curProductionSlots.Count > 0;
			}
		}
		
		
		
		/// <summary>
		/// Returns the description entry for the current upgradeLevel, or null when the structure
		/// description is missing.
		/// </summary>
		public StructureUpgradeDescription getUpgrade()
		{
			StructureDescription structDesc = this.getSructureDescription();
			if (structDesc == null)
				return null;
			
			StructureUpgradeDescription upgradeDesc = structDesc.getUpgradeDesc(this.upgradeLevel);
			
			return upgradeDesc;
		}
		
		public StructureDescription getSructureDescription()
		{
			if (CastleDescription.the == null)
			{
				_log.Error("Castle description config not initialized");
				return null;
			}
			
			StructureDescription structDesc = CastleDescription.the.getStructureDesc(this.structureType);
			if (structDesc == null)
			{
				_log.Error("Wrong structure data. structureType = {0}", this.structureType);
				return null;
			}
			
			return structDesc;
		}
		
		/// <summary>
		/// When the description is missing, the ref arguments are left as passed, so callers should
		/// initialise them to null as canProduce does.
		/// </summary>
		public void getProductionData(ref Dictionary<UInt32, ProductionSlotDescription> prodSlots,
		                              ref ProductionTypeDescription productionDesc,
		                              ref Dictionary<UInt32, ResourceItemDescription> resourceItems)
		{
			StructureDescription structDesc = this.getSructureDescription();
			if (structDesc == null)
				return;
			
			structDesc.getProductionData(this, ref prodSlots, ref productionDesc, ref resourceItems);
		}

		/// <summary>
		/// Falls back to CastleStructureResource.None when the description is missing.
		/// </summary>
		public CastleStructureResource getProductionResourceType()
		{
			StructureDescription structDesc = this.getSructureDescription();
			if (structDesc != null)
			{
				return structDesc.getProductionResourceType();
			}
			
			return CastleStructureResource.None;
		}
		
	}
}
