/*
 * Holds four integer combat values for a structure and moves them to and from a CStorageFolder
 * under fixed key names. Serialize and Deserialize use the same keys, so a saved folder reads back
 * into equal values.
 */
using Storage;

namespace Castle
{
	public class BattleParams : IDeserialisable
	{
		private const string BP_STRUCT_HEALT		= "structHealth";
		private const string BP_STRUCT_DAMAGE_MIN	= "structDamage_Min";
		private const string BP_STRUCT_DAMAGE_MAX	= "structDamage_Max";
		private const string BP_DEFENCE_BUFF		= "defenceBuff";
		
		
		public int structHealth { get; private set; }
		public int structDamage_Min { get; private set; }
		public int structDamage_Max { get; private set; }
		public int defenceBuff { get; private set; }
		
		
		virtual public void Deserialize(CStorageFolder from, params object[] parameters)
		{
			// Each key that is missing from the folder reads as 0 through the default argument, so
			// a partial folder still loads, with the absent stats at zero.
			this.structHealth = from.GetItemAsInt(BP_STRUCT_HEALT, 0);
			this.structDamage_Min = from.GetItemAsInt(BP_STRUCT_DAMAGE_MIN, 0);
			this.structDamage_Max = from.GetItemAsInt(BP_STRUCT_DAMAGE_MAX, 0);
			this.defenceBuff = from.GetItemAsInt(BP_DEFENCE_BUFF, 0);
		}
		
		virtual public void Serialize(CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new CStorageInt(BP_STRUCT_HEALT, this.structHealth));
			to.AddItem(new CStorageInt(BP_STRUCT_DAMAGE_MIN, this.structDamage_Min));
			to.AddItem(new CStorageInt(BP_STRUCT_DAMAGE_MAX, this.structDamage_Max));
			to.AddItem(new CStorageInt(BP_DEFENCE_BUFF, this.defenceBuff));
		}
	}
}
