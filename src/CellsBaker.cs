/*
 * Start creates the camera, the render texture, an unlit material showing that texture, and a copy
 * of the floor mesh. The copy's UVs are the floor vertices projected through the camera, so each
 * vertex samples the spot seen above it. RegistrateCells supplies the cells and UpdateCell marks
 * changes. LateUpdate briefly restores the original floor and shows the cells, renders once, then
 * swaps back with cells hidden. Nothing bakes when EnableCellsBaking is false or no mesh is found,
 * since rTexture stays null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Bakes the battle cells into the floor texture: a hidden orthographic camera
/// renders the cells layer into a render texture, which is then shown on the floor mesh.
/// The bake is repeated when cells are updated or the application regains focus.
/// </summary>
public class CellsBaker : MonoBehaviour
{
    /// <summary>
    /// Floor and cells share this layer during baking; RegistrateCells writes a literal 9, so both
    /// values must change together.
    /// </summary>
    private const int nCellsLayerID = 9;

    private GameObject rCameraObject;
    private Camera rCamera;
    private Texture originalTexture;
    private Mesh originalMesh;

    private RenderTexture rTexture;

    private Material mFloorMat;
    private Mesh mFloorMesh;
    private Material mOriginalMat;

    public bool EnableCellsBaking = true;

    void Start()
    {
        if (EnableCellsBaking)
        {

            originalMesh = GetComponent<MeshFilter>().mesh;
            if (originalMesh == null)
            {
                // это сделано для того чтобы не создавать пару разных prefab
                // для описания ячеек БИТВЫ и ячеек РЕДАКТОРА
                return;
            }
            originalMesh.RecalculateBounds();

            // The floor joins the cells layer so the camera renders it too.
            gameObject.layer = nCellsLayerID;

            originalTexture = gameObject.renderer.material.mainTexture;

            // render node texture
            rTexture = new RenderTexture(Math.Min(originalTexture.width * 2, 2048), Math.Min(originalTexture.height * 2, 2048), 0);
            rTexture.name = "__FloorWithCells" + GetInstanceID();
            rTexture.isPowerOfTwo = true;
            rTexture.hideFlags = HideFlags.DontSave;

			Bounds floorBounds = gameObject.renderer.bounds;

            // deploy node
            rCameraObject = new GameObject("__Camera for baking cells to floor", typeof(Camera));
            rCamera = rCameraObject.camera;
            rCamera.enabled = false;
            rCameraObject.hideFlags = HideFlags.DontSave;
            rCamera.targetTexture = rTexture;

            // Sits 10 units above the floor centre, pitched 90° to look straight down, so the view
            // plane matches the floor's X and Z.
            rCameraObject.transform.position = floorBounds.center + new Vector3(0, 10f, 0);
			rCameraObject.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
			rCameraObject.transform.localScale = new Vector3(1f, 1f, 1f);

			rCamera.orthographic = true;
			// orthographicSize is half the view height, so the Z extent fills it vertically, and
			// the aspect ratio widens the view to the X extent, framing the floor bounds exactly.
			rCamera.orthographicSize = floorBounds.extents.z;
			rCamera.aspect = floorBounds.extents.x / floorBounds.extents.z;
			rCamera.backgroundColor = new Color(1f, 0f, 0f, 1f);
			// Only depth is cleared, so pixels not drawn in a render keep their earlier content.
			rCamera.clearFlags = CameraClearFlags.Depth;
            rCamera.farClipPlane = 100f;
            // Renders only the cells layer.
            rCamera.cullingMask = 1 << nCellsLayerID;

            mOriginalMat = gameObject.renderer.material;
            mFloorMat = new Material(Shader.Find("ZENRAVIA/Unlit/Texture"));
            mFloorMat.mainTexture = rTexture;

            mFloorMesh = new Mesh();
            mFloorMesh.vertices = originalMesh.vertices;
            mFloorMesh.triangles = originalMesh.triangles;

            Vector3[] originalVerticies = originalMesh.vertices;
            // The original mesh must have UVs, since the loop writes one entry per vertex into
            // this array.
            Vector2[] newUVs = (Vector2[])originalMesh.uv.Clone();
            // Chains local → world → camera → clip space. For an orthographic camera, x and y fall
            // in [-1, 1] across the view, and the mapping below turns that into [0, 1]: a vertex
            // on the left bound gets u = 0.
            Matrix4x4 bakWVPtematrix = rCamera.projectionMatrix * rCamera.worldToCameraMatrix * transform.localToWorldMatrix;
            for (int i = 0; i < originalMesh.vertexCount; ++i)
            {
                Vector3 pos = bakWVPtematrix.MultiplyPoint3x4(originalVerticies[i]);
                newUVs[i] = new Vector2((pos.x * 0.5f + 0.5f), (pos.y * 0.5f + 0.5f));
            }
            mFloorMesh.uv = newUVs;
            mFloorMesh.Optimize();
            mFloorMesh.RecalculateBounds();
        }
    }

    void OnDestroy()
    {
        if (rTexture != null)
        {
            DestroyImmediate(rTexture);
            rTexture = null;
        }
        if (rCameraObject != null)
        {
            rCamera = null;
            DestroyImmediate(rCameraObject);
            rCameraObject = null;
        }
        if (mFloorMat != null)
        {
            DestroyImmediate(mFloorMat);
            mFloorMat = null;
        }
        if (mFloorMesh != null)
        {
            DestroyImmediate(mFloorMesh);
            mFloorMesh = null;
        }
    }

    private void LateUpdate()
    {
        // Rebakes only once the texture exists and cells are registered, and only when a cell
        // changed or focus changed.
        if (rTexture != null && vCells != null && NeedToRebake())
        {
            // Cells stay hidden between bakes and are shown only for this render.
            foreach (Cell cell in vCells)
                cell.gameObject.renderer.enabled = true;

            // _Tone is reset on the cells and floor, so the baked image carries no tone set
            // elsewhere.
            foreach (Cell cell in vCells)
                cell.gameObject.renderer.material.SetColor("_Tone", new Color(1f, 1f, 1f));
            mOriginalMat.SetColor("_Tone", new Color(1f, 1f, 1f));

            // The camera needs the floor drawn with its own texture and mesh, not the baked ones.
            gameObject.renderer.material = mOriginalMat;
            gameObject.GetComponent<MeshFilter>().mesh = originalMesh;
            rCamera.enabled = true;

            // Renders a single frame into rTexture; the camera is disabled again so it does not
            // render every frame.
            rCamera.Render();
            rCamera.enabled = false;

            gameObject.GetComponent<MeshFilter>().mesh = mFloorMesh;
            gameObject.renderer.material = mFloorMat;
            foreach (Cell cell in vCells)
                cell.gameObject.renderer.enabled = false;
            vUpdatedCells.Clear();
        }
    }

    private void OnApplicationFocus(bool bFocus)
    {
        // Any focus change, gained or lost, forces one rebake.
        bNeedToRebakeOnce = true;
    }
    private bool NeedToRebake()
    {
        // A one-shot flag, consumed here.
        if (bNeedToRebakeOnce)
        {
            bNeedToRebakeOnce = false;
            return true;
        }

        return vUpdatedCells.Count > 0;
    }

    private Cell[] vCells;
    public void UpdateCell(Cell cell)
    {
        // Updates are ignored until Start has created the render texture.
        if (rTexture)
        {
            vUpdatedCells.Add(cell);
        }
    }
    public void RegistrateCells(List<Cell> cells)
    {
        // Takes a snapshot of the list, so cells added to it later are never rebaked.
        vCells = cells.ToArray();
        foreach (Cell oCell in vCells)
            oCell.gameObject.layer = 9;
    }

    private bool bNeedToRebakeOnce = false;
    private List<Cell> vUpdatedCells = new List<Cell>();
}
