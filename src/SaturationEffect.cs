/*
 * Sets the ramp texture, ramp offset and saturation on the material, then draws each camera frame
 * through it.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/Saturation")]
[ExecuteInEditMode]
public class SaturationEffect : ImageEffectBase
{
	public Texture textureRamp;
	public float rampOffset;
	public float saturation;
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.SetTexture ("_RampTex", textureRamp);
		material.SetFloat ("_RampOffset", rampOffset);
		material.SetFloat ("_Sat", saturation);
		// The parameters are set before the blit so that this frame uses the current field values.
		UnityEngine.Graphics.Blit (source, destination, material);
	}
}
