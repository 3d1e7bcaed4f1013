/*
 * Binds an army to a node id together with a cooldown time, a cooldown period and stamina, all
 * serialized in field order. Clone copies them into a new instance.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class NodeArmyDescription : IDataStruct
	{
		public uint nodeId = UInt32.MaxValue;	
		public ArmyDescription army;
		public long cooldownTime;
		public int cooldownPeriod;
		public int stamina;

		public NodeArmyDescription() 
		{ 
			// The default constructor creates a five-slot empty army, so a default-built instance
			// has an army for the reader to fill.
			army = new ArmyDescription();
		}

		public NodeArmyDescription(uint nodeId, ArmyDescription army, long cooldownTime, int cooldownPeriod, int stamina)
		{
			this.nodeId = nodeId;
			this.army = army;
			this.cooldownTime = cooldownTime;
			this.cooldownPeriod = cooldownPeriod;
			this.stamina = stamina;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref nodeId);
			saver.Add(ref army);
			saver.Add(ref cooldownTime);
			saver.Add(ref cooldownPeriod);
			saver.Add(ref stamina);
		}

		internal NodeArmyDescription Clone()
		{
			// army.Clone is shallow, so the copy and the source share that army's stacks list.
			return new NodeArmyDescription(nodeId, army.Clone(), cooldownTime, cooldownPeriod, stamina);
		}
	}
}
