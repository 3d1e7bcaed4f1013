/*
 * Describes one upgrade level of a castle structure: integer level, castle level, time and cost
 * fields, plus optional nested ProductionParams and BattleParams, each kept in its own subfolder.
 * Deserialize reads the integers and builds each nested object only when its subfolder exists.
 * Serialize writes a subfolder only when the object is non-null, so a round trip keeps absent
 * parts absent. getUid exposes the upgrade level as the key, and checkData rejects a level that
 * carries neither nested part.
 */
using Common.Logger;
using Storage;

namespace Castle
{
	public class StructureUpgradeDescription : IDeserialisable, IUid
	{
		private static readonly Logger _log = Logger.get(typeof(StructureUpgradeDescription));
		
		private const string PSUD_UPGRADE_LEVEL		= "upgradeLevel";
		private const string PSUD_CASTLE_LEVEL		= "castleLevel";
		private const string PSUD_UPGRADE_TIME		= "upgradeTime";
		private const string PSUD_UPGRADE_COST_WP	= "upgradeCost_WP";
		private const string PSUD_UNLOCK_TIME		= "unlockTime";
		private const string PSUD_UNLOCK_COST_MONEY	= "unlockCost_Money";
		private const string PSUD_PROD_PARAMS		= "productionParams";
		private const string PSUD_BATTLE_PARAMS		= "battleParams";
		
		
		public int upgradeLevel { get; private set; }
		public int castleLevel { get; private set; }
		public int upgradeTime { get; private set; }
		public int upgradeCost_WP { get; private set; }
		public int unlockTime { get; private set; }
		public int unlockCost_Money { get; private set; }
		public ProductionParams productionParams { get; private set; }
		public BattleParams battleParams { get; private set; }
		
		
		virtual public void Deserialize(CStorageFolder from, params object[] parameters)
		{
			upgradeLevel = from.GetItemAsInt(PSUD_UPGRADE_LEVEL);
			castleLevel = from.GetItemAsInt(PSUD_CASTLE_LEVEL);
			upgradeTime = from.GetItemAsInt(PSUD_UPGRADE_TIME);
			upgradeCost_WP = from.GetItemAsInt(PSUD_UPGRADE_COST_WP);
			unlockTime = from.GetItemAsInt(PSUD_UNLOCK_TIME);
			unlockCost_Money = from.GetItemAsInt(PSUD_UNLOCK_COST_MONEY);
			
			// A missing subfolder leaves productionParams at its previous value, which is null on
			// a new instance; checkData relies on that null to detect the absence.
			CStorageFolder prodParamsFolder = from.GetFolder(PSUD_PROD_PARAMS);
			if (prodParamsFolder != null)
			{
				productionParams = new ProductionParams();
				productionParams.Deserialize(prodParamsFolder);
			}
			
			CStorageFolder battleParamsFolder = from.GetFolder(PSUD_BATTLE_PARAMS);
			if (battleParamsFolder != null)
			{
				battleParams = new BattleParams();
				battleParams.Deserialize(battleParamsFolder);
			}
		}
		
		virtual public void Serialize(CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new CStorageInt(PSUD_UPGRADE_LEVEL, upgradeLevel));
			to.AddItem(new CStorageInt(PSUD_CASTLE_LEVEL, castleLevel));
			to.AddItem(new CStorageInt(PSUD_UPGRADE_TIME, upgradeTime));
			to.AddItem(new CStorageInt(PSUD_UPGRADE_COST_WP, upgradeCost_WP));
			to.AddItem(new CStorageInt(PSUD_UNLOCK_TIME, unlockTime));
			to.AddItem(new CStorageInt(PSUD_UNLOCK_COST_MONEY, unlockCost_Money));
			
			if (productionParams != null)
			{
				CStorageFolder item = new CStorageFolder(PSUD_PROD_PARAMS);
				to.AddItem(item);
				productionParams.Serialize(item);
			}
			
			if (battleParams != null)
			{
				CStorageFolder item = new CStorageFolder(PSUD_BATTLE_PARAMS);
				to.AddItem(item);
				battleParams.Serialize(item);
			}
		}
		
		/// <summary>
		/// The level is cast to uint to serve as the identifier, so a negative level wraps around;
		/// for example, -1 becomes 4294967295.
		/// </summary>
		public uint getUid()
		{
			return (uint)upgradeLevel;
		}
		
		/// <summary>
		/// Logs and returns false only when both nested parts are null; having either one is enough
		/// to pass.
		/// </summary>
		public bool checkData()
		{
			if (productionParams == null && battleParams == null)
			{
				_log.ErrorA("Expected upgrade params fol level [{0}] not found", upgradeLevel);
				return false;
			}
			
			return true;
		}
	}
}
