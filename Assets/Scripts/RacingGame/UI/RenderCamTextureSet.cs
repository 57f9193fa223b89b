/*
 * Pairs a top-view and an ortho-view car texture.
 */
using UnityEngine;

public enum RenderCamType
{
	TOP,
	ORTHO
}

public class RenderCamTextureSet
{
	public Texture2D topTexture;
	public Texture2D orthoTexture;
}
