/*
 * Draws each camera frame through the material with _SharpCoef set from sharpCoef, after Awake has
 * assigned the shader by name.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Sharp")]
public class SharpEffect : ImageEffectBase
{
	public float sharpCoef;
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.SetFloat("_SharpCoef", sharpCoef);
		UnityEngine.Graphics.Blit (source, destination, material);
	}
	void Awake()
	{
		// Shader.Find returns null when this shader isn't included in the build.
		shader = Shader.Find("Hidden/Sharp Effect");
	}
}
