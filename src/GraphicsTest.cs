/*
 * Test behaviour that draws the main texture of a material as a quad in screen pixels after the
 * camera renders. Awake allocates one Mesh and reusable vertex, normal, UV, color and index
 * arrays. OnPostRender sets a pixel projection and calls DrawMesh, which refills those arrays,
 * rebuilds the mesh and draws it immediately with the material's first pass.
 */
using UnityEngine;

public class GraphicsTest : MonoBehaviour
{
    public Material mTexMaterial;
    
    protected Mesh mMesh;
    protected Vector3[] mVertexs;
    protected Vector3[] mNormals;
    protected Vector2[] mUVCoords;        
    protected Color[] mColors;
    protected int[] mTriIndices;

    // Use this for initialization
    void Awake()
    {
        mMesh = new Mesh();
        mVertexs = new Vector3[4];
        mNormals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
        mUVCoords = new Vector2[4];
        mColors = new Color[] { Color.white, Color.white, Color.white, Color.white };
        // The index list holds a single triangle over corners 0, 1 and 3.
        mTriIndices = new int[] { 0, 1, 3 };      
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void Start()
    {

    }

    void OnPostRender()
    {
        if (mTexMaterial == null)
        {
            return;
        }
        
		GL.PushMatrix();
		// Maps pixels with top at 0 and bottom at Screen.height, so y grows downward from the
		// top-left corner.
		GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
        //===

        var _texture = mTexMaterial.GetTexture("_MainTex");
        UnityEngine.Rect dstRect = new UnityEngine.Rect(0.0f, 0.0f, _texture.width, _texture.height);
        // UV rect covering the whole texture.
        UnityEngine.Rect srcRect = new UnityEngine.Rect(0, 0, 1.0f, 1.0f);
        Color _color = UnityEngine.Color.white;
        
        //---
        DrawMesh(dstRect, _texture, srcRect, _color);
        //===
		GL.PopMatrix();
    }        

    void DrawMesh(UnityEngine.Rect theDstRect, Texture theTexture, UnityEngine.Rect theSrcRect, Color theColor)
    {
        mVertexs[0] = new Vector3(theDstRect.xMin, theDstRect.yMin, 10.0f);
        mVertexs[1] = new Vector3(theDstRect.xMax, theDstRect.yMin, 10.0f);
        mVertexs[2] = new Vector3(theDstRect.xMax, theDstRect.yMax, 10.0f);
        mVertexs[3] = new Vector3(theDstRect.xMin, theDstRect.yMax, 10.0f);

        // v is taken from yMax at the top row because screen y grows downward here while texture v
        // grows upward.
        mUVCoords[0] = new Vector2(theSrcRect.xMin, theSrcRect.yMax);
        mUVCoords[1] = new Vector2(theSrcRect.xMax, theSrcRect.yMax);
        mUVCoords[2] = new Vector2(theSrcRect.xMax, theSrcRect.yMin);
        mUVCoords[3] = new Vector2(theSrcRect.xMin, theSrcRect.yMin);
        
        for (int i = 0; i < 4; ++i)
        {
            mColors[i] = theColor;
        }            
        //===
        mMesh.Clear();
        
        mMesh.vertices = mVertexs;
        mMesh.uv = mUVCoords;
        mMesh.uv1 = mUVCoords;
        mMesh.uv2 = mUVCoords;
        mMesh.colors = mColors;
        mMesh.triangles = mTriIndices;
        mMesh.normals = mNormals;
        
        //====
        mMesh.RecalculateBounds();
        
        // DrawMeshNow draws with the pass set last, so SetPass must come first; the mesh is drawn
        // shifted by 10 pixels in x and y.
        mTexMaterial.SetPass(0);
        UnityEngine.Graphics.DrawMeshNow(mMesh, new Vector3(10.0f, 10.0f, 0.0f), Quaternion.identity);            
    }
    
	//============ test end
}
