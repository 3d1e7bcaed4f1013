using UnityEngine;
using Battle;


/**
 * Path of unit in BATTLE
 */
public class CellPath : MonoBehaviour
{
	// ======================================================================================
	// 																					Awake
	// ======================================================================================
	private void Awake()
	{
		// initialize the cell mesh
		GetComponent<MeshFilter>().mesh = CellMeshGenerator.getMesh();
	} // Awake()
} // class CellPath
