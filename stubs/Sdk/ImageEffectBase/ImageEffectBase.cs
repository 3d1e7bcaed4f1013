// Stand-in for the engine's standard-assets ImageEffectBase: the base of the camera image effects, holding the shader
// and the material made from it on first use.
using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("")]
public class ImageEffectBase : MonoBehaviour
{
	public Shader shader;
	private Material m_Material;

	// Without a shader the effect turns itself off.
	protected virtual void Start()
	{
		if (!shader)
			enabled = false;
	}

	protected Material material
	{
		get
		{
			if (m_Material == null)
			{
				m_Material = new Material(shader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}
	}

	protected virtual void OnDisable()
	{
		if (m_Material)
			DestroyImmediate(m_Material);
	}
}
