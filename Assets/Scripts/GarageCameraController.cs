/*
 * Orbits a garage camera around a target from touch input. One finger adds to a rotation velocity
 * that decays each frame, and two fingers pinch-zoom by moving a target distance that the actual
 * distance eases toward. Input is ignored while GarageController reports its scroller is being
 * dragged, but the existing velocity keeps the camera moving.
 */
using UnityEngine;

public class GarageCameraController : MonoBehaviour {

  static GarageCameraController _instance;
  public static GarageCameraController instance{
    get{
      if(_instance == null){
        _instance = GameObject.FindObjectOfType<GarageCameraController>();
      }
      return _instance;
    }
  }

  void Awake(){
    _instance = this;
  }

  public Transform target;
  /// <summary>
  /// x and y are yaw and pitch speeds in degrees per second. z is a one-frame zoom impulse.
  /// </summary>
  public Vector3 cursorVelocity;
  public Vector3 cursorSpeed;
  public Transform _transform;
  public float targetDistance;
  public float distance;
  public float minDistance;
  public float maxDistance;
  public float zoomSpeed = 10;
  /// <summary>
  /// The previous frame's finger spacing. 0 means no pinch is in progress.
  /// </summary>
  public float _pinchDist;
  public Vector2 dampening ;

  public static void displayFlag(){
  }

  public static void hideFlag(){
  }
  
  // Update is called once per frame
  void LateUpdate () {
    if(!GarageController.isScrollerDragging){
      if(Input.touchCount == 1){
        // Vertical finger movement is subtracted, so dragging up lowers the pitch velocity.
        cursorVelocity.x += (Input.GetTouch(0).deltaPosition.x * cursorSpeed.x * 0.4f);
        cursorVelocity.y -= (Input.GetTouch(0).deltaPosition.y * cursorSpeed.y * 0.4f);
      }
      if(Input.touchCount == 2) 
      {
        if(_pinchDist == 0)
          _pinchDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
        else {
          // Fingers moving apart reduce the distance, which zooms in. For example, a spacing going
          // from 300 to 350 px changes the target by −0.5 × cursorSpeed.z.
          targetDistance += (_pinchDist - Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position)) * 0.01f * cursorSpeed.z;
          _pinchDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
        }
        
        if(targetDistance < minDistance){
          targetDistance = minDistance;
        } else if(targetDistance > maxDistance){
          targetDistance = maxDistance;
        }
      } else {
        _pinchDist = 0;
      }
    }
    
    _transform.Rotate(new Vector3(0f, cursorVelocity.x * Time.deltaTime, 0f), Space.World);
    
    // Pitch is applied only when the result stays strictly between 0 and 60 degrees. Otherwise
    // that frame's pitch step is dropped.
    if(_transform.eulerAngles.x + (cursorVelocity.y * Time.deltaTime) < 60f){
      if(_transform.eulerAngles.x + (cursorVelocity.y * Time.deltaTime) > 0f){
        _transform.Rotate(new Vector3(cursorVelocity.y * Time.deltaTime, 0f, 0f), Space.Self);
      }
    }
    
    // Adds any zoom impulse and clamps the distance to its range.
    targetDistance = Mathf.Clamp(targetDistance + cursorVelocity.z, minDistance, maxDistance);
    // The camera distance and both velocities ease toward their targets at rates set by zoomSpeed
    // and dampening.
    distance = Mathf.Lerp(distance, targetDistance, Time.deltaTime * zoomSpeed);
    cursorVelocity.x = Mathf.Lerp(cursorVelocity.x, 0f, Time.deltaTime * dampening.x);
    cursorVelocity.y = Mathf.Lerp(cursorVelocity.y, 0f, Time.deltaTime * dampening.y);

    // The absolute dot product is 0 when the camera faces along z and 1 when it faces along x.
    // This gives an offset of 0 and 0.4 respectively, moving the camera further back when looking
    // sideways.
    float cameraPosOffset = -0.2f * (Mathf.Cos(Mathf.PI * Mathf.Abs(Vector3.Dot(camera.transform.forward, Vector3.right))) - 1f);

    _transform.position = _transform.rotation * new Vector3(0f, 0f, -distance - cameraPosOffset) + target.position;
    
    // Clears the zoom impulse so it affects a single frame only.
    cursorVelocity.z = 0f;
  }
}
