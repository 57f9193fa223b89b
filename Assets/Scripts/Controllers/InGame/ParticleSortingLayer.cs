/*
 * Sets the render queue of the renderer's shared material, so every object using that material is
 * affected.
 */
using UnityEngine;

public class ParticleSortingLayer : MonoBehaviour {
	public int renderQueue;
	void Start () {
		renderer.sharedMaterial.renderQueue = renderQueue;	
	}
}
