/*
 * Holds one quest stage: its uid, label, display state and optional list of actor ids, and
 * converts it to and from a storage folder. Deserialize reads the same keys that Serialize writes.
 * Actors are packed as consecutive 4-byte unsigned integers in one binary item, and that item is
 * written only when the list is non-empty. Every constructor except the copy constructor starts
 * the stage in QSS_INVISIBLE through Reset.
 */
using System.Collections.Generic;
using System.IO;
using Storage;

// for List<>

namespace Logic
{
	#region Quest stage

	public class CQuestStage
	{
		private static string SER_STR_QSTAGE_LABEL = "label";
		private static string SER_STR_QSTAGE_UID = "uid";
		private static string SER_STR_QSTAGE_STATE = "state";
		private static string SER_STR_QSTAGE_ACTORS = "acts";

		public string label { get; private set; }
		public List<uint> actors { get; private set; }
		public uint uid { get; private set; }
		public eQuestStageState state { get; set; }

		/// <summary>
		/// Copy constructor
		/// </summary>
		public CQuestStage(CQuestStage stage)
		{
			label = stage.label;
			uid = stage.uid;
			state = stage.state;
			// The actor list is copied into a new list so the two stages can change actors
			// independently; a null list stays null.
			actors = stage.actors != null ? new List<uint>(stage.actors) : null;
		}

		public CQuestStage()
		{
			Reset();
		}

		public CQuestStage(uint _uid) : this()
		{
			uid = _uid;
		}

		public CQuestStage(uint _uid, string _label) : this(_uid)
		{
			label = _label;
		}

		/// <summary>
		/// Reset object
		/// </summary>
		/// <remarks>This function is id unsafe</remarks>
		public void Reset()
		{
			// Only the state is reset; uid, label and actors keep their values, so the default
			// constructor leaves actors null.
			state = eQuestStageState.QSS_INVISIBLE;
		}

		/// <summary>
		/// Deserialize quest stage from folder
		/// </summary>
		public static CQuestStage Deserialize(CStorageFolder folderFrom)
		{
			var q = new CQuestStage(folderFrom.GetItemAsUInt(SER_STR_QSTAGE_UID), folderFrom.GetItemAsString(SER_STR_QSTAGE_LABEL));
			q.state = (eQuestStageState)folderFrom.GetItemAsInt(SER_STR_QSTAGE_STATE);
			var binary = folderFrom.GetItem(SER_STR_QSTAGE_ACTORS) as CStorageBinary;
			if(binary != null) {
				// Each actor id takes 4 bytes, so a 12-byte item gives 3 ids, and a 10-byte item
				// reads 2 ids and ignores the last 2 bytes.
				var sz = binary.Size / 4;
				if(sz > 0) {
					q.actors = new List<uint>();
					var reader = binary.GetRawReader();
					for(var i = 0; i < sz; ++i) {
						q.actors.Add(reader.ReadUInt32());
					}
				}
			}
			return q;
		}

		/// <summary>
		/// Serialize quest stage to the folder
		/// </summary>
		public void Serialize(CStorageFolder folderTo)
		{
			folderTo.AddItem(new CStorageString(SER_STR_QSTAGE_LABEL, label));
			folderTo.AddItem(new CStorageUInt(SER_STR_QSTAGE_UID, uid));
			folderTo.AddItem(new CStorageInt(SER_STR_QSTAGE_STATE, (int)state));
			if(actors != null && actors.Count > 0) {
				var actorsList = new CStorageBinary(SER_STR_QSTAGE_ACTORS);
				BinaryWriter writer = CStorageBinary.GetRawWriter();
				for(int i = 0;i < actors.Count;i++) {
					writer.Write(actors[i]);
				}
				actorsList.SetRawData(writer);
				folderTo.AddItem(actorsList);
			}
		}
	};

	#endregion
}
