/*
 * Describes a secondary ability by its id and the targets it hit. getCopy copies every non-null
 * Target through Target.getCopy, and ToString prints one indented target after another.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class SecondAbility : IDataStruct
	{
		public uint abiltyId;
		public List<Target> targets = new List<Target>();
		
		public SecondAbility()
		{
		}
		
		public void serialize(ISaver saver)
		{
			saver.Add(ref abiltyId);
			saver.Add(ref targets);
		}

		/// <summary>
		/// The copy's targets list starts empty, so copying never shares Target objects; a null
		/// source list gives null.
		/// </summary>
		public SecondAbility getCopy()
		{
			var copy = new SecondAbility();
			copy.abiltyId = abiltyId;
			if(targets == null)
			{
				copy.targets = null;
			} 
			else
			{
				int count = targets.Count;
				for(int i=0;i<count;i++)
				{
					Target copyItem = targets[i];
					if(copyItem!=null)
					{
						copyItem = copyItem.getCopy();							
					}
					copy.targets.Add(copyItem);
				}	
			}
			return copy;
		}

		public override string ToString()
		{
			string out_ = string.Empty;
			foreach(Target t in targets)
			{
                out_ += "    " + t.ToString();
			}
			return string.Format("abiltyId={0}:\n{1}", abiltyId, out_);
		}
	}
}
