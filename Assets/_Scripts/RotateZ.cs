/*
 * Spins the object about its world z axis at speed degrees per second.
 */
using UnityEngine;

public class RotateZ : MonoBehaviour 
{
	public float speed = 50;

	Transform myTransform;

	void Start ()
	{
		myTransform = transform;
	}
	
	void Update () 
	{
		myTransform.eulerAngles = new Vector3(myTransform.eulerAngles.x, myTransform.eulerAngles.y, myTransform.eulerAngles.z + Time.deltaTime * speed);
	}
}
