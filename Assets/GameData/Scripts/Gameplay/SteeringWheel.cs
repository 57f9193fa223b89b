/*
 * Moves the wheel horizontally to 30% of the camera's viewport width at start, keeping its height
 * and depth.
 */
using UnityEngine;

public class SteeringWheel : MonoBehaviour
{
	public Transform wheelTransform;

	void Start ()
	{
		Vector3 worldPoint = camera.ViewportToWorldPoint(new Vector3(0.3f, 0f, wheelTransform.localPosition.z));
		wheelTransform.position = new Vector3(worldPoint.x, wheelTransform.position.y, wheelTransform.position.z);
	}
}
