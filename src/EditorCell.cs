/*
 * Editor-side cell component holding the materials and textures that EditorCellInfo reads to draw
 * a cell's label. Awake installs the shared hexagon mesh, so CellMeshGenerator.createMesh must
 * have run before any instance wakes. ExecuteInEditMode makes this happen in the editor outside
 * play mode too.
 */
using UnityEngine;
using Battle1;


[ExecuteInEditMode]
public class EditorCell : MonoBehaviour
{
	// ======================================================================================
	// 															CRYSTAL, MATERIALS, TEXTURES
	// ======================================================================================
	public Material	cellBoneMat;
	public Material	cellFlyMat;
	public Material cellHoverMat;
	public Material cellNobodyMat;

	public Material emptyTransparentMat;

	/// <summary>
	/// Digit strip read with GetPixels: digit d sits at x = d·51 in a 51×64 block, so the texture
	/// must be readable.
	/// </summary>
	public Texture2D figuresFont;

	public Texture2D emptyTransparent;
	
	
	// ======================================================================================
	// 																					Awake
	// ======================================================================================
	private void Awake()
	{
		// initialize the cell mesh
		GetComponent<MeshFilter>().sharedMesh = Battle.CellMeshGenerator.getMesh();
	} // Awake()
} // class EditorCell
