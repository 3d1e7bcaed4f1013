/*
 * Blits each rendered image to its destination through the inherited material, after Awake looks
 * up the shader by name.
 */
using UnityEngine;

[AddComponentMenu( "Image Effects/AlphaChannel Effect" )]
[ExecuteInEditMode]
internal class AlphaChannelEffect : ImageEffectBase
{
	void OnRenderImage( RenderTexture theSrc, RenderTexture theDst )
	{
		UnityEngine.Graphics.Blit( theSrc, theDst, material );
	}

	void Awake()
	{
		shader = Shader.Find( "Hidden/AlphaChannel Effect" );
	}
};
