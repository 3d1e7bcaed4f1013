using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Gamma")]
public class GammaEffect : ImageEffectBase
{
	public float gamma = 1;
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// The shader gets the reciprocal, so gamma 2 sends 0.5; gamma 0 sends infinity.
		material.SetFloat("_Gamma", 1/gamma);
		UnityEngine.Graphics.Blit (source, destination, material);
	}
}
