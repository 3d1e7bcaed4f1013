/*
 * Splits a camera that renders linear fog into two cameras and keeps a depth-only scissor plane in
 * front of it, plus a set of billboards turned towards it. With linear fog, a child camera renders
 * the near range up to the fog start without fog, while the main camera renders from the fog start
 * outward with the fog distances shifted to begin at zero. Disabling the component restores the
 * saved fog distances and destroys the child. After moving the camera, call onCameraMove so the
 * scissor plane, billboards and the child's field of view follow.
 */
using UnityEngine;
using System.Collections;
using Gui;

public class ScriptToDisableFog : MonoBehaviour
{
	private bool revertFogState;
	
	/// <summary>
	/// Fog is a global render setting, so it is switched off only while this camera renders and put
	/// back afterwards.
	/// </summary>
	void OnPreRender()
	{
		revertFogState = RenderSettings.fog;
		RenderSettings.fog = false;
	}
	
	void OnPostRender()
	{
		RenderSettings.fog = revertFogState;
	}
}

public class MovableCamera : MonoBehaviour
{
    private Camera _cameraWithoutFog;
    private float _fogStartDistance;
    private float _fogEndDistance;
	
	GameObject mScissorPlane;
	int mScisorPixelsWidth = 0;

	/// <summary>
	/// Holds GameObjects only, since updateBillboards casts every entry to GameObject.
	/// </summary>
	System.Collections.ArrayList vBillboards = new System.Collections.ArrayList();

    public static bool bEnableSplit = false;

    public void Awake()
    {
        SplitCamera();
        CreateScissorPlane();
    }

    public void Start()
    {
    }
    public void OnEnable()
    {
        SplitCamera();
        if( mScissorPlane != null )
            mScissorPlane.gameObject.active = true;
    }
    public void OnDisable()
    {
        MergeCamera();
        if( mScissorPlane != null )
            mScissorPlane.gameObject.active = false;
    }

	public void onCameraMove()
	{
        UpdateScissorPlane();
        updateBillboards();
        UpdateSplitedCamera();
	}
	
	public void clearBillboards()
	{
		vBillboards.Clear();
	}
	
	public void registerBillboard( GameObject billboard )
	{
		if( billboard != null )
			vBillboards.Add( billboard );
	}

	public void removeBillboard( GameObject billboard )
	{
		if( billboard != null )
			vBillboards.Remove( billboard );
	}
	
	void updateBillboards()
	{
		if( vBillboards != null )
		{
			Vector3 cameraPos = transform.position;
			foreach( GameObject billboard in vBillboards )
			{
				Quaternion quat = new Quaternion();
				// Turns the billboard so its local -Z axis points at the camera.
				quat.SetFromToRotation( new Vector3( 0.0f, 0.0f, -1.0f ), (cameraPos - billboard.transform.position) );
				billboard.transform.rotation = quat;
			}
		}
	}
	
    // split camera
    string CameraName { get { return("CameraWithoutFog_" + GetInstanceID()); } }
	
    void SplitCamera()
    {
        // The _cameraWithoutFog check stops a second child from being made when both Awake and
        // OnEnable call this.
        if( RenderSettings.fog && RenderSettings.fogMode == FogMode.Linear && _cameraWithoutFog == null)
        {
            GameObject nGO = new GameObject(CameraName);
            nGO.transform.parent = transform;
            nGO.hideFlags = HideFlags.DontSave;
			
            _cameraWithoutFog = nGO.AddComponent<Camera>();
            _fogStartDistance = RenderSettings.fogStartDistance;
            _fogEndDistance = RenderSettings.fogEndDistance;
			
            _cameraWithoutFog.CopyFrom(camera);
            // A depth-only clear keeps the image of the main camera, which draws first because its
            // depth is lower.
            _cameraWithoutFog.clearFlags = CameraClearFlags.Depth;
            _cameraWithoutFog.depth = camera.depth + 1;
            _cameraWithoutFog.nearClipPlane = 1.0f;
            // The near camera ends at the fog start: with fogStartDistance 50, the far plane is
            // 49.99 when bEnableSplit is set, otherwise 50.000015, slightly overlapping the main
            // camera's near plane.
            _cameraWithoutFog.farClipPlane =  RenderSettings.fogStartDistance - (bEnableSplit ? 0.01f : -0.000015f);

            camera.nearClipPlane = RenderSettings.fogStartDistance;
            // The main camera covers the fog start to 1.4 times the fog end, so a fog end of 200
            // gives a far plane of 280.
            camera.farClipPlane = RenderSettings.fogEndDistance * 1.4f;
			
            nGO.AddComponent<ScriptToDisableFog>();

            // The fog is rebased to the new near plane: start 50 and end 200 become start 0 and
            // end 150, and MergeCamera restores the saved originals.
            RenderSettings.fogEndDistance-=RenderSettings.fogStartDistance;
            RenderSettings.fogStartDistance = 0.0f;
        }
    }

    public void MergeCamera()
    {
        if (_cameraWithoutFog != null)
        {
            RenderSettings.fogStartDistance = _fogStartDistance;
            RenderSettings.fogEndDistance = _fogEndDistance;

            // The near plane goes back to 1.0, the same value the child camera used.
            camera.nearClipPlane = 1.0f;
            Destroy(_cameraWithoutFog.gameObject);
            _cameraWithoutFog = null;
        }

    }
    private void UpdateSplitedCamera()
    {
        if (_cameraWithoutFog != null)
        {
            _cameraWithoutFog.fieldOfView = camera.fieldOfView;
        }
    }
	
	//=====================================

	public void SetScissorSize( int nPixelsHeight )
	{
		mScisorPixelsWidth = nPixelsHeight;
		UpdateScissorPlane();
	}
	
	void UpdateScissorPlane()
	{
		if( mScissorPlane != null )
        {
            // The plane is placed against the camera that draws nearest, which is the fog-free
            // child while it exists.
            Camera borderCamera = _cameraWithoutFog == null ? camera : _cameraWithoutFog.camera;
			// The scissor size in pixels divided by the camera's pixel height: 300 of 600 pixels
			// gives 0.5.
			float fAspectRatio = ((float)mScisorPixelsWidth)/((float)borderCamera.pixelHeight);
			
			float fPlaneDepth = borderCamera.nearClipPlane*1.01f;
			// Sits 1% past the near plane so it is not clipped. With ratio 0.5, the plane's centre
			// drops by a quarter of the visible height, and at half height the plane covers
			// exactly the lower half of the view.
			mScissorPlane.transform.localPosition = new Vector3( 0.0f, fPlaneDepth*(fAspectRatio-1.0f)*Mathf.Tan( 0.5f*borderCamera.fieldOfView*Mathf.Deg2Rad ), fPlaneDepth );

			mScissorPlane.transform.localRotation = new Quaternion();
			
			float fHeight;
			if( borderCamera.orthographic )
			{
				fHeight = 2.0f*borderCamera.orthographicSize;
			}
			else
			{
				// Mathf.PI*0.5*fieldOfView/180 is the half field of view in radians, so this is
				// the full visible height at the plane's depth.
				fHeight = 2.0f*fPlaneDepth*Mathf.Tan( Mathf.PI*0.5f*borderCamera.fieldOfView/180.0f );
			}
			float fWidth = fHeight*borderCamera.aspect;
			
			// The plane spans the full view width, and its height is scaled by the scissor ratio.
			mScissorPlane.transform.localScale = new Vector3( fWidth, fHeight*fAspectRatio, 1.0f );
		}
	}
	
	string ScissorPlaneName { get { return("ScissorPlane_" + GetInstanceID()); } }
	
	void CreateScissorPlane()
	{
		// An object already carrying this instance's plane name is reused instead of building a
		// new one.
		mScissorPlane = GameObject.Find( ScissorPlaneName );
		if( mScissorPlane ==  null )
		{
			mScissorPlane = new GameObject( ScissorPlaneName );
			mScissorPlane.hideFlags = HideFlags.DontSave;
			
			Mesh mesh = new Mesh();
			Vector3[] vertices = new Vector3[ 4 ];
			vertices[0] = new Vector3( -0.5f, -0.5f, 0.0f );
			vertices[1] = new Vector3( 0.5f, -0.5f, 0.0f );
			vertices[2] = new Vector3( -0.5f, 0.5f, 0.0f );
			vertices[3] = new Vector3( 0.5f, 0.5f, 0.0f );
			mesh.vertices = vertices;
			
			int[] faces = new int[ 6 ];
			faces[0] = 0;
			faces[1] = 2;
			faces[2] = 1;
			faces[3] = 1;
			faces[4] = 2;
			faces[5] = 3;
			mesh.triangles = faces;
			
			MeshFilter mf = mScissorPlane.AddComponent<MeshFilter>();
			mf.mesh = mesh;
			
			// ColorMask 0 with ZWrite On and ZTest Always writes depth only; in the Background
			// queue it fills the depth buffer first, so later geometry behind the plane is
			// rejected and that strip keeps its cleared colour.
			Material mat = new Material( "Shader \"Hidden/ZWriteOnly\" {SubShader { Tags {\"Queue\"=\"Background\" \"RenderType\"=\"Opaque\"} Pass {   ColorMask 0 ZTest Always ZWrite On Fog { Mode Off }} } }" );

			MeshRenderer mr = mScissorPlane.AddComponent<MeshRenderer>();
			mr.material = mat;
		}
        mScissorPlane.GetComponent<MeshRenderer>().enabled = true;
		// Parenting to this camera makes the localPosition set in UpdateScissorPlane relative to
		// it.
		mScissorPlane.transform.parent = transform;
	}
}
