/*
 * Marks one level segment for LevelController's layout. Its length is the z size of the ground
 * mesh bounds, repeat and nextTileTypes drive the sequence, and the high-quality-only child is
 * destroyed below quality level 2.
 */
using System;

using UnityEngine;



public class LevelTile : MonoBehaviour

{
    public GameObject forHighQuality;

    public MeshFilter tileGround;

	public int tileType;

	public int repeat;

	public int[] nextTileTypes;

	[NonSerialized]

	public int currentNextTileId;

	private void Awake()
    {
        if(DataController.instance.qualityLevel<2)
        {
            if(forHighQuality!=null)
            {
                Destroy(forHighQuality);
            }
        }
    }

	public float tileLength
	{
        get
        {
            return this.tileGround.sharedMesh.bounds.size.z;
        }
        
	}

}
