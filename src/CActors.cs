/*
 * Holds actor records read from storage folders, together with the map nodes where each actor is
 * placed, grouped by location name. CActorsContainer.Deserialize rebuilds its dictionary from
 * child folders and keys each CActor by its uid. addDislocation then strips the activity bit from
 * a packed id and appends the node to that actor's list for the location. getActorDislocation and
 * getActorImage pick a node and a face texture path for display.
 */
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;
using Storage;

public class CActor
{
	/// <summary>
	/// A packed id keeps the activity flag in the top bit and the uid in the lower 31 bits; for
	/// example, 0x80000005 is active with uid 5.
	/// </summary>
	const uint	_activityMask   = 0x80000000;
	const uint	_uidMask		= ~_activityMask;
	public const string ASER_UID		= "uid";
	public const string ASER_FACE_NAME	= "fn";
	public const string ASER_FACE_DESC	= "fd";
	public const string ASER_FACE_PICTURE	= "fp";

	private static readonly Logger _log = Logger.@get(typeof(CActor));

	public uint uid { get; private set; }
	public string nameLabel { get; private set; }
	public string descLabel { get; private set; }
	public string facePicture { get; private set; }

	public Dictionary<string, List<Logic.NodeDescription>> dislocations { get; private set; }

	public CActor()
	{
		uid = 0;
		dislocations = new Dictionary<string, List<Logic.NodeDescription>>();
	}

	public static bool isActive(uint _uid)
	{
		bool active = ((_uid & _activityMask) != 0);
		return active;
	}

	public static uint getUid(uint _uid)
	{
		uint uid = _uid & _uidMask;
		return uid;
	}

	public void Deserialize(CStorageFolder from)
	{
		uid			= from.GetItemAsUInt(ASER_UID);
		nameLabel	= from.GetItemAsString(ASER_FACE_NAME);
		descLabel	= from.GetItemAsString(ASER_FACE_DESC);
		facePicture = from.GetItemAsString(ASER_FACE_PICTURE);
	}

	public void addDislocation(string locName, Logic.NodeDescription node)
	{
		List<Logic.NodeDescription> dislocation = null;
		if (dislocations.TryGetValue(locName, out dislocation) == false)
		{
			dislocation = new List<Logic.NodeDescription>();
			dislocations.Add(locName, dislocation);
		}
		
		dislocation.Add(node);
	}
	
	/// <summary>
	/// Returns the first node listed for defLocation. When that location has no list, it uses the
	/// first list in dictionary enumeration order and puts that key into locName. It returns null
	/// when there are no lists, or when the chosen list is empty.
	/// </summary>
	public Logic.NodeDescription getActorDislocation( string defLocation, out string locName )
	{
		locName = defLocation;
		
		List<Logic.NodeDescription> val = null;
		dislocations.TryGetValue(defLocation, out val);
		
		if( val == null )
		{
			foreach( KeyValuePair<string, List<Logic.NodeDescription>> kvp in dislocations )
			{
				val = kvp.Value;
				locName = kvp.Key;
				break;
			}
		}
		
		if( val != null )
		foreach( Logic.NodeDescription nd in val )
		{
			return nd;
		}
		
		return null;
	}

	/// <summary>
	/// The path is built from the file name alone, so a facePicture of "a/hero.png" gives
	/// "textures/faces/hero". cols stays 1 for the plain face and becomes 2 only when a valid task
	/// image exists.
	/// </summary>
	public string getActorImage(bool taskFace, out uint cols)
	{
		cols = 1;
		
		string actorFaceImage = System.IO.Path.GetFileNameWithoutExtension(facePicture);
		string imagePath = "textures/faces/" + actorFaceImage;
		
		if (taskFace)
		{
			string taskImagePath = string.Format("textures/faces_task/{0}_task", actorFaceImage);
			var taskImage = Gui.ResourceManager.Singleton.GetImage(taskImagePath);
			
			if (taskImage != null && taskImage.IsValid)
			{
				cols = 2;
				return taskImagePath;
			}
			
			_log.Error("Image {0} for actor tasc not found. Using actor face {1}", taskImagePath, imagePath);
		}
		return imagePath;
	}
}

public class CActorsContainer : Dictionary<uint, CActor>
{
	private static readonly Logger _log = Logger.@get(typeof(CActorsContainer));
	
	public CActorsContainer()
	{
	}

	public bool isPresent(uint uid)
	{
		CActor item = null;
		return TryGetValue(uid, out item);
	}

	public CActor getActor(uint uid)
	{
		CActor item = null;
		if (TryGetValue(uid, out item) == false)
			return null;
		return item;
	}

	public void Deserialize(CStorageFolder from)
	{
		Clear();
		for (int i = 0; i < from.Items.Count; ++i)
		{
			CStorageItem item = from.Items[i];
			if (item is CStorageFolder)
			{
				CStorageFolder folder = item as CStorageFolder;
				CActor obj = new CActor();
				obj.Deserialize(folder);
				// Dictionary.Add throws when two folders carry the same uid.
				Add(obj.uid, obj);
			}
		}
	}
	
	public void addDislocation(string name, uint uid, Logic.NodeDescription node)
	{
		// Callers may pass a packed id; 0x80000005 is looked up as actor 5.
		uint _uid = CActor.getUid(uid);
		var actor = getActor(_uid);
		if (actor == null)
		{
			_log.ErrorA("Actor not found. Node: {0}, actor: {1}", name + "." + node.tag, _uid);
			return;
		}
		
		actor.addDislocation(name, node);
	}
}
