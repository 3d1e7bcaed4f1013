/*
 * Holds, for each stack, the list of abilities affecting it with their remaining time. getCopy
 * builds independent copies down to the ability entries, and serialize writes the stack list, each
 * stack writing its id followed by its abilities.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class AffectedToStacks : IDataStruct
	{
		public List<StackAffected> listDescr = new List<StackAffected>();
		
		public AffectedToStacks()
		{
		}
		
		public void serialize(ISaver saver)
		{
			saver.Add(ref listDescr);
		}

		public override string ToString()
		{
			string out_ = string.Empty;
			foreach(StackAffected sa in listDescr)
			{
				out_ += "\n" + sa.ToString();
			}
			return out_;
		}
		/// <summary>
		/// The copy's list starts empty from the field initializer and gets one copied entry per
		/// source entry, in order. Null entries stay null, and a null source list yields a null
		/// list.
		/// </summary>
		public AffectedToStacks getCopy()
		{
			var copy = new AffectedToStacks();
			if(listDescr == null)
			{
				copy.listDescr = null;
			} 
			else
			{
				int count = listDescr.Count;
				for(int i=0;i<count;i++)
				{
					StackAffected copyItem = listDescr[i];
					if(copyItem!=null)
					{
						copyItem = copyItem.getCopy();							
					}
					copy.listDescr.Add(copyItem);
				}	
			}
			return copy;
		}
	}
	public class StackAffected : IDataStruct
	{
		public uint stackId;
		public List<AffectedAbility> list = new  List<AffectedAbility>();
		public StackAffected()
		{
		}
		
		/// <summary>
		/// Reads fields in the same order that serialize writes them.
		/// </summary>
		public void serializeIOS(Reader reader)
		{
			reader.Add(ref stackId);
			reader.Add(ref list);
		}
		public void serialize(ISaver saver)
		{
			saver.Add(ref stackId);
			saver.Add(ref list);
		}

		public StackAffected getCopy()
		{
			var copy = new StackAffected();
			if(list == null)
			{
				copy.list = null;
			} 
			else
			{
				// AffectedAbility is a struct, so copying the list copies each entry's values, and
				// the copy shares nothing with the source.
				copy.list = new List<AffectedAbility>(list);
			}
			copy.stackId = stackId;
			return copy;
		}
		public override string ToString()
		{
			string strListAffected = string.Empty;
			foreach (AffectedAbility affected in list)
			{
				strListAffected+=affected + ", ";
			}
			string outStr = string.Format("stackId={0} affectedAbilities: {1}",stackId,strListAffected);
			return outStr;
		}
	}
	
	public struct AffectedAbility : IDataStruct
	{
		public uint abiltyId;
		public int remainTime;
		/// <summary>
		/// serialize does not write this field, so it is not part of the serialized form.
		/// </summary>
		public uint _internalId;
		
		#region IDataStruct implementation
		public void serialize(ISaver saver)
		{
			saver.Add(ref abiltyId);
			saver.Add(ref remainTime);
		}
		#endregion
		
		public override string ToString()
		{
			return string.Format("abiltyId={0} remainTime={1}, ",abiltyId, remainTime);
			
		}
	}
}
