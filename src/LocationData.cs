/*
 * A component storing a location name and arena flag; getLocationData passes both to
 * ResourceLoader.getLocationData.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LocationData : MonoBehaviour {
	public bool isArena = false;
	public string locationName = string.Empty;
	
	public Storage.CStorageFolder getLocationData( )
	{
		return ResourceLoader.getLocationData( locationName, isArena );
	}
}
