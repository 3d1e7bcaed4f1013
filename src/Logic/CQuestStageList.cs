using System;

using Storage;

namespace Logic
{
	// Container with info about all quest stages
    public class CQuestStageList : CObjectList<CQuestStage>
    {
        public CQuestStageList()
            : base()
        {
        }

        public CQuestStageList(CQuestStageList from)
            : this()
        {
            // The new list gets its own copies of the stages, so changing one list never changes
            // the other.
            FillFrom(from);
        }
	
		// Copy from other list of quest states
        public void FillFrom(CQuestStageList from)
        {
            // This replaces the contents rather than appending to them.
            m_Items.Clear();
			foreach (CQuestStage stage in from.Items)
			{
				// Each stage is copied with its copy constructor, so the two lists share no stage
				// objects.
				m_Items.Add(new CQuestStage(stage));
			}
		}

		// Reset all stages
		public void Reset()
		{
			foreach( CQuestStage stage in m_Items )
			{
				stage.Reset();
			}
		}

		// Get stage state by stage index
		public eQuestStageState GetStageByIndex(int index)
		{
			// An index out of range gives QSS_MAX_STATES instead of throwing, so callers must
			// check for that value.
			if (index < 0 || index >= Count)
				return eQuestStageState.QSS_MAX_STATES;

			return m_Items[index].state;
		}

		// Find stage index using its UID
		private int _findStageIndexByUID(uint uid)
		{
			// The index starts at -1 and is raised before the compare, so the first item reports
			// 0.
			int index = -1;
			foreach (CQuestStage stage in m_Items)
			{
				++index;
				if (stage.uid == uid)
					return index;
			}

			// -1 means no stage has this UID. If UIDs repeat, the first match wins.
			return -1;
		}

		// Set stage state with given UID
		// Return true if stage is found and state of stage were other,
		// false - in other cases
		public bool SetStageStateByUID(uint uid, eQuestStageState state)
		{
			int index = _findStageIndexByUID(uid);
			// check is such stage present
			if (index >= 0)
			{
				CQuestStage stage = m_Items[index];
				// Only a real change returns true, so callers can react to transitions and ignore
				// repeated sets.
				if (stage.state != state)
				{
					stage.state = state;
					return true;
				}
			}

			return false;
		}

        public CQuestStage GetStageByUID(uint uid)
        {
            int index = _findStageIndexByUID(uid);
            if (index >= 0)
            {
                return m_Items[index];
            }

            // Returns null when no stage has this UID.
            return null;
        }
		
		// Fill quest stage data from storage folder
        public void Deserialize(CStorageFolder from)
        {
            // Stages already in the list are dropped; the result holds only what the folder
            // contains.
            Clear();

            foreach (CStorageItem storageItem in from.Items)
            {
                // Items that are not folders are skipped. Each stage is a subfolder, as Serialize
                // writes it.
                if (storageItem.Type == eStags.eSTAG_FOLDER)
                {
                    m_Items.Add(CQuestStage.Deserialize(storageItem as CStorageFolder));
                }
            }
        }

		// Serialize quest stage data into storage folder
        public void Serialize(CStorageFolder to)
        {
			// Appends to the target without clearing it. Each stage gets its own folder, in list
			// order.
			foreach (CQuestStage stage in m_Items)
			{
				CStorageFolder folder = new CStorageFolder();
				stage.Serialize(folder);
				to.AddItem(folder);
			}
        }
    }
}
