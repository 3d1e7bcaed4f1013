/*
 * Reports the outcome for one stack hit by an action: a result code, the parameter changes, chain
 * data and optional loot. getCopy copies the parameters and loot, and addParam appends one
 * StackParam to stackPrms.
 */
using System.Collections.Generic;
using Battle1;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class Target : IDataStruct
	{
		public uint stackId;
		/// <summary>
		/// Stored as an int for serialization; the property casts it to TryActionResult unchecked.
		/// </summary>
		private int	_tryActionResult = 7; 
		public TryActionResult tryActionResult
		{
			get
			{
				return (TryActionResult)_tryActionResult;
			}
			set
			{
				_tryActionResult = (int)value;
			}
		}
		public List<StackParam> stackPrms = new List<StackParam>();
		public uint chainData;
		public BattleLootInfo lootedData;

		public Target()
		{
		}

		public Target(uint stackId, TryActionResult tryActionResult)
		{
			this.stackId = stackId;
			this.tryActionResult = tryActionResult;	
		}

		/// <summary>
		/// Wire order is stackId, result code, params, chainData, loot.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref stackId);
			saver.Add(ref _tryActionResult);
			saver.Add(ref stackPrms);
			saver.Add(ref chainData);
			saver.Add(ref lootedData);
		}

		public Target getCopy()
		{
			var copy = new Target();
			copy._tryActionResult = this._tryActionResult;
			copy.chainData = chainData;
			copy.stackId = stackId;
			if(stackPrms == null)
			{
				copy.stackPrms = null;
			} 
			else
			{
				int count = stackPrms.Count;
				for(int i=0;i<count;i++)
				{
					StackParam copyItem = stackPrms[i];
					if(copyItem!=null)
					{
						copyItem = copyItem.getCopy();							
					}
					copy.stackPrms.Add(copyItem);
				}	
			}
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

		public override string ToString()
		{
            string newParams = string.Empty;
            foreach(StackParam pr in stackPrms)
            {
                newParams += pr.ToString() + " ";
            }
            // chainData is printed as hex with at least four digits, e.g. 26 gives "001A".
            return string.Format("stackId={0} tryActionResult={1} chainData={2} newParams: {3}", stackId,tryActionResult,chainData.ToString("X4"), newParams);
		}

	    public void addParam( Battle1.ChangedPrms paramName, float value )
	    {
            stackPrms.Add( new StackParam( paramName, value ) );
	    }
	}
}
