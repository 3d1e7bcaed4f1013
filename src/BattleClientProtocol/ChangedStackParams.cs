/*
 * Carries the parameter changes for one stack, grouped by the ability that caused them, plus
 * optional loot. ChangedStackParams holds NewPrmForAffected entries, and each entry holds
 * StackParam values. getCopy goes down through all three levels. DeltaUnitRpgParams carries a
 * unit's stat deltas and its three resistances in a fixed wire order.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class ChangedStackParams : IDataStruct
	{
		public uint stackId;
		public BattleLootInfo lootedData;
		public List<NewPrmForAffected> newParams = new List<NewPrmForAffected>();
		public ChangedStackParams()
		{
		}

		/// <summary>
		/// Wire order is stackId, newParams, lootedData; lootedData may be null.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref stackId);
			saver.Add(ref newParams);
			saver.Add(ref lootedData);
		}
		/// <summary>
		/// Each non-null entry is copied through NewPrmForAffected.getCopy and null entries are
		/// kept as null. Loot is copied through its ICopy.getCopy and cast back.
		/// </summary>
		public ChangedStackParams getCopy()
		{
			var copy = new ChangedStackParams();
			if(newParams == null)
			{
				copy.newParams = null;
			} 
			else
			{
				int count = newParams.Count;
				for(int i=0;i<count;i++)
				{
					NewPrmForAffected copyItem = newParams[i];
					if(copyItem!=null)
					{
						copyItem = copyItem.getCopy();							
					}
					copy.newParams.Add(copyItem);
				}	
			}
			copy.stackId = stackId;
			if(lootedData == null)
			{
				copy.lootedData = null;
			} 
			else
			{
				copy.lootedData = (BattleLootInfo)(lootedData.getCopy());
			}
			return copy;
		}

		/// <summary>
		/// Clears the existing list instance rather than replacing it, so holders of that list see
		/// it empty.
		/// </summary>
		public void clear()
		{
			stackId = 0;
			newParams.Clear();
			lootedData = null;
		}
		public override string ToString()
		{
			string strNewParam = string.Empty;
			foreach (NewPrmForAffected newParam in newParams)
			{
				strNewParam+=newParam + ", ";
			}
			return string.Format("ChangedStackParams: stackID={0}, newParams: {1}",stackId,strNewParam);
		}
	}
	public class NewPrmForAffected : IDataStruct
	{
		public uint abilityId;
		public List<StackParam> newParams = new List<StackParam>();


		/// <summary>
		/// Starts the list with one parameter; the other constructors leave it empty.
		/// </summary>
		public NewPrmForAffected(uint abilityId, StackParam onePrm)
		{
			this.abilityId = abilityId;
			newParams.Add(onePrm);
		}

		public NewPrmForAffected(uint abilityId)
		{
			this.abilityId = abilityId;
		}
		public NewPrmForAffected()
		{
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref abilityId);
			saver.Add(ref newParams);
		}
		/// <summary>
		/// Builds a new StackParam for each non-null element, so editing the copy's params leaves
		/// the source unchanged.
		/// </summary>
		public NewPrmForAffected getCopy()
		{
			var copy = new NewPrmForAffected();
			copy.abilityId = abilityId;
			if(newParams == null)
			{
				copy.newParams = null;
			} 
			else
			{
				int count = newParams.Count;
				for(int i=0;i<count;i++)
				{
					StackParam copyItem = newParams[i];
					if(copyItem!=null)
					{
						copyItem = copyItem.getCopy();							
					}
					copy.newParams.Add(copyItem);
				}	
			}
			return copy;

		}
		public override string ToString()
		{
			string strNewParam = string.Empty;
			foreach (StackParam newParam in newParams)
			{
				strNewParam+=newParam + ", ";
			}
			return string.Format("abilityId-{0}, newParams={1}",abilityId,strNewParam);
		}
	}

    public class DeltaUnitRpgParams : IDataStruct
    {
        public uint unitId;
        public float attack;
        public float defence;
        public float initiative;
        public float distMove;
        public float critHit;

        public float physicResist;
        public float alchemicResist;
        public float magicResist;

        #region IDataStruct Members

        /// <summary>
        /// Implemented explicitly, so serialize can be called only through an IDataStruct
        /// reference.
        /// </summary>
        void IDataStruct.serialize( ISaver saver )
        {
            saver.Add( ref unitId );
            saver.Add(ref attack);
            saver.Add(ref defence);
            saver.Add(ref initiative);
            saver.Add(ref distMove);
            saver.Add(ref critHit);

            saver.Add( ref physicResist);
            saver.Add( ref alchemicResist );
            saver.Add( ref magicResist );
        }

        #endregion
    }
}
