/*
 * Moves the object from startPos toward endPos at a constant speed, beginning startDelay seconds
 * after Start, and sends it back to the start on arrival, looping indefinitely.
 */
using UnityEngine;

public class LocomotiveController : MonoBehaviour
{
    private bool move = false;
    public Transform startPos;
    public Transform endPos;
    private Transform myTransform;
    public float speed = 1.0f;
    public float startDelay;

    void Start()
    {
        myTransform = transform;
        myTransform.position = startPos.position;
        Invoke("StartMove", startDelay);
    }

    void StartMove()
    {
        move = true;
    }

    void Update()
    {
        if (move)
        {
            try
            {
                // Within 0.01 units of the end, the object snaps back to the start and takes its
                // first step again in the same frame.
                if (Vector3.Distance(myTransform.position, endPos.position) < 0.01f)
                {
                    myTransform.position = startPos.position;
                }
                myTransform.position = Vector3.MoveTowards(myTransform.position, endPos.position, Time.deltaTime * speed);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
